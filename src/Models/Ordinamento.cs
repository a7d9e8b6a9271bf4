/*
 * Represents one option with a label, Xamarin.Forms colors and an opacity. Descrizione,
 * ColoreSfera, Opacity and ColorePeriodo notify on every set; IsActive, IsVisibleColoreSfera,
 * NProg and ID do not, so changes to those after binding go unseen.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace ObneLin.Models
{
    public class Ordinamento : INotifyPropertyChanged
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

        /// <summary>
        /// Opacity is a float with no clamping here, so values outside 0 to 1 are stored as given.
        /// </summary>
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
        /// NProg and ID are plain ints; nothing here orders items by NProg or checks either for
        /// uniqueness.
        /// </summary>
        public int NProg { get; set; }
        public int ID { get; set; }
        
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
