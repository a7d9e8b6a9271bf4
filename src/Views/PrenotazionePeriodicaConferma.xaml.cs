/*
 * Xamarin.Forms page code-behind whose constructor only builds the layout declared in its XAML.
 */
using Prism.Services;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObneLin.ViewModels;
using ObneLin.Models;

namespace ObneLin.Views
{
    public partial class PrenotazionePeriodicaConferma : ContentPage
    {
        public PrenotazionePeriodicaConferma()
        {
            // Creates the XAML-declared elements; any later code touching them must follow this
            // call.
            InitializeComponent();
        }
    }
}
