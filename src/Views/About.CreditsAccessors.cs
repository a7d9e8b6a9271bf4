/*
 * Static helpers read and write the Name and Object strings of a Credits instance, and skip null
 * instances.
 */
namespace ObneLin.Views
{
    public partial class About : Xamarin.Forms.ContentPage
    {
        sealed partial class CreditsAccessors
        {
            static void SetName(global::ObneLin.Models.Credits c, string e)
            {
                if (c != null)
                    c.Name = e;
            }

            static object GetCreditsForName(global::ObneLin.Models.Credits c) => c;

            /// <summary>
            /// Gives the Object string paired with true, or (null, false) for a null Credits, so
            /// callers can tell a missing instance from an empty value.
            /// </summary>
            static (string, bool) GetObject(global::ObneLin.Models.Credits c) =>
                c != null ? (c.Object, true) : default((string, bool));

            static void SetObject(global::ObneLin.Models.Credits c, string e)
            {
                if (c != null)
                    c.Object = e;
            }

            static object GetCreditsForObject(global::ObneLin.Models.Credits c) => c;
        }
    }
}
