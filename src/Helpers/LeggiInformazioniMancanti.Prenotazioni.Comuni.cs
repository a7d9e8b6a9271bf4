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
    /// What the pages of "my bookings" share with the booking pages (issue 6 has the same members in
    /// LeggiInformazioniMancanti.Prenotazione.cs: this file goes when the two meet).
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// The salon's settings these members read.
        /// </summary>
        private sealed class ImpostazioniComuni
        {
            public string OrdinePrenotazione { get; set; }
            public bool SceltaPostazioneConFoto { get; set; }
            public bool Rating { get; set; }
            public bool RatingIgiene { get; set; }
            public bool RatingRispettoAppuntamenti { get; set; }
            public bool RatingDisponibilitaCortesia { get; set; }
            public bool RatingAttenzioneEsigenzeCliente { get; set; }
        }

        /// <summary>
        /// The order of the booking steps (App.OrdinePrenotazione): "", COCHQUOR, CHCOQUOR, COQU, COQU2, COQU4, COQUCHOR.
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione()
        {
            return (await LeggiImpostazioniComuni())?.OrdinePrenotazione ?? "";
        }

        /// <summary>
        /// True when the station is chosen on the page with the stations' photos.
        /// </summary>
        public static async Task<bool> LeggiSceltaPostazioneConFotoBarbiere()
        {
            return (await LeggiImpostazioniComuni())?.SceltaPostazioneConFoto == true;
        }

        /// <summary>
        /// Saves in Settings whether the salon asks to rate its services, and on which criteria.
        /// A failed read leaves the saved values as they were.
        /// </summary>
        public static async Task LeggiRatingBarbiere()
        {
            var impostazioni = await LeggiImpostazioniComuni();
            if (impostazioni != null)
            {
                Settings.RatingBarbiere = impostazioni.Rating;
                Settings.RatingBarbiereIgiene = impostazioni.RatingIgiene;
                Settings.RatingBarbiereRispettoAppuntamenti = impostazioni.RatingRispettoAppuntamenti;
                Settings.RatingBarbiereDisponibilitaCortesia = impostazioni.RatingDisponibilitaCortesia;
                Settings.RatingBarbiereAttenzioneEsigenzeCliente = impostazioni.RatingAttenzioneEsigenzeCliente;
            }
        }

        /// <summary>
        /// The salon's stations, in their order.
        /// </summary>
        public static async Task<ObservableCollection<Postazione>> CreaListaPostazioni()
        {
            string risultato = await ChiamaFunzioneComune("ListaPostazioni", "id_barbiere", App.ID_Barbiere.ToString());
            return risultato == "" ? new ObservableCollection<Postazione>() : JsonConvert.DeserializeObject<ObservableCollection<Postazione>>(risultato);
        }

        /// <summary>
        /// True when the customer may book (the salon has not blocked them).
        /// </summary>
        public static async Task<bool> PossoPrenotare()
        {
            return await ChiamaFunzioneComune("PossoPrenotare", "id_cliente", App.ID_Cliente.ToString()) == "True";
        }

        /// <summary>
        /// The salon's settings; null when they cannot be read.
        /// </summary>
        static async Task<ImpostazioniComuni> LeggiImpostazioniComuni()
        {
            string risultato = await ChiamaFunzioneComune("LeggiImpostazioniPrenotazione", "id", App.ID_Barbiere.ToString());
            return risultato == "" ? null : JsonConvert.DeserializeObject<ImpostazioniComuni>(risultato);
        }

        /// <summary>
        /// Calls a backend function with one field and returns its answer; "" when the call fails.
        /// </summary>
        static async Task<string> ChiamaFunzioneComune(string funzione, string campo, string valore)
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
