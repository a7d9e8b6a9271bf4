namespace ObneLin.Views
{
    public partial class ProfiloDestinatario
    {
        /// <summary>
        /// One payment/delivery option of ListaPagamentoMerce, for the DataTemplate of InitializeComponent.
        /// </summary>
        private object LoadPagamentoMerceTemplate() => CreateOrdinamentoView();
    }
}
