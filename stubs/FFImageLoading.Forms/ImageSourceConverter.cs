// Stand-in for FFImageLoading.Forms' ImageSourceConverter: an absolute URI (resource://, http(s)://) becomes
// a UriImageSource, anything else a file.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file"
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }
}
