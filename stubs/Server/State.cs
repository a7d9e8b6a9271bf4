// Stand-in for the backend's database: the state the functions read and change, loaded from a seed file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ObneLin.Server.Data
{
    public partial class State
    {
        /// <summary>Blob folder, relative to the seed file's folder: one subfolder per container.</summary>
        public string CartellaBlob { get; set; } = "blobs";
        public List<Salone> Saloni { get; set; } = new List<Salone>();
        public List<ClienteNeutro> ClientiNeutri { get; set; } = new List<ClienteNeutro>();
        public List<Cliente> Clienti { get; set; } = new List<Cliente>();
        public List<Prenotazione> Prenotazioni { get; set; } = new List<Prenotazione>();
        public List<PrenotazionePacchetto> PrenotazioniPacchetto { get; set; } = new List<PrenotazionePacchetto>();
        public List<Disponibilita> Disponibilita { get; set; } = new List<Disponibilita>();
        public List<AbbonamentoGiftCard> AbbonamentiGiftCard { get; set; } = new List<AbbonamentoGiftCard>();
        public List<Documento> Documenti { get; set; } = new List<Documento>();
        public List<PremioCliente> PremiClienti { get; set; } = new List<PremioCliente>();
        public List<Suggerimento> Suggerimenti { get; set; } = new List<Suggerimento>();
        public List<Mail> Posta { get; set; } = new List<Mail>();

        /// <summary>Full path of the blob folder (set at load).</summary>
        [JsonIgnore] public string CartellaBlobCompleta { get; set; }

        public static State Load(string seedPath)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            settings.Converters.Add(new SeedDateConverter());
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(seedPath), settings);
            state.CartellaBlobCompleta = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), state.CartellaBlob));
            foreach (var p in state.Prenotazioni.Where(p => p.ID_Disponibilita == 0))
                p.ID_Disponibilita = state.Slot(p.ID_Postazione, p.DataOra).ID;
            return state;
        }

        public Salone Salone(int id) => Saloni.FirstOrDefault(s => s.ID == id);
        public ClienteNeutro ClienteNeutro(int id) => ClientiNeutri.FirstOrDefault(c => c.ID == id);
        public Cliente Cliente(int id) => Clienti.FirstOrDefault(c => c.ID == id);
        /// <summary>The salon of a per-salon customer (several functions send only id_cliente).</summary>
        public Salone SaloneDelCliente(int idCliente) => Cliente(idCliente) is Cliente c ? Salone(c.ID_Barbiere) : null;

        public static int NuovoId<T>(IEnumerable<T> elementi, Func<T, int> id) => elementi.Select(id).DefaultIfEmpty(0).Max() + 1;

        /// <summary>The slot of a station at a time, made on first use (slots are unique per station and time).</summary>
        public Disponibilita Slot(int idPostazione, DateTime dataOra)
        {
            var slot = Disponibilita.FirstOrDefault(d => d.ID_Postazione == idPostazione && d.DataOra == dataOra);
            if (slot == null)
            {
                slot = new Disponibilita { ID = NuovoId(Disponibilita, d => d.ID), ID_Postazione = idPostazione, DataOra = dataOra };
                Disponibilita.Add(slot);
            }
            return slot;
        }
    }

    /// <summary>A salon: its settings, hours and catalogue.</summary>
    public class Salone
    {
        [JsonIgnore] public int ID => Impostazioni.ID;
        [JsonIgnore] public string GUID => Impostazioni.GUID;
        public Impostazioni Impostazioni { get; set; } = new Impostazioni();
        public Orari Orari { get; set; } = new Orari();
        public List<Postazione> Postazioni { get; set; } = new List<Postazione>();
        public List<GruppoPrestazione> GruppiPrestazioni { get; set; } = new List<GruppoPrestazione>();
        public List<Prestazione> Prestazioni { get; set; } = new List<Prestazione>();
        public List<PrestazioneRiga> RighePrestazioni { get; set; } = new List<PrestazioneRiga>();
        public List<Articolo> Articoli { get; set; } = new List<Articolo>();
        public List<Premio> Premi { get; set; } = new List<Premio>();
        /// <summary>The prizes' rule: points given for each whole euro of a booking done (0 = no points).</summary>
        public int PuntiPerEuro { get; set; }
    }

    /// <summary>The app's BarbiereImpostazioni (its own file, linked), then the salon settings the app reads through its helpers.</summary>
    public class Impostazioni : ObneLin.Models.BarbiereImpostazioni
    {
        public Impostazioni()
        {
            NMinutiFasciaOraria = 15;
        }

        // Read by the app through its helpers (LeggiInformazioniMancanti), not part of BarbiereImpostazioni.
        /// <summary>Booking horizon in days from today.</summary>
        public int NGiorniPrenotabili { get; set; } = 60;
        /// <summary>Booking wizard order: "", COCHQUOR, CHCOQUOR, COQU, COQU2, COQU4, COQUCHOR.</summary>
        public string OrdinePrenotazione { get; set; } = "";
        /// <summary>Seconds the customer has to confirm a booking (0 = no timer).</summary>
        public int TimerPrenotazione { get; set; }
        /// <summary>Hours the bands are limited to (0 = not limited).</summary>
        public int OrarioMin { get; set; }
        public int OrarioMax { get; set; }
        public bool BlobPerGuid { get; set; }
        public bool MultiSelezione { get; set; }
        public bool Aggiunte { get; set; }
        public bool Qualsiasi { get; set; }
        public bool SceltaPostazioneConFoto { get; set; }
        public bool ClienteVedeStorico { get; set; }
        public bool FE { get; set; }
        public bool Ecommerce { get; set; }
        /// <summary>Text added to the booking reminders.</summary>
        public string TestoNotifica { get; set; }
        public int ID_PostazionePrincipale { get; set; }
        /// <summary>The salon's notice board and the page of its chat bot (HTML).</summary>
        public string Bacheca { get; set; } = "";
        public string ChatBot { get; set; } = "";
    }

    /// <summary>Weekly hours: the app's BarbiereOrari (its own file, linked), "HH:mm"; a half not given is closed.</summary>
    public class Orari : ObneLin.Models.BarbiereOrari
    {
    }

    public class Postazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public int NProg { get; set; }
        public bool NonVisualizzareInAgenda { get; set; }
        /// <summary>The services this station can do (the app's PostazionePrestazione rows).</summary>
        public List<int> Prestazioni { get; set; } = new List<int>();
    }

    public class GruppoPrestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NProg { get; set; }
    }

    /// <summary>A service; the per-answer fields of the app's Prestazione (Gruppo, Righe, Numero…) are computed.</summary>
    public class Prestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string DescrizioneLunga { get; set; }
        public decimal Prezzo { get; set; }
        public decimal PrezzoMax { get; set; }
        /// <summary>"F" fixed, "I" range Prezzo–PrezzoMax, other = "from".</summary>
        public string TipoPrezzo { get; set; } = "F";
        public int NMinuti { get; set; }
        public string Colore { get; set; }
        public string Immagine { get; set; }
        public int ID_Immagine { get; set; }
        public int NProg { get; set; }
        public bool NonPrenotabile { get; set; }
        public bool UsoInterno { get; set; }
        public int ID_GruppoPrestazione { get; set; }
        public bool ConFoto { get; set; }
        public bool Pacchetto { get; set; }
        public bool ChiediPerOgniRigaPostazione { get; set; }
        public decimal Caparra { get; set; }
        public int NProgMultiSelezione { get; set; }
        public string TipoBTA { get; set; }
    }

    /// <summary>A row of a package (Tipo "P") or an add-on offered with a service (Tipo "A"); ID_Riga &lt; 0 = a gap of |ID_Riga| minutes.</summary>
    public class PrestazioneRiga
    {
        public int ID_Prestazione { get; set; }
        public int NProg { get; set; }
        public int ID_Riga { get; set; }
        public int NGruppo { get; set; }
        public bool Obbligatorio { get; set; }
        public string Tipo { get; set; } = "P";
    }

    public class Articolo
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string DescrizioneLunga { get; set; }
        public string Colore { get; set; }
        public int ID_Fornitore { get; set; }
        public int ID_GruppoMerceologico { get; set; }
        public decimal PrezzoVendita { get; set; }
        public bool InOfferta { get; set; }
        public decimal PrezzoVenditaInOfferta { get; set; }
        public string Immagine { get; set; } = "";
        public string Suggerimento { get; set; }
        public string Url { get; set; }
        public string Codice { get; set; }
        public int AliquotaIVA { get; set; } = 22;
        public bool Ecommerce { get; set; } = true;
        public int Stock { get; set; }
        /// <summary>Offered after a booking of this service (0 = none).</summary>
        public int ID_PrestazioneSuggerita { get; set; }
    }

    /// <summary>A prize of the loyalty catalogue.</summary>
    public class Premio
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NPunti { get; set; }
        public string Colore { get; set; }
    }

    /// <summary>A global app account.</summary>
    public class ClienteNeutro
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public string Nome { get; set; }
        public string Prefisso { get; set; } = "+39";
        public string NCellulare { get; set; } = "";
        public string Email { get; set; }
        public string Password { get; set; }
        public string CodiceFiscale { get; set; } = "";
        /// <summary>Consent to marketing messages, given at registration.</summary>
        public bool Marketing { get; set; }
        /// <summary>Push tokens registered with AddDeviceUser.</summary>
        public List<string> DeviceTokens { get; set; } = new List<string>();
    }

    /// <summary>A customer inside one salon, linked to a global account; billing data for e-commerce.</summary>
    public class Cliente
    {
        public int ID { get; set; }
        public int ID_Barbiere { get; set; }
        public int ID_ClienteNeutro { get; set; }
        public string GUID { get; set; }
        public string Descrizione { get; set; }
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string NCellulare { get; set; } = "";
        public string Email { get; set; }
        public string CodiceFiscale { get; set; } = "";
        public string Indirizzo { get; set; }
        public string Comune { get; set; }
        public string CAP { get; set; }
        public string Provincia { get; set; }
        public bool Bloccato { get; set; }
        public int Rating { get; set; }
        public string Colore { get; set; }
    }

    /// <summary>A slot: a station at a start time; its ID is what the app calls ID_Disponibilita.</summary>
    public class Disponibilita
    {
        public int ID { get; set; }
        public int ID_Postazione { get; set; }
        public DateTime DataOra { get; set; }
    }

    public class Prenotazione
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Postazione { get; set; }
        public int ID_Disponibilita { get; set; }
        public DateTime DataOra { get; set; }
        public DateTime DataOraFine { get; set; }
        public List<int> Prestazioni { get; set; } = new List<int>();
        public decimal Prezzo { get; set; }
        public decimal Caparra { get; set; }
        public string Note { get; set; } = "";
        /// <summary>"S" single, "P" periodic.</summary>
        public string Tipo { get; set; } = "S";
        /// <summary>"C" made by the customer, "B" by the salon.</summary>
        public string Creatore { get; set; } = "C";
        public bool InizioMezzaFascia { get; set; }
        public int ID_PrenotazionePacchetto { get; set; }
        public int ID_Serie { get; set; }
        /// <summary>"A" active, "C" cancelled.</summary>
        public string Stato { get; set; } = "A";
        public string CancellataDa { get; set; }
        public bool Pagato { get; set; }
        public decimal ImportoPagato { get; set; }
        /// <summary>Ratings 1–5, -1 = declined, null = not asked yet.</summary>
        public int? RatingIgiene { get; set; }
        public int? RatingRispettoAppuntamenti { get; set; }
        public int? RatingDisponibilitaCortesia { get; set; }
        public int? RatingAttenzioneEsigenzeCliente { get; set; }
        public int ID_AbbonamentoGiftCard { get; set; }
        public DateTime CreataIl { get; set; }
    }

    public class PrenotazionePacchetto
    {
        public int ID { get; set; }
        public int ID_PrestazionePacchetto { get; set; }
        public DateTime CreataIl { get; set; }
    }

    /// <summary>A subscription (Tipo "A") or gift card (Tipo "G"); what is used is counted from the linked bookings.</summary>
    public class AbbonamentoGiftCard
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Prestazione { get; set; }
        public string Tipo { get; set; }
        public int Quantita { get; set; }
        public decimal Importo { get; set; }
        public DateTime DataOra { get; set; }
    }

    /// <summary>A document (28 = online order) with its rows; the total is computed.</summary>
    public class Documento
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_TipoDocumento { get; set; } = 28;
        public string TipoDocumento { get; set; } = "Ordine online";
        public DateTime Data { get; set; }
        public string Colore { get; set; }
        public decimal SpeseTrasporto { get; set; }
        public bool RitiroInNegozio { get; set; }
        /// <summary>The billing data sent with the order (its JSON text).</summary>
        public string Fatturazione { get; set; }
        public List<RigaDocumento> Righe { get; set; } = new List<RigaDocumento>();
    }

    public class RigaDocumento
    {
        public int ID_Articolo { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public decimal Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public int Sconto { get; set; }
        public decimal Importo { get; set; }
        public int IvaAssoluta { get; set; }
    }

    /// <summary>A prize a customer earned (added by the prize functions as the bookings reach it); Consegnato once handed over.</summary>
    public class PremioCliente
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Premio { get; set; }
        public DateTime Data { get; set; }
        public bool Consegnato { get; set; }
    }

    public class Suggerimento
    {
        public int ID { get; set; }
        public string Tipo { get; set; }
        public string Testo { get; set; }
        public string NomeApp { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_ClienteNeutro { get; set; }
        public int ID_Barbiere { get; set; }
        public DateTime DataOra { get; set; }
    }

    /// <summary>An e-mail the backend would have sent.</summary>
    public class Mail
    {
        public DateTime DataOra { get; set; }
        public string A { get; set; }
        public string Oggetto { get; set; }
        public string Testo { get; set; }
    }

    /// <summary>Seed dates: "2026-03-15T09:30:00", or relative to the day the seed is loaded: "oggi 09:30", "oggi+3 10:00", "oggi-7".</summary>
    class SeedDateConverter : JsonConverter<DateTime>
    {
        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = ((string)reader.Value ?? "").Trim();
            if (!text.StartsWith("oggi"))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            var parts = text.Substring(4).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
            if (parts.Length > 0 && (parts[0][0] == '+' || parts[0][0] == '-'))
            {
                date = date.AddDays(int.Parse(parts[0], CultureInfo.InvariantCulture));
                parts = parts.Skip(1).ToArray();
            }
            return parts.Length > 0 ? date + TimeSpan.Parse(parts[0], CultureInfo.InvariantCulture) : date;
        }

        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer) => writer.WriteValue(value);
    }
}
