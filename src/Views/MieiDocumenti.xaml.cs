using ObneLin.ViewModels;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MieiDocumenti : ContentPage
    {
		/// <summary>
		/// Prism's ViewModelLocator sets the view model from XAML, so this page holds no logic.
		/// </summary>
		public MieiDocumenti()
		{
			InitializeComponent ();
		}
    }
}
