/*
 * Manages the bookings page's view-model lifetime: the view model is parked in a field and cleared
 * from the binding context while the page is hidden, then rebound when it reappears, and back
 * navigation goes to the view model.
 */
using ObneLin.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePrenotazioni
    {
        /// <summary>
        /// Holds the view model while BindingContext is null between OnDisappearing and
        /// OnAppearing.
        /// </summary>
        private GestionePrenotazioniViewModel _viewModel;
        public GestionePrenotazioni()
        {
            InitializeComponent();
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = true;
        }

        private void NuovaPrenotazioneDaGestionePrenotazioni_Tapped(object sender, EventArgs e)
        {
            // Disabled on tap; here only the constructor sets it back to true.
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = false;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as GestionePrenotazioniViewModel).GoBack();

            // Returning true suppresses the platform's default back navigation, leaving it to
            // GoBack.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebinds only when nothing else has set a binding context meanwhile.
            if (BindingContext == null && _viewModel != null)
                BindingContext = _viewModel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaches the view model while the page is hidden; OnAppearing restores it.
            _viewModel = BindingContext as GestionePrenotazioniViewModel ?? _viewModel;
            this.BindingContext = null;

            // Forces a full garbage collection right after the view model is detached.
            GC.Collect();
        }
    }
}
