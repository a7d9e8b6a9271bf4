/*
 * Builds the PrenotaOra page from its compiled XAML layout when constructed.
 */
using ObneLin.AppConstants;
using ObneLin.CustomCalendar;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaOra : ContentPage
    {
        public PrenotaOra()
        {
            // Run this before touching named controls, because they stay null until it returns.
            InitializeComponent();
        }
    }
}
