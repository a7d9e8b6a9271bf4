/*
 * Xamarin.Forms page code-behind that builds its XAML layout and sends the hardware back button to
 * its view model's GoBack instead of the default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObneLin.ViewModels;

namespace ObneLin.Views
{
    public partial class ListaPrenotazioniAssociateGiftCard : ContentPage
    {
        public ListaPrenotazioniAssociateGiftCard()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ListaPrenotazioniAssociateGiftCardViewModel).GoBack();
            // Returning true marks the press as handled, so the framework does not also pop the
            // page.
            return true;
        }
    }
}
