/*
 * Wraps one Xamarin.Forms ImageSource so a bound view can show a photo. Assigning
 * PhotoImageSource, even to null or to the same source, raises PropertyChanged so the view reads
 * it again.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System.ComponentModel;

namespace ObneLin.Models
{
    public class PrestazioneFoto : INotifyPropertyChanged
    {
        private ImageSource photoImageSource { get; set; }
        public ImageSource PhotoImageSource
        {
            get
            {
                return photoImageSource;
            }
            set
            {
                photoImageSource = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PhotoImageSource"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
