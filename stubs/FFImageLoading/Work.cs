// Stand-in for the FFImageLoading core assembly: the FFImageLoading.Work types the app names.
namespace FFImageLoading.Work
{
    /// <summary>A transformation applied to a CachedImage (see FFImageLoading.Transformations).</summary>
    public interface ITransformation
    {
    }

    /// <summary>The kind of an image's source; the app only uses it as a property type.</summary>
    public enum ImageSource
    {
    }
}
