namespace ObneLin.Helpers
{
    /// <summary>
    /// The platform's store rating, got from DependencyService.
    /// </summary>
    public interface IRatingService
    {
        /// <summary>
        /// Asks the customer to rate the app in the store.
        /// </summary>
        void ShowRatingPrompt();
    }
}
