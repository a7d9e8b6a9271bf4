// Stand-in for FFImageLoading.Svg.Forms' SvgCachedImage: a CachedImage showing an SVG source.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
