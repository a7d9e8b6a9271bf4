using ObneLin.ViewModels;
using Plugin.DeviceOrientation;
using System;
using TheChat.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class ElencoAbbonamenti : ContentPage
    {

        public ElencoAbbonamenti()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoAbbonamentiViewModel).GoBack();
            // Returning true suppresses the default back navigation, so only the view model's
            // GoBack navigates.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dropping the view model reference lets it be reclaimed once the page is left.
            BindingContext = null;
            GC.Collect();
        }
    }
}
