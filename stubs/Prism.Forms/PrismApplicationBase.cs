// Stand-in for Prism.Forms' application: builds the container, registers the pages by name, runs OnInitialized, and
// gives pages popped by someone else (the hardware back button) the same lifecycle as GoBackAsync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
    }

    public abstract class PrismApplicationBase : Application
    {
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        readonly HashSet<Page> _ownPops = new HashSet<Page>();

        // As in Prism, OnInitialized runs here, before the body of the derived constructor.
        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            RegisterInstance(typeof(IPageDialogService), new PageDialogService(this));
            RegisterInstance(typeof(IDialogService), new DialogService());
            RegisterTypes(new ContainerRegistry(_pages));
            NavigationService = new PageNavigationService(this, null);
            ModalPopped += OnModalPopped;
            OnInitialized();
        }

        public new static PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        // The container, supplied by the Unity application.
        protected abstract void RegisterInstance(Type type, object instance);

        // Resolves a type; navigationService, when given, is what the type gets for INavigationService.
        protected abstract object Resolve(Type type, INavigationService navigationService);

        internal IReadOnlyList<Page> ModalPages => MainPage?.Navigation.ModalStack ?? (IReadOnlyList<Page>)Array.Empty<Page>();

        internal Page TopPage => ModalPages.Count > 0 ? ModalPages[ModalPages.Count - 1] : MainPage;

        internal bool IsShown(Page page) => page == MainPage || ModalPages.Contains(page);

        internal bool IsRegistered(string name) => _pages.ContainsKey(name);

        // As in Prism, a navigated page gets its view model unless it turned autowiring off.
        internal Page CreatePage(string name)
        {
            var page = (Page)Resolve(_pages[name], null);
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        internal object ResolveViewModel(Type viewModelType, Page page) =>
            Resolve(viewModelType, NavigationServiceFor(page));

        internal INavigationService NavigationServiceFor(Page page) => new PageNavigationService(this, page);

        // Pops the top modal page without the lifecycle of a pop made by someone else.
        internal async Task PopModalAsync(bool animated)
        {
            var top = TopPage;
            _ownPops.Add(top);
            try
            {
                await MainPage.Navigation.PopModalAsync(animated);
            }
            finally
            {
                _ownPops.Remove(top);
            }
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (_ownPops.Contains(e.Modal))
                return;
            try
            {
                var parameters = new NavigationParameters();
                PageNavigationService.NavigatedFrom(e.Modal, parameters);
                PageNavigationService.NavigatedTo(TopPage, parameters);
            }
            catch (Exception ex)
            {
                PageNavigationService.Report("back button", ex);
            }
        }
    }

    sealed class ContainerRegistry : IContainerRegistry
    {
        readonly Dictionary<string, Type> _pages;

        public ContainerRegistry(Dictionary<string, Type> pages)
        {
            _pages = pages;
        }

        public IContainerRegistry RegisterForNavigation(Type view, string name)
        {
            _pages[name] = view;
            return this;
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterForNavigation(Type view, string name);
    }
}
