using Xamarin.Forms;

namespace ObneLin.CustomControls
{
    /// <summary>
    /// An entry whose platform renderer draws no border; the theme's StileEntry style targets it.
    /// </summary>
    public class EntryWithoutBorders : Entry
    {
    }
}
