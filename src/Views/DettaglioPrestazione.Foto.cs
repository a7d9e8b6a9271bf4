using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class DettaglioPrestazione : ContentPage
    {
        /// <summary>
        /// The dots under the photo carousel, made in InitializeComponent.
        /// </summary>
        private IndicatorView indicatorView;

        /// <summary>
        /// One photo of the carousel: the PrestazioneFoto's image, filling the carousel's height.
        /// </summary>
        private object CreaTemplateFoto()
        {
            var foto = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            foto.SetBinding(Image.SourceProperty, "PhotoImageSource");
            return foto;
        }
    }
}
