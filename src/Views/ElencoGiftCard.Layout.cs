/*
 * Builds a page in code: a header row with a back button and a translated title, a search row, a
 * pull-to-refresh item list, an empty-list label and a waiting animation, all bound to
 * ElencoGiftCardViewModel. InitializeComponent creates every element, fills each property through
 * markup extensions whose context comes from CreateServiceProvider, and attaches children from the
 * inside out before setting the page content.
 */
namespace ObneLin.Views
{
    using global::System.CodeDom.Compiler;

    using global::System.Windows.Input;

    using global::ObneLin.Behaviors;
    using global::ObneLin.Converters;
    using global::ObneLin.CustomControls;
    using global::FFImageLoading.Forms;
    using global::FFImageLoading.Svg.Forms;
    using global::FFImageLoading.Transformations;
    using global::ObneLin.Helpers;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using global::Lottie.Forms;
    using global::Prism.Navigation.Xaml;
    using global::ObneLin.Models;
    using global::System.Collections.ObjectModel;
    using global::Prism.Mvvm;
    using global::System.ComponentModel;
    using global::Prism.Behaviors;
    using global::Prism.Commands;
    using global::ObneLin.ViewModels;
    public partial class ElencoGiftCard : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// parentValues runs from the target element out to the page, so resource lookups start at
        /// the element and climb its ancestors; the position arguments only label errors.
        /// </summary>
        private static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] parentValues, object targetProperty, global::Xamarin.Forms.Internals.INameScope nameScope, int lineNumber, int linePosition)
        {
            var serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            var valueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(parentValues, targetProperty, nameScope);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
            var namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            // Each prefix must match one used in the page markup, or type names written with that
            // prefix will not resolve.
            namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            namespaceResolver.Add("b1", "clr-namespace:ObneLin.Behaviors");
            namespaceResolver.Add("c", "clr-namespace:ObneLin.Converters");
            namespaceResolver.Add("cc", "clr-namespace:ObneLin.CustomControls");
            namespaceResolver.Add("ffSvg", "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
            namespaceResolver.Add("fftransf", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
            namespaceResolver.Add("h", "clr-namespace:ObneLin.Helpers");
            namespaceResolver.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
            namespaceResolver.Add("l", "clr-namespace:Lottie.Forms;assembly=Lottie.Forms");
            namespaceResolver.Add("models", "clr-namespace:ObneLin.Models");
            namespaceResolver.Add("prism", "http://prismlibrary.com");
            namespaceResolver.Add("vm", "clr-namespace:ObneLin.ViewModels;assembly=ObneLin");
            namespaceResolver.Add("xct", "http://xamarin.com/schemas/2020/toolkit");
            // Unprefixed CLR types are looked up in this page's assembly.
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof(global::ObneLin.Views.ElencoGiftCard).Assembly));
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(lineNumber, linePosition)));
            return serviceProvider;
        }

        /// <summary>
        /// If the resource loader or the XAML file provider supplies markup, the page is loaded
        /// from it and nothing below runs. Rows "100, 40, *" hold the header, the search bar and
        /// the list. The refresh view and the empty label share row 2, and NotBooleanConverter on
        /// ListaIsEmpty keeps only one of them visible. Likewise, LockIsVisible and its inverse
        /// show one of the two lock icons, and both run LockCommand.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled)
            {
                var _resourceLoader = new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(ElencoGiftCard).Assembly.GetName(), ResourcePath = "Views/GiftCard/ElencoGiftCard.xaml", Instance = this };
                if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(_resourceLoader))
                {
                    __InitComponentRuntime();
                    return;
                }
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(base.GetType()) != null)
            {
                __InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource2, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 18, 14);
            global::Xamarin.Forms.Xaml.DynamicResourceExtension __dynamicResource3 = new global::Xamarin.Forms.Xaml.DynamicResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__dynamicResource3, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 24, 18);
            global::Xamarin.Forms.BoxView __w4 = new global::Xamarin.Forms.BoxView();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__w4, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 24, 10);
            global::Prism.Navigation.Xaml.NavigateToExtension __nav5 = new global::Prism.Navigation.Xaml.NavigateToExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__nav5, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 28, 59);
            global::Xamarin.Forms.SwipeGestureRecognizer __swp6 = new global::Xamarin.Forms.SwipeGestureRecognizer();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__swp6, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 28, 18);
            global::Xamarin.Forms.Xaml.BindingExtension __binding7 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding7, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 35, 76);
            global::ObneLin.Behaviors.ViewTappedButtonBehavior __vtb8 = new global::ObneLin.Behaviors.ViewTappedButtonBehavior();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__vtb8, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 35, 26);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource9 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource9, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 33, 43);
            global::FFImageLoading.Svg.Forms.SvgCachedImage __svgci10 = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__svgci10, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 33, 22);
            global::Xamarin.Forms.Grid __g11 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g11, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 32, 18);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource12 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource12, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 40, 24);
            global::ObneLin.Helpers.TranslateExtension __translate13 = new global::ObneLin.Helpers.TranslateExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__translate13, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 41, 24);
            global::Xamarin.Forms.Label __w14 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__w14, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 39, 18);
            global::Xamarin.Forms.Grid __g15 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g15, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 30, 14);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource16 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource16, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 48, 45);
            global::Xamarin.Forms.Xaml.OnPlatformExtension __onPlatform17 = new global::Xamarin.Forms.Xaml.OnPlatformExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__onPlatform17, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 50, 45);
            global::ObneLin.Helpers.TranslateExtension __translate18 = new global::ObneLin.Helpers.TranslateExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__translate18, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 53, 45);
            global::Xamarin.Forms.Xaml.OnPlatformExtension __onPlatform19 = new global::Xamarin.Forms.Xaml.OnPlatformExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__onPlatform19, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 54, 45);
            global::Xamarin.Forms.Xaml.OnPlatformExtension __onPlatform20 = new global::Xamarin.Forms.Xaml.OnPlatformExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__onPlatform20, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 56, 45);
            global::Xamarin.Forms.Xaml.BindingExtension __binding21 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding21, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 58, 45);
            global::Xamarin.Forms.Xaml.BindingExtension __binding22 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding22, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 60, 79);
            global::Prism.Behaviors.EventToCommandBehavior __etc23 = new global::Prism.Behaviors.EventToCommandBehavior();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__etc23, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 60, 26);
            global::ObneLin.CustomControls.SearchBarWithoutBorders __sbwb24 = new global::ObneLin.CustomControls.SearchBarWithoutBorders();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__sbwb24, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 48, 18);
            global::Xamarin.Forms.Xaml.BindingExtension __binding25 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding25, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 65, 39);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource26 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource26, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 66, 39);
            global::FFImageLoading.Transformations.TintTransformation __tt27 = new global::FFImageLoading.Transformations.TintTransformation();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__tt27, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 70, 26);
            global::Xamarin.Forms.Xaml.BindingExtension __binding28 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding28, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 73, 76);
            global::ObneLin.Behaviors.ViewTappedButtonBehavior __vtb29 = new global::ObneLin.Behaviors.ViewTappedButtonBehavior();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__vtb29, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 73, 26);
            global::FFImageLoading.Svg.Forms.SvgCachedImage __svgci30 = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__svgci30, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 64, 18);
            global::ObneLin.Converters.NotBooleanConverter __nbc31 = new global::ObneLin.Converters.NotBooleanConverter();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__nbc31, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 77, 39);
            global::Xamarin.Forms.Xaml.BindingExtension __binding32 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding32, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 77, 39);
            global::Xamarin.Forms.Xaml.BindingExtension __binding33 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding33, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 84, 76);
            global::ObneLin.Behaviors.ViewTappedButtonBehavior __vtb34 = new global::ObneLin.Behaviors.ViewTappedButtonBehavior();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__vtb34, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 84, 26);
            global::FFImageLoading.Svg.Forms.SvgCachedImage __svgci35 = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__svgci35, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 76, 18);
            global::Xamarin.Forms.Grid __g36 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g36, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 44, 14);
            global::ObneLin.Converters.NotBooleanConverter __nbc37 = new global::ObneLin.Converters.NotBooleanConverter();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__nbc37, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 91, 26);
            global::Xamarin.Forms.Xaml.BindingExtension __binding38 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding38, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 91, 26);
            global::Xamarin.Forms.Xaml.BindingExtension __binding39 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding39, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 93, 26);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource40 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource40, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 94, 26);
            global::Xamarin.Forms.Xaml.BindingExtension __binding41 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding41, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 95, 26);
            global::Xamarin.Forms.Xaml.BindingExtension __binding42 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding42, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 97, 71);
            global::Xamarin.Forms.GridItemsLayout __g43 = new global::Xamarin.Forms.GridItemsLayout(global::Xamarin.Forms.ItemsLayoutOrientation.Vertical);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g43, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 99, 30);
            global::Xamarin.Forms.DataTemplate __dt44 = new global::Xamarin.Forms.DataTemplate();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__dt44, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 102, 30);
            global::Xamarin.Forms.CollectionView __cv45 = new global::Xamarin.Forms.CollectionView();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__cv45, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 97, 22);
            global::Xamarin.Forms.Grid __g46 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g46, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 96, 18);
            global::Xamarin.Forms.RefreshView __rv47 = new global::Xamarin.Forms.RefreshView();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rv47, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 90, 14);
            global::Xamarin.Forms.Xaml.BindingExtension __binding48 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding48, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 168, 20);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource49 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource49, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 171, 20);
            global::Xamarin.Forms.Xaml.DynamicResourceExtension __dynamicResource50 = new global::Xamarin.Forms.Xaml.DynamicResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__dynamicResource50, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 173, 20);
            global::Xamarin.Forms.Xaml.BindingExtension __binding51 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding51, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 174, 20);
            global::Xamarin.Forms.Label __w52 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__w52, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 167, 14);
            global::Xamarin.Forms.Xaml.BindingExtension __binding53 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding53, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 178, 30);
            global::Xamarin.Forms.Xaml.StaticResourceExtension __staticResource54 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__staticResource54, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 179, 30);
            global::Xamarin.Forms.Xaml.BindingExtension __binding55 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__binding55, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 180, 30);
            global::Lottie.Forms.AnimationView __av56 = new global::Lottie.Forms.AnimationView();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__av56, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 177, 14);
            global::Xamarin.Forms.Grid __g57 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g57, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 25, 10);
            global::Xamarin.Forms.Grid __g58 = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__g58, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 22, 6);
            global::ObneLin.Views.ElencoGiftCard __parentView1 = this;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__parentView1, new global::System.Uri("Views\\GiftCard\\ElencoGiftCard.xaml" + ";assembly=" + "ObneLin", global::System.UriKind.Relative), 2, 2);
            global::Xamarin.Forms.Internals.INameScope __nameScope59 = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__parentView1);
            if (__nameScope59 == null)
                __nameScope59 = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__parentView1, __nameScope59);

            __staticResource2.Key = "Nero";
            var __xdrvalue60 = __staticResource2.ProvideValue(CreateServiceProvider(new object[]{__parentView1}, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, __nameScope59, 18, 14));
            __parentView1.BackgroundColor = (global::Xamarin.Forms.Color)__xdrvalue60;
            __parentView1.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            __parentView1.SetValue(global::Prism.Mvvm.ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            __parentView1.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            __dynamicResource3.Key = "Sfumatura";
            var __xdrvalue61 = __dynamicResource3.ProvideValue(CreateServiceProvider(new object[]{__w4, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 24, 18));
            var __property1 = (global::Xamarin.Forms.Internals.IDynamicResourceHandler)__w4;
            __property1.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, ((global::Xamarin.Forms.Internals.DynamicResource)__xdrvalue61).Key);
            __g58.Children.Add(__w4);
            __g57.SetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty, new global::Xamarin.Forms.RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, 40, *"));
            __swp6.SetValue(global::Xamarin.Forms.SwipeGestureRecognizer.DirectionProperty, global::Xamarin.Forms.SwipeDirection.Right);
            __nav5.SetValue(global::Prism.Navigation.Xaml.NavigateToExtension.NameProperty, "MainPage");
            var __xdrvalue62 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::System.Windows.Input.ICommand>)__nav5).ProvideValue(CreateServiceProvider(new object[]{__swp6, __g57, __g58, __parentView1}, global::Xamarin.Forms.SwipeGestureRecognizer.CommandProperty, __nameScope59, 28, 59));
            __swp6.SetValue(global::Xamarin.Forms.SwipeGestureRecognizer.CommandProperty, __xdrvalue62);
            __g57.GestureRecognizers.Add(__swp6);
            __g15.SetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty, new global::Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 50"));
            __g11.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.EndAndExpand);
            __vtb8.SetValue(global::ObneLin.Behaviors.ViewTappedButtonBehavior.AnimationTypeProperty, global::ObneLin.Behaviors.AnimationType.Scale);
            __binding7.Path = "BackCommand";
            __binding7.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::Prism.Commands.DelegateCommand>(
                                          (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => ((global::Prism.Commands.DelegateCommand)s.BackCommand, true),
                                          null,
                                          new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                              new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "BackCommand"),
                                          }
                                      );
            var __bindBase63 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding7).ProvideValue(null);
            __vtb8.SetBinding(global::ObneLin.Behaviors.ViewTappedButtonBehavior.CommandProperty, __bindBase63);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.Behavior>)__g11.Behaviors).Add(__vtb8);
            __staticResource9.Key = "Back";
            var __xdrvalue64 = __staticResource9.ProvideValue(CreateServiceProvider(new object[]{__svgci10, __g11, __g15, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 33, 43));
            ((global::Xamarin.Forms.NavigableElement)__svgci10).Style = (global::Xamarin.Forms.Style)__xdrvalue64;
            __svgci10.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg"));
            __g11.Children.Add(__svgci10);
            __g15.Children.Add(__g11);
            __w14.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            __staticResource12.Key = "Titolo";
            var __xdrvalue65 = __staticResource12.ProvideValue(CreateServiceProvider(new object[]{__w14, __g15, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 40, 24));
            ((global::Xamarin.Forms.NavigableElement)__w14).Style = (global::Xamarin.Forms.Style)__xdrvalue65;
            __translate13.Text = "CarteRegalo";
            var __bindBase66 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__translate13).ProvideValue(CreateServiceProvider(new object[]{__w14, __g15, __g57, __g58, __parentView1}, global::Xamarin.Forms.Label.TextProperty, __nameScope59, 41, 24));
            __w14.SetBinding(global::Xamarin.Forms.Label.TextProperty, __bindBase66);
            __g15.Children.Add(__w14);
            __g57.Children.Add(__g15);
            __g36.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            __g36.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(20, 0, 20, 0));
            __g36.SetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty, new global::Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("* , Auto"));
            __staticResource16.Key = "BarraDiRicerca";
            var __xdrvalue67 = __staticResource16.ProvideValue(CreateServiceProvider(new object[]{__sbwb24, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 48, 45));
            ((global::Xamarin.Forms.NavigableElement)__sbwb24).Style = (global::Xamarin.Forms.Style)__xdrvalue67;
            __sbwb24.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 0, 10, 0));
            __onPlatform17.iOS = "Transparent";
            __onPlatform17.Android = "#b4b7b7";
            var __xdrvalue68 = __onPlatform17.ProvideValue(CreateServiceProvider(new object[]{__sbwb24, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, __nameScope59, 50, 45));
            __sbwb24.BackgroundColor = (global::Xamarin.Forms.Color)__xdrvalue68;
            __sbwb24.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "SearchBar");
            __translate18.Text = "Cerca";
            var __bindBase69 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__translate18).ProvideValue(CreateServiceProvider(new object[]{__sbwb24, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.SearchBar.PlaceholderProperty, __nameScope59, 53, 45));
            __sbwb24.SetBinding(global::Xamarin.Forms.SearchBar.PlaceholderProperty, __bindBase69);
            __onPlatform19.iOS = "#9A9C9C";
            __onPlatform19.Android = "#9A9C9C";
            var __xdrvalue70 = __onPlatform19.ProvideValue(CreateServiceProvider(new object[]{__sbwb24, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.SearchBar.PlaceholderColorProperty, __nameScope59, 54, 45));
            __sbwb24.PlaceholderColor = (global::Xamarin.Forms.Color)__xdrvalue70;
            __onPlatform20.iOS = "#9A9C9C";
            __onPlatform20.Android = "#232b2b";
            var __xdrvalue71 = __onPlatform20.ProvideValue(CreateServiceProvider(new object[]{__sbwb24, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.SearchBar.TextColorProperty, __nameScope59, 56, 45));
            __sbwb24.TextColor = (global::Xamarin.Forms.Color)__xdrvalue71;
            __binding21.Path = "TestoRicerca";
            __binding21.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.String>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.TestoRicerca, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.String value) => s.TestoRicerca = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "TestoRicerca"),
                                           }
                                       );
            var __bindBase72 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding21).ProvideValue(null);
            __sbwb24.SetBinding(global::Xamarin.Forms.SearchBar.TextProperty, __bindBase72);
            __etc23.SetValue(global::Prism.Behaviors.EventToCommandBehavior.EventNameProperty, "TextChanged");
            __etc23.SetValue(global::Prism.Behaviors.EventToCommandBehavior.EventArgsParameterPathProperty, "NewTextValue");
            __binding22.Path = "FiltroCommand";
            __binding22.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::Prism.Commands.DelegateCommand<string>>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => ((global::Prism.Commands.DelegateCommand<string>)s.FiltroCommand, true),
                                           null,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "FiltroCommand"),
                                           }
                                       );
            var __bindBase73 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding22).ProvideValue(null);
            __etc23.SetBinding(global::Prism.Behaviors.EventToCommandBehavior.CommandProperty, __bindBase73);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.Behavior>)__sbwb24.Behaviors).Add(__etc23);
            __g36.Children.Add(__sbwb24);
            __svgci30.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            __binding25.Path = "LockIsVisible";
            __binding25.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.LockIsVisible, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.LockIsVisible = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "LockIsVisible"),
                                           }
                                       );
            var __bindBase94 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding25).ProvideValue(null);
            __svgci30.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, __bindBase94);
            __staticResource26.Key = "lock";
            var __xdrvalue74 = __staticResource26.ProvideValue(CreateServiceProvider(new object[]{__svgci30, __g36, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 66, 39));
            ((global::Xamarin.Forms.NavigableElement)__svgci30).Style = (global::Xamarin.Forms.Style)__xdrvalue74;
            __svgci30.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 30.0);
            __svgci30.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 30.0);
            __tt27.EnableSolidColor = true;
            __tt27.HexColor = "#7BAE79";
            ((global::System.Collections.Generic.List<global::FFImageLoading.Work.ITransformation>)__svgci30.Transformations).Add(__tt27);
            __vtb29.SetValue(global::ObneLin.Behaviors.ViewTappedButtonBehavior.AnimationTypeProperty, global::ObneLin.Behaviors.AnimationType.Scale);
            __binding28.Path = "LockCommand";
            __binding28.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::Prism.Commands.DelegateCommand>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => ((global::Prism.Commands.DelegateCommand)s.LockCommand, true),
                                           null,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "LockCommand"),
                                           }
                                       );
            var __bindBase75 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding28).ProvideValue(null);
            __vtb29.SetBinding(global::ObneLin.Behaviors.ViewTappedButtonBehavior.CommandProperty, __bindBase75);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.Behavior>)__svgci30.Behaviors).Add(__vtb29);
            __g36.Children.Add(__svgci30);
            __svgci35.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            var __xdrvalue95 = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__nbc31).ProvideValue(CreateServiceProvider(new object[]{__binding32, __svgci35, __g36, __g57, __g58, __parentView1}, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Xamarin.Forms.Xaml.BindingExtension), "Converter"), __nameScope59, 77, 39));
            __binding32.Converter = (global::Xamarin.Forms.IValueConverter)__xdrvalue95;
            __binding32.Path = "LockIsVisible";
            __binding32.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.LockIsVisible, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.LockIsVisible = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "LockIsVisible"),
                                           }
                                       );
            var __bindBase76 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding32).ProvideValue(null);
            __svgci35.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, __bindBase76);
            __svgci35.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 30.0);
            __svgci35.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 30.0);
            __svgci35.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            __svgci35.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            __svgci35.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.lock.svg"));
            __vtb34.SetValue(global::ObneLin.Behaviors.ViewTappedButtonBehavior.AnimationTypeProperty, global::ObneLin.Behaviors.AnimationType.Scale);
            __binding33.Path = "LockCommand";
            __binding33.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::Prism.Commands.DelegateCommand>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => ((global::Prism.Commands.DelegateCommand)s.LockCommand, true),
                                           null,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "LockCommand"),
                                           }
                                       );
            var __bindBase77 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding33).ProvideValue(null);
            __vtb34.SetBinding(global::ObneLin.Behaviors.ViewTappedButtonBehavior.CommandProperty, __bindBase77);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.Behavior>)__svgci35.Behaviors).Add(__vtb34);
            __g36.Children.Add(__svgci35);
            __g57.Children.Add(__g36);
            __rv47.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            var __xdrvalue96 = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__nbc37).ProvideValue(CreateServiceProvider(new object[]{__binding38, __rv47, __g57, __g58, __parentView1}, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Xamarin.Forms.Xaml.BindingExtension), "Converter"), __nameScope59, 91, 26));
            __binding38.Converter = (global::Xamarin.Forms.IValueConverter)__xdrvalue96;
            __binding38.Path = "ListaIsEmpty";
            __binding38.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.ListaIsEmpty, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.ListaIsEmpty = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "ListaIsEmpty"),
                                           }
                                       );
            var __bindBase78 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding38).ProvideValue(null);
            __rv47.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, __bindBase78);
            __rv47.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(20, 20, 0, 0));
            __binding39.Path = "IsRefreshing";
            __binding39.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.IsRefreshing, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.IsRefreshing = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "IsRefreshing"),
                                           }
                                       );
            var __bindBase79 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding39).ProvideValue(null);
            __rv47.SetBinding(global::Xamarin.Forms.RefreshView.IsRefreshingProperty, __bindBase79);
            __staticResource40.Key = "PrimaryColor";
            var __xdrvalue80 = __staticResource40.ProvideValue(CreateServiceProvider(new object[]{__rv47, __g57, __g58, __parentView1}, global::Xamarin.Forms.RefreshView.RefreshColorProperty, __nameScope59, 94, 26));
            __rv47.RefreshColor = (global::Xamarin.Forms.Color)__xdrvalue80;
            __binding41.Path = "RefreshCommand";
            __binding41.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::Prism.Commands.DelegateCommand>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => ((global::Prism.Commands.DelegateCommand)s.RefreshCommand, true),
                                           null,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "RefreshCommand"),
                                           }
                                       );
            var __bindBase81 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding41).ProvideValue(null);
            __rv47.SetBinding(global::Xamarin.Forms.RefreshView.CommandProperty, __bindBase81);
            __cv45.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            __binding42.Path = "ListaDaVisualizzare";
            __binding42.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Collections.ObjectModel.ObservableCollection<global::ObneLin.Models.AbbonamentiGiftCardCliente>>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.ListaDaVisualizzare, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Collections.ObjectModel.ObservableCollection<global::ObneLin.Models.AbbonamentiGiftCardCliente> value) => s.ListaDaVisualizzare = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "ListaDaVisualizzare"),
                                           }
                                       );
            var __bindBase82 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding42).ProvideValue(null);
            __cv45.SetBinding(global::Xamarin.Forms.ItemsView.ItemsSourceProperty, __bindBase82);
            __cv45.SetValue(global::Xamarin.Forms.StructuredItemsView.ItemsLayoutProperty, __g43);
            var __dataTemplate83 = __dt44;
            var __dataTemplate84 = new ItemTemplateLoader();
            __dataTemplate84.parentValues = new object[]{__dt44, __cv45, __g46, __rv47, __g57, __g58, __parentView1};
            __dataTemplate84.root = __parentView1;
            ((global::Xamarin.Forms.Internals.IDataTemplate)__dataTemplate83).LoadTemplate = __dataTemplate84.LoadDataTemplate;
            __cv45.SetValue(global::Xamarin.Forms.ItemsView.ItemTemplateProperty, __dt44);
            __g46.Children.Add(__cv45);
            __rv47.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __g46);
            __g57.Children.Add(__rv47);
            __w52.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            __binding48.Path = "ListaIsEmpty";
            __binding48.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.ListaIsEmpty, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.ListaIsEmpty = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "ListaIsEmpty"),
                                           }
                                       );
            var __bindBase85 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding48).ProvideValue(null);
            __w52.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, __bindBase85);
            __w52.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            __w52.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            __staticResource49.Key = "HelveticaNeue";
            var __xdrvalue86 = __staticResource49.ProvideValue(CreateServiceProvider(new object[]{__w52, __g57, __g58, __parentView1}, global::Xamarin.Forms.Label.FontFamilyProperty, __nameScope59, 171, 20));
            __w52.FontFamily = (string)__xdrvalue86;
            var __xdrvalue88 = ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("Medium", CreateServiceProvider(new object[]{__w52, __g57, __g58, __parentView1}, global::Xamarin.Forms.Label.FontSizeProperty, __nameScope59, 172, 20));
            __w52.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, (double)__xdrvalue88);
            __dynamicResource50.Key = "PrimaryColor";
            var __xdrvalue89 = __dynamicResource50.ProvideValue(CreateServiceProvider(new object[]{__w52, __g57, __g58, __parentView1}, global::Xamarin.Forms.Label.TextColorProperty, __nameScope59, 173, 20));
            var __property4 = (global::Xamarin.Forms.Internals.IDynamicResourceHandler)__w52;
            __property4.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, ((global::Xamarin.Forms.Internals.DynamicResource)__xdrvalue89).Key);
            __binding51.Path = "TestoListaVuota";
            __binding51.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.String>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.TestoListaVuota, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.String value) => s.TestoListaVuota = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "TestoListaVuota"),
                                           }
                                       );
            var __bindBase90 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding51).ProvideValue(null);
            __w52.SetBinding(global::Xamarin.Forms.Label.TextProperty, __bindBase90);
            __g57.Children.Add(__w52);
            __av56.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 3);
            __binding53.Path = "IsWaiting";
            __binding53.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.IsWaiting, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.IsWaiting = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "IsWaiting"),
                                           }
                                       );
            var __bindBase91 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding53).ProvideValue(null);
            __av56.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, __bindBase91);
            __staticResource54.Key = "Waiting";
            var __xdrvalue92 = __staticResource54.ProvideValue(CreateServiceProvider(new object[]{__av56, __g57, __g58, __parentView1}, global::Xamarin.Forms.VisualElement.StyleProperty, __nameScope59, 179, 30));
            ((global::Xamarin.Forms.NavigableElement)__av56).Style = (global::Xamarin.Forms.Style)__xdrvalue92;
            __binding55.Path = "IsWaiting";
            __binding55.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::ObneLin.ViewModels.ElencoGiftCardViewModel, global::System.Boolean>(
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => (s.IsWaiting, true),
                                           (global::ObneLin.ViewModels.ElencoGiftCardViewModel s, global::System.Boolean value) => s.IsWaiting = value,
                                           new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>[]{
                                               new global::System.Tuple<global::System.Func<global::ObneLin.ViewModels.ElencoGiftCardViewModel, object>, string>(
            (global::ObneLin.ViewModels.ElencoGiftCardViewModel s) => s, "IsWaiting"),
                                           }
                                       );
            var __bindBase93 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding55).ProvideValue(null);
            __av56.SetBinding(global::Xamarin.Forms.VisualElement.IsEnabledProperty, __bindBase93);
            __g57.Children.Add(__av56);
            __g58.Children.Add(__g57);
            __parentView1.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __g58);
        }

        /// <summary>
        /// Loads the page from the XAML that the resource loader or XAML file provider supplies.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Parses the supplied markup into this instance instead of building the tree in code.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ObneLin.Views.ElencoGiftCard));
        }
    }
}
