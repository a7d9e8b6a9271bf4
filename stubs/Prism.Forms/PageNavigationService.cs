// Stand-in for Prism.Forms' page navigation service: "/X" replaces the main page, "X" opens X modally on top,
// "../X" closes the top page first, GoBackAsync closes the top page; Initialize(Async) and OnNavigatedFrom/To run
// on the pages and their view models as in Prism. A failure is printed and returned in the result, never thrown.
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    sealed class PageNavigationService : INavigationService
    {
        readonly PrismApplicationBase _app;
        readonly Page _page;

        // page is the page this service belongs to, or null for the application's own service.
        public PageNavigationService(PrismApplicationBase app, Page page)
        {
            _app = app;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) =>
            NavigateAsync(name, parameters, null, true);

        // useModalNavigation is not read: without a NavigationPage every push is modal.
        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            string what = "NavigateAsync(\"" + name + "\")";
            parameters = parameters ?? new NavigationParameters();
            string target = name ?? "";
            bool absolute = target.StartsWith("/");
            if (absolute)
                target = target.Substring(1);
            else if (!IsShown())
                return Fail(what, _page.GetType().Name + " is not shown");
            int pops = 0;
            while (target.StartsWith("../"))
            {
                pops++;
                target = target.Substring(3);
            }
            if (!_app.IsRegistered(target))
                return Fail(what, "no page is registered as \"" + target + "\"");
            if (pops > _app.ModalPages.Count)
                return Fail(what, "there are not " + pops + " pages to close");
            try
            {
                var page = _app.CreatePage(target);
                foreach (var part in Parts(page))
                {
                    (part as IInitialize)?.Initialize(parameters);
                    if (part is IInitializeAsync initializeAsync)
                        await initializeAsync.InitializeAsync(parameters);
                }

                var from = _app.TopPage;
                if (absolute || _app.MainPage == null)
                {
                    while (_app.ModalPages.Count > 0)
                        await _app.PopModalAsync(false);
                    _app.MainPage = page;
                }
                else
                {
                    for (int i = 0; i < pops; i++)
                        await _app.PopModalAsync(animated);
                    await _app.MainPage.Navigation.PushModalAsync(page, animated);
                }
                NavigatedFrom(from, parameters);
                NavigatedTo(page, parameters);
                return new NavigationResult(null);
            }
            catch (Exception ex)
            {
                return Report(what, ex);
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null, null, true);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackAsync(parameters, null, true);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            parameters = parameters ?? new NavigationParameters();
            if (!IsShown())
                return Fail("GoBackAsync()", _page.GetType().Name + " is not shown");
            if (_app.ModalPages.Count == 0 || _page == _app.MainPage)
                return Fail("GoBackAsync()", "the main page cannot be closed");
            try
            {
                var popped = _app.TopPage;
                await _app.PopModalAsync(animated);
                NavigatedFrom(popped, parameters);
                NavigatedTo(_app.TopPage, parameters);
                return new NavigationResult(null);
            }
            catch (Exception ex)
            {
                return Report("GoBackAsync()", ex);
            }
        }

        // A page's service navigates relatively only while its page is shown. As with Prism on a phone, a view model
        // that navigates during its Initialize (before its page opens) gets a failed result; so does one whose page closed.
        bool IsShown() => _page == null || _app.IsShown(_page);

        // The page and its view model, the two that hear of navigation.
        static object[] Parts(Page page)
        {
            if (page == null)
                return Array.Empty<object>();
            if (page.BindingContext == null || page.BindingContext == page)
                return new object[] { page };
            return new[] { page, page.BindingContext };
        }

        internal static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            foreach (var part in Parts(page))
                (part as INavigatedAware)?.OnNavigatedFrom(parameters);
        }

        internal static void NavigatedTo(Page page, INavigationParameters parameters)
        {
            foreach (var part in Parts(page))
                (part as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        internal static INavigationResult Fail(string what, string reason)
        {
            Console.Error.WriteLine("[navigation] " + what + " failed: " + reason);
            return new NavigationResult(new InvalidOperationException(reason));
        }

        // An exception from a page, a view model or the container: its innermost cause and where it was thrown.
        internal static INavigationResult Report(string what, Exception ex)
        {
            var cause = ex.GetBaseException();
            string message = cause.Message.Replace(Environment.NewLine, " ").Replace('\n', ' ');
            string frame = cause.StackTrace?.Split('\n')[0].Trim();
            Console.Error.WriteLine("[navigation] " + what + " failed: " + cause.GetType().Name + ": " + message +
                (string.IsNullOrEmpty(frame) ? "" : " (" + frame + ")"));
            return new NavigationResult(ex);
        }

        sealed class NavigationResult : INavigationResult
        {
            public NavigationResult(Exception exception)
            {
                Exception = exception;
            }

            public bool Success => Exception == null;

            public Exception Exception { get; }
        }
    }
}
