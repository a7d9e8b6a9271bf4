// Stand-in for Prism.Forms' {prism:NavigateTo} and {prism:GoBack}: commands that navigate with the navigation
// service of the page holding the element they are set on (the page is looked up when the command runs).
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : BindableObject, IMarkupExtension<ICommand>, ICommand
    {
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(NavigateToExtension));

        Element _target;

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            _target = XamlNavigation.TargetOf(serviceProvider);
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        /// <summary>
        /// Always true here, and CanExecuteChanged never fires; Prism's navigation extensions
        /// report false while a navigation is under way, so a second tap waits.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// The command parameter is ignored here, whereas Prism passes it on to NavigateAsync as
        /// navigation parameters.
        /// </summary>
        public async void Execute(object parameter)
        {
            var navigationService = XamlNavigation.ServiceOf(_target, "NavigateTo " + Name);
            if (navigationService != null)
                await navigationService.NavigateAsync(Name);
        }
    }

    public class GoBackExtension : IMarkupExtension<ICommand>, ICommand
    {
        Element _target;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            _target = XamlNavigation.TargetOf(serviceProvider);
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            var navigationService = XamlNavigation.ServiceOf(_target, "GoBack");
            if (navigationService != null)
                await navigationService.GoBackAsync();
        }
    }

    static class XamlNavigation
    {
        public static Element TargetOf(IServiceProvider serviceProvider) =>
            (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as Element;

        // The navigation service of the page that holds target, or null (and a printed line) when there is none.
        public static INavigationService ServiceOf(Element target, string what)
        {
            var element = target;
            while (element != null && !(element is Page))
                element = element.Parent;
            var app = PrismApplicationBase.Current;
            if (element is Page page && app != null)
                return app.NavigationServiceFor(page);
            PageNavigationService.Fail(what, "the command is not on a page");
            return null;
        }
    }
}
