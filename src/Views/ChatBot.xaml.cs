/*
 * Page that routes the back button to its view model's GoBack instead of default navigation.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ChatBot : ContentPage
    {
        public ChatBot()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ChatBotViewModel).GoBack();
            // Returning true marks the press handled, suppressing the default page pop.
            return true;
        }
    }
}
