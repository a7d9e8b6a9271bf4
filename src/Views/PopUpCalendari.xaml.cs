/*
 * Compiled XAML page that sends the hardware back button to its view model's navigate-back handler
 * instead of the default pop.
 */
using FFImageLoading.Forms;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCalendari : ContentPage
    {
        public PopUpCalendari()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PopUpCalendariViewModel).OnNavigateBackCommandExecuted();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }


    }
}
