/*
 * Xamarin.Forms page that only loads its XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloDati : ContentPage
    {

        public ProfiloDati()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();

        }
    }
}
