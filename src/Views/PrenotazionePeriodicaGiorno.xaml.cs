/*
 * Page that hands the hardware back button to its view model's GoBack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObneLin.ViewModels;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazionePeriodicaGiorno : ContentPage
    {
        public PrenotazionePeriodicaGiorno() => InitializeComponent();

        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as PrenotazionePeriodicaGiornoViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }

    }
}
