/*
 * Unbinds the view model while the page is hidden and rebinds it when shown again, and hands the
 * hardware back button to the view model.
 */
using ObneLin.ViewModels;
using System;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ElencoGiftCard : ContentPage
    {
        /// <summary>
        /// Holds the view model between OnDisappearing and the next OnAppearing.
        /// </summary>
        private object _detachedContext;

        public ElencoGiftCard()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A context set while the page was hidden wins over the stored one.
            if (BindingContext == null && _detachedContext != null)
                BindingContext = _detachedContext;
            _detachedContext = null;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoGiftCardViewModel).GoBack();
            // Returning true stops the default back navigation.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching the view model while the page is hidden; it is reattached in OnAppearing.
            _detachedContext = BindingContext ?? _detachedContext;
            BindingContext = null;
            GC.Collect();
        }
    }
}
