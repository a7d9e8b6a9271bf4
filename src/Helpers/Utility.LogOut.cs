using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Xamarin.Essentials;

namespace ObneLin.Helpers
{
    public static partial class Utility
    {
        /// <summary>
        /// Forgets the customer saved on the device (the values ScriviLeggiDatiLocali reads at the
        /// start) and what was read for them, so the next start opens FirstPage.
        /// </summary>
        public static Task ClienteLogOut()
        {
            Preferences.Set("ID_Cliente", 0);
            Preferences.Set("ID_ClienteNeutro", 0);
            Preferences.Set("ID_Barbiere", 0);
            Preferences.Set("GUID_Barbiere", null);
            Preferences.Set("GUID_ClienteNeutro", null);
            Preferences.Set("TipoProfessionista", null);
            Preferences.Set("NCellulare", "");

            App.ID_Cliente = 0;
            App.ID_ClienteNeutro = 0;
            App.ID_Barbiere = 0;
            App.GUID_Barbiere = null;
            App.GUID_ClienteNeutro = null;
            App.TipoProfessionista = null;
            App.NomeCliente = null;

            Barrel.Current.EmptyAll();
            return Task.CompletedTask;
        }
    }
}
