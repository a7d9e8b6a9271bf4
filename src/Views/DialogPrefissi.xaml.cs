/*
 * Code-behind for a page whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogPrefissi : ContentPage
    {
        public DialogPrefissi()
        {
            // Builds the controls declared in XAML, so named elements are null until this call.
            InitializeComponent();
        }
    }
}
