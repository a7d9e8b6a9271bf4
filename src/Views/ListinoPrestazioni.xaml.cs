/*
 * Compiled XAML page whose back button goes to its view model's GoBack instead of default
 * navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        public ListinoPrestazioni()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ListinoPrestazioniViewModel).GoBack();
            // Returning true marks the press handled, so the system doesn't also pop the page.
            return true;
        }
    }
}
