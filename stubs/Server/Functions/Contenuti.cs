// Stand-in for the backend's functions: the salon's contents (photo store access, notice board, chat bot page).
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Contenuti
    {
        /// <summary>{id_barbiere, permessi}: a SAS address of the photo container, valid one hour, with the permissions asked
        /// ("R" = read); "KO" for an unknown salon. The blob store does not check the signature.</summary>
        public static object ChiediSAS(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere"));
            var permessi = (r["permessi"] ?? "").ToLowerInvariant();
            if (salone == null || permessi == "")
                return "KO";
            var scadenza = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            var firma = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salone.GUID + "|" + permessi + "|" + scadenza)));
            return $"https://storage.example/barbershop?sv=2020-08-04&sr=c&sp={permessi}&se={Uri.EscapeDataString(scadenza)}&sig={Uri.EscapeDataString(firma)}";
        }

        /// <summary>{id}: "True" when the salon's photos sit in a folder named after its GUID, else "False"; "KO" when unknown.</summary>
        public static object LeggiBarbiereBlobPerGuid(State s, Richiesta r) =>
            s.Salone(r.Int("id")) is Salone salone ? (salone.Impostazioni.BlobPerGuid ? "True" : "False") : "KO";

        /// <summary>{id}: the salon's notice board (HTML), "" when it has none.</summary>
        public static object LeggiBarbiereBacheca(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.Bacheca ?? "";

        /// <summary>{id}: the page of the salon's chat bot (HTML), "" when it has none.</summary>
        public static object LeggiBarbiereChatBot(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.ChatBot ?? "";
    }
}
