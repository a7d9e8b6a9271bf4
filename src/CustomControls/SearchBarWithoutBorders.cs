using Xamarin.Forms;

namespace ObneLin.CustomControls
{
    /// <summary>
    /// A search bar whose platform renderer draws no border; the theme's BarraDiRicerca style
    /// targets it.
    /// </summary>
    public class SearchBarWithoutBorders : SearchBar
    {
    }
}
