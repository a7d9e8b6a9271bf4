using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 4: the salon's photo gallery, the notice board and the chat bot.</summary>
    public class GalleriaTests
    {
        [Fact]
        public void GalleryShowsTheSalonsPhotosAndNoneWhenTheStoreHasNone()
        {
            using (var s = new Session())
            {
                s.SaveCustomer(88, 1, 2706);
                Xamarin.Essentials.Preferences.Set("GUID_Barbiere", "5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706");
                s.Start();
                s.Run("tap Galleria");
                var page = s.Run("show");
                Assert.Contains("Image: 5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706-Foto-00.jpg", page);
                Assert.Contains("Image: 5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706-Foto-02.jpg", page);
                Assert.DoesNotContain("Foto-01", page);
            }
            using (var s = new Session())
            {
                s.SaveCustomer(88, 1, 2706);
                Xamarin.Essentials.Preferences.Set("GUID_Barbiere", "00000000-0000-0000-0000-000000000000");
                s.Start();
                s.Run("tap Galleria");
                var page = s.Run("show");
                Assert.StartsWith("Galleria", page);
                Assert.DoesNotContain("SfCarousel", page);
            }
        }

        [Fact]
        public void BoardAndChatBotShowTheSalonsPages()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            s.Run("tap Bacheca");
            Assert.Contains("WebView: Orari di agosto Dal 10 al 24 agosto il salone resta chiuso per ferie.", s.Run("show"));
            s.Run("back");
            s.Run("tap Chat bot");
            Assert.Contains("WebView: Assistente del Baffo", s.Run("show"));
        }
    }
}
