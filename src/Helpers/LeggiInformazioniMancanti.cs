using System.Threading.Tasks;

namespace ObneLin.Helpers
{
    /// <summary>
    /// Reads what the pages need from the backend functions and the cache.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// The key sent as x-functions-key; the same for every function. The placeholder is
        /// replaced with the real key when the app is published.
        /// </summary>
        const string ChiaveFunzioni = "{FUNCTIONS_KEY}";

        public static Task<string> RecuperaKey(string url)
        {
            return Task.FromResult(ChiaveFunzioni);
        }
    }
}
