/*
 * Tests the feedback page from the "Ti ascoltiamo" menu entry: a suggestion reaches the Server's
 * State with the customer id, and an empty text sends nothing and leaves the page open.
 */
using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>A suggestion, problem or question for the app's maker.</summary>
    public class FeedBackTests
    {
        [Fact]
        public void SuggestionReachesTheServerWithItsKind()
        {
            using var s = new Session();
            s.StartAsCustomer();
            var page = s.Open("Ti ascoltiamo", "FeedBack");
            Assert.Contains("Label: Scrivi il tuo suggerimento", page);
            s.Run("type " + Session.Number(page, "Editor:") + " Aprite anche il lunedì");
            Assert.Contains("[alert] Invio Suggerimento: Testo inviato, grazie!", s.Tap("Invia"));
            s.Run("answer OK");
            s.WaitPage("MainPage");
            var inviato = s.Server.State.Suggerimenti.Single(x => x.Testo.Contains("Aprite anche il lunedì"));
            // The stored text joins kind, text, app version with build, and platform with |,
            // matching the AppInfo and DeviceInfo values.
            Assert.StartsWith("Suggerimento|Aprite anche il lunedì|ver 1.0 (1)|Android", inviato.Testo);
            Assert.Equal(88, inviato.ID_Cliente);
        }

        [Fact]
        public void EmptyTextSendsNothing()
        {
            using var s = new Session();
            s.StartAsCustomer();
            var page = s.Open("Ti ascoltiamo", "FeedBack");
            // Switching the kind to Problema does not make an empty text sendable.
            s.Run("pick " + Session.Number(page, "SfSegmentedControl:") + " Problema");
            int prima = s.Server.State.Suggerimenti.Count;
            Assert.DoesNotContain("[alert]", s.Tap("Invia"));
            Assert.Equal(prima, s.Server.State.Suggerimenti.Count);
            Assert.StartsWith("FeedBack", s.Run("show"));
        }
    }
}
