using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using ObneLin.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the booking pages read besides their own calls: the salon's booking settings, the
    /// customer's right to book and tax code, stations, groups, add-ons and the suggested article.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        #region Impostazioni del salone

        /// <summary>
        /// The salon settings read by the booking pages, as LeggiImpostazioniPrenotazione answers
        /// them; an unreadable answer leaves every value at its default (off, 0, empty).
        /// </summary>
        private sealed class ImpostazioniPrenotazione
        {
            public string OrdinePrenotazione { get; set; }
            public bool MultiSelezione { get; set; }
            public bool Aggiunte { get; set; }
            public bool Qualsiasi { get; set; }
            public bool SceltaPostazioneConFoto { get; set; }
            public bool BlobPerGuid { get; set; }
            public bool FE { get; set; }
            public bool Ecommerce { get; set; }
            public bool PayPal { get; set; }
            public string PayPalID { get; set; }
            public int TimerPrenotazione { get; set; }
            public int OrarioMin { get; set; }
            public int OrarioMax { get; set; }
            public int NMinutiFasciaOraria { get; set; }
            public int NGiorniPrenotabili { get; set; }
            public string TestoNotifica { get; set; }
            public bool Rating { get; set; }
            public bool RatingIgiene { get; set; }
            public bool RatingRispettoAppuntamenti { get; set; }
            public bool RatingDisponibilitaCortesia { get; set; }
            public bool RatingAttenzioneEsigenzeCliente { get; set; }
            public bool ClienteVedeStorico { get; set; }
        }

        private static async Task<ImpostazioniPrenotazione> LeggiImpostazioniPrenotazione(int idBarbiere)
        {
            string risposta = await ChiamaFunzione("LeggiImpostazioniPrenotazione", new Dictionary<string, string> { { "id", idBarbiere.ToString() } }, riprova: true);
            return DeserializzaPrenotazione<ImpostazioniPrenotazione>(risposta) ?? new ImpostazioniPrenotazione();
        }

        /// <summary>
        /// The order of the booking steps: "" or COCHQUOR, COQUCHOR, CHCOQUOR, COQU, COQU2, COQU4.
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).OrdinePrenotazione ?? "";
        }

        public static async Task<bool> LeggiMultiSelezione()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).MultiSelezione;
        }

        public static async Task<bool> LeggiAggiunte()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).Aggiunte;
        }

        /// <summary>
        /// Whether the station choice offers "any station".
        /// </summary>
        public static async Task<bool> LeggiQualsiasiInSceltaPostazioneBarbiere()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).Qualsiasi;
        }

        /// <summary>
        /// True when the salon lets its customers see their past bookings; false when it cannot be read.
        /// </summary>
        public static async Task<bool> LeggiClienteVedeStorico()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).ClienteVedeStorico;
        }

        public static async Task<bool> LeggiSceltaPostazioneConFotoBarbiere()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).SceltaPostazioneConFoto;
        }

        /// <summary>
        /// Whether the salon issues electronic invoices, so a booking needs the customer's tax code.
        /// </summary>
        public static async Task<bool> LeggiFEBarbiere(int idBarbiere)
        {
            return (await LeggiImpostazioniPrenotazione(idBarbiere)).FE;
        }

        /// <summary>
        /// The salon's PayPal account when it takes PayPal payments, else "".
        /// </summary>
        public static async Task<string> LeggiPayPalBusinessBarbiere()
        {
            var impostazioni = await LeggiImpostazioniPrenotazione(App.ID_Barbiere);
            return impostazioni.PayPal ? impostazioni.PayPalID ?? "" : "";
        }

        /// <summary>
        /// Seconds the customer has to pick a time and confirm; 0 = no timer.
        /// </summary>
        public static async Task<int> LeggiBarbiereTimerPrenotazione()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).TimerPrenotazione;
        }

        /// <summary>
        /// The hours the times are limited to, as "min|max" (0 = not limited).
        /// </summary>
        public static async Task<string> LeggiOrariMinMax()
        {
            var impostazioni = await LeggiImpostazioniPrenotazione(App.ID_Barbiere);
            return impostazioni.OrarioMin + "|" + impostazioni.OrarioMax;
        }

        public static async Task LeggiNMinutiFasciaOraria()
        {
            Settings.NMinutiFasciaOraria = (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).NMinutiFasciaOraria;
        }

        /// <summary>
        /// The salon's text added to the booking reminders.
        /// </summary>
        public static async Task<string> LeggiTestoAggiuntivoLocalNotification()
        {
            return (await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).TestoNotifica ?? "";
        }

        /// <summary>
        /// Saves in Settings whether the salon asks for a rating, and which aspects it rates.
        /// </summary>
        public static async Task LeggiRatingBarbiere()
        {
            var impostazioni = await LeggiImpostazioniPrenotazione(App.ID_Barbiere);
            Settings.RatingBarbiere = impostazioni.Rating;
            Settings.RatingBarbiereIgiene = impostazioni.RatingIgiene;
            Settings.RatingBarbiereRispettoAppuntamenti = impostazioni.RatingRispettoAppuntamenti;
            Settings.RatingBarbiereDisponibilitaCortesia = impostazioni.RatingDisponibilitaCortesia;
            Settings.RatingBarbiereAttenzioneEsigenzeCliente = impostazioni.RatingAttenzioneEsigenzeCliente;
        }

        /// <summary>
        /// The last bookable day: the one PrenotaData keeps in the cache ("year|month|day", 7 days)
        /// from the last ChiediDateDisponibili, else today plus the salon's booking horizon.
        /// </summary>
        public static async Task<DateTime> LeggiDataUltimaDisponibilita(string tipo)
        {
            string key = "LeggiDataUltimaDisponibile|B" + App.ID_Barbiere.ToString() + "|";
            if (Barrel.Current.Exists(key) && (!Barrel.Current.IsExpired(key) || Connectivity.NetworkAccess != NetworkAccess.Internet))
            {
                string[] parti = (Barrel.Current.Get<string>(key) ?? "").Split('|');
                if (parti.Length == 3 && int.TryParse(parti[0], out int anno) && int.TryParse(parti[1], out int mese) && int.TryParse(parti[2], out int giorno))
                {
                    return new DateTime(anno, mese, giorno);
                }
            }
            return DateTime.Today.AddDays((await LeggiImpostazioniPrenotazione(App.ID_Barbiere)).NGiorniPrenotabili);
        }

        #endregion

        #region Cliente

        /// <summary>
        /// Whether the salon lets the customer book (a blocked customer may not).
        /// </summary>
        public static async Task<bool> PossoPrenotare()
        {
            return await ChiamaFunzione("PossoPrenotare", new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } }, riprova: true) == "True";
        }

        /// <summary>
        /// The tax code of the customer's account, "" when none is known.
        /// </summary>
        public static async Task<string> LeggiCodiceFiscale()
        {
            return await ChiamaFunzione("LeggiCodiceFiscale", new Dictionary<string, string> { { "id", App.ID_ClienteNeutro.ToString() } }, riprova: true) ?? "";
        }

        public static async Task ScriviCodiceFiscale(string codiceFiscale)
        {
            await ChiamaFunzione("ModificaClienteNeutro", new Dictionary<string, string> { { "id", App.ID_ClienteNeutro.ToString() }, { "codicefiscale", codiceFiscale } }, riprova: true);
        }

        #endregion

        #region Catalogo

        /// <summary>
        /// The salon's stations, in their order.
        /// </summary>
        public static async Task<ObservableCollection<Postazione>> CreaListaPostazioni()
        {
            string risposta = await ChiamaFunzione("ListaPostazioni", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() } }, riprova: true);
            var elenco = DeserializzaPrenotazione<ObservableCollection<Postazione>>(risposta) ?? new ObservableCollection<Postazione>();
            foreach (var postazione in elenco)
            {
                postazione.ColoreDescrizione = Color.Black;
                postazione.ColoreBoxView = Color.Black;
            }
            return elenco;
        }

        public static async Task<int> LeggiNMinutiPrestazione(int idPrestazione)
        {
            string risposta = await ChiamaFunzione("ListaPrestazioni", new Dictionary<string, string> { { "id", idPrestazione.ToString() }, { "id_barbiere", App.ID_Barbiere.ToString() }, { "ancheusointerno", "1" } }, riprova: true);
            return DeserializzaPrenotazione<List<Prestazione>>(risposta)?.FirstOrDefault()?.NMinuti ?? 0;
        }

        /// <summary>
        /// The add-ons offered with a service: ID, NGruppo (one question per run of the same
        /// group) and Obbligatorio.
        /// </summary>
        public static async Task<ObservableCollection<Prestazione>> LeggiRighePrestazione(int idPrestazione)
        {
            string risposta = await ChiamaFunzione("LeggiRighePrestazione", new Dictionary<string, string> { { "id", idPrestazione.ToString() } }, riprova: true);
            return DeserializzaPrenotazione<ObservableCollection<Prestazione>>(risposta) ?? new ObservableCollection<Prestazione>();
        }

        /// <summary>
        /// The article the salon suggests with the booked services ("12|7"), or null.
        /// </summary>
        public static async Task<Articolo> LeggiArticoloSuggerito(string prestazioni)
        {
            string risposta = await ChiamaFunzione("LeggiArticoloSuggerito", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() }, { "prestazioni", prestazioni } }, riprova: true);
            return DeserializzaPrenotazione<Articolo>(risposta);
        }

        #endregion

        private static T DeserializzaPrenotazione<T>(string testo) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(testo ?? "");
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
