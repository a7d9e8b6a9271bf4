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
            return await ChiamaFunzione("VerificaEmail", new Dictionary<string, string> { { "email", email } }) == "OK";
        }

        /// <summary>
        /// The salons this app shows, as the saved account sees them (Registrato and ID_Cliente
        /// when it is already their customer): in an app tied to one salon, that salon only.
        /// Empty when the call fails.
        /// </summary>
        public static async Task<List<BarbiereInRicercaDaCliente>> LeggiElencoBarbieri()
        {
            string risultato = await ChiamaFunzione("ElencoBarbieri", new Dictionary<string, string>
            {
                { "id_clienteneutro", App.ID_ClienteNeutro.ToString() },
                { "id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString() }
            });
            return risultato?.StartsWith("[") == true ? JsonConvert.DeserializeObject<List<BarbiereInRicercaDaCliente>>(risultato) : new List<BarbiereInRicercaDaCliente>();
        }
    }
}
