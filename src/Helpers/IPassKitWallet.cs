namespace ObneLin.Helpers
{
    /// <summary>
    /// The platform's wallet, got from DependencyService.
    /// </summary>
    public interface IPassKitWallet
    {
    }
}
