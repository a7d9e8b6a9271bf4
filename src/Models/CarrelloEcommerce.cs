/*
 * Models a shopping cart: RigaCarrello is one line that notifies bound views when Quantita,
 * Importo or Disponibile change, and NuovoOrdine groups those lines with totals, billing data and
 * the shop id.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ObneLin.Models
{
    public class RigaCarrello: INotifyPropertyChanged
    {
        public int ID_Articolo { get; set; }
        public string Descrizione { get; set; }

        private decimal quantita { get; set; }
        public decimal Quantita
        {
            get => quantita;
            set
            {
                quantita = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantita)));
            }
        }

        public decimal Prezzo { get; set; }

        private decimal importo { get; set; }

        /// <summary>
        /// Importo is not recomputed from Quantita and Prezzo; with Quantita 2 and Prezzo 5.50 it
        /// keeps its old value until the caller assigns 11.00.
        /// </summary>
        public decimal Importo
        {
            get => importo;
            set
            {
                importo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Importo)));
            }
        }

        public string Immagine { get; set; }

        private bool disponibile { get; set; }
        public bool Disponibile
        {
            get => disponibile;
            set
            {
                disponibile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Disponibile)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class NuovoOrdine
    {
        public ObservableCollection<RigaCarrello> ElencoRighe { get; set; }

        public decimal TotaleArticoli { get; set; }

        public decimal SpeseTrasporto { get; set; }

        /// <summary>
        /// Totals are stored, not derived; TotaleDocumento is not summed from TotaleArticoli and
        /// SpeseTrasporto here, and ElencoRighe stays null until assigned.
        /// </summary>
        public decimal TotaleDocumento { get; set; }

        public ClienteFatturazione cliente { get; set; }

        public int id_barbiere { get; set; }

        public string nomeapp { get; set; }
    }
}
