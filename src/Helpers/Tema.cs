using System.Linq;
using ObneLin.ThemeResources;
using Xamarin.Forms;

namespace ObneLin.Helpers
{
    public static class Tema
    {
        /// <summary>
        /// Merges the app's theme into the application resources, once: the start runs again on
        /// resume from the settings, and a second copy would add nothing.
        /// </summary>
        public static void ApplicaTema()
        {
            var risorse = Application.Current.Resources;
            if (!risorse.MergedDictionaries.OfType<EstetistaTheme>().Any())
            {
                risorse.MergedDictionaries.Add(new EstetistaTheme());
            }
            // As the platform's compiled XAML gives them, and as the pages read them ((string)…),
            // the OnPlatform texts (fonts) hold the text of the platform the app runs on.
            foreach (var dizionario in new[] { risorse }.Concat(risorse.MergedDictionaries))
            {
                foreach (var voce in dizionario.Where(v => v.Value is OnPlatform<string>).ToList())
                {
                    dizionario[voce.Key] = (string)(OnPlatform<string>)voce.Value;
                }
            }
        }
    }
}
