/*
 * Describes a stored item with folder, type and names for a bound list. FolderName, Tipo, Nome and
 * NomeCompleto raise PropertyChanged on every set, even when the value is unchanged, so listeners
 * are told each time.
 */
using System.ComponentModel;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Nome, nq}")]
    public class ElementoBlob : INotifyPropertyChanged
    {
        /// <summary>
        /// ImageFolder does not notify, so a view bound to it will not update if it changes after
        /// binding.
        /// </summary>
        public string ImageFolder { get; set; }

        private string foldername { get; set; }
        public string FolderName
        {
            get => foldername;
            set
            {
                foldername = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
            }
        }

        private string tipo { get; set; }
        public string Tipo
        {
            get => tipo;
            set
            {
                tipo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tipo)));
            }
        }

        private string nome { get; set; }
        public string Nome
        {
            get => nome;
            set
            {
                nome = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Nome)));
            }
        }

        /// <summary>
        /// NomeCompleto is set on its own and is not built from FolderName and Nome here; callers
        /// keep them consistent.
        /// </summary>
        private string nomecompleto { get; set; }
        public string NomeCompleto
        {
            get => nomecompleto;
            set
            {
                nomecompleto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NomeCompleto)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
