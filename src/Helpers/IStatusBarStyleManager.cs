namespace ObneLin.Helpers
{
    /// <summary>
    /// The platform's status bar, got from DependencyService.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        /// <summary>
        /// Makes the status bar opaque in the given colour, e.g. "#000000".
        /// </summary>
        void SetColoredStatusBar(string hex);
    }
}
