/*
 * Holds the bindable state of a Step: text, color, active flag and opacity, each raising
 * PropertyChanged when assigned through its public property.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Xamarin.Forms;

namespace ObneLin.Models
{
    public class Step : INotifyPropertyChanged
    {
        
        private string descrizione { get; set; }
        public string Descrizione { get => descrizione;
            set {
                descrizione = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Descrizione"));
            }
        }

        /// <summary>
        /// Color is written as System.Drawing.Color because Xamarin.Forms, also imported, defines
        /// its own Color. The backing colore is public, so assigning it directly changes Colore
        /// without notifying.
        /// </summary>
        public System.Drawing.Color colore { get; set; }
        public System.Drawing.Color Colore {  get => colore;
            set
            {
                colore = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Colore"));
            }
        }

        private bool isActive { get; set; }
        public bool IsActive
        {
            get => isActive;
            set {
                isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive")); }
        }

        /// <summary>
        /// Opacity starts at 0 until set.
        /// </summary>
        private float opacity { get; set; }
        public float Opacity { get => opacity;
            set { opacity = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Opacity")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
