/*
 * Represents one time band with the availability ids, free minutes and services behind it. Attiva
 * and the two Pacchetto lists notify when assigned; the other properties do not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class FasciaConNPostazioni: INotifyPropertyChanged
    {
        public List<int> ID_Disponibilita { get; set; }
        
        public int NMinutiLiberi { get; set; }
        
        public string Descrizione { get; set; }
        
        /// <summary>
        /// Inizio and Fine are not checked for order, and NMinutiLiberi is not derived from them.
        /// </summary>
        public TimeSpan Inizio { get; set; }
        
        public TimeSpan Fine { get; set; }
        
        public bool InizioMezzaFascia { get; set; }

        private bool attiva { get; set; }
        public bool Attiva
        {
            get => attiva;
            set
            {
                attiva = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Attiva)));
            }
        }

        /// <summary>
        /// Only replacing the list raises PropertyChanged; adding or removing items in a List does
        /// not, so callers assign a new list to refresh bound views.
        /// </summary>
        private List<int> id_disponibilitapacchetto { get; set; }
        public List<int> ID_DisponibilitaPacchetto
        {
            get => id_disponibilitapacchetto;
            set
            {
                id_disponibilitapacchetto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ID_DisponibilitaPacchetto)));
            }
        }

        /// <summary>
        /// Nothing here keeps this list the same length as ID_DisponibilitaPacchetto.
        /// </summary>
        private List<bool> iniziomezzafasciapacchetto { get; set; }
        public List<bool> InizioMezzaFasciaPacchetto
        {
            get => iniziomezzafasciapacchetto;
            set
            {
                iniziomezzafasciapacchetto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InizioMezzaFasciaPacchetto)));
            }
        }

        public ObservableCollection<Prestazione> ElencoPrestazioni { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
