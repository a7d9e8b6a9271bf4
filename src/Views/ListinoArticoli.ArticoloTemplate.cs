namespace ObneLin.Views
{
    public partial class ListinoArticoli
    {
        /// <summary>
        /// The loader of the article rows that InitializeComponent hands to the list's
        /// DataTemplate: each row is the card of CreateArticoloItemView.
        /// </summary>
        private sealed class ArticoloTemplate
        {
            internal object[] parentValues;
            internal ListinoArticoli root;

            internal object LoadDataTemplate() => root.CreateArticoloItemView();
        }
    }
}
