// Stand-in for the backend's functions: the salon's shop (articles, stock, online orders).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Ecommerce
    {
        /// <summary>{id_barbiere}: the salon's settings (BarbiereImpostazioni and the shop flags), "" for an unknown salon.</summary>
        public static object LeggiDatiEcommerceBarbiere(State s, Richiesta r) =>
            (object)s.Salone(r.Int("id_barbiere"))?.Impostazioni ?? "";

        /// <summary>{id_barbiere, ecommerce}: the salon's articles (with "1" only those sold online), Disponibilita = stock.</summary>
        public static object ListaArticoli(State s, Richiesta r)
        {
            var articoli = s.Salone(r.Int("id_barbiere"))?.Articoli ?? new List<Articolo>();
            return articoli.Where(a => r["ecommerce"] != "1" || a.Ecommerce).Select(a => new
            {
                a.ID, a.Descrizione, a.Colore, a.ID_Fornitore, a.ID_GruppoMerceologico, a.PrezzoVendita, a.InOfferta,
                a.PrezzoVenditaInOfferta, a.DescrizioneLunga, Immagine = a.Immagine ?? "", a.Suggerimento,
                Disponibilita = a.Stock, a.Url
            }).ToList();
        }

        /// <summary>{id_barbiere, listaarticoli "12|40"}: for each id, whether the salon has it in stock.</summary>
        public static object DisponibilitaArticoli(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere"));
            return (r["listaarticoli"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries)
                .Select(t => int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0)
                .Distinct()
                .Select(id => new { ID = id, Disponibile = salone?.Articoli.FirstOrDefault(a => a.ID == id && a.Ecommerce)?.Stock > 0 })
                .ToList();
        }

        /// <summary>
        /// {nuovoordine: the app's NuovoOrdine as JSON}: the rows with a quantity become an online
        /// order (document type 28) of the customer at the salon's prices, the stock goes down and
        /// the confirmation mail is recorded → "OK". An unknown customer or article, no quantity,
        /// or more than the stock → "KO", and nothing changes.
        /// </summary>
        public static object InvioEmailOrdine(State s, Richiesta r)
        {
            JObject ordine;
            try { ordine = JObject.Parse(r["nuovoordine"] ?? ""); } catch (JsonException) { return "KO"; }

            var salone = s.Salone(ordine.Value<int?>("id_barbiere") ?? 0);
            var dati = ordine["cliente"] as JObject;
            var cliente = s.Cliente(dati?.Value<int?>("ID") ?? 0);
            if (salone == null || cliente == null || cliente.ID_Barbiere != salone.ID)
                return "KO";

            var righe = new List<(Articolo Articolo, decimal Quantita)>();
            foreach (var riga in (ordine["ElencoRighe"] as JArray ?? new JArray()).OfType<JObject>())
            {
                decimal quantita = riga.Value<decimal?>("Quantita") ?? 0;
                if (quantita <= 0)
                    continue;
                var articolo = salone.Articoli.FirstOrDefault(a => a.ID == riga.Value<int?>("ID_Articolo") && a.Ecommerce);
                if (articolo == null)
                    return "KO";
                righe.Add((articolo, quantita));
            }
            if (righe.Count == 0 || righe.GroupBy(x => x.Articolo).Any(g => g.Sum(x => x.Quantita) > g.Key.Stock))
                return "KO";

            bool ritiro = dati.Value<bool?>("RitiroInNegozio") ?? false;
            var documento = new Documento
            {
                ID = State.NuovoId(s.Documenti, d => d.ID),
                ID_Cliente = cliente.ID,
                Data = DateTime.Now,
                Colore = cliente.Colore,
                RitiroInNegozio = ritiro,
                Fatturazione = dati.ToString(Formatting.None)
            };
            foreach (var (articolo, quantita) in righe)
            {
                decimal prezzo = articolo.InOfferta ? articolo.PrezzoVenditaInOfferta : articolo.PrezzoVendita;
                documento.Righe.Add(new RigaDocumento
                {
                    ID_Articolo = articolo.ID, Codice = articolo.Codice, Descrizione = articolo.Descrizione, Quantita = quantita,
                    Prezzo = prezzo, Importo = Math.Round(prezzo * quantita, 2, MidpointRounding.AwayFromZero), IvaAssoluta = articolo.AliquotaIVA
                });
                articolo.Stock -= (int)quantita;
            }

            var impostazioni = salone.Impostazioni;
            decimal totaleArticoli = documento.Righe.Sum(x => x.Importo);
            bool gratis = ritiro || (impostazioni.NoSpeseTrasportoSuperato > 0 && totaleArticoli > impostazioni.NoSpeseTrasportoSuperato);
            documento.SpeseTrasporto = gratis ? 0 : impostazioni.SpeseTrasporto;
            s.Documenti.Add(documento);

            var testo = new StringBuilder();
            foreach (var riga in documento.Righe)
                testo.AppendLine($"{riga.Descrizione} x {riga.Quantita:0.##}: {riga.Importo:0.00} €");
            testo.AppendLine($"Spese di trasporto: {documento.SpeseTrasporto:0.00} €");
            testo.AppendLine($"Totale: {totaleArticoli + documento.SpeseTrasporto:0.00} €");
            testo.AppendLine(ritiro ? $"Ritiro in negozio: {impostazioni.Indirizzo}, {impostazioni.Comune}" : Consegna(dati, cliente));
            s.Posta.Add(new Mail
            {
                DataOra = documento.Data,
                A = string.IsNullOrEmpty(dati.Value<string>("email")) ? cliente.Email : dati.Value<string>("email"),
                Oggetto = $"Ordine n. {documento.ID} - {impostazioni.Descrizione}",
                Testo = testo.ToString()
            });
            return "OK";
        }

        /// <summary>Where the goods go: the recipient given with the order, else the customer's own address.</summary>
        static string Consegna(JObject dati, Cliente cliente)
        {
            string destinatario = dati.Value<string>("Destinatario");
            return string.IsNullOrWhiteSpace(destinatario)
                ? $"Consegna a: {cliente.Descrizione}, {cliente.Indirizzo}, {cliente.CAP} {cliente.Comune} ({cliente.Provincia})"
                : $"Consegna a: {destinatario}, {dati.Value<string>("DestinatarioIndirizzo")}, {dati.Value<string>("DestinatarioCAP")} {dati.Value<string>("DestinatarioComune")} ({dati.Value<string>("DestinatarioProvincia")})";
        }
    }
}
