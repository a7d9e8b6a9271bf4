/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and hands the hardware back
 * button to its view model's GoBack method.
 */
using ObneLin.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaPrenotazioniAssociateAbbonamento : ContentPage
    {
        public ListaPrenotazioniAssociateAbbonamento()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ListaPrenotazioniAssociateAbbonamentoViewModel).GoBack();
            // Returning true marks the back press as handled, so the page is not popped by default
            // and leaving it is up to GoBack.
            return true;
        }
    }
}
