/*
 * Builds the item template for the list of sort options. Each item gets a grid that draws a
 * colored dot above a centered label, between two thin vertical bars. The dot color, label text,
 * label color and bar opacity all bind to the item's own properties. A tap on the grid runs the
 * selection command of the enclosing ListinoPrestazioniViewModel and passes it the tapped item.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms;
using ObneLin.Models;
using ObneLin.Helpers;
using Acr.UserDialogs;
using System.Net.Http;
using ObneLin.Behaviors;
using ObneLin.ViewModels;
using System.Diagnostics.CodeAnalysis;
using ObneLin;

using Xamarin.Forms;
using ObneLin;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;


namespace ObneLin.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
        /// <summary>
        /// Returns a factory-based DataTemplate, so every realized item gets its own grid and its
        /// own bindings.
        /// </summary>
        private DataTemplate CreaTemplateOrdinamento()
        {
            return new DataTemplate(() =>
            {
                // The outer columns are Auto-sized for the bars and the star middle column takes
                // the rest of the 120 width. Row 0 is Auto-sized for the dot and row 1 takes the
                // remaining height for the label.
                var griglia = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 120,
                    HeightRequest = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                // The command is found by walking up to the nearest ancestor whose BindingContext
                // is the page view model, because the item's own BindingContext is the sort
                // option.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectOrdinamentoCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoPrestazioniViewModel))));
                // The "." path passes the whole bound item as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                griglia.GestureRecognizers.Add(tap);

                // A corner radius of 2.5 is half of the 5-unit side, so the box is drawn as a
                // circle.
                var sfera = new PancakeView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 2.5
                };
                // Row is left at 0, so the dot sits above the label in the middle column.
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
                griglia.Children.Add(sfera);

                // Column is left at 0, so this bar fills the left Auto column across both rows.
                var separatoreSinistro = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.Black
                };
                Grid.SetRowSpan(separatoreSinistro, 2);
                separatoreSinistro.SetBinding(VisualElement.OpacityProperty, "Opacity");
                griglia.Children.Add(separatoreSinistro);

                var etichetta = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(etichetta, 1);
                Grid.SetColumn(etichetta, 1);
                // Page resources are checked before application resources. If neither holds the
                // key, the label keeps its default font.
                if (Resources.TryGetValue("HelveticaNeue", out var font) || Application.Current.Resources.TryGetValue("HelveticaNeue", out font))
                    etichetta.FontFamily = (string)font;
                etichetta.SetBinding(Label.TextColorProperty, "ColorePeriodo");
                etichetta.SetBinding(Label.TextProperty, "Descrizione");
                griglia.Children.Add(etichetta);

                // This bar is placed in the right Auto column and spans both rows.
                var separatoreDestro = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = Color.Black
                };
                Grid.SetRowSpan(separatoreDestro, 2);
                Grid.SetColumn(separatoreDestro, 2);
                separatoreDestro.SetBinding(VisualElement.OpacityProperty, "Opacity");
                griglia.Children.Add(separatoreDestro);

                return griglia;
            });
        }
    }
}
