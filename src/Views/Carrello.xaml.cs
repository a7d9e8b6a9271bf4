/*
 * Code-behind for a Xamarin.Forms page that routes hardware back presses to its view model instead
 * of default navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carrello : ContentPage
    {
        public Carrello()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as CarrelloViewModel).GoBack();
            // Returning true marks the press handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
