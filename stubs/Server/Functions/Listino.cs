// Stand-in for the backend's functions: the services, their groups, the salon settings the price list reads, and the storage access.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Listino
    {
        /// <summary>{id_barbiere | id_cliente, [id], [soloprenotabili], [ancheusointerno], [id_postazione], [conrighe], [conpostazioni]}:
        /// the salon's services (the salon given, else the customer's) as the app's Prestazione, by NProg. soloprenotabili=1 drops
        /// the ones not bookable, internal ones only with ancheusointerno=1, id_postazione>0 keeps what that station does, id keeps
        /// that service. Numero and DataUltimaPrenotazione count the customer's bookings (not cancelled) holding the service.</summary>
        public static object ListaPrestazioni(State s, Richiesta r)
        {
            var salone = SaloneDi(s, r);
            if (salone == null)
                return new object[0];
            var prenotazioni = s.Prenotazioni.Where(p => p.ID_Cliente == r.Int("id_cliente") && p.Stato != "C").ToList();
            var idPostazione = r.Int("id_postazione");
            var postazione = salone.Postazioni.FirstOrDefault(p => p.ID == idPostazione);
            return salone.Prestazioni
                .Where(p => !r.Ha("id") || p.ID == r.Int("id"))
                .Where(p => r["soloprenotabili"] != "1" || !p.NonPrenotabile)
                .Where(p => r["ancheusointerno"] == "1" || !p.UsoInterno)
                .Where(p => idPostazione <= 0 || postazione != null && postazione.Prestazioni.Contains(p.ID))
                .OrderBy(p => p.NProg)
                .Select(p =>
                {
                    var usata = prenotazioni.Where(b => b.Prestazioni.Contains(p.ID)).ToList();
                    return new
                    {
                        p.ID, p.Descrizione, p.Prezzo, p.NMinuti, p.Colore, p.Immagine, p.ID_Immagine, p.DescrizioneLunga, p.NProg,
                        DataUltimaPrenotazione = usata.Count == 0 ? DateTimeOffset.MinValue : new DateTimeOffset(usata.Max(b => b.DataOra)),
                        Numero = usata.Count,
                        p.PrezzoMax, p.NonPrenotabile, p.ID_GruppoPrestazione,
                        Gruppo = salone.GruppiPrestazioni.FirstOrDefault(g => g.ID == p.ID_GruppoPrestazione)?.Descrizione ?? "",
                        Attivo = false,
                        p.ConFoto,
                        Postazioni = r["conpostazioni"] == "1" ? salone.Postazioni.Where(st => st.Prestazioni.Contains(p.ID)).Select(st => st.ID).ToList() : null,
                        p.Pacchetto,
                        Righe = r["conrighe"] == "1" ? salone.RighePrestazioni.Where(x => x.ID_Prestazione == p.ID && x.Tipo == "P").OrderBy(x => x.NProg).Select(x => x.ID_Riga).ToList() : null,
                        ID_PostazionePerRiga = 0,
                        p.ChiediPerOgniRigaPostazione, p.Caparra,
                        ID_PrestazionePacchetto = 0,
                        p.TipoPrezzo, p.NProgMultiSelezione,
                        NGruppo = 0,
                        Obbligatorio = false,
                        p.TipoBTA
                    };
                })
                .ToList();
        }

        /// <summary>{id_barbiere | id_cliente}: the salon's groups of services {ID, Descrizione, NProg}, by NProg.</summary>
        public static object LeggiGruppiPrestazioni(State s, Richiesta r)
        {
            var salone = SaloneDi(s, r);
            return salone == null ? new List<GruppoPrestazione>() : salone.GruppiPrestazioni.OrderBy(g => g.NProg).ToList();
        }

        /// <summary>{id}: the ID of the salon's main station, "" for an unknown salon.</summary>
        public static object LeggiPostazionePrincipale(State s, Richiesta r) =>
            s.Salone(r.Int("id"))?.Impostazioni.ID_PostazionePrincipale.ToString(CultureInfo.InvariantCulture) ?? "";

        /// <summary>{id}: "True" when the salon's photos are under a folder named after its GUID, else "False".</summary>
        public static object LeggiBlobPerGuid(State s, Richiesta r) =>
            s.Salone(r.Int("id"))?.Impostazioni.BlobPerGuid == true ? "True" : "False";

        /// <summary>{tipo}: the blob container's address with an access signature for the permissions asked ("R" reads), valid one
        /// hour; "" without a type. The blob store does not check the signature.</summary>
        public static object ChiediSAS(State s, Richiesta r)
        {
            var permessi = (r["tipo"] ?? "").ToLowerInvariant();
            if (permessi == "")
                return "";
            var scadenza = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            var firma = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(Contenitore + permessi + scadenza)));
            return $"https://storage.example/{Contenitore}?sv=2021-08-06&se={Uri.EscapeDataString(scadenza)}&sr=c&sp={permessi}&sig={Uri.EscapeDataString(firma)}";
        }

        /// <summary>The container the app reads its photos from (a folder of the seed's blob folder).</summary>
        const string Contenitore = "barbershop";

        /// <summary>The salon named by id_barbiere, else the customer's (id_cliente).</summary>
        static Salone SaloneDi(State s, Richiesta r) => s.Salone(r.Int("id_barbiere")) ?? s.SaloneDelCliente(r.Int("id_cliente"));
    }
}
