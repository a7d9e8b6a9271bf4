using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    /// <summary>
    /// The COQU2 booking step: three days of free times side by side, moved left and right.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando2 : ContentPage
    {
        public PrenotaQuando2()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaQuando2ViewModel).GoBack();
            return true;
        }
    }
}
