namespace ObneLin.Helpers
{
    /// <summary>
    /// The platform's local notifications, got from DependencyService.
    /// </summary>
    public interface ILocalNotificationService
    {
    }
}
