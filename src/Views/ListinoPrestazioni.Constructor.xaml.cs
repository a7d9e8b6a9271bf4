/*
 * Builds the ListinoPrestazioni page, a XAML-compiled ContentPage whose constructor only loads its
 * markup-defined layout.
 */
#nullable enable
using ObneLin.Extensions;
using ObneLin.Helpers;
using ObneLin.Integrations.Syncfusion;
using ObneLin.Mocks;
using ObneLin.Models;
using ObneLin.ViewModels.Base;
using Syncfusion.SfRating.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ObneLin.Helpers.ConstantiHelper;
using static ObneLin.Helpers.FontAwesomeIcons;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        public ListinoPrestazioni()
        {
            // InitializeComponent, generated from the page's XAML, creates the declared controls
            // and assigns the named fields, which stay null until this call runs.
            InitializeComponent();
        }
    }
}
