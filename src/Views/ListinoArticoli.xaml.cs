/*
 * Page whose back-button presses are routed to its view model's GoBack.
 */
namespace ObneLin.Views
{

    public partial class ListinoArticoli : Xamarin.Forms.ContentPage
    {
        public ListinoArticoli()
        {

            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {

            (base.BindingContext as ViewModels.ListinoArticoliViewModel).GoBack();

            // Returning true suppresses the platform's default back navigation.
            return true;
        }
    }
}
