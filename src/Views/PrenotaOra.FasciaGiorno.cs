/*
 * Builds the shared item template for one day slot. Each cell is a 3×2 grid: a small round dot at
 * the top centre, a centred description below it, and thin white vertical separators at both edges
 * spanning both rows. Colours, text and separator opacity bind to the item's own properties.
 * Tapping a cell runs the page view model's FasciaGiornoCommand with the tapped item as its
 * parameter.
 */
using FFImageLoading;
using ObneLin;
using ObneLin.Models;
using ObneLin.ViewModels;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaOra : ContentPage
    {  
        /// <summary>
        /// The template object is shared by every page instance, but the delegate runs once per
        /// realized item, so each cell gets its own grid.
        /// </summary>
        private static readonly DataTemplate FasciaGiornoTemplate = new DataTemplate(CreaFasciaGiorno);

        private static object CreaFasciaGiorno()
        {
            // The Auto side columns take their width from the separators, and the Star middle
            // column takes the rest. The Auto top row is sized by the 5-unit dot, and the bottom
            // row fills the remaining height.
            var griglia = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = 100,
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

            var tocco = new TapGestureRecognizer();
            // The cell's BindingContext is the item, so the command is looked up on the nearest
            // ancestor whose BindingContext is a PrenotaOraViewModel.
            tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("FasciaGiornoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaOraViewModel))));
            // The path "." passes the whole bound item, not one of its properties.
            tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            griglia.GestureRecognizers.Add(tocco);

            var sfera = new PancakeView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, nameof(FasciaGiorno.ColoreSfera));
            griglia.Children.Add(sfera);

            // No column or row is set, so it sits in column 0 and its row span covers both rows.
            var separatoreSinistro = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            Grid.SetRowSpan(separatoreSinistro, 2);
            separatoreSinistro.SetBinding(VisualElement.OpacityProperty, nameof(FasciaGiorno.Opacity));
            griglia.Children.Add(separatoreSinistro);

            var descrizione = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            descrizione.SetBinding(Label.TextColorProperty, nameof(FasciaGiorno.ColorePeriodo));
            descrizione.SetBinding(Label.TextProperty, nameof(FasciaGiorno.descrizione));
            griglia.Children.Add(descrizione);

            var separatoreDestro = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            Grid.SetRowSpan(separatoreDestro, 2);
            Grid.SetColumn(separatoreDestro, 2);
            // Both separators bind to the same Opacity, so they always fade together.
            separatoreDestro.SetBinding(VisualElement.OpacityProperty, nameof(FasciaGiorno.Opacity));
            griglia.Children.Add(separatoreDestro);

            return griglia;
        }
    }
}
