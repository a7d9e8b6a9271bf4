using Xamarin.Forms;

namespace ObneLin.Views
{
    /// <summary>
    /// View in cui il cliente valuta una prestazione appena effettuata
    /// </summary>
    public partial class RatingPrenotazione : ContentPage
    {
        public RatingPrenotazione()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.RatingPrenotazioneViewModel).GoBack();
            return true;
        }
    }
}
