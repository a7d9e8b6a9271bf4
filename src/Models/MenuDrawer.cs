/*
 * Holds one menu entry whose Descrizione, Icona and LineaColorata each raise PropertyChanged when
 * set, so a bound view updates when any of them change.
 */
using System.ComponentModel;

namespace ObneLin.Models
{
    public class MenuDrawer : INotifyPropertyChanged
    {
        private string descrizione { get; set; }

        public string Descrizione
        {
            get => descrizione;
            set
            {
                descrizione = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Descrizione)));
            }
        }

        private string icona { get; set; }
        public string Icona
        {
            get => icona;
            set
            {
                icona = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Icona)));
            }
        }

        /// <summary>
        /// LineaColorata is a string rather than a Color, so any color parsing happens in the
        /// binding or the caller.
        /// </summary>
        private string lineaColorata { get; set; }
        public string LineaColorata
        {
            get => lineaColorata;
            set
            {
                lineaColorata = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LineaColorata)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
