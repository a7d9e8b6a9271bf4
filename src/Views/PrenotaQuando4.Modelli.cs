using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotaQuando4 : ContentPage
    {
        /// <summary>
        /// One day × station card of the list.
        /// </summary>
        private object CreaTemplateData() => CreateDataPostazioneTemplate();
    }
}
