using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// Whether an account with this e-mail exists: the backend answers "OK" if so.
        /// </summary>
        public static async Task<bool> VerificaEmail(string email)
        {
            return await ChiamaFunzioneAccesso("VerificaEmail", new Dictionary<string, string> { { "email", email } }) == "OK";
        }

        /// <summary>
        /// The salons this app shows, as the saved account sees them (Registrato and ID_Cliente
        /// when it is already their customer): in an app tied to one salon, that salon only.
        /// Empty when the call fails.
        /// </summary>
        public static async Task<List<BarbiereInRicercaDaCliente>> LeggiElencoBarbieri()
        {
            string risultato = await ChiamaFunzioneAccesso("ElencoBarbieri", new Dictionary<string, string>
            {
                { "id_clienteneutro", App.ID_ClienteNeutro.ToString() },
                { "id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString() }
            });
            return risultato.StartsWith("[") ? JsonConvert.DeserializeObject<List<BarbiereInRicercaDaCliente>>(risultato) : new List<BarbiereInRicercaDaCliente>();
        }

        /// <summary>
        /// Calls a function of the login and registration backend with its values and returns the
        /// text of its answer, "" when the call fails.
        /// </summary>
        public static async Task<string> ChiamaFunzioneAccesso(string funzione, Dictionary<string, string> dati)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string apiUrl = "https://functions.example/api/" + funzione;
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(apiUrl));
                    var content = new StringContent(JsonConvert.SerializeObject(dati), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(apiUrl, content);
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
