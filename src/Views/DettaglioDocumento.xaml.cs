using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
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
