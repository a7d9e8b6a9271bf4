/*
 * XAML page that hands hardware back presses to its view model's back handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObneLin.ViewModels;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSeSiLibera : ContentPage
    {
        public PopUpSeSiLibera()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PopUpSeSiLiberaViewModel).OnNavigateBackCommandExecuted();
            // True marks the press handled, so the platform skips its own page pop.
            return true;
        }
    }
}
