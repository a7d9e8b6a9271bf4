// Stand-in for Prism's navigation contracts: the service a page's view model navigates with, its result, and the lifecycle interfaces.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// Prism's service can also be given a Uri in place of a name; this stub takes names only.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }
}
