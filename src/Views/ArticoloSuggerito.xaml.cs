/*
 * Code-behind for a compiled XAML page that sends the hardware back button to DoAnnulla on its
 * bound view model.
 */
using ObneLin.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticoloSuggerito : ContentPage
    {
        public ArticoloSuggerito()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be an ArticoloSuggeritoViewModel, or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((ArticoloSuggeritoViewModel)BindingContext).DoAnnulla();
            // Returning true marks the press as handled, so the page is not popped by default.
            return true;
        }
    }
}
