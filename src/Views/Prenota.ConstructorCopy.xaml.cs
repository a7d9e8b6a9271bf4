/*
 * Parameterless constructor for the partial Prenota page; it only builds the page's XAML-declared
 * content.
 */
using ObneLin.Models;
using ObneLin.ViewModels;
using Newtonsoft.Json;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            // Creates the XAML elements and assigns named fields, so nothing may touch them before
            // this call.
            InitializeComponent();
        }
    }
}
