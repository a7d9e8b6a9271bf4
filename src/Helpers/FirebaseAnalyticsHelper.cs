using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace ObneLin.Helpers
{
    /// <summary>
    /// The screens and page errors the pages report; both go to the analytics events.
    /// </summary>
    public static partial class FirebaseAnalyticsHelper
    {
        public static void InviaErroreInPagina(string azione, string pagina, Exception ex)
        {
            Analytics.TrackEvent("ErroreInPagina", new Dictionary<string, string> { { "Azione", azione }, { "Pagina", pagina }, { "Errore", ex.Message } });
        }

        public static void CurrentScreen(string pagina)
        {
            Analytics.TrackEvent("Schermata", new Dictionary<string, string> { { "Pagina", pagina } });
        }
    }
}
