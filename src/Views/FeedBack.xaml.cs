using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace ObneLin.Views
{
    /// <summary>
    /// View da cui vengono mandati i messaggi al produttore dell'App
    /// </summary>
    public partial class FeedBack : ContentPage
    {
		public FeedBack()
        {
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			(BindingContext as ViewModels.FeedBackViewModel).GoBack();
			// Returning true suppresses the default page pop, so only the view model's GoBack
			// navigates.
			return true;
		}
	}
}
