/*
 * About page code-behind: builds its compiled XAML view and routes any construction exception to
 * the shared crash handler; it also wraps text as ClipboardData and opens a fixed web page.
 */
using ObneLin.Models;
using System;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class About : ContentPage
	{
		public About()
		{
            try
            {
			InitializeComponent();
            }
            catch (Exception ex)
{
                // The exception is not rethrown, so the page still gets constructed even if its
                // XAML failed to load.
                ObneLin.Services.DependencyManagers.Instance.ObnelinManager.HandleCrashes(ex);

            }
		}

		#region InterfaceI

		ClipboardData CopyToClip(string mpclip)
		{
			return new ClipboardData(mpclip);
		}

		#endregion InterfaceI

        void OpenWeb(object sender, System.EventArgs e)
        {
            // The returned task is not awaited.
            Browser.OpenAsync("https://project.example/app");
        }
	}
}
