using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views {
    public partial class DettaglioDocumento : global::Xamarin.Forms.ContentPage {
    }
}
