using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotaOra : ContentPage
    {
        /// <summary>
        /// Loads one step of the bar; InitializeComponent hands it the page and its ancestors.
        /// </summary>
        private sealed class StepsItemTemplate
        {
            internal object[] parentValues;
            internal PrenotaOra root;

            internal object LoadDataTemplate()
            {
                return root.CreateStepTemplate().CreateContent();
            }
        }

        /// <summary>
        /// Loads one day-part chip (all, until 12, 13-16, from 17).
        /// </summary>
        private sealed class FasceGiornoItemTemplate
        {
            internal object[] parentValues;
            internal PrenotaOra root;

            internal object LoadDataTemplate()
            {
                return CreaFasciaGiorno();
            }
        }
    }
}
