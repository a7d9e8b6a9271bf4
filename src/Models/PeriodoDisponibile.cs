/*
 * Represents one period option with a label, System.Drawing colors, an opacity and a DateTime
 * range.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ObneLin.Models
{
    public class PeriodoDisponibile : INotifyPropertyChanged
    {
        public string Periodo { get; set; }


        /// <summary>
        /// ColoreSfera, Opacity and ColorePeriodo notify on every set; Periodo, IsActive,
        /// IsVisibleColoreSfera, the range and Raggruppamento do not.
        /// </summary>
        private Color coloreSfera { get; set; }
        public Color ColoreSfera
        {
            get => coloreSfera;
            set
            {
                coloreSfera = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColoreSfera)));
            }

        }

        private float opacity { get; set; }
        public float Opacity
        {
            get => opacity;
            set
            {
                opacity = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Opacity)));
            }

        }

        private Color colorePeriodo { get; set; }
        public Color ColorePeriodo
        {
            get => colorePeriodo;
            set
            {
                colorePeriodo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColorePeriodo)));
            }

        }

        public bool IsActive { get; set; }
        public bool IsVisibleColoreSfera { get; set; }
        /// <summary>
        /// Inizio and Fine are not checked for order, and Periodo is not built from them; callers
        /// keep the label and range consistent.
        /// </summary>
        public DateTime Inizio { get; set; }
        public DateTime Fine { get; set; }
        /// <summary>
        /// Raggruppamento is a free string, so any grouping of periods by it is done by the caller.
        /// </summary>
        public string Raggruppamento { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
