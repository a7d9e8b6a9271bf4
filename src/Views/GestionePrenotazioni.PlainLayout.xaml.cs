/*
 * Builds a list page's whole layout in code and ties each control to properties and commands of
 * the page's binding context by name. The constructor runs the XAML initialization first, then
 * CostruisciLayout. IsWaiting drives both the pull-to-refresh spinner and a dimming overlay.
 * ListaVuota shows two empty-list messages together.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Essential.Interfaces;
using Prism.Ioc;
using Prism.Navigation;
using FFImageLoading.Svg.Forms;
using ObneLin.Models;

namespace ObneLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GestionePrenotazioni : ContentPage
	{
		public GestionePrenotazioni ()
		{
			InitializeComponent ();
			// Runs after InitializeComponent because the Content assignment at the end replaces
			// any content the XAML set.
			CostruisciLayout ();
		}

		private void CostruisciLayout ()
		{
			var indietro = new Button { Text = "<", HorizontalOptions = LayoutOptions.Start };
			// Binding paths are plain strings resolved against BindingContext at runtime. A
			// misspelled name throws nothing and leaves the property at its default.
			indietro.SetBinding (Button.CommandProperty, "BackCommand");

			var storico = new Label { Text = "Storico", VerticalOptions = LayoutOptions.Center };
			storico.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleStorico");

			var ordinamenti = new Picker { Title = "Ordina" };
			ordinamenti.SetBinding (Picker.ItemsSourceProperty, "ListaOrdinamenti");

			var intestazione = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { indietro, storico, ordinamenti }
			};

			var vuota = new Label { Text = "Nessuna prenotazione", HorizontalOptions = LayoutOptions.Center };
			vuota.SetBinding (VisualElement.IsVisibleProperty, "ListaVuota");

			var lista = new CollectionView ();
			lista.SetBinding (ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");

			var aggiorna = new RefreshView { Content = lista };
			// Same source as the overlay at the end, so a refresh also dims the page.
			aggiorna.SetBinding (RefreshView.IsRefreshingProperty, "IsWaiting");
			aggiorna.SetBinding (RefreshView.CommandProperty, "RefreshCommand");

			var suggerimento = new Label { Text = "Tocca + per prenotare", HorizontalOptions = LayoutOptions.Center };
			suggerimento.SetBinding (VisualElement.IsVisibleProperty, "ListaVuota");

			// End/End options float this image at the bottom-right, because it shares the outer
			// grid's single cell with the content stack.
			NuovaPrenotazioneDaGestionePrenotazioni = new SvgCachedImage
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				WidthRequest = 56,
				HeightRequest = 56
			};
			NuovaPrenotazioneDaGestionePrenotazioni.SetBinding (VisualElement.IsVisibleProperty, "IsVisiblePrenota");
			var tocco = new TapGestureRecognizer ();
			tocco.SetBinding (TapGestureRecognizer.CommandProperty, "AddCommand");
			NuovaPrenotazioneDaGestionePrenotazioni.GestureRecognizers.Add (tocco);

			var cancellaTutto = new Button { Text = "Cancella tutto" };
			cancellaTutto.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleBtnCancellaTutto");
			cancellaTutto.SetBinding (Button.CommandProperty, "CancellaTutteLePrenotazioniCommand");

			var contenuto = new StackLayout
			{
				Children = { intestazione, vuota, aggiorna, suggerimento, cancellaTutto }
			};

			var indicatore = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			indicatore.SetBinding (ActivityIndicator.IsRunningProperty, "IsWaiting");

			var attesa = new Grid
			{
				BackgroundColor = Color.FromRgba (0, 0, 0, 0.3),
				Children = { indicatore }
			};
			attesa.SetBinding (VisualElement.IsVisibleProperty, "IsWaiting");

			// With no rows or columns set, all three children sit in cell 0,0 and later ones draw
			// on top. attesa comes last so its translucent layer covers the list and the add
			// image.
			Content = new Grid
			{
				Children = { contenuto, NuovaPrenotazioneDaGestionePrenotazioni, attesa }
			};
		}
	}
}
