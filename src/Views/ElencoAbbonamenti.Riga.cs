/*
 * Builds in code the visual row for one subscription item: a SwipeView wraps a Grid of four
 * auto-height rows and three columns. Each label binds to a property of the item, so the row's
 * BindingContext must be that item. Tapping the grid runs a command found on the enclosing
 * ElencoAbbonamentiViewModel and passes the item to it. Row 0 holds two translated captions, row 1
 * the description and two quantities under those captions, row 2 the date, and row 3 a separator
 * line.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObneLin.ViewModels;
using ObneLin.Models;
using ObneLin.Helpers;
using Xamarin.Forms.PlatformConfiguration;
using ObneLin.Converters;

namespace ObneLin.Views
{
    public partial class ElencoAbbonamenti : ContentPage
	{
       
		/// <summary>
		/// Each call creates a fresh set of views. The SwipeView is returned as the root, typed as
		/// object.
		/// </summary>
		private object LoadDataTemplate()
        {
            {
                // The first column is star-sized and takes whatever width the two auto-sized
                // numeric columns leave. Its text therefore wraps or shrinks first on narrow
                // screens.
                Grid grid = new Grid
                {
                    ColumnSpacing = 10,
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions = {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Auto) }
                    },
                    RowDefinitions = {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) }
                    }
                };
                SwipeView swipe = new SwipeView
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(swipe, 0);
                Grid.SetRowSpan(swipe, 2);

                TapGestureRecognizer tap = new TapGestureRecognizer();
                // The row's own BindingContext is the item, so the command is looked up on the
                // nearest ancestor whose BindingContext is an ElencoAbbonamentiViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelezionaAbbonamentoDaModificareCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ElencoAbbonamentiViewModel))));
                // The "." path passes the whole bound item as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The recognizer sits on the grid, so a tap anywhere inside the row's content
                // triggers it.
                grid.GestureRecognizers.Add(tap);

                // Resources are read by key from the application dictionary. A missing key, or a
                // value of another type, makes the lookup or the cast throw while the row is being
                // built.
                Label descrizioneLabel = new Label { Margin = new Thickness(0, 0, 0, 5), VerticalTextAlignment = TextAlignment.End, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], Opacity = 0.8, TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
                descrizioneLabel.SetBinding(Label.TextProperty, new Binding("DescrizionePrestazione"));
                grid.Children.Add(descrizioneLabel, 0, 1);

                Label dataLabel = new Label { Margin = new Thickness(0, 0, 0, 5), VerticalTextAlignment = TextAlignment.Start, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
                // Only the date part of DataOra is shown, as two-digit day, two-digit month and
                // four-digit year separated by slashes.
                dataLabel.SetBinding(Label.TextProperty, new Binding("DataOra", stringFormat: "{0:dd/MM/yyyy}"));
                grid.Children.Add(dataLabel, 0, 2);

                // The named size "Micro" is turned into a numeric font size. This keeps the
                // caption smaller than the values beneath it.
                Label totaleLabel = new Label { Margin = new Thickness(0, 10, 10, 0), HorizontalTextAlignment = TextAlignment.Start, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Micro"), Opacity = 0.8, TextColor = (Color)Application.Current.Resources["PrimaryColor"] };
                // The caption comes from the result of TranslateExtension for the key "Totale",
                // requested with a null service provider, instead of a fixed string.
                totaleLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Totale" }.ProvideValue(null));
                grid.Children.Add(totaleLabel, 1, 0);

                Label quantitaLabel = new Label { Margin = new Thickness(0, 0, 10, 5), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
                quantitaLabel.SetBinding(Label.TextProperty, new Binding("Quantita"));
                // Column 1, row 1 puts the quantity directly under its "Totale" caption.
                grid.Children.Add(quantitaLabel, 1, 1);

                Label utilizzatoLabel = new Label { Margin = new Thickness(0, 10, 10, 0), HorizontalTextAlignment = TextAlignment.Start, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Micro"), Opacity = 0.8, TextColor = (Color)Application.Current.Resources["PrimaryColor"] };
                utilizzatoLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Utilizzato" }.ProvideValue(null));
                grid.Children.Add(utilizzatoLabel, 2, 0);

                Label quantitaConsumataLabel = new Label { Margin = new Thickness(0, 0, 10, 5), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontFamily = (string)Application.Current.Resources["HelveticaNeue"], TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
                quantitaConsumataLabel.SetBinding(Label.TextProperty, new Binding("QuantitaConsumata"));
                // Column 2, row 1 puts the consumed quantity directly under its "Utilizzato"
                // caption.
                grid.Children.Add(quantitaConsumataLabel, 2, 1);

                BoxView separatore = new BoxView { HeightRequest = 0.5, Color = (Color)Application.Current.Resources["PrimaryColor"] };
                // The last row is reserved for a thin line spanning all three columns, which
                // visually divides one item from the next.
                Grid.SetRow(separatore, 3);
                Grid.SetColumnSpan(separatore, 3);
                grid.Children.Add(separatore);

                swipe.Content = grid;

                return swipe;
            }
        }
	}
}
