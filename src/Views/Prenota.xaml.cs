/*
 * Page whose back button is routed to its PrenotaViewModel binding context instead of default
 * navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
    }
}
