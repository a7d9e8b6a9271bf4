using ObneLin.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePrenotazioni
    {
        public GestionePrenotazioni()
        {
            InitializeComponent();
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = true;
        }

        private void NuovaPrenotazioneDaGestionePrenotazioni_Tapped(object sender, EventArgs e)
        {
            // Blocks repeat taps; only a new page instance re-enables it.
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = false;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as GestionePrenotazioniViewModel).GoBack();

            // True stops the default back navigation, so only GoBack navigates.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Drops the page's reference to the view model.
            this.BindingContext = null;

            GC.Collect();
        }
    }
}
