using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    // Loaded, not compiled: XamlC reads a margin only in the comma form, and the page's "0 3 0 0" is in the spaced one.
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            InitializeComponent();
        }


        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DettaglioDocumentoViewModel).GoBack();
            // Returning true suppresses the default back navigation, leaving going back to GoBack.
            return true;
        }
    }
}
