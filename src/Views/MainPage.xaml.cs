/*
 * A page whose tappable controls lock themselves when tapped. Each tap handler sets IsEnabled to
 * false on the tapped control, and for the four numbered commands it also disables that command's
 * partner. The page has thirteen such controls, all switched back on in three places: the
 * constructor, either of the two popup close handlers, and OnAppearing through
 * ClosePopupSocial_Tapped. Re-enabling is always all-or-nothing, and no handler turns on a single
 * control.
 */
using System;
using System.Drawing;
using FFImageLoading.Svg.Forms;
using MonkeyCache;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using FFLabel = FFImageLoading.Forms.CachedImage;
using Label = Xamarin.Forms.Label;
using Size = Xamarin.Forms.Size;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Button = Xamarin.Forms.Button;
using DateTime = System.DateTime;

namespace ObneLin.Views
{
    public partial class MainPage : ContentPage
    {
        bool Execute { get; set; }

        string SplitMsgMarquee { get; set; }

        /// <summary>
        /// Each shortcut has an image and a stack layout that share a lock: tapping either one
        /// disables both, so it cannot be tapped again until it is re-enabled. The two popup close
        /// handlers re-enable them, and so does the page's return to view.
        /// </summary>
        public MainPage()
        {
            // InitializeComponent builds the named controls from the XAML, so it has to run before
            // any of the IsEnabled assignments below, which would otherwise find those fields
            // still null.
            InitializeComponent();

            Execute = true;

            // These thirteen assignments match the two close handlers exactly, so a freshly built
            // page starts in the same state as one whose popup has just been closed.
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;
            ImageCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        protected override void OnAppearing()

        {
            // Every control is re-enabled on return, so one disabled before leaving the page can
            // be tapped again.
            ClosePopupSocial_Tapped(this, EventArgs.Empty);
            base.OnAppearing();
        }

        protected override void OnDisappearing()

        {			
            // Nothing is reset on leaving the page, so a control disabled by a tap stays disabled
            // while the page is out of view, until OnAppearing runs again.
            base.OnDisappearing();
        }                

        private void ImageNuovaPrenotazioneIsEnabled_Tapped(object sender, EventArgs e)
        {
            // This image has no partner control, so only it is disabled here, and only a full
            // reset turns it back on.
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = false;
        }

        private void ImageCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {
            // The image and stack layout of one command are disabled as a pair, and
            // StackLayoutCommand1IsEnabled_Tapped does the same for the same pair. Other commands
            // are untouched: tapping image 2 leaves the image and layout of commands 1, 3 and 4
            // enabled.
            ImageCommand1IsEnabled.IsEnabled = false;
            StackLayoutCommand1IsEnabled.IsEnabled = false;
        }

        private void ImageCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {
            ImageCommand2IsEnabled.IsEnabled = false;
            StackLayoutCommand2IsEnabled.IsEnabled = false;
        }

        private void ImageCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {
            ImageCommand3IsEnabled.IsEnabled = false;
            StackLayoutCommand3IsEnabled.IsEnabled = false;
        }

        private void ImageCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {
            ImageCommand4IsEnabled.IsEnabled = false;
            StackLayoutCommand4IsEnabled.IsEnabled = false;
        }

        /// <summary>
        /// This mirrors ImageCommand1IsEnabled_Tapped in reverse order. Any change to one handler
        /// of a pair must be made to the other, or tapping the layout would lock a different set
        /// than tapping the image.
        /// </summary>
        private void StackLayoutCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand1IsEnabled.IsEnabled = false;
            ImageCommand1IsEnabled.IsEnabled = false;
        }

        private void StackLayoutCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand2IsEnabled.IsEnabled = false;
            ImageCommand2IsEnabled.IsEnabled = false;
        }

        private void StackLayoutCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand3IsEnabled.IsEnabled = false;
            ImageCommand3IsEnabled.IsEnabled = false;
        }

        private void StackLayoutCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand4IsEnabled.IsEnabled = false;
            ImageCommand4IsEnabled.IsEnabled = false;
        }

        /// <summary>
        /// This handler reads neither sender nor e, which is why OnAppearing can call it with the
        /// page and EventArgs.Empty. It re-enables every control whichever one was tapped.
        /// </summary>
        private void ClosePopupSocial_Tapped(object sender, EventArgs e)
        {
            ImageCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;
            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        /// <summary>
        /// This is the same list of thirteen as ClosePopupSocial_Tapped and the constructor. A
        /// control added to only one of the three lists would stay disabled after this popup
        /// closes.
        /// </summary>
        private void ChiudiPopupPremioNonConsegnato_Tapped(object sender, EventArgs e)
        {
            ImageCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;
            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        /// <summary>
        /// Like ImageNuovaPrenotazioneIsEnabled, each box view locks only itself, and it is
        /// re-enabled only by the full reset.
        /// </summary>
        private void BoxViewCmd1_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd1.IsEnabled = false;
        }

        private void BoxViewCmd2_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd2.IsEnabled = false;
        }

        private void BoxViewCmd3_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd3.IsEnabled = false;
        }

        private void BoxViewCmd4_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd4.IsEnabled = false;
        }
    }
}
