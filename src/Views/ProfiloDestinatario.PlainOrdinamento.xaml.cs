/*
 * Builds the page and, through a static factory usable without a page instance, a row template
 * that shows an Ordinamento item as a coloured dot beside its description, with both elements
 * bound to the item's properties.
 */
using ObneLin.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfiloDestinatario : ContentPage
	{
		public ProfiloDestinatario()
		{
			InitializeComponent();
		}

		internal static DataTemplate CreaTemplateOrdinamento()
		{
			return new DataTemplate(() =>
			{
				// A corner radius of 6, half of the 12-unit side, makes the square a circle.
				var sfera = new BoxView
				{
					WidthRequest = 12,
					HeightRequest = 12,
					CornerRadius = 6,
					VerticalOptions = LayoutOptions.Center
				};
				sfera.SetBinding(BoxView.ColorProperty, nameof(Ordinamento.ColoreSfera));
				sfera.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

				var descrizione = new Label
				{
					VerticalOptions = LayoutOptions.Center
				};
				descrizione.SetBinding(Label.TextColorProperty, nameof(Ordinamento.ColorePeriodo));
				descrizione.SetBinding(Label.TextProperty, nameof(Ordinamento.Descrizione));
				// Both elements bind the same Opacity value, so the dot and the text fade
				// together.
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
