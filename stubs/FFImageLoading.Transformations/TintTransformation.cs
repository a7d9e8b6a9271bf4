// Stand-in for FFImageLoading.Transformations' TintTransformation: keeps the tint settings.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }
    }
}
