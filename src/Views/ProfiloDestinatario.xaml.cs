/*
 * Routes the hardware back button to the bound view model's GoBack instead of the default page
 * navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ProfiloDestinatarioViewModel).GoBack();

            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
