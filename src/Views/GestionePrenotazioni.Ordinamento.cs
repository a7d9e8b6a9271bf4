/*
 * Builds, in code, the tappable cell for one sort option on the bookings page. Each cell is a
 * 120-wide grid: a coloured dot sits above the option's text in the middle column, between thin
 * white separators in the edge columns. The dot colour, text, text colour and separator opacity
 * all bind to properties of the option item. A tap runs the page view model's selection command,
 * passing that item.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views {

    public partial class GestionePrenotazioni : ContentPage {

        private static object LoadDataTemplate() {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command is looked up on the nearest ancestor whose BindingContext is a
            // GestionePrenotazioniViewModel, because the cell's own context is the option item.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectOrdinamentoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
            // The path "." passes the whole bound item, so the command knows which option was
            // tapped.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var grid = new Grid {
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                WidthRequest = 120d,
                Margin = new Thickness(0d, 0d, 0d, 0d),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *")
            };
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            // A 5x5 view with corner radius 2.5 (half its size) draws as a circle.
            var sfera = new Xamarin.Forms.PancakeView.PancakeView {
                WidthRequest = 5d,
                HeightRequest = 5d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
            grid.Children.Add(sfera);

            var separatoreSinistro = new BoxView {
                WidthRequest = 0.3,
                Margin = new Thickness(0d, 2d, 0d, 2d),
                Color = Color.White
            };
            // With no column set it sits in column 0, and spanning both rows makes the line run
            // the full cell height.
            Grid.SetRowSpan(separatoreSinistro, 2);
            // Binds the separator's opacity to the option item's own Opacity value.
            separatoreSinistro.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            grid.Children.Add(separatoreSinistro);

            var descrizione = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Row 1 places the text under the dot, which stays in row 0.
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
            descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
            grid.Children.Add(descrizione);

            var separatoreDestro = new BoxView {
                WidthRequest = 0.6,
                Margin = new Thickness(0d, 2d, 0d, 2d),
                Color = Color.White
            };
            Grid.SetRowSpan(separatoreDestro, 2);
            Grid.SetColumn(separatoreDestro, 2);
            separatoreDestro.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            grid.Children.Add(separatoreDestro);

            return grid;
        }
    }
}
