/*
 * Page that loads its XAML layout and hands the hardware back button to its view model's GoBack
 * instead of default navigation.
 */
using ObneLin.ViewModels;
using System.ComponentModel.Design;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class DettaglioPrestazione : ContentPage
    {
        public DettaglioPrestazione()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as DettaglioPrestazioneViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop the
            // page.
            return true;
        }
    }
}
