using Xamarin.Essentials;

namespace ObneLin.Helpers
{
    public static class NetworkCheck
    {
        /// <summary>
        /// True only with full internet access; a local or captive network counts as none.
        /// </summary>
        public static bool IsInternet()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
