/*
 * Page that unbinds its view model while hidden, rebinds it when shown again, and sends the
 * hardware back button to the view model.
 */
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

        /// <summary>
        /// Holds the binding context between OnDisappearing and OnAppearing.
        /// </summary>
        private object savedBindingContext;

        public ElencoAbbonamenti()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restores only when no context is set, so a context assigned while the page was
            // hidden is kept.
            if (BindingContext == null && savedBindingContext != null)
                BindingContext = savedBindingContext;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoAbbonamentiViewModel).GoBack();
            // Returning true stops the default back navigation, so leaving the page goes only
            // through GoBack.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dropping the view model binding while the page is hidden; it is restored when the page appears again.
            savedBindingContext = BindingContext ?? savedBindingContext;
            BindingContext = null;
            // Forces a full garbage collection right after the binding is cleared.
            GC.Collect();
        }
    }
}
