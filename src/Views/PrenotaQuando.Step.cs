/*
 * Builds in code the per-item template for a step indicator: each item is a 100-wide two-row grid
 * with a thin bar on top and a short centered caption below, both bound to a Step's properties.
 * Style values come from a resource lookup that checks the page first, then the application.
 */
using ObneLin.Models;
using ObneLin.ViewModels;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        private DataTemplate CreaStepTemplate()
        {
            // The factory runs once for each item the template is applied to, so every step gets
            // its own grid, and the bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                // Row 0 is Auto-sized, so this 2-unit bar alone sets the top row's height.
                var linea = new BoxView
                {
                    HeightRequest = 2
                };
                Grid.SetRow(linea, 0);
                linea.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
                linea.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
                grid.Children.Add(linea);

                // The "Giallo" resource must exist and be a Color, because a missing key yields
                // null and casting null to Color throws.
                var descrizione = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)TrovaRisorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = (Color)TrovaRisorsa("Giallo")
                };
                Grid.SetRow(descrizione, 1);
                descrizione.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
                grid.Children.Add(descrizione);

                return grid;
            });
        }

        private object TrovaRisorsa(string chiave)
        {
            // A page resource shadows an application resource with the same key.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chiave, out valore))
                return valore;
            return null;
        }
    }
}
