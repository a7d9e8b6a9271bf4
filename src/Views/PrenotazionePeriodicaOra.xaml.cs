/*
 * Code-behind page that hands the device back button to its view model instead of the default
 * navigation.
 */
using ObneLin.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ObneLin.Views 
{
    public partial class PrenotazionePeriodicaOra : ContentPage
    {
        public PrenotazionePeriodicaOra()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as PrenotazionePeriodicaOraViewModel;
            vm.GoBack();

            // Returning true marks the press as handled, so Xamarin.Forms skips its own page pop
            // and leaves navigation to GoBack.
            return true;
        }
    }
}
