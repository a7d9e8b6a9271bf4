/*
 * Builds the view for one step item: a thin colored bar above a short centered caption, both bound
 * to properties of the item the view is shown for. The item's Opacity and Colore style the bar and
 * its Descrizione fills the caption.
 */
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotazionePeriodicaConferma : ContentPage
    {
        private sealed partial class StepTemplate
        {
            /// <summary>
            /// Each call builds a new view tree, so every item gets its own controls, and the
            /// bindings resolve against whatever BindingContext the grid is given.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The Auto first row shrinks to the bar's 2-unit height, and the Star second row
                // gives the caption all remaining height within the fixed 100-unit width.
                var view = new Grid {RowSpacing = 0, ColumnSpacing = 0, WidthRequest = 100, Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0), RowDefinitions = new RowDefinitionCollection {new global::Xamarin.Forms.RowDefinition {Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Auto)}, new global::Xamarin.Forms.RowDefinition {Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star)}, }};
                var bar = new global::Xamarin.Forms.BoxView();
                bar.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                bar.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 2d);
                bar.SetBinding(global::Xamarin.Forms.VisualElement.OpacityProperty, new global::Xamarin.Forms.Binding("Opacity"));
                bar.SetBinding(global::Xamarin.Forms.BoxView.ColorProperty, new global::Xamarin.Forms.Binding("Colore"));
                view.Children.Add(bar);
                // The font and color are read from application resources by key when the view is
                // built, so a missing key throws instead of falling back.
                var view0 = new global::Xamarin.Forms.Label {Margin = new global::Xamarin.Forms.Thickness(0, 5, 0, 0), HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center, FontFamily = (string)global::Xamarin.Forms.Application.Current.Resources["HelveticaNeue"], FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Micro, typeof(global::Xamarin.Forms.Label)), LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation, MaxLines = 2, TextColor = (global::Xamarin.Forms.Color)global::Xamarin.Forms.Application.Current.Resources["Giallo"]};
                view0.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                view0.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Descrizione"));
                view.Children.Add(view0);
                return view;
            }
        }
    }
}
