using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 4: a suggestion, problem or question for the app's maker.</summary>
    public class FeedBackTests
    {
        [Fact]
        public void SuggestionReachesTheServerWithItsKind()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            s.Run("tap Ti ascoltiamo");
            s.Run("show");
            Assert.Contains("Label: Scrivi il tuo suggerimento", s.Run("show"));
            s.Run("type 9 Aprite anche il lunedì");
            Assert.Contains("[alert] Invio Suggerimento: Testo inviato, grazie!", s.Run("tap 11"));
            s.Run("answer OK");
            Assert.StartsWith("MainPage", s.Run("show"));
            var inviato = s.Server.State.Suggerimenti.Single(x => x.Testo.Contains("Aprite anche il lunedì"));
            Assert.StartsWith("Suggerimento|Aprite anche il lunedì|ver 1.0 (1)|Android", inviato.Testo);
            Assert.Equal(88, inviato.ID_Cliente);
        }

        [Fact]
        public void EmptyTextSendsNothing()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            s.Run("tap Ti ascoltiamo");
            s.Run("show");
            s.Run("pick 4 Problema");
            int prima = s.Server.State.Suggerimenti.Count;
            Assert.DoesNotContain("[alert]", s.Run("tap 11"));
            Assert.Equal(prima, s.Server.State.Suggerimenti.Count);
            Assert.StartsWith("FeedBack", s.Run("show"));
        }
    }
}
