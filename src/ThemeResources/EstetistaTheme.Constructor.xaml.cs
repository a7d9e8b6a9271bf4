/*
 * A Xamarin.Forms resource dictionary filled from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.ThemeResources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstetistaTheme : ResourceDictionary
    {
        public EstetistaTheme()
        {
            // Loads the resources declared in the paired XAML into this dictionary.
            InitializeComponent();
        }
    }
}
