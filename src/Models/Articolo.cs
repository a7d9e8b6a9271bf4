/*
 * Describes a catalogue item with pricing and display fields for UI binding. Only
 * IsVisibleActivityIndicator raises PropertyChanged, so a bound view refreshes for it alone;
 * changes to any other property after binding go unseen.
 */
using System.ComponentModel;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class Articolo: INotifyPropertyChanged
    {       
        public int ID { get; set; }

        public string Descrizione { get; set; }

        public string Colore { get; set; }

        public int ID_Fornitore { get; set; }

        public int ID_GruppoMerceologico {get;set;}

        public decimal PrezzoVendita { get; set; }

        public bool InOfferta { get; set; }

        /// <summary>
        /// Both prices are stored separately and nothing here picks between them by InOfferta;
        /// callers choose which one to show or charge.
        /// </summary>
        public decimal PrezzoVenditaInOfferta { get; set; }

        public string DescrizioneLunga { get; set; }

        public string Immagine { get; set; }

        private bool isVisibleActivityIndicator { get; set; }
        public bool IsVisibleActivityIndicator
        {
            get => isVisibleActivityIndicator;
            set
            {
                isVisibleActivityIndicator = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleActivityIndicator)));
            }
        }

        public string Suggerimento { get; set; }

        public int Disponibilita { get; set; }

        public string Url { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
