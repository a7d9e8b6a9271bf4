/*
 * Builds the item template for a strip of steps: each step is a thin coloured bar above a centred
 * caption, bound to a Step's Opacity, Colore and Descrizione. Font and text colour come from a
 * lookup that checks the page's resources before the application's.
 */
using ObneLin.Models;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotaOra : ContentPage
    {
        private DataTemplate CreateStepTemplate()
        {
            // The factory runs once per item, so each step gets its own Grid, bar and label.
            return new DataTemplate(() =>
            {
                Grid element = new Grid();
                element.RowSpacing = 0.0;
                element.ColumnSpacing = 0.0;
                element.WidthRequest = 100.0;
                element.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                // The Auto row keeps the bar at its 2-unit height, and the star row gives the
                // label the remaining space.
                element.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                };

                BoxView bar = new BoxView();
                Grid.SetRow(bar, 0);
                bar.HeightRequest = 2.0;
                // Binding opacity separately lets a step be dimmed while keeping its bound colour.
                bar.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
                bar.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
                element.Children.Add(bar);

                Label label = new Label();
                Grid.SetRow(label, 1);
                label.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.FontFamily = (string)FindResource("HelveticaNeue");
                label.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                // With MaxLines at 2 in a 100-wide cell, a long description ends in an ellipsis on
                // the second line.
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.MaxLines = 2;
                label.TextColor = (Color)FindResource("Giallo");
                label.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
                element.Children.Add(label);

                return element;
            });
        }

        private object FindResource(string key)
        {
            // A key present in the page's own dictionary wins over the application entry with the
            // same key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
