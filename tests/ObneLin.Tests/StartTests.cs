/*
 * Starts the app on a fresh Session and checks what it does at start and on push messages and app
 * links. Whether a saved customer leads past FirstPage depends on the salon saved. The last test
 * reads the device token from the session's data folder and looks for it in the Server's state.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The start, push notifications, app links (App.xaml.cs).</summary>
    public class StartTests
    {
        [Fact]
        public void NewCustomerStartsOnFirstPageUnlicensed()
        {
            using var s = new Session();
            var started = s.Start();
            // The start output reports the invalid licence key, and the app still goes on to
            // FirstPage.
            Assert.Contains("[licence] Syncfusion licence key not valid", started);
            var page = s.WaitPage("FirstPage");
            Assert.Contains("Numero di cellulare", page);
            Assert.Contains("Button: Registrati", page);
        }

        [Fact]
        public void SavedCustomerOfAnotherSalonGetsFirstPage()
        {
            using var s = new Session();
            // Salon 1234 differs from 2706, the one StartAsCustomer saves, so this customer still
            // lands on FirstPage.
            s.SaveCustomer(77, 9, 1234);
            s.Start();
            s.WaitPage("FirstPage");
        }

        [Fact]
        public void PushShowsToastThenAlertWithItsTitle()
        {
            using var s = new Session();
            s.Start();
            var output = s.Run("push Promo|Sconto del 10% oggi");
            Assert.Contains("[toast] Sconto del 10% oggi", output);
            Assert.Contains("[alert] Promo: Sconto del 10% oggi", output);
        }

        [Fact]
        public void BsLinkShowsItsMessageOtherDestinationsOpenOtherHostsNothing()
        {
            using var s = new Session();
            s.Start();
            // The words after /BS/ are separated by & in the link and show in the alert separated
            // by spaces.
            Assert.Contains("[alert] BS: Ciao a tutti", s.Run("link https://www.applinks.example/BS/Ciao&a&tutti"));
            s.Run("answer ok");
            // A destination other than BS is opened as a link.
            Assert.Contains("[open] https://www.applinks.example/Promo/Oggi", s.Run("link https://www.applinks.example/Promo/Oggi"));
            var other = s.Run("link https://www.other.example/BS/Ciao");
            Assert.DoesNotContain("[alert]", other);
            Assert.DoesNotContain("[open]", other);
        }

        [Fact]
        public void TokenIsStoredAndSentOnceACustomerExists()
        {
            using var s = new Session();
            s.Start();
            var preferences = File.ReadAllText(Path.Combine(s.DataFolder, "preferences.json"));
            // The token is read back from the preferences file in the session's own data folder.
            var token = System.Text.RegularExpressions.Regex.Match(preferences, "standin-[0-9a-f]+").Value;
            Assert.NotEmpty(token);
            // With no customer saved yet, the token is not among the customer's device tokens.
            Assert.DoesNotContain(token, s.Server.State.ClienteNeutro(2).DeviceTokens);

            // The next start of a saved customer sends the stored token again.
            s.SaveCustomer(89, 2, 2706);
            // The second start in the same session keeps the data folder, so the stored token is
            // the one sent.
            s.Start();
            Assert.Contains(token, s.Server.State.ClienteNeutro(2).DeviceTokens);
        }
    }
}
