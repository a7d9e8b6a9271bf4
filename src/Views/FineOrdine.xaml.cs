/*
 * Xamarin.Forms page that hands hardware back-button presses to its view model's DoClose.
 */
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class FineOrdine : ContentPage
    {
        public FineOrdine()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            var context = BindingContext as ViewModels.FineOrdineViewModel;
            context.DoClose();
            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation.
            return true;
        }
    }
}
