using ObneLin.ViewModels;
using System;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ElencoGiftCard : ContentPage
    {
        public ElencoGiftCard()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoGiftCardViewModel).GoBack();
            // Returning true suppresses the default back navigation so only the view model
            // navigates.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching the view model lets it be reclaimed.
            BindingContext = null;
            GC.Collect();
        }
    }
}
