/*
 * A page that passes back-button presses to its view model's GoBack instead of default navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        public PrenotaQuando()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaQuandoViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
    }
}
