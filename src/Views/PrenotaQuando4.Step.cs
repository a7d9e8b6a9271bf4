/*
 * Builds the data template for a row of step markers. Each item becomes a two-row grid: a thin bar
 * bound to the item's Opacity and Colore, with a centred caption bound to Descrizione below it.
 * Styling values come from TrovaRisorsa, which looks up a key in the page resources and then in
 * the application resources.
 */
using ObneLin.Models;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace ObneLin.Views
{
    public partial class PrenotaQuando4 : ContentPage
    {
        private DataTemplate CreaTemplateStep()
        {
            // The factory runs once per item, so each step gets its own grid. The bindings resolve
            // against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var linea = new BoxView
                {
                    HeightRequest = 2
                };
                Grid.SetRow(linea, 0);
                linea.SetBinding(VisualElement.OpacityProperty, "Opacity");
                linea.SetBinding(BoxView.ColorProperty, "Colore");
                grid.Children.Add(linea);

                // If the "Giallo" key is missing or its value is not a Color, the caption uses
                // Color.Default. A missing or non-string font value likewise leaves FontFamily
                // null.
                var giallo = TrovaRisorsa("Giallo");

                var descrizione = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = TrovaRisorsa("HelveticaNeue") as string,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = giallo is Color colore ? colore : Color.Default
                };
                Grid.SetRow(descrizione, 1);
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                grid.Children.Add(descrizione);

                return grid;
            });
        }

        private object TrovaRisorsa(string chiave)
        {
            // Page resources take precedence over application resources. The method returns null
            // when neither one has the key.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chiave, out valore))
                return valore;

            return null;
        }
    }
}
