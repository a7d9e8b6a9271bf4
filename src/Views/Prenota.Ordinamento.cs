/*
 * Builds a data template in which each bound item becomes a 120-wide grid: a small circular marker
 * sits above a centered description, with thin vertical bars on either side. All visuals bind to
 * properties of the item itself. A tap hands the item to a command found on the nearest ancestor
 * binding context of type PrenotaViewModel. The factory lambda runs once for each rendered item,
 * so no controls or recognizers are shared between items.
 */
using ObneLin;
using ObneLin.ViewModels;
using Polly;

using Prism.Navigation;
using Prism.Services;



using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class Prenota : ContentPage
    {
        private static DataTemplate CreaTemplateOrdinamento()
        {
            return new DataTemplate(() =>
            {
                // The Auto outer columns are only as wide as their bars (0.3 and 0.6), so the Star
                // column gets nearly all of the 120 width. The Auto top row is as tall as the
                // 5-high marker.
                var griglia = new Grid
                {
                    RowSpacing = 0D,
                    ColumnSpacing = 0D,
                    WidthRequest = 120D,
                    Margin = new Thickness(0D, 0D, 0D, 0D),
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

                var tap = new TapGestureRecognizer();
                // The item's own binding context is the item, so the command has to be found by
                // walking up to an ancestor whose binding context is a PrenotaViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("OrdinamentoCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
                // The "." path passes the whole item as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                griglia.GestureRecognizers.Add(tap);

                var sfera = new Xamarin.Forms.PancakeView.PancakeView
                {
                    WidthRequest = 5D,
                    HeightRequest = 5D,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
                // A radius of half the 5×5 size (2.5) makes the marker a circle. With no row set,
                // it sits in the top row of the middle column.
                sfera.CornerRadius = new CornerRadius(2.5D);
                griglia.Children.Add(sfera);

                var separatoreSinistro = new BoxView
                {
                    WidthRequest = 0.3D,
                    Margin = new Thickness(0D, 2D, 0D, 2D),
                    Color = Color.Black
                };
                // With no column set, the left bar stays in column 0. The row span runs it down
                // beside both the marker and the text.
                Grid.SetRowSpan(separatoreSinistro, 2);
                // Both bars take their opacity from the item, so it can hide or dim them.
                separatoreSinistro.SetBinding(VisualElement.OpacityProperty, "Opacity");
                griglia.Children.Add(separatoreSinistro);

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                descrizione.SetBinding(Label.TextColorProperty, "ColorePeriodo");
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                griglia.Children.Add(descrizione);

                var separatoreDestro = new BoxView
                {
                    WidthRequest = 0.6D,
                    Margin = new Thickness(0D, 2D, 0D, 2D),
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
