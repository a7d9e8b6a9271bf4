/*
 * Tests the gallery, notice board and chat bot pages opened from the home page's menu.
 */
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The salon's photo gallery, the notice board and the chat bot.</summary>
    public class GalleriaTests
    {
        [Fact]
        public void GalleryShowsTheSalonsPhotosAndNoneWhenTheStoreHasNone()
        {
            using (var s = new Session())
            {
                // The salon GUID is saved before start; the shown photo names begin with it, and
                // Foto-01 is absent from them.
                Xamarin.Essentials.Preferences.Set("GUID_Barbiere", "5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706");
                s.StartAsCustomer();
                s.Open("Galleria", "Galleria");
                var page = s.Wait("Image: 5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706-Foto-00.jpg");
                Assert.Contains("Image: 5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706-Foto-02.jpg", page);
                Assert.DoesNotContain("Foto-01", page);
            }
            using (var s = new Session())
            {
                // A second Session with a different GUID shows the page without any carousel.
                Xamarin.Essentials.Preferences.Set("GUID_Barbiere", "00000000-0000-0000-0000-000000000000");
                s.StartAsCustomer();
                Assert.DoesNotContain("SfCarousel", s.Open("Galleria", "Galleria"));
            }
        }

        [Fact]
        public void BoardAndChatBotShowTheSalonsPages()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Bacheca", "Bacheca");
            s.Wait("WebView: Orari di agosto Dal 10 al 24 agosto il salone resta chiuso per ferie.");
            // back returns to the home page, so the next menu entry can be opened.
            s.Run("back");
            s.Open("Chat bot", "ChatBot");
            s.Wait("WebView: Assistente del Baffo");
        }
    }
}
