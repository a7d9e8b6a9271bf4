/*
 * Builds a theme dictionary in code from platform font names, colors and control styles. Styles
 * read earlier entries through the indexer, and the frame background is resolved through an
 * app-theme binding that gets its target property from the nested provider.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Syncfusion.XForms.Border;
using ObneLin.CustomControls;
using ObneLin.Helpers;

namespace ObneLin.ThemeResources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstetistaTheme : ResourceDictionary
    {
        /// <summary>
        /// Keys must be added before any style that reads them, since a missing key throws.
        /// </summary>
        private void InitializeComponent()
        {
            Add("TitleFontFamily", new OnPlatform<string> { Android = "Standaris-NonCommercial.ttf#Standaris-NonCommercial", iOS = "Standaris" });
            Add("BodyFontFamily", new OnPlatform<string> { Android = "Patinio-Neue.ttf#Patinio-Neue", iOS = "PatinioNeue" });
            Add("HelveticaNeue", new OnPlatform<string> { Android = "HelveticaNeueMedium.ttf#HelveticaNeue", iOS = "HelveticaNeueMedium" });
            Add("HelveticaNeueThin", new OnPlatform<string> { Android = "HelveticaNeueThin.ttf#HelveticaNeue", iOS = "HelveticaNeueMedium" });

            Add("ColoreBgPagina", Color.FromHex("#051A1F"));
            Add("ColoreStanghetta", Color.FromHex("#3D4246"));
            Add("ColoreBgNavbar", Color.FromHex("#7BAE79"));
            Add("ColoreIcone", Color.FromHex("#FFFFFF"));
            Add("ColoreTesto", Color.FromHex("#000000"));
            Add("ColoreTestiOro", Color.FromHex("#7BAE79"));
            Add("ColoreTestoNavbar", Color.FromHex("#FFFFFF"));
            Add("ColoreVM", Color.FromHex("#7BAE79"));
            Add("ColoreTestoPlaceholder", Color.FromHex("#9F9F9F"));
            Add("ColoreBarraSeparazione", Color.FromHex("#7BAE79"));
            Add("ColoreBordoFrame", Color.FromHex("#000000"));
            Add("ColoreTestoFrame", Color.FromHex("#FFFFFF"));
            Add("ColoreBgMarquee", Color.FromHex("#FFFFFF"));
            Add("ColoreTestoMarquee", Color.FromHex("#7BAE79"));
            Add("ColoreDrawerUc", Color.FromHex("#7BAE79"));
            Add("ColoreTrasparenzaDrawerUc", Color.FromHex("#FFFFFF"));
            Add("ColoreBoxArticolo", Color.FromHex("#FFFFFF"));
            Add("ColoreTestoStrikethrough", Color.FromHex("#FFFFFF"));
            Add("ColoreTestoCalendarioConferma", Color.FromHex("#000000"));
            Add("ColoreIconeConferma", Color.FromHex("#7BAE79"));
            Add("ColoreTestoConferma", Color.FromHex("#7BAE79"));
            Add("SfCircularProgressBar", Color.FromHex("#7BAE79"));
            Add("SfCircularTrackColor", Color.FromHex("#FFFFFF"));
            Add("DayHeaderTextColor", Color.FromHex("#000000"));
            Add("HeaderTextColor", Color.FromHex("#000000"));
            Add("CurrentMonthTextColor", Color.FromHex("#3D4246"));
            Add("DayHeaderBackgroundColor", Color.FromHex("#9F9F9F"));
            Add("HeaderBackgroundColor", Color.FromHex("#9F9F9F"));
            Add("CurrentMonthBackgroundColor", Color.FromHex("#F9F9F9"));
            Add("WeekEndBackgroundColor", Color.FromHex("#F9F9F9"));
            Add("WeekEndTextColor", Color.Red);
            Add("TodayTextColor", Color.FromHex("#000000"));
            Add("TodaySelectionTextColor", Color.FromHex("#000000"));
            Add("TodaySelectionBackgroundColor", Color.FromHex("#7BAE79"));
            Add("SelectedDayTextColor", Color.FromHex("#000000"));
            Add("PreviousMonthBackgroundColor", Color.FromHex("#F9F9F9"));
            Add("Nero", Color.FromHex("#000000"));
            Add("Bianco", Color.FromHex("#FFFFFF"));
            Add("Giallo", Color.FromHex("#7BAE79"));
            Add("PrimaryColor", Color.FromHex("#7BAE79"));
            Add("GrigioScuro", Color.FromHex("#051A1F"));
            Add("GrigioMedio", Color.FromHex("#2A3338"));
            Add("GrigioChiaro", Color.FromHex("#3D4246"));
            Add("GrigioChiarissimo", Color.FromHex("#BCBCBC"));
            Add("GrigioBarraRicerca", Color.FromHex("#B4B7B7"));
            Add("FrameBackgroundColor_Dark", Color.White);
            Add("FrameBackgroundColor_Light", Color.White);
            Add("PlaceHolderColor", new OnPlatform<string> { Android = "#3D4246", iOS = "#2A3338" });

            Add("SfumaturaOld", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#00FFFFFF") },
                    new Setter { Property = FFImageLoading.Forms.CachedImage.SourceProperty, Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.sfumatura.svg") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, -2, 0, 0) }
                }
            });

            Add("Sfumatura", new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.BackgroundProperty,
                        Value = new LinearGradientBrush
                        {
                            EndPoint = new Point(0, 1),
                            GradientStops =
                            {
                                new GradientStop { Offset = 0.1f, Color = Color.FromHex("#FFFFFF") },
                                new GradientStop { Offset = 1f, Color = Color.FromHex("#FFFFFF") }
                            }
                        }
                    }
                }
            });

            Add("lock", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = FFImageLoading.Forms.CachedImage.SourceProperty, Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.lock.svg") }
                }
            });

            Add("DimensioniActivityIndicator", 150d);

            Add("Plus", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 30, 30) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 45d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 45d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End }
                }
            });

            Add("BarraDiRicerca", new Style(typeof(SearchBarWithoutBorders))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d },
                    new Setter { Property = SearchBar.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = SearchBar.CancelButtonColorProperty, Value = Color.FromHex("#9B9D9D") },
                    new Setter { Property = SearchBar.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = SearchBar.PlaceholderProperty, Value = new TranslateExtension { Text = "Cerca" }.ProvideValue(null) },
                    new Setter { Property = SearchBar.PlaceholderColorProperty, Value = Color.FromHex("#9B9D9D") },
                    new Setter { Property = SearchBar.TextColorProperty, Value = Color.FromHex("#232b2b") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["GrigioBarraRicerca"] }
                }
            });

            Add("Titolo", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = this["TitleFontFamily"] },
                    new Setter { Property = Label.FontSizeProperty, Value = 35d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFFFFF") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.PaddingProperty, Value = new Thickness(5) },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextColorProperty, Value = this["PrimaryColor"] }
                }
            });

            Add("Back", new Style(typeof(SvgCachedImage))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d },
                    new Setter { Property = FFImageLoading.Forms.CachedImage.SourceProperty, Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg") }
                }
            });

            Add("MainButton", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 0) },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 1d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["Giallo"] },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) }
                }
            });

            Add("BottoneSecondario", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 0) },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.65 },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = this["GrigioMedio"] },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25) },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Button)) },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1d },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.BorderColorProperty, Value = this["Giallo"] }
                }
            });

            Add("BottoneCancella", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10, 10, 10, 10) },
                    new Setter { Property = Button.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.65 },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(25) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) }
                }
            });

            var frameBackground = new AppThemeBindingExtension
            {
                Dark = this["FrameBackgroundColor_Dark"],
                Light = this["FrameBackgroundColor_Light"]
            };

            Add("FrameAroundEntry", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = ((IMarkupExtension<BindingBase>)frameBackground).ProvideValue(new DestinazioneValore(VisualElement.BackgroundColorProperty)) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5, 0, 5, 0) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 43d },
                    new Setter { Property = Layout.IsClippedToBoundsProperty, Value = true },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            });

            Add("StileBorderEntry", new Style(typeof(SfBorder))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["ColoreBordoFrame"] },
                    new Setter { Property = SfBorder.BorderWidthProperty, Value = 0.5 }
                }
            });

            Add("FrameBottoneConferma", new Style(typeof(SfBorder))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 70d },
                    new Setter { Property = SfBorder.BackgroundColorProperty, Value = this["PrimaryColor"] },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["Nero"] },
                    new Setter { Property = SfBorder.BorderColorProperty, Value = this["PrimaryColor"] },
                    new Setter { Property = SfBorder.BorderWidthProperty, Value = 0.5 }
                }
            });

            Add("StileEntry", new Style(typeof(EntryWithoutBorders))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Entry.FontFamilyProperty, Value = "HelveticaNeue" },
                    new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)) },
                    new Setter { Property = Entry.ReturnTypeProperty, Value = ReturnType.Next },
                    new Setter { Property = Entry.TextColorProperty, Value = this["Nero"] },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 5, 0) },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = this["ColoreTestoPlaceholder"] }
                }
            });

            Add("FrameProssimaPrenotazione", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 15f },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5) },
                    new Setter { Property = Layout.IsClippedToBoundsProperty, Value = true },
                    new Setter { Property = Frame.HasShadowProperty, Value = true }
                }
            });

            Add("StandarLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.FontFamilyProperty, Value = this["HelveticaNeue"] },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
                    new Setter { Property = Label.TextColorProperty, Value = this["Giallo"] }
                }
            });

            Add("Waiting", new Style(typeof(AnimationView))
            {
                Setters =
                {
                    new Setter { Property = AnimationView.AnimationProperty, Value = "waiting-forbici.json" },
                    new Setter { Property = AnimationView.AutoPlayProperty, Value = true },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 250d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 250d },
                    new Setter { Property = AnimationView.RepeatModeProperty, Value = RepeatMode.Infinite },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });
        }

        /// <summary>
        /// AppThemeBindingExtension converts Dark and Light to the type of the property it is
        /// given, so from code it needs the property it will set.
        /// </summary>
        private sealed class DestinazioneValore : IServiceProvider, IProvideValueTarget
        {
            public DestinazioneValore(BindableProperty proprieta)
            {
                TargetProperty = proprieta;
            }

            public object TargetObject => null;

            public object TargetProperty { get; }

            /// <summary>
            /// Only IProvideValueTarget requests are answered; every other service type gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
