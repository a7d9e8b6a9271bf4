/*
 * Routes hardware back presses to the page's bound view model.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class PrenotaOra : ContentPage
    {
        public PrenotaOra()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed() 
        {
            (BindingContext as PrenotaOraViewModel).GoBack();

            // Returning true stops the platform from popping the page itself.
            return true;
        }
    }
}
