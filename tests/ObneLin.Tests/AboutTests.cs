/*
 * Starts as a saved customer and opens the about page from the "Fatta da noi" menu entry, checking
 * its version label, team row, credits and website link. It then checks the log-out behind the
 * version label, which asks first: No keeps the page, and Sì returns to FirstPage with ID_Cliente
 * saved as 0.
 */
using System.IO;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The about page and the log-out.</summary>
    public class AboutTests
    {
        [Fact]
        public void AboutShowsItsDataAndLogOutReturnsToFirstPageForGood()
        {
            using var s = new Session();
            s.StartAsCustomer();
            var page = s.Open("Fatta da noi", "About");
            Assert.Contains("Label: ver 1.0 (1) [tap]", page);
            Assert.Contains("item: franco.png | Franco | CEO", page);
            Assert.Contains("Label: Ringraziamenti", page);
            Assert.Contains("[open] https://www.salonapp.example/", s.Tap("Gestisci, pianifica, cresci"));

            // Tapping the version asks first; No keeps the customer.
            Assert.Contains("[alert] Uscita: Vuoi davvero uscire dal tuo account?", s.Tap("ver 1.0"));
            s.Run("answer No");
            Assert.StartsWith("About", s.Run("show"));

            s.Tap("ver 1.0");
            s.Run("answer Sì");
            s.WaitPage("FirstPage");
            Assert.Contains("\"ID_Cliente\": 0", File.ReadAllText(Path.Combine(s.DataFolder, "preferences.json")));
            // A fresh start lands on FirstPage again, so the log-out lasts beyond the run.
            s.Start();
            s.WaitPage("FirstPage");
        }
    }
}
