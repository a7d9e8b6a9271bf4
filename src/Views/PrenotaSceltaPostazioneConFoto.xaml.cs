/*
 * Content page that routes the hardware back button to its view model's GoBack instead of the
 * default back navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotaSceltaPostazioneConFoto : ContentPage
    {
        public PrenotaSceltaPostazioneConFoto()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaSceltaPostazioneConFotoViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not also pop the
            // page.
            return true;
        }
    }
}
