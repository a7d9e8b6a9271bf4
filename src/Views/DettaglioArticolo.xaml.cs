using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class DettaglioArticolo : ContentPage
    {
        public DettaglioArticolo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the view model the shake of the quantity, which it runs when a quantity is refused.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is ViewModels.DettaglioArticoloViewModel vm)
                vm.ShakeCommandQ = new Command(async () => await Scuoti(EntryQuantita));
        }

        internal static async Task Scuoti(View view)
        {
            await view.TranslateTo(-15, 0, 50);
            await view.TranslateTo(15, 0, 50);
            await view.TranslateTo(0, 0, 50);
        }
    }
}
