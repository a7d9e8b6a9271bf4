using System.IO;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 4: the about page and the log-out.</summary>
    public class AboutTests
    {
        [Fact]
        public void AboutShowsItsDataAndLogOutReturnsToFirstPageForGood()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            s.Run("tap Fatta da noi");
            var page = s.Run("show");
            Assert.StartsWith("About", page);
            Assert.Contains("Label: ver 1.0 (1) [tap]", page);
            Assert.Contains("item: franco.png | Franco | CEO", page);
            Assert.Contains("Label: Ringraziamenti", page);
            Assert.Contains("[open] https://www.salonapp.example/", s.Run("tap Gestisci, pianifica, cresci"));

            // Tapping the version asks first; No keeps the customer.
            Assert.Contains("[alert] Uscita: Vuoi davvero uscire dal tuo account?", s.Run("tap ver 1.0"));
            s.Run("answer No");
            Assert.StartsWith("About", s.Run("show"));

            s.Run("tap ver 1.0");
            s.Run("answer Sì");
            Assert.StartsWith("FirstPage", s.Run("show"));
            Assert.Contains("\"ID_Cliente\": 0", File.ReadAllText(Path.Combine(s.DataFolder, "preferences.json")));
            s.Phone.Start(s.DataFolder);
            Assert.StartsWith("FirstPage", s.Run("show"));
        }
    }
}
