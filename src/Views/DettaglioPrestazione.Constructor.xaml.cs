/*
 * Creates a Xamarin.Forms page whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPrestazione : ContentPage
    {
        public DettaglioPrestazione()
        {
            // Builds the XAML layout; named controls are usable only afterwards.
            InitializeComponent();
        }
    }
}
