using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObneLin.Helpers
{
    /// <summary>
    /// The customer's identity saved on the device. Each Leggi method loads one saved value into
    /// its App field; a value never saved leaves 0 or null, so the start goes to FirstPage.
    /// </summary>
    public static class ScriviLeggiDatiLocali
    {
        public static Task LeggiID_Cliente()
        {
            App.ID_Cliente = Preferences.Get("ID_Cliente", 0);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The push token belongs to the neutral customer (AddDeviceUser sends the two together),
        /// so it is loaded here as well, before App sends it again at start.
        /// </summary>
        public static Task LeggiID_ClienteNeutro()
        {
            App.ID_ClienteNeutro = Preferences.Get("ID_ClienteNeutro", 0);
            App.TokenFCM = Preferences.Get("TokenFCM", "");
            return Task.CompletedTask;
        }

        public static Task LeggiID_Barbiere()
        {
            App.ID_Barbiere = Preferences.Get("ID_Barbiere", 0);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The salon's address is saved with the salon (login and the salon refresh), so it is
        /// loaded here as well, for the place of the calendar events.
        /// </summary>
        public static Task LeggiGUID_Barbiere()
        {
            App.GUID_Barbiere = Preferences.Get("GUID_Barbiere", null);
            App.BarbiereIndirizzo = Preferences.Get("BarbiereIndirizzo", null);
            return Task.CompletedTask;
        }

        public static Task LeggiGUID_ClienteNeutro()
        {
            App.GUID_ClienteNeutro = Preferences.Get("GUID_ClienteNeutro", null);
            return Task.CompletedTask;
        }

        public static Task LeggiTipoProfessionista()
        {
            App.TipoProfessionista = Preferences.Get("TipoProfessionista", null);
            return Task.CompletedTask;
        }

        public static Task<string> LeggiNCellulare()
        {
            return Task.FromResult(Preferences.Get("NCellulare", ""));
        }

        /// <summary>
        /// Saves the identity the backend answers at login or registration under the same keys
        /// (the ids as numbers, the rest as text; a key not answered keeps its saved value), then
        /// loads it into App as the start does.
        /// </summary>
        public static Task ScriviDatiCliente(IDictionary<string, string> dati)
        {
            foreach (var chiave in new[] { "ID_Cliente", "ID_ClienteNeutro", "ID_Barbiere" })
            {
                if (dati.TryGetValue(chiave, out var id)) Preferences.Set(chiave, int.Parse(id));
            }
            foreach (var chiave in new[] { "GUID_Barbiere", "GUID_ClienteNeutro", "TipoProfessionista", "NCellulare", "NomeBarbiere", "BarbiereIndirizzo" })
            {
                if (dati.TryGetValue(chiave, out var testo)) Preferences.Set(chiave, testo);
            }
            return Task.WhenAll(LeggiID_Cliente(), LeggiID_ClienteNeutro(), LeggiID_Barbiere(), LeggiGUID_Barbiere(), LeggiGUID_ClienteNeutro(), LeggiTipoProfessionista());
        }
    }
}
