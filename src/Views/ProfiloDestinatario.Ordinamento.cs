/*
 * Builds in code a small tappable grid: a dot centered in the middle column's top row, a
 * description label below it, and thin vertical bars down the left and right edges. The colors,
 * text and bar opacity come from bindings on the item's binding context. A tap passes that same
 * item to SelectPagamentoMerceCommand on the nearest ancestor whose binding context is a
 * ProfiloDestinatarioViewModel. Fixed colors and the font come from FindResource.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        private View CreateOrdinamentoView()
        {
            var grid = new Grid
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

            // The command is looked up on the ancestor view model rather than on the item, because
            // the item's own context is what gets passed as the parameter.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectPagamentoMerceCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfiloDestinatarioViewModel))));
            // The "." path binds the parameter to the whole binding context of the grid, not to
            // one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // A corner radius of 2.5, half of the 5×5 size, rounds the square into a circle.
            var sfera = new Xamarin.Forms.PancakeView.PancakeView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
            grid.Children.Add(sfera);

            var stanghettaSinistra = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 2, 0, 2)
            };
            // No column is set, so the bar stays in column 0 and spans both rows.
            Grid.SetRowSpan(stanghettaSinistra, 2);
            stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            // The cast throws if the resource exists but is not a Color.
            stanghettaSinistra.Color = (Color)FindResource("ColoreStanghetta");
            grid.Children.Add(stanghettaSinistra);

            var descrizione = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            descrizione.FontFamily = (string)FindResource("HelveticaNeue");
            descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
            descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
            grid.Children.Add(descrizione);

            var stanghettaDestra = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0, 2, 0, 2)
            };
            Grid.SetRowSpan(stanghettaDestra, 2);
            Grid.SetColumn(stanghettaDestra, 2);
            stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            stanghettaDestra.Color = (Color)FindResource("ColoreStanghetta");
            grid.Children.Add(stanghettaDestra);

            return grid;
        }

        private object FindResource(string key)
        {
            // Page resources are checked first, so a page-level key overrides the application one
            // of the same name; if neither has it, the indexer throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
