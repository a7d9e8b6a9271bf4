using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneDocumenti : ContentPage
    {
        public GestioneDocumenti()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (base.BindingContext as GestioneDocumentiViewModel).GoBack();
            return true;
        }
    }
}
