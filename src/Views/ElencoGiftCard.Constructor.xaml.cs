/*
 * Constructs a content page whose XAML markup is compiled at build time and loaded on creation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoGiftCard : ContentPage
    {
        public ElencoGiftCard()
        {
            // Builds the controls declared in the paired XAML, so run it before touching named
            // elements.
            InitializeComponent();
        }
    }
}
