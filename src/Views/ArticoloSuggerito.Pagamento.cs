/*
 * Builds the view for one payment item in the suggested-article page by creating a grid in code
 * and wiring its parts to the item through bindings. A tap on the grid runs a command found on the
 * page's view model and passes the item as the parameter. Static colours and the font are looked
 * up by key, first in the stored parent values and then in the application's resources.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace ObneLin.Views
{
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\ecommerce\\ArticoloSuggerito.xaml")]
    public partial class ArticoloSuggerito : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class PagamentoMerceTemplate
        {
            /// <summary>
            /// Lays out three columns and two rows: the item text sits in the middle column's lower
            /// row. A dot sits above it, and a bar spans both rows on each side.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The Auto columns take their width from the bars, and the Star column and row
                // take what is left of the 120-unit width. HeightRequest is 0, so the height comes
                // from the surrounding layout.
                var grid = new Grid
                {
                    RowSpacing = 0d,
                    ColumnSpacing = 0d,
                    WidthRequest = 120d,
                    HeightRequest = 0d,
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var tap = new TapGestureRecognizer();
                // The item is this template's binding context, so the command is taken from the
                // nearest ancestor whose binding context is an ArticoloSuggeritoViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPagamentoMerceCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticoloSuggeritoViewModel))));
                // The path "." passes the whole item to the command, not one of its properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // A corner radius of 2.5, half of the 5-unit size, makes the view a round dot.
                var sfera = new PancakeView
                {
                    WidthRequest = 5d,
                    HeightRequest = 5d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5)
                };
                // No row is set, so the dot goes in row 0, above the text.
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
                grid.Children.Add(sfera);

                var stanghettaSinistra = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0d, 2d, 0d, 2d)
                };
                // Column is not set, so this bar sits in column 0 and spans both rows.
                Grid.SetRowSpan(stanghettaSinistra, 2);
                stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                stanghettaSinistra.Color = (Color)FindResource("ColoreStanghetta");
                grid.Children.Add(stanghettaSinistra);

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                descrizione.FontFamily = FindResource("HelveticaNeue") as string;
                descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
                descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                grid.Children.Add(descrizione);

                var stanghettaDestra = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0d, 2d, 0d, 2d)
                };
                Grid.SetRowSpan(stanghettaDestra, 2);
                Grid.SetColumn(stanghettaDestra, 2);
                stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                stanghettaDestra.Color = (Color)FindResource("ColoreStanghetta");
                grid.Children.Add(stanghettaDestra);

                return grid;
            }

            /// <summary>
            /// Returns the first value stored under the key, or null if neither the parent values
            /// nor the application hold it.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries that are not VisualElements are skipped. The order of the parent
                        // values decides which value wins when the key appears more than once.
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
