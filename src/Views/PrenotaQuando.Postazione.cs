/*
 * Builds in code the view tree for one item of a data template: a three-column, two-row grid with
 * a small coloured dot, centred labels and thin vertical separators. All of these are bound to the
 * item's properties, and the grid is wrapped in a horizontal ScrollView. Tapping the grid runs
 * SelectPostazioneCommand on the nearest PrenotaQuandoViewModel ancestor context, passing the
 * item.
 */
using Xamarin.Forms;
using ObneLin.ViewModels;

namespace ObneLin.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        private sealed partial class PostazioneTemplate
        {
            /// <summary>
            /// Every call creates new controls and returns the ScrollView root as object, so no
            /// view is shared between items.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The outer Auto columns are as wide as the separators in them, and the Star
                // column takes the rest. Row 0 (Auto) holds the dot and the Star row 1 holds the
                // texts.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    WidthRequest = 100,
                    HeightRequest = 0,
                    Margin = new Thickness(0, 15, 0, 15),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star },
                    },
                };

                var tap = new TapGestureRecognizer();
                // The item is the grid's binding context, so the command must come from higher up.
                // FindAncestorBindingContext walks up the visual tree to the first binding context
                // of type PrenotaQuandoViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "SelectPostazioneCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuandoViewModel))));
                // The path "." binds the whole binding context, so the command receives the item
                // object itself.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // A 5×5 view with a corner radius of 2.5, half its side, draws as a circle.
                var sfera = new global::Xamarin.Forms.PancakeView.PancakeView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5),
                };
                // No row is set, so the dot sits in row 0 of the centre column, above the texts.
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
                grid.Children.Add(sfera);

                // Placed in column 0 by default and spanning both rows, so the line runs the full
                // height on the left.
                var separatoreSinistro = new BoxView
                {
                    WidthRequest = 0.3,
                    Opacity = 0.5,
                    Color = Color.White,
                };
                Grid.SetRowSpan(separatoreSinistro, 2);
                grid.Children.Add(separatoreSinistro);

                var testi = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0, 10, 0, 0),
                };
                // Row 1 of the centre column, below the dot.
                Grid.SetRow(testi, 1);
                Grid.SetColumn(testi, 1);

                // MaxLines 1 with tail truncation keeps a long description on a single line that
                // is cut at its end.
                var descrizione = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                };
                // A dynamic resource key, so the font follows any later change to that resource.
                descrizione.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                descrizione.SetBinding(Label.TextColorProperty, new Binding("ColoreDescrizione"));
                descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                testi.Children.Add(descrizione);

                var descrizioneGiorno = new Label
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                descrizioneGiorno.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                descrizioneGiorno.SetBinding(Label.TextColorProperty, new Binding("ColoreDescrizione"));
                descrizioneGiorno.SetBinding(Label.TextProperty, new Binding("DescrizioneGiorno"));
                testi.Children.Add(descrizioneGiorno);

                var giorno = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Shown only while IsVisibleGiorno is true, and hidden otherwise.
                giorno.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleGiorno"));
                giorno.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                giorno.SetBinding(Label.TextColorProperty, new Binding("ColoreDescrizione"));
                // The format gives the abbreviated weekday in the current culture followed by
                // day/month. For example, 5 March gives the weekday name then "05/03".
                giorno.SetBinding(Label.TextProperty, new Binding("Giorno", stringFormat: "{0:ddd dd/MM}"));
                testi.Children.Add(giorno);

                grid.Children.Add(testi);

                // Mirrors the left separator in column 2, spanning both rows.
                var separatoreDestro = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 0, 0, 0),
                    Opacity = 0.5,
                    Color = Color.White,
                };
                Grid.SetRowSpan(separatoreDestro, 2);
                Grid.SetColumn(separatoreDestro, 2);
                grid.Children.Add(separatoreDestro);

                // Horizontal scrolling with the scroll bar hidden lets the 100-wide grid scroll
                // sideways without a visible bar.
                return new ScrollView
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = grid,
                };
            }
        }
    }
}
