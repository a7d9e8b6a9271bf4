/*
 * Xamarin.Forms page that sends the hardware back button to its bound view model's GoBack instead
 * of the default back navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SituazionePremi : ContentPage
    {
        public SituazionePremi()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SituazionePremiViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop this
            // page.
            return true;
        }
    }
}
