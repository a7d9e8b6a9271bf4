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
