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

            // The pages read the fonts as strings, as {StaticResource} gives them: each OnPlatform
            // of the app's own resources and of the theme becomes this platform's value.
            foreach (var dizionario in risorse.MergedDictionaries.Prepend(risorse))
            {
                foreach (var chiave in dizionario.Keys.ToList())
                {
                    if (dizionario[chiave] is OnPlatform<string> valore)
                    {
                        dizionario[chiave] = (string)valore;
                    }
                }
            }
        }
    }
}
