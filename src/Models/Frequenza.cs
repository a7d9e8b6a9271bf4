/*
 * Holds a labelled option with a sphere color, an opacity and a period color, notifying on every
 * set of those three.
 */
using System.ComponentModel;
using System.Drawing;

namespace ObneLin.Models
{
    public class Frequenza : INotifyPropertyChanged
    {
        public string descrizione { get; set; }

        /// <summary>
        /// Color here is System.Drawing.Color, not the Xamarin.Forms.Color used by FasciaGiorno and
        /// Ordinamento, so values cannot be assigned between those classes without conversion.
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

        /// <summary>
        /// IsActive and descrizione do not notify, so changing them after binding leaves a bound
        /// view unchanged.
        /// </summary>
        public bool IsActive { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
