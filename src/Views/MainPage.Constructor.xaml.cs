/*
 * Creates the main page and loads its XAML-declared controls.
 */
using ObneLin.ViewModels;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace ObneLin.Views
{
	public partial class MainPage : ContentPage
	{

		public MainPage()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}

		
	}
}
