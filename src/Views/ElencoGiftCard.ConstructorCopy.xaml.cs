/*
 * Creates a content page whose layout comes from its XAML, compiled at build time.
 */
using ObneLin.Services;
using ObneLin.Helpers;
using ObneLin.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoGiftCard : ContentPage
    {
        public ElencoGiftCard ()
		{
			// Loads the XAML; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
