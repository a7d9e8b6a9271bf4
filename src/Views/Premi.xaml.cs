/*
 * A tabbed page whose constructor only builds the layout declared in its XAML.
 */
using ObneLin.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class Premi : Xamarin.Forms.TabbedPage
    {
        public Premi()
        {
            // Builds the tabs declared in XAML; named elements stay null until this call.
            InitializeComponent();
        }

    }
}
