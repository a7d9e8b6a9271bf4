using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;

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

        /// <summary>
        /// Calls a backend function with its values and gives back the text of the answer, or null
        /// when the call fails. With riprova a network error or a timeout is retried as the pages
        /// do: five times, after 2, 4, 8, 16 and 32 seconds.
        /// </summary>
        internal static async Task<string> ChiamaFunzione(string funzione, Dictionary<string, string> valori, bool riprova = false)
        {
            var url = "https://functions.example/api/" + funzione;
            try
            {
                return await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                    .WaitAndRetryAsync(riprova ? 5 : 0, tentativo => TimeSpan.FromSeconds(Math.Pow(2, tentativo)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));
                            var contenuto = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var risposta = await client.PostAsync(url, contenuto);
                            risposta.EnsureSuccessStatusCode();
                            return await risposta.Content.ReadAsStringAsync();
                        }
                    });
            }
            catch (Exception)
            {
                Analytics.TrackEvent(funzione + " | KO");
                return null;
            }
        }
    }
}
