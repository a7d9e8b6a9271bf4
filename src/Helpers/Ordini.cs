using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    /// <summary>
    /// The totals of the order being made, kept in App.nuovoOrdine.
    /// </summary>
    public static partial class Ordini
    {
        /// <summary>
        /// Fills TotaleArticoli (the sum of the rows' Importo), SpeseTrasporto and TotaleDocumento
        /// of App.nuovoOrdine from the salon's shop settings. Shipping is the salon's, and free
        /// when the articles total is above the salon's threshold (0 = none), when there is
        /// nothing to ship, or when the settings are missing. Whether the goods are collected in
        /// the salon is chosen after the totals are shown; the backend leaves shipping out then.
        /// </summary>
        public static Task CalcolaTotaleOrdine(ObservableCollection<RigaCarrello> righe, BarbiereImpostazioni impostazioni)
        {
            var ordine = App.nuovoOrdine;
            ordine.TotaleArticoli = righe?.Sum(r => r.Importo) ?? decimal.Zero;

            bool gratis = impostazioni == null
                || ordine.TotaleArticoli == decimal.Zero
                || (impostazioni.NoSpeseTrasportoSuperato > 0 && ordine.TotaleArticoli > impostazioni.NoSpeseTrasportoSuperato);

            ordine.SpeseTrasporto = gratis ? decimal.Zero : impostazioni.SpeseTrasporto;
            ordine.TotaleDocumento = ordine.TotaleArticoli + ordine.SpeseTrasporto;
            return Task.CompletedTask;
        }
    }
}
