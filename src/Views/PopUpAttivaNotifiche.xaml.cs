/*
 * Page that turns the hardware back button into a choice to continue without notifications,
 * through its bound view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAttivaNotifiche : ContentPage
    {
        public PopUpAttivaNotifiche()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.PopUpAttivaNotificheViewModel).UsaSenzaNotifiche();

            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
