using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    /// <summary>
    /// The booking step where the customer picks a day: the days PrenotaDataViewModel lists, the
    /// suggested one starred, and the last bookable day below.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaData : ContentPage
    {
        public PrenotaData()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaDataViewModel).GoBack();
            // The view model chooses the page to return to.
            return true;
        }
    }
}
