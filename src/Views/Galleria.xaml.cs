/*
 * Loads the page layout and hands hardware back presses to the bound view model's GoBack.
 */
using ObneLin.ViewModels;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class Galleria : ContentPage
    {
        public Galleria ()
        {
            InitializeComponent();

        }
        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as GalleriaViewModel).GoBack();
            // Returning true marks the press handled, so the platform's default back navigation
            // does not also run.
            return true;
        }
    }
}
