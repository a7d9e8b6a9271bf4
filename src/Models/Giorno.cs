/*
 * Represents one calendar day with its label, colors, date, morning and afternoon spans, and two
 * flags. ColoreDescrizione, ColoreBoxView, Suggerito, Data and SeSiLibera notify on every set;
 * Descrizione, IsActive and the four TimeSpans do not.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class Giorno : INotifyPropertyChanged
    {
        /// <summary>
        /// Descrizione is not derived from Data; callers set both and keep them consistent.
        /// </summary>
        public string Descrizione { get; set; }

        private Color coloreDescrizione { get; set; }
        public Color ColoreDescrizione
        {
            get => coloreDescrizione;
            set
            {
                coloreDescrizione = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColoreDescrizione)));
            }
        }

        private Color coloreBoxView { get; set; }
        public Color ColoreBoxView
        {
            get => coloreBoxView;
            set
            {
                coloreBoxView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColoreBoxView)));
            }
        }

        /// <summary>
        /// IsActive does not notify, so changing it after binding leaves a bound view showing the
        /// old state.
        /// </summary>
        public bool IsActive { get; set; }

        private bool suggerito { get; set; }
        public bool Suggerito
        {
            get => suggerito;
            set
            {
                suggerito = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Suggerito)));
            }
        }

        private DateTime data { get; set; }
        public DateTime Data
        {
            get => data;
            set
            {
                data = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Data)));
            }
        }


        /// <summary>
        /// The spans default to TimeSpan.Zero and nothing checks that each start precedes its end
        /// or that the morning ends before the afternoon starts.
        /// </summary>
        public TimeSpan MattinaInizio { get; set; }
        public TimeSpan MattinaFine { get; set; }
        public TimeSpan PomeriggioInizio { get; set; }
        public TimeSpan PomeriggioFine { get; set; }

        private bool sesilibera { get; set; }
        public bool SeSiLibera
        {
            get => sesilibera;
            set
            {
                sesilibera = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeSiLibera)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
