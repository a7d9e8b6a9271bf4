/*
 * Builds, in code, a page for editing a goods recipient's name, address, town, postcode and
 * province, choosing a payment option from a horizontal list, and saving. Every field, list and
 * command binds by path to a view model that the Prism locator attaches, so the page holds no
 * state of its own. Styles, colors and fonts come from the application resources through small
 * helpers that each build one kind of control. A waiting animation spans all three grid rows while
 * IsWaiting is true.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.CustomControls;
using ObneLin.Helpers;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();


            // Keeps the content inside the iOS safe area.
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            // Prism picks and assigns the BindingContext by naming convention.
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);

            SetValue(NavigationPage.HasNavigationBarProperty, false);
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DateTimeOffsetToDateString", new DateTimeOffsetToDateStringConverter() }
            };
            BackgroundColor = Resource<Color>("Nero");

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            mainGrid.GestureRecognizers.Add(swipe);

            // Header: back button, title and info icon
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };

            var backArea = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            backArea.Behaviors.Add(TappedBehavior("BackCommand"));
            var backImage = new SvgCachedImage
            {
                Style = Resource<Style>("Back"),
                Source = SvgSource("resource://ObneLin.Resources.back.svg")
            };
            backArea.Children.Add(backImage);
            header.Children.Add(backArea);

            var title = new Label { Style = Resource<Style>("Titolo") };
            Grid.SetColumn(title, 1);
            title.SetBinding(Label.TextProperty, Translate("DestinatarioMerce"));
            header.Children.Add(title);

            var info = new SvgCachedImage
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgSource("resource://ObneLin.Resources.info2.svg")
            };
            Grid.SetColumn(info, 2);
            info.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleConferma", converter: new NotBooleanConverter()));
            info.Behaviors.Add(TappedBehavior("AboutCommand"));
            header.Children.Add(info);
            mainGrid.Children.Add(header);

            // Form
            var formScroll = new ScrollView
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(formScroll, 1);

            var formStack = new StackLayout
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start
            };

            var hint = new Label
            {
                Style = Resource<Style>("StandarLabel"),
                Margin = new Thickness(5, 10, 5, 5),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Resource<Color>("Giallo")
            };
            hint.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleConferma");
            hint.SetBinding(Label.TextProperty, Translate("CampiVuoitiSeDestinatarioCorrispondeAOrdinante"));
            formStack.Children.Add(hint);

            var fields = new Grid
            {
                Margin = new Thickness(5, 10, 5, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            fields.Children.Add(FieldLabel("Destinatario", 0));
            var nameBorder = FieldBorder(FieldEntry("Destinatario", 50));
            Grid.SetColumn(nameBorder, 1);
            fields.Children.Add(nameBorder);

            fields.Children.Add(FieldLabel("Indirizzo", 1));
            var addressBorder = FieldBorder(FieldEntry("DestinatarioIndirizzo", 25));
            Grid.SetRow(addressBorder, 1);
            Grid.SetColumn(addressBorder, 1);
            fields.Children.Add(addressBorder);

            fields.Children.Add(FieldLabel("Comune", 2));
            var townEntry = FieldEntry("DestinatarioComune", 20);
            townEntry.Behaviors.Add(new NoNumbers());
            var townBorder = FieldBorder(townEntry);
            Grid.SetRow(townBorder, 2);
            Grid.SetColumn(townBorder, 1);
            fields.Children.Add(townBorder);

            fields.Children.Add(FieldLabel("CAPEProvincia", 3));
            var postcodeProvince = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(postcodeProvince, 3);
            Grid.SetColumn(postcodeProvince, 1);

            var postcodeEntry = FieldEntry("DestinatarioCAP", 5);
            postcodeEntry.Keyboard = Keyboard.Numeric;
            postcodeEntry.Behaviors.Add(new PlainNumericEntryBehavior());
            postcodeProvince.Children.Add(FieldBorder(postcodeEntry));

            var provinceBorder = FieldBorder(FieldEntry("DestinatarioProvincia", 2));
            Grid.SetColumn(provinceBorder, 1);
            postcodeProvince.Children.Add(provinceBorder);

            fields.Children.Add(postcodeProvince);
            formStack.Children.Add(fields);

            // Payment options
            var paymentScroll = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(10, 15, 10, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var paymentStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            paymentStack.SetBinding(BindableLayout.ItemsSourceProperty, "ListaPagamentoMerce");
            BindableLayout.SetItemTemplate(paymentStack, new DataTemplate(LoadPagamentoMerceTemplate));
            paymentScroll.Content = paymentStack;
            formStack.Children.Add(paymentScroll);

            // Save button
            var saveBorder = new SfBorder
            {
                Style = Resource<Style>("FrameBottoneConferma"),
                HeightRequest = 70,
                Margin = new Thickness(0, 20, 0, 30)
            };
            var saveLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Resource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Resource<Color>("Nero")
            };
            saveLabel.SetBinding(Label.TextProperty, Translate("Salva"));
            saveLabel.Behaviors.Add(TappedBehavior("SaveCommand"));
            saveBorder.Content = saveLabel;
            formStack.Children.Add(saveBorder);

            formScroll.Content = formStack;
            mainGrid.Children.Add(formScroll);

            var waiting = new AnimationView();
            Grid.SetRowSpan(waiting, 3);
            waiting.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waiting.Style = Resource<Style>("Waiting");
            waiting.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            mainGrid.Children.Add(waiting);

            var root = new Grid();
            root.Children.Add(background);
            root.Children.Add(mainGrid);
            Content = root;
        }

        private static T Resource<T>(string key)
        {
            // Throws if the key is missing or holds a value of another type.
            return (T)Application.Current.Resources[key];
        }

        private static ImageSource SvgSource(string uri)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(uri);
        }

        private static BindingBase Translate(string text, string stringFormat = null)
        {
            var translate = new TranslateExtension { Text = text };
            if (stringFormat != null)
                translate.StringFormat = stringFormat;
            // No XAML context exists here, so the extension is asked for its binding with a null
            // service provider.
            return ((IMarkupExtension<BindingBase>)translate).ProvideValue(null);
        }

        private static ViewTappedButtonBehavior TappedBehavior(string commandPath)
        {
            var behavior = new ViewTappedButtonBehavior();
            behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
            return behavior;
        }

        private static Label FieldLabel(string text, int row)
        {
            var label = new Label
            {
                Style = Resource<Style>("StandarLabel"),
                Margin = new Thickness(0, 15, 0, 0)
            };
            Grid.SetRow(label, row);
            // The "{0}:" format appends a colon to the translated text, so "Comune" shows as its
            // translation followed by ":".
            label.SetBinding(Label.TextProperty, Translate(text, "{0}:"));
            return label;
        }

        private static EntryWithoutBorders FieldEntry(string path, int maxLength)
        {
            var entry = new EntryWithoutBorders
            {
                Style = Resource<Style>("StileEntry"),
                MaxLength = maxLength
            };
            // Entry text binds two-way by default, and MaxLength caps input, e.g. two characters
            // for the province.
            entry.SetBinding(Entry.TextProperty, path);
            return entry;
        }

        private static SfBorder FieldBorder(View content)
        {
            return new SfBorder
            {
                Style = Resource<Style>("StileBorderEntry"),
                Margin = new Thickness(0, 15, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 0.5,
                Content = content
            };
        }
    }
}
