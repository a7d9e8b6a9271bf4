/*
 * A static factory builds the item template for sorting options. Each row shows a coloured dot
 * beside a description, and both are bound to an Ordinamento item.
 */
using ObneLin.Models;
using ObneLin.Services;
using ObneLin.Services.Database;
using ObneLin.ViewModels;
using Prism.AppModel;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ObneLin.Services.Costanti.Contatti;
using static ObneLin.Services.Costanti;

namespace ObneLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticoloSuggerito : ContentPage
	{
		public ArticoloSuggerito()
		{
			InitializeComponent();
		}

		private static DataTemplate CreaTemplateOrdinamento()
		{
			// The lambda runs once per shown item, so each row gets its own BoxView and Label, and
			// their bindings resolve against that row's item.
			return new DataTemplate(() =>
			{
				var sfera = new BoxView();
				sfera.SetBinding(BoxView.ColorProperty, nameof(Ordinamento.ColoreSfera));
				// Dot and label both bind Opacity to the same property, so they fade together.
				sfera.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

				var descrizione = new Label();
				descrizione.SetBinding(Label.TextColorProperty, nameof(Ordinamento.ColorePeriodo));
				descrizione.SetBinding(Label.TextProperty, nameof(Ordinamento.Descrizione));
				descrizione.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

				return new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children = { sfera, descrizione }
				};
			});
		}
	}
}
