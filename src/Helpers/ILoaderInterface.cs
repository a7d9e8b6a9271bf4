namespace ObneLin.Helpers
{
    /// <summary>
    /// The platform's loading indicator, got from DependencyService; the view models also
    /// implement it to wrap the two calls.
    /// </summary>
    public interface ILoaderInterface
    {
        void Show(string title);

        void Hide();
    }
}
