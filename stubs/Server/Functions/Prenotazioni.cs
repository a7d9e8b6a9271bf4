// Stand-in for the backend's functions: booking an appointment (catalogue, stations, days, times, bookings, payment).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Prenotazioni
    {
        #region catalogo

        /// <summary>The salon's settings the booking pages read (order of the steps, timer, flags …), or "".</summary>
        public static object LeggiImpostazioniPrenotazione(State s, Richiesta r) => (object)s.Salone(r.Int("id"))?.Impostazioni ?? "";

        /// <summary>{id}: "True" when the salon lets customers choose the station.</summary>
        public static object LeggiBarbiereSceltaPostazione(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.SceltaPostazione == true ? "True" : "False";

        /// <summary>The services of a salon (id_barbiere, or the one of id_cliente), or the one service `id`; with the
        /// customer's count and last date of bookings of each.</summary>
        public static object ListaPrestazioni(State s, Richiesta r)
        {
            var salone = r.Int("id_barbiere") > 0 ? s.Salone(r.Int("id_barbiere")) : s.SaloneDelCliente(r.Int("id_cliente"));
            if (salone == null)
                return new object[0];
            IEnumerable<Prestazione> elenco = salone.Prestazioni;
            if (r.Ha("id"))
                elenco = elenco.Where(p => p.ID == r.Int("id"));
            else
            {
                if (r["soloprenotabili"] == "1")
                    elenco = elenco.Where(p => !p.NonPrenotabile);
                if (r["ancheusointerno"] != "1")
                    elenco = elenco.Where(p => !p.UsoInterno);
                if (r.Int("id_postazione") > 0)
                    elenco = elenco.Where(p => salone.Postazioni.Any(x => x.ID == r.Int("id_postazione") && x.Prestazioni.Contains(p.ID)));
            }
            var mie = s.Prenotazioni.Where(p => p.ID_Cliente == r.Int("id_cliente") && p.Stato == "A").ToList();
            return elenco.OrderBy(p => p.NProg).Select(p =>
            {
                var usate = mie.Where(x => x.Prestazioni.Contains(p.ID)).ToList();
                return new
                {
                    p.ID, p.Descrizione, p.Prezzo, p.NMinuti, p.Colore, p.Immagine, p.ID_Immagine, p.DescrizioneLunga, p.NProg,
                    DataUltimaPrenotazione = usate.Count == 0 ? DateTimeOffset.MinValue : new DateTimeOffset(usate.Max(x => x.DataOra)),
                    Numero = usate.Count, p.PrezzoMax, p.NonPrenotabile, p.ID_GruppoPrestazione,
                    Gruppo = salone.GruppiPrestazioni.FirstOrDefault(g => g.ID == p.ID_GruppoPrestazione)?.Descrizione ?? "",
                    Attivo = false, p.ConFoto,
                    Postazioni = r["conpostazioni"] == "1" ? State.Capaci(salone, new[] { p.ID }).Select(x => x.ID).ToList() : new List<int>(),
                    p.Pacchetto,
                    Righe = r["conrighe"] == "1" ? Righe(salone, p.ID, "P").Select(x => x.ID_Riga).ToList() : new List<int>(),
                    ID_PostazionePerRiga = 0, p.ChiediPerOgniRigaPostazione, p.Caparra, ID_PrestazionePacchetto = 0, p.TipoPrezzo,
                    p.NProgMultiSelezione, p.TipoBTA
                };
            }).ToList();
        }

        static IEnumerable<PrestazioneRiga> Righe(Salone salone, int idPrestazione, string tipo) =>
            salone.RighePrestazioni.Where(x => x.ID_Prestazione == idPrestazione && x.Tipo == tipo).OrderBy(x => x.NProg);

        /// <summary>{id}: the add-ons offered with a service, in order.</summary>
        public static object LeggiRighePrestazione(State s, Richiesta r)
        {
            var salone = s.SaloneDellaPrestazione(r.Int("id"));
            if (salone == null)
                return new object[0];
            return Righe(salone, r.Int("id"), "A").Select(x => new { ID = x.ID_Riga, x.NGruppo, x.Obbligatorio, x.NProg }).ToList();
        }

        public static object ListaPostazioni(State s, Richiesta r) =>
            (object)s.Salone(r.Int("id_barbiere"))?.Postazioni.OrderBy(p => p.NProg)
                .Select(p => new { p.ID, p.Descrizione, p.Colore, p.NProg, p.NonVisualizzareInAgenda }).ToList() ?? new object[0];

        /// <summary>{id_prestazione | prestazioni}: every station of the salon, Attivo when it can do all the services.</summary>
        public static object ListaPostazioniPerPrestazione(State s, Richiesta r)
        {
            var ids = Richiesta.Ids(r["prestazioni"] ?? r["id_prestazione"]);
            var salone = ids.Select(s.SaloneDellaPrestazione).FirstOrDefault(x => x != null);
            if (salone == null)
                return new object[0];
            var prima = salone.Prestazioni.FirstOrDefault(p => p.ID == ids[0]);
            return salone.Postazioni.OrderBy(p => p.NProg).Select(p => new
            {
                p.ID, ID_Postazione = p.ID, ID_Prestazione = ids[0], Attivo = ids.All(p.Prestazioni.Contains),
                Postazione = p.Descrizione, Prestazione = prima?.Descrizione, p.Colore
            }).ToList();
        }

        /// <summary>{id_barbiere, prestazioni}: an article on sale that the salon suggests with one of the services, or null.</summary>
        public static object LeggiArticoloSuggerito(State s, Richiesta r)
        {
            var ids = Richiesta.Ids(r["prestazioni"]);
            var a = s.Salone(r.Int("id_barbiere"))?.Articoli.FirstOrDefault(x => x.Ecommerce && x.Stock > 0 && ids.Contains(x.ID_PrestazioneSuggerita));
            if (a == null)
                return null;
            return new
            {
                a.ID, a.Descrizione, a.Colore, a.ID_Fornitore, a.ID_GruppoMerceologico, a.PrezzoVendita, a.InOfferta, a.PrezzoVenditaInOfferta,
                a.DescrizioneLunga, a.Immagine, a.Suggerimento, Disponibilita = a.Stock, a.Url
            };
        }

        #endregion

        #region disponibilità

        /// <summary>The free times of a day (or, with occupate=X, the taken ones) for the services on the capable stations
        /// (or the one asked); "NESSUN ORARIO DISPONIBILE" when none is free.</summary>
        public static object ChiediFascieDisponibili(State s, Richiesta r)
        {
            bool occupate = r["occupate"] == "X", perRiga = r.Ha("id_prestazione");
            var cliente = s.Cliente(r.Int("id_cliente"));
            var salone = cliente == null ? null : s.Salone(cliente.ID_Barbiere);
            var ids = Richiesta.Ids(perRiga ? r["id_prestazione"] : r["prestazioni"]);
            var prestazioni = salone?.Prestazioni.Where(p => ids.Contains(p.ID)).ToList();
            var giorno = Richiesta.Data(r["annoscelto"], r["mesescelto"], r["giornoscelto"]);
            if (salone == null || cliente.Bloccato || giorno == null || prestazioni.Count == 0)
                return occupate ? new object[0] : Nessuno();
            var adesso = Richiesta.Data(r["annoattuale"], r["meseattuale"], r["giornoattuale"], r["oreattuale"], r["minutiattuale"]) ?? DateTime.Now;
            int durata = r["mostratutto"] == "True" ? State.Granulo(salone) : State.Durata(salone, prestazioni);
            var postazioni = Postazioni(salone, ids, r.Int("id_postazione"));
            if (occupate)
                return s.FasceOccupate(salone, postazioni, giorno.Value, durata, adesso, r.Int("orariomin"), r.Int("orariomax"))
                    .Select(f => Fascia(s, salone, f.Inizio, durata, f.Postazioni)).ToList();
            var fasce = s.FasceLibere(salone, postazioni, giorno.Value, durata, adesso, r.Int("orariomin"), r.Int("orariomax"));
            if (r["esciappenatrovata"] == "X")
                fasce = fasce.Take(1).ToList();
            if (fasce.Count == 0)
                return Nessuno();
            // Per service (package rows) the app reads one slot a band: the first free station.
            return fasce.Select(f => Fascia(s, salone, f.Inizio, durata, perRiga ? f.Postazioni.Take(1).ToList() : f.Postazioni)).ToList();
        }

        static object Fascia(State s, Salone salone, DateTime inizio, int durata, List<Postazione> postazioni) => new
        {
            ID_Disponibilita = postazioni.Select(p => s.Slot(p.ID, inizio).ID).ToList(),
            NMinutiLiberi = postazioni.Max(p => s.MinutiLiberi(salone, p.ID, inizio)),
            Descrizione = inizio.ToString("HH:mm", CultureInfo.InvariantCulture),
            Inizio = inizio.TimeOfDay,
            Fine = inizio.AddMinutes(durata).TimeOfDay,
            InizioMezzaFascia = false,
            Attiva = true
        };

        static object Nessuno() => new[] { new { Descrizione = "NESSUN ORARIO DISPONIBILE", ID_Disponibilita = new List<int>() } };

        static List<Postazione> Postazioni(Salone salone, List<int> ids, int idPostazione) =>
            State.Capaci(salone, ids).Where(p => idPostazione <= 0 || p.ID == idPostazione).ToList();

        /// <summary>The day list in tags: today, tomorrow and the day after ([X] free, [NOX] closed, none = full), the
        /// next free days, the suggested day (most free times) and the last bookable day.</summary>
        public static object ChiediDateDisponibili(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            var salone = cliente == null ? null : s.Salone(cliente.ID_Barbiere);
            var ids = Richiesta.Ids(r["prestazioni"]);
            var prestazioni = salone?.Prestazioni.Where(p => ids.Contains(p.ID)).ToList();
            if (salone == null || prestazioni.Count == 0)
                return "Ci sono stati dei problemi";
            var m = (r["momentoattuale"] ?? "").Split('|');
            var adesso = m.Length == 5 ? Richiesta.Data(m[0], m[1], m[2], m[3], m[4]) ?? DateTime.Now : DateTime.Now;
            int durata = r["mostratutto"] == "True" ? State.Granulo(salone) : State.Durata(salone, prestazioni);
            var postazioni = Postazioni(salone, ids, r.Int("id_postazione"));
            int Libere(DateTime giorno) => cliente.Bloccato ? 0 : s.FasceLibere(salone, postazioni, giorno, durata, adesso).Count;

            var testo = new StringBuilder();
            var tag = new[] { "Today", "Tomorrow", "DayAfterTomorrow" };
            var libere = new int[3];
            for (int k = 0; k < 3; k++)
            {
                var giorno = adesso.Date.AddDays(k);
                if (State.ContaGranuli(salone, postazioni, giorno, adesso) == 0)
                    testo.Append("[NO" + tag[k] + "]");
                else if ((libere[k] = Libere(giorno)) > 0)
                    testo.Append("[" + tag[k] + "]");
            }
            var nomi = new[] { "FirstDate", "SecondDate", "ThirdDate" };
            int cercati = Math.Min(r.Int("ngiorniminimo") > 0 ? r.Int("ngiorniminimo") : 3, nomi.Length), trovati = 0;
            var ultimo = adesso.Date.AddDays(salone.Impostazioni.NGiorniPrenotabili);
            for (var giorno = adesso.Date.AddDays(3); trovati < cercati && giorno <= ultimo; giorno = giorno.AddDays(1))
                if (Libere(giorno) > 0)
                    testo.Append("[" + nomi[trovati++] + "|" + giorno.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "]");
            if (libere.Max() > 0)
                testo.Append("[Suggested|" + tag[Array.IndexOf(libere, libere.Max())] + "]");
            testo.Append("[LastDate|" + ultimo.Day + "|" + ultimo.Month + "|" + ultimo.Year + "]");
            return testo.ToString();
        }

        /// <summary>{id, iniziogiorno, iniziomese, inizioanno, id_postazione}: the slots of the salon's stations (or the one
        /// given) that day, booked or not; 0 when closed, past or beyond the horizon.</summary>
        public static object ContaDisponibilita(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id"));
            var giorno = Richiesta.Data(r["inizioanno"], r["iniziomese"], r["iniziogiorno"]);
            if (salone == null || giorno == null)
                return "0";
            var postazioni = salone.Postazioni.Where(p => r.Int("id_postazione") <= 0 || p.ID == r.Int("id_postazione")).ToList();
            return State.ContaGranuli(salone, postazioni, giorno.Value, DateTime.Now).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>{id}: the station of a slot, 0 when unknown.</summary>
        public static object LeggiIDPostazioneDaIDDisponibilita(State s, Richiesta r) =>
            (s.Disponibilita.FirstOrDefault(d => d.ID == r.Int("id"))?.ID_Postazione ?? 0).ToString(CultureInfo.InvariantCulture);

        #endregion

        #region prenotazioni

        /// <summary>Books the services (prestazioni, or one id_prestazione) on the first of the slots (id_disponibilita
        /// "a|b") whose station can do them and is free for their whole length → "OK|id"; none → "GiaPresente";
        /// unknown or blocked customer → "KO".</summary>
        public static object CreaPrenotazione(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            var salone = cliente == null ? null : s.Salone(cliente.ID_Barbiere);
            var ids = Richiesta.Ids(r["prestazioni"] ?? r["id_prestazione"]);
            var prestazioni = salone?.Prestazioni.Where(p => ids.Contains(p.ID)).ToList();
            if (salone == null || cliente.Bloccato || prestazioni.Count == 0 || prestazioni.Count != ids.Distinct().Count())
                return "KO";
            int durata = State.Durata(salone, prestazioni);
            var capaci = State.Capaci(salone, ids).Select(p => p.ID).ToList();
            var slot = Richiesta.Ids(r["id_disponibilita"]).Select(id => s.Disponibilita.FirstOrDefault(d => d.ID == id))
                .FirstOrDefault(d => d != null && capaci.Contains(d.ID_Postazione) && d.DataOra >= DateTime.Now
                    && s.Libera(salone, d.ID_Postazione, d.DataOra, d.DataOra.AddMinutes(durata)));
            if (slot == null)
                return "GiaPresente";
            var prenotazione = new Prenotazione
            {
                ID = State.NuovoId(s.Prenotazioni, p => p.ID),
                ID_Cliente = cliente.ID,
                ID_Postazione = slot.ID_Postazione,
                ID_Disponibilita = slot.ID,
                DataOra = slot.DataOra,
                DataOraFine = slot.DataOra.AddMinutes(durata),
                Prestazioni = ids,
                Prezzo = prestazioni.Sum(p => p.Prezzo),
                Caparra = prestazioni.Sum(p => p.Caparra),
                Note = r["note"] ?? "",
                Tipo = r["tipo"] ?? "S",
                Creatore = r["creatore"] ?? "C",
                InizioMezzaFascia = r["InizioMezzaFascia"] == "1",
                ID_PrenotazionePacchetto = r.Int("id_prenotazionepacchetto"),
                CreataIl = DateTime.Now
            };
            // A subscription or gift card of the customer for one of the services, not used up, pays for it.
            prenotazione.ID_AbbonamentoGiftCard = s.CartaCheLaPaga(prenotazione, s.UsiDelleCarte(cliente.ID))?.ID ?? 0;
            s.Prenotazioni.Add(prenotazione);
            s.AvvisaCanale(salone, prenotazione, "NP");
            return "OK|" + prenotazione.ID;
        }

        /// <summary>{id_prestazionepacchetto}: the header that the bookings of a package share → "OK|id".</summary>
        public static object CreaPrenotazionePacchetto(State s, Richiesta r)
        {
            var pacchetto = new PrenotazionePacchetto
            {
                ID = State.NuovoId(s.PrenotazioniPacchetto, p => p.ID),
                ID_PrestazionePacchetto = r.Int("id_prestazionepacchetto"),
                CreataIl = DateTime.Now
            };
            s.PrenotazioniPacchetto.Add(pacchetto);
            return "OK|" + pacchetto.ID;
        }

        /// <summary>{id, importo}: the booking is paid (the amount in either decimal style) → "OK".</summary>
        public static object PrenotazionePagata(State s, Richiesta r)
        {
            var prenotazione = s.Prenotazioni.FirstOrDefault(p => p.ID == r.Int("id"));
            if (prenotazione == null || !decimal.TryParse((r["importo"] ?? "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var importo))
                return "KO";
            prenotazione.Pagato = true;
            prenotazione.ImportoPagato = importo;
            return "OK";
        }

        #endregion
    }
}
