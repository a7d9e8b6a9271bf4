using System.Net.WebSockets;
using ObneLin.Models;
using ObneLin.ViewModels;
using Plugin.Calendars.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando : ContentPage
    {
        
    }
}
