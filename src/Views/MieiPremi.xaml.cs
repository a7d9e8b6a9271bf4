/*
 * Xamarin.Forms page code-behind that sends the back button to the bound view model's GoBack
 * instead of default navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MieiPremi : ContentPage
    {
        public MieiPremi()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as MieiPremiViewModel).GoBack();
            // Returning true marks the press handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
