/*
 * Represents one band of the day using Xamarin.Forms colors. ColoreSfera, Opacity and
 * ColorePeriodo notify on every set; inizio, fine, descrizione and IsActive do not.
 */
using Xamarin.Forms;
using System.ComponentModel;

namespace ObneLin.Models
{
    public class FasciaGiorno : INotifyPropertyChanged
    {
        /// <summary>
        /// inizio and fine are plain ints with no range or order check here.
        /// </summary>
        public int inizio { get; set; }

        public int fine { get; set; }

        public string descrizione { get; set; }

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
        /// IsActive does not notify, so changing it after binding leaves a bound view showing the
        /// old value.
        /// </summary>
        public bool IsActive { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
