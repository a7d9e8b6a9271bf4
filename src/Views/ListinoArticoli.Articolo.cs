/*
 * Builds in code the view for one article row of the price list page. It is a grid of three
 * columns (85, star, 100) and two rows (80, 20) holding a background box, a loading spinner, the
 * product image, a two-line description with a sale badge, and a price column. Displayed values
 * come from bindings against the article set as binding context, while the tap command is found on
 * the ancestor ListinoArticoliViewModel. The flag InOfferta switches the price column between the
 * normal price and an offer price shown beside the struck-through old price.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ObneLin.Converters;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class ListinoArticoli : ContentPage
    {
        /// <summary>
        /// Looks in the page's own resources first and falls back to the application's. The cast
        /// throws if the stored value is not a T, and the application indexer throws if neither
        /// dictionary holds the key.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Gives all six price labels the same font resource, a named size and a colour resource
        /// key. The caller sets the text, either by binding or as a fixed currency suffix.
        /// </summary>
        private Label CreatePriceLabel(NamedSize size, string colorKey)
        {
            return new Label
            {
                FontFamily = GetResource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                TextColor = GetResource<Color>(colorKey)
            };
        }

        /// <summary>
        /// Each call builds a new, independent view tree; only the looked-up resources are shared
        /// between calls.
        /// </summary>
        private View CreateArticoloItemView()
        {
            var root = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(85) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(80) },
                    new RowDefinition { Height = new GridLength(20) }
                }
            };

            // The item's binding context is the article, so the command is taken from the nearest
            // ancestor context of type ListinoArticoliViewModel. The parameter binding "." hands
            // that same article to SelectItemCommand.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoArticoliViewModel))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            root.GestureRecognizers.Add(tap);

            var box = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResource<Color>("ColoreBoxArticolo"),
                CornerRadius = new CornerRadius(20, 0, 0, 0)
            };
            // Children added without Grid.SetRow or Grid.SetColumn fall into row 0, column 0. The
            // box, spinner and image frame therefore overlap in the 85 by 80 first cell, drawn in
            // the order added, with the box at the back.
            root.Children.Add(box);

            var activity = new ActivityIndicator
            {
                WidthRequest = 10,
                HeightRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.FromRgb(123, 174, 121)
            };
            // The spinner runs while IsVisibleActivityIndicator is true. It is added before the
            // image frame, so it sits beneath it in the same cell.
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsVisibleActivityIndicator");
            root.Children.Add(activity);

            var image = new Image
            {
                WidthRequest = 65,
                HeightRequest = 65,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, "Immagine");

            var imageFrame = new PancakeView
            {
                WidthRequest = 65,
                HeightRequest = 65,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = image
            };
            root.Children.Add(imageFrame);

            var descriptionGrid = new Grid
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Column 1 is the star column, so the description takes whatever width is left after
            // the fixed 85 and 100 columns.
            Grid.SetColumn(descriptionGrid, 1);

            var description = new Label
            {
                FontAttributes = FontAttributes.None,
                FontFamily = GetResource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                TextColor = GetResource<Color>("ColoreTesto")
            };
            description.SetBinding(Label.TextProperty, "Descrizione");
            descriptionGrid.Children.Add(description);

            // The badge is an SVG embedded in the assembly, loaded through FFImageLoading's
            // converter. It sits in the auto-sized second row under the description and is shown
            // only while InOfferta is true.
            var saleBadge = new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                DownsampleToViewSize = true,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.onsaleyellow.svg")
            };
            Grid.SetRow(saleBadge, 1);
            saleBadge.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");
            descriptionGrid.Children.Add(saleBadge);

            root.Children.Add(descriptionGrid);

            var prices = new StackLayout
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(prices, 2);

            var normalPrice = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // This stack shows when the NotBooleanConverter result for InOfferta is true. The
            // offer and old-price stacks bind to InOfferta unconverted, so the same flag switches
            // between the two displays.
            normalPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("InOfferta", converter: new NotBooleanConverter()));

            var normalPriceValue = CreatePriceLabel(NamedSize.Medium, "Giallo");
            normalPriceValue.SetBinding(Label.TextProperty, "PrezzoVendita");
            normalPrice.Children.Add(normalPriceValue);

            var normalPriceCurrency = CreatePriceLabel(NamedSize.Medium, "Giallo");
            // The leading space separates the currency sign from the bound number in the adjacent
            // label.
            normalPriceCurrency.Text = " €";
            normalPrice.Children.Add(normalPriceCurrency);

            prices.Children.Add(normalPrice);

            var offerPrice = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            offerPrice.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");

            var offerPriceValue = CreatePriceLabel(NamedSize.Medium, "Giallo");
            // The offer price takes its text from PrezzoVenditaInOfferta, while the old price
            // below reuses PrezzoVendita.
            offerPriceValue.SetBinding(Label.TextProperty, "PrezzoVenditaInOfferta");
            offerPrice.Children.Add(offerPriceValue);

            var offerPriceCurrency = CreatePriceLabel(NamedSize.Medium, "Giallo");
            offerPriceCurrency.Text = " €";
            offerPrice.Children.Add(offerPriceCurrency);

            prices.Children.Add(offerPrice);

            var oldPrice = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            oldPrice.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");

            var oldPriceValue = CreatePriceLabel(NamedSize.Micro, "ColoreTestoStrikethrough");
            oldPriceValue.TextDecorations = TextDecorations.Strikethrough;
            // Only the old price carries a format string, giving two decimal places: 5 becomes
            // 5.00 and 1234.5 becomes 1234.50, with no digit grouping. The other price bindings
            // show the bound value's default text.
            oldPriceValue.SetBinding(Label.TextProperty, new Binding("PrezzoVendita", stringFormat: "{0:##0.00}"));
            oldPrice.Children.Add(oldPriceValue);

            var oldPriceCurrency = CreatePriceLabel(NamedSize.Micro, "ColoreTestoStrikethrough");
            oldPriceCurrency.Text = " €";
            oldPrice.Children.Add(oldPriceCurrency);

            prices.Children.Add(oldPrice);

            root.Children.Add(prices);

            // An empty grid fills the 20-high second row across all three columns and adds only
            // height below the content.
            var bottomRow = new Grid();
            Grid.SetRow(bottomRow, 1);
            Grid.SetColumnSpan(bottomRow, 3);
            root.Children.Add(bottomRow);

            return root;
        }
    }
}
