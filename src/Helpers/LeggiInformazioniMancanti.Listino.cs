using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the price list and a service's detail read from the backend: the groups of services,
    /// the main station, the storage access and where the photos are kept.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        #region "Listino"

        /// <summary>
        /// The salon's groups of services, ordered by NProg. The list is kept 10 minutes under
        /// "ListaGruppiPrestazioni|id" (the key Prenota empties on refresh); offline an expired
        /// copy is still used. A failed call gives null, an empty list is not kept.
        /// </summary>
        public static async Task<ObservableCollection<GruppoPrestazione>> LeggiGruppiPrestazioni(int idBarbiere)
        {
            var chiave = "ListaGruppiPrestazioni|" + idBarbiere.ToString();
            if (Barrel.Current.Exists(chiave) && (!NetworkCheck.IsInternet() || !Barrel.Current.IsExpired(chiave)))
            {
                return Barrel.Current.Get<ObservableCollection<GruppoPrestazione>>(chiave);
            }

            // Without the salon the server takes the customer's one.
            var risultato = await ChiamaFunzione("LeggiGruppiPrestazioni", new Dictionary<string, string>
            {
                { "id_barbiere", idBarbiere.ToString() },
                { "id_cliente", App.ID_Cliente.ToString() }
            });
            if (string.IsNullOrEmpty(risultato))
            {
                return null;
            }

            var lista = JsonConvert.DeserializeObject<ObservableCollection<GruppoPrestazione>>(risultato);
            if (lista != null && lista.Count > 0)
            {
                Barrel.Current.Add(chiave, lista, TimeSpan.FromMinutes(10));
            }
            return lista;
        }

        /// <summary>
        /// The ID of the salon's main station, as text (it goes straight into a request).
        /// </summary>
        public static async Task<string> LeggiPostazionePrincipale()
        {
            return await LeggiImpostazioneBarbiere("LeggiPostazionePrincipale");
        }

        /// <summary>
        /// True when the salon keeps its photos under a folder named after its GUID.
        /// </summary>
        public static async Task<bool> LeggiBlobPerGuid()
        {
            return await LeggiImpostazioneBarbiere("LeggiBlobPerGuid") == "True";
        }

        /// <summary>
        /// Asks for the storage container's address with an access signature of the given type ("R"
        /// reads) and keeps it in App.StorageConnection. Offline or on error App.StorageConnection
        /// keeps what it had.
        /// </summary>
        public static async Task ChiediSAS(string tipoAccesso)
        {
            if (NetworkCheck.IsInternet())
            {
                var sas = await ChiamaFunzione("ChiediSAS", new Dictionary<string, string> { { "tipo", tipoAccesso } });
                if (sas != null && sas.Length > 2)
                {
                    App.StorageConnection = sas;
                }
            }
        }

        /// <summary>
        /// A setting of the logged-in salon, as the function of that name answers it. It is kept a
        /// day under "function|salon"; offline an expired copy is still used. A failed call gives "".
        /// </summary>
        static async Task<string> LeggiImpostazioneBarbiere(string funzione)
        {
            var chiave = funzione + "|" + App.ID_Barbiere.ToString();
            if (Barrel.Current.Exists(chiave) && (!NetworkCheck.IsInternet() || !Barrel.Current.IsExpired(chiave)))
            {
                return Barrel.Current.Get<string>(chiave);
            }

            var risultato = await ChiamaFunzione(funzione, new Dictionary<string, string> { { "id", App.ID_Barbiere.ToString() } });
            if (string.IsNullOrEmpty(risultato))
            {
                return "";
            }
            Barrel.Current.Add(chiave, risultato, TimeSpan.FromDays(1));
            return risultato;
        }

        #endregion
    }
}
