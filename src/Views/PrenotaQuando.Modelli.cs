using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        /// <summary>
        /// The template of one station × day entry, built by PostazioneTemplate.
        /// </summary>
        private DataTemplate CreatePostazioneTemplate() => new DataTemplate(new PostazioneTemplate().LoadDataTemplate);
    }
}
