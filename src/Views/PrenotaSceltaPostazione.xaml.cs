/*
 * Page that hands the hardware back button to its bound view model's GoBack instead of the default
 * navigation.
 */
namespace ObneLin.Views
{
    using ObneLin.ViewModels;
    using Prism.Mvvm;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaSceltaPostazione : ContentPage
    {
        public PrenotaSceltaPostazione()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaSceltaPostazioneViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop the
            // page itself.
            return true;
        }
    }
}
