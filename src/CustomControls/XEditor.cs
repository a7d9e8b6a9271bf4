using Xamarin.Forms;

namespace ObneLin.CustomControls
{
    /// <summary>
    /// An editor whose platform renderer draws no border.
    /// </summary>
    public class XEditor : Editor
    {
    }
}
