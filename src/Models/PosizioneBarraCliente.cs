/*
 * Holds one positioned action entry, labelled by Azione in the debugger; only Immagine notifies,
 * so changing NPosizione or Azione after binding goes unseen, and nothing checks NPosizione for
 * uniqueness.
 */
using System.ComponentModel;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Azione, nq}")]
    public class PosizioneBarraCliente : INotifyPropertyChanged
    {
        public int ID { get; set; }

        public int NPosizione { get; set; }
        public string Azione { get; set; }

        private string immagine { get; set; }
        public string Immagine
        {
            get => immagine;
            set
            {
                immagine = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Immagine)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
