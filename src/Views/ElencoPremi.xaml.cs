/*
 * Page that hands the hardware back button to its view model's GoBack instead of default
 * navigation.
 */
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ElencoPremi : ContentPage
    {
        public ElencoPremi()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.ElencoPremiViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
    }
}
