using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the pages of "my bookings" (GestionePrenotazioni, DettaglioPrenotazione,
    /// RatingPrenotazione) read about the salon and the customer.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        #region Barbiere

        /// <summary>
        /// True when the salon lets its customers see their past bookings.
        /// </summary>
        public static async Task<bool> LeggiClienteVedeStorico()
        {
            return await ChiamaFunzionePrenotazioni("LeggiBarbiereClienteVedeStorico", "id", App.ID_Barbiere.ToString()) == "True";
        }

        /// <summary>
        /// The order of the booking steps (App.OrdinePrenotazione): "", COCHQUOR, CHCOQUOR, COQU, COQU2, COQU4, COQUCHOR.
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione()
        {
            return await ChiamaFunzionePrenotazioni("LeggiOrdinePrenotazione", "id", App.ID_Barbiere.ToString());
        }

        /// <summary>
        /// True when the station is chosen on the page with the stations' photos.
        /// </summary>
        public static async Task<bool> LeggiSceltaPostazioneConFotoBarbiere()
        {
            return await ChiamaFunzionePrenotazioni("LeggiBarbiereSceltaPostazioneConFoto", "id", App.ID_Barbiere.ToString()) == "True";
        }

        /// <summary>
        /// The salon's stations, in their order.
        /// </summary>
        public static async Task<ObservableCollection<Postazione>> CreaListaPostazioni()
        {
            string risultato = await ChiamaFunzionePrenotazioni("ListaPostazioni", "id_barbiere", App.ID_Barbiere.ToString());
            if (risultato == "")
            {
                return new ObservableCollection<Postazione>();
            }
            return JsonConvert.DeserializeObject<ObservableCollection<Postazione>>(risultato);
        }

        /// <summary>
        /// Saves in Settings whether the salon asks to rate its services, and on which criteria.
        /// A failed read leaves the saved values as they were.
        /// </summary>
        public static async Task LeggiRatingBarbiere()
        {
            string risultato = await ChiamaFunzionePrenotazioni("LeggiBarbiereImpostazioni", "id", App.ID_Barbiere.ToString());
            if (risultato != "")
            {
                var impostazioni = JsonConvert.DeserializeObject<BarbiereImpostazioni>(risultato);
                Settings.RatingBarbiere = impostazioni.Rating;
                Settings.RatingBarbiereIgiene = impostazioni.RatingIgiene;
                Settings.RatingBarbiereRispettoAppuntamenti = impostazioni.RatingRispettoAppuntamenti;
                Settings.RatingBarbiereDisponibilitaCortesia = impostazioni.RatingDisponibilitaCortesia;
                Settings.RatingBarbiereAttenzioneEsigenzeCliente = impostazioni.RatingAttenzioneEsigenzeCliente;
            }
        }

        #endregion

        #region Cliente

        /// <summary>
        /// True when the customer may book (the salon has not blocked them).
        /// </summary>
        public static async Task<bool> PossoPrenotare()
        {
            return await ChiamaFunzionePrenotazioni("PossoPrenotare", "id_cliente", App.ID_Cliente.ToString()) == "True";
        }

        #endregion

        /// <summary>
        /// Calls a backend function with one field and returns its answer; "" when the call fails.
        /// </summary>
        static async Task<string> ChiamaFunzionePrenotazioni(string funzione, string campo, string valore)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functionapp.example/api/" + funzione;
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));

                    var request = new Dictionary<string, string> { { campo, valore } };
                    var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiInformazioniMancanti | " + funzione + " | KO");
                return "";
            }
        }
    }
}
