/*
 * Sets up a Xamarin.Forms page whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObneLin.Models;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            // Loads the XAML-declared controls, so code using them must follow this call.
            InitializeComponent();

        }



    }

}
