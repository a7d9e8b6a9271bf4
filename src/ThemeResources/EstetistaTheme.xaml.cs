/*
 * Xamarin.Forms resource dictionary whose entries come from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.ThemeResources
{
    public partial class EstetistaTheme : ResourceDictionary
    {
        public EstetistaTheme ()
        {
            // Loads the XAML-declared resources into this dictionary.
            InitializeComponent();
        }
    }
}
