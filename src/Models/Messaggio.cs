/*
 * Holds one message with a read flag that notifies bound views.
 */
using System;
using System.ComponentModel;

namespace ObneLin.Models
{
    public class Messaggio: INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Testo { get; set; }
        public string Titolo { get; set; }
        public DateTimeOffset DataOra { get; set; }

        /// <summary>
        /// The backing letto is public, so writing it directly changes Letto without raising
        /// PropertyChanged.
        /// </summary>
        public bool letto { get; set; }
        public bool Letto
        {
            get => letto;
            set
            {
                letto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Letto)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
