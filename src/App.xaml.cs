/*
 * Starts the Prism application and keeps the app-wide session state in static fields that pages
 * read and write. On start, OnInitialized sets up the cache, the colour list, the per-platform
 * margins and the theme. It awaits a batch of ScriviLeggiDatiLocali calls and then chooses the
 * first page from ID_Cliente, ID_Barbiere and ID_BarbiereAppPersonalizzata. It also wires Firebase
 * push handlers that show toasts or alerts and send the device token to a remote function through
 * AddDeviceUser, plus a local-notification handler that can open the rating page. OnResume can
 * rerun that whole start, and incoming app links either show a message or go to the system.
 */
using Acr.UserDialogs;
using Azure;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.DeviceOrientation;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using Polly;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin
{
    public partial class App : PrismApplication
    {
        #region Variabili

        /// <summary>
        /// Null until PopolaColori runs in OnInitialized; each later run replaces the list with a
        /// new one holding the same 15 hex strings.
        /// </summary>
        public static List<string> TuttiIColori;
        /// <summary>
        /// One static collection shared by every page, so bindings on it see each change made
        /// anywhere in the app.
        /// </summary>
        public static ObservableCollection<RigaCarrello> ListaRigheCarrello = new ObservableCollection<RigaCarrello>();
        public static int ID_Barbiere = 0;
        public static string GUIDBarbierePerPdf;
        public static string GUIDClienteNeutroPerPdf;
        public static int ID_Cliente = 0;        
        public static string GUID_Barbiere;
        public static string GUID_ClienteNeutro;
        public static int ID_ClienteNeutro = 0;
        public static string TipoAccount;
        public static string StorageConnection;
        public static string BarbiereIndirizzo;
        public static string Token;
        public static string TokenFCM;
        public static string NomeCliente;
        public static string TipoPagamento;
        public static NuovoOrdine nuovoOrdine = new NuovoOrdine();
        /// <summary>
        /// Besides choosing the first page, this value also names the cache: with 2706 the
        /// MonkeyCache application id becomes "BarberShop2706".
        /// </summary>
        public static int ID_BarbiereAppPersonalizzata = 2706;
        /// <summary>
        /// These three pipe-separated strings are set only for iOS and Android in OnInitialized; on
        /// any other platform they stay null.
        /// </summary>
        public static string MarginTopLeft;
        public static string MarginTopCenter;
        public static string MarginTopRight;
        public static bool _profiloTapped = false;
        public static int ID_ArticoloAggiunto = 0;
        public static int QuantitaAggiunta = 0;
        public static bool IsPushNotificationEnabled = false;
        public static bool ContinueWithoutNotification = false;
        public static List<string> SfondiAppPersonalizzata = new List<string>();

        /// <summary>
        /// Read and cleared in OnResume; while true, the next resume reruns OnInitialized.
        /// </summary>
        public static bool SonoUscitoPerAndareInSettings = false;
        public static string OrdinePrenotazione;
        public static int NStepPrenotazione = 0;
        public static ObservableCollection<Postazione> ElencoPostazioni;
        public static string LinguaUtilizzata;
        public static bool SceltaFotoInCorso = false;
        public static bool DaAggiornare = false;
        public static bool Qualunque = false;
        public static string PrenotazioneInCorsoNote;
        public static string LastFCMMessage;
        public static string TipoProfessionista;

        public static int WidthDevice = 0;
        public static int HeightDevice = 0;

        public static ObservableCollection<PostazionePrestazione> ElencoPostazionePrestazionePacchetto = new ObservableCollection<PostazionePrestazione>();

        public static int NMaxFotoPrestazione = 10;
        public static int NMaxFotoGalleria = 20;

        //Resources
        public static string ConfermiUscita = AppResources.ConfermaLUscita;
        /// <summary>
        /// Static initializers read AppResources once, when the type is first used, so a later
        /// change of culture does not update these strings.
        /// </summary>
        public static string ConfermiUscitaMsg = AppResources.ConfermaUscitaMsg;
        public static string Si = AppResources.Si;
        public static string No = AppResources.No;

        /// <summary>
        /// A single page always asks for confirmation. A NavigationPage asks only at its root: if
        /// its current page is a TabbedPage whose current tab is a NavigationPage, that tab's stack
        /// is checked, otherwise the outer stack is. For example, a NavigationPage with two pages
        /// pushed gives false. A TabbedPage root asks only when its current tab is a NavigationPage
        /// at depth one or less.
        /// </summary>
        public bool PromptToConfirmExit =>
                MainPage is ContentPage ||
                (MainPage is NavigationPage nPage
                    ? (nPage.CurrentPage is TabbedPage tPage &&
                       tPage.CurrentPage is NavigationPage nPageTab
                        ? nPageTab.Navigation.NavigationStack.Count <= 1
                        : nPage.Navigation.NavigationStack.Count <= 1)
                    : (MainPage is TabbedPage tPage2 &&
                       tPage2.CurrentPage is NavigationPage nPage3 &&
                       nPage3.Navigation.NavigationStack.Count <= 1));

        //Jailbroken detection function - Ritorna true se il dispositivo è rooted - null di default
        public static Func<bool> IsJailBroken = null;

        //Jailbroken detection extra properties and methods
        public static Func<IEnumerable<string>> JailBreaks = null;

        #endregion Variabili

        #region Costruttori

        //Questo primo costruttore è necessario in quanto se si hanno delle dipendenze, il costruttore vuoto va tenuto 
        //e richiama quello con l'inizializzazione

        public App() : this(null) { }

        /// <summary>
        /// The parameterless constructor passes a null initializer through to this one; the status
        /// bar colour is set as soon as the base class has been built.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {

            //Ho la navigatio bar non trasparente
            Xamarin.Forms.DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#000000");
        }

        /// <summary>
        /// Runs at first launch and again from OnResume. Because it is async void, everything after
        /// the first await runs later, and the caller cannot observe its failures.
        /// </summary>
        protected override async void OnInitialized()
        {
            //Syncfusion 04/11/2020 19.4.0.59
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("{SYNCFUSION_LICENSE_KEY}");

            Device.SetFlags(new[] { "AppTheme_Experimental", "Shapes_Experimental", "Brush_Experimental" });

            // The flags above are set before the XAML resources are loaded here.
            InitializeComponent();

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // The display size comes in pixels and the cast drops any fraction.
            WidthDevice = (int)(mainDisplayInfo.Width);
            HeightDevice = (int)(mainDisplayInfo.Height);
            var densita = mainDisplayInfo.Density;

            //Forza sempre il portrait
            CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);

            //Aggiorna il numero di versione "silenziosamente"
            VersionTracking.Track();

            // MonkeyCache requires ApplicationId to be set before Barrel.Current is first used, so
            // this choice must come before EmptyExpired and any other cache access.
            if (ID_BarbiereAppPersonalizzata > 0)
            {
                Barrel.ApplicationId = "BarberShop" + ID_BarbiereAppPersonalizzata.ToString();
            }
            else
            {
                Barrel.ApplicationId = "BarberShop";
            }
            // Only entries whose expiry has passed are removed; valid cached data survives the
            // restart.
            Barrel.Current.EmptyExpired();

            PopolaColori();

            // Set to "C" on every start, matching the "C" prefix used for the AppCenter user id
            // further down.
            TipoAccount = "C";

            if (Device.RuntimePlatform == "iOS")
            {
                var modello = DeviceInfo.Model;
                // The listed model identifiers get 40 or 35 in the second field, while other iOS
                // models get 20.
                if (modello == "iPhone10,3" || modello == "iPhone10,6" || modello == "iPhone11,2" || modello == "iPhone11,4"
                    || modello == "iPhone11,6" || modello == "iPhone11,8" ||
                    modello == "iPhone12,1" || modello == "iPhone12,3" || modello == "iPhone12,5")
                {
                    MarginTopLeft = "10|40|0|0";
                    MarginTopCenter = "5|35|0|0";
                    MarginTopRight = "0|40|10|0";
                }
                else
                {
                    MarginTopLeft = "10|20|0|0";
                    MarginTopCenter = "5|20|0|0";
                    MarginTopRight = "0|20|10|0";
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                MarginTopLeft = "10|15|0|0";
                MarginTopCenter = "0|15|0|0";
                MarginTopRight = "0|15|10|0";
            }

            // A failure in any of the reads, or in the token send, is swallowed, and startup goes
            // on with whatever values the static fields hold.
            try
            {
                List<Task> tasks = new List<Task>
                {
                    ScriviLeggiDatiLocali.LeggiID_Cliente(),
                    ScriviLeggiDatiLocali.LeggiID_ClienteNeutro(),
                    ScriviLeggiDatiLocali.LeggiID_Barbiere(),
                    ScriviLeggiDatiLocali.LeggiGUID_Barbiere(),
                    ScriviLeggiDatiLocali.LeggiGUID_ClienteNeutro(),
                    ScriviLeggiDatiLocali.LeggiTipoProfessionista()
                };
                // The ids must all be loaded before the navigation checks below read ID_Cliente
                // and ID_Barbiere.
                await Task.WhenAll(tasks);

                if (!string.IsNullOrEmpty(TokenFCM))
                {
                    // Not awaited, so the start does not wait for the network call.
                    AddDeviceUser(TokenFCM);
                }
            }
            catch (Exception)
            {
            }

            //Il tema va applicato per forza essendo che viene caricato subito
            try
            {
                Tema.ApplicaTema();
            }
            catch (Exception)
            {
            }            

            // The push handlers, as the local one below, are added once per App, also when the
            // start reruns on resume.
            CrossFirebasePushNotification.Current.OnTokenRefresh -= TokenAggiornato;
            CrossFirebasePushNotification.Current.OnTokenRefresh += TokenAggiornato;
            // With a neutral client id, the token is sent each time, and also saved when it
            // differs from the one stored under "TokenFCM". Without that id, the token is only
            // stored, so a later start can send it from TokenFCM.
            void TokenAggiornato(object s, FirebasePushNotificationTokenEventArgs p)
            {
                //Controllo su ID_ClienteNeutro solo perchè se non ne esiste uno significa che non ha mai fatto login, entrando nell AddDeviceUser
                //va automaticamente in errore in quanto non esiste un ID e finisce in un ciclo di errore infinito
                if (ID_ClienteNeutro > 0)
                {
                    //Se il token è diverso da quello attuale, aggiorna per forza
                    if (Preferences.Get("TokenFCM", "") != p.Token)
                    {
                        TokenFCM = p.Token;
                        Preferences.Set("TokenFCM", TokenFCM);
                        AddDeviceUser(p.Token);
                    }
                    //Altrimenti controlla comunque, c'è il TRY CATCH all'interno
                    else
                    {
                        AddDeviceUser(p.Token);
                    }
                }
                else
                {
                    TokenFCM = p.Token;
                    Preferences.Set("TokenFCM", TokenFCM);
                }
            }


            // Example: ID_Cliente 5 with ID_Barbiere 2706 goes to MainPage, while ID_Barbiere 10
            // goes to FirstPage with refresh set. If ID_BarbiereAppPersonalizzata were zero or
            // less and no barber were stored, no navigation would happen here.
            if (ID_Cliente > 0)
            {
                bool vaiInMainPage = false;
                if (ID_BarbiereAppPersonalizzata > 0)
                {
                    if (ID_Barbiere == ID_BarbiereAppPersonalizzata)
                    {
                        vaiInMainPage = true;
                    }
                }
                else
                {
                    if (ID_Barbiere > 0)
                    {
                        vaiInMainPage = true;
                    }
                }

                if (vaiInMainPage)
                {
                    try
                    {
                        AppCenter.SetUserId("C" + ID_Cliente.ToString());
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        // The flag defaults to true, so the first start with a logged-in client
                        // clears the whole cache once and then never again.
                        if (Preferences.Get("firstimecache", true))
                        {
                            Preferences.Set("firstimecache", false);
                            Barrel.Current.EmptyAll();
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // The leading slash makes this an absolute Prism navigation that replaces the
                    // current page stack.
                    await NavigationService.NavigateAsync("/MainPage");
                }
                else
                {
                    NavigationParameters NavParams = new NavigationParameters
                    {
                        { "refresh", true }
                    };
                    if (ID_BarbiereAppPersonalizzata > 0)
                    {
                        await NavigationService.NavigateAsync("/FirstPage", NavParams);
                    }
                }
            }
            else
            {
                await NavigationService.NavigateAsync("/FirstPage");
            }

            // These handlers are attached after the first navigation has been awaited, so they are
            // not in place until then.
            CrossFirebasePushNotification.Current.OnNotificationReceived -= NotificaRicevuta;
            CrossFirebasePushNotification.Current.OnNotificationReceived += NotificaRicevuta;
            // Prefers the "body" key over "message"; a payload with neither shows nothing. The
            // toast lasts one second.
            void NotificaRicevuta(object s, FirebasePushNotificationDataEventArgs p)
            {
                if (p.Data.ContainsKey("body"))
                {
                    Toast(p.Data["body"].ToString());
                }
                else if (p.Data.ContainsKey("message"))
                {
                    Toast(p.Data["message"].ToString());
                }
            }

            CrossFirebasePushNotification.Current.OnNotificationOpened -= NotificaAperta;
            CrossFirebasePushNotification.Current.OnNotificationOpened += NotificaAperta;
            // Shows an alert titled by "title" when that key is present, otherwise "Notifica",
            // with "body" preferred over "message" as the text. It does nothing when both are
            // missing.
            void NotificaAperta(object s, FirebasePushNotificationDataEventArgs p)
            {
                if (p.Data.ContainsKey("body"))
                {
                    string titolo = "Notifica";

                    if (p.Data.ContainsKey("title"))
                    {
                        titolo = p.Data["title"].ToString();
                    }

                    PrismApplicationBase.Current.MainPage.DisplayAlert(titolo, p.Data["body"].ToString(), "OK");
                }
                else if (p.Data.ContainsKey("message"))
                {
                    string titolo = "Notifica";

                    if (p.Data.ContainsKey("title"))
                    {
                        titolo = p.Data["title"].ToString();
                    }
                    PrismApplicationBase.Current.MainPage.DisplayAlert(titolo, p.Data["message"].ToString(), "OK");
                }
            }

            // Once per App, also when the start reruns on resume.
            LocalNotificationCenter.Current.NotificationActionTapped -= NotificaLocaleAperta;
            LocalNotificationCenter.Current.NotificationActionTapped += NotificaLocaleAperta;
        }

        /// <summary>
        /// The local notification that asks to rate a service (its id is the booking's, negated)
        /// opens the rating page; the reminder before a booking opens nothing.
        /// </summary>
        void NotificaLocaleAperta(NotificationActionEventArgs e)
        {
            // Positive ids are left alone, so tapping a reminder only brings the app forward. The
            // navigation is relative and not awaited.
            if (e.Request.NotificationId < 0)
            {
                NavigationService.NavigateAsync("RatingPrenotazione");
            }
        }

        #endregion Costruttori

        #region Eventi

        /// <summary>
        /// Both this and OnResume start AppCenter with Analytics and Crashes and update version
        /// tracking.
        /// </summary>
        protected override async void OnStart()
        {
            AppCenter.Start("android={APPCENTER_ANDROID_SECRET};" +
                "ios={APPCENTER_IOS_SECRET}", typeof(Microsoft.AppCenter.Analytics.Analytics),
                typeof(Microsoft.AppCenter.Crashes.Crashes));

            //Aggiorna il numero di versione "silenziosamente"
            VersionTracking.Track();
        }

        protected override void OnResume()
        {
            AppCenter.Start("android={APPCENTER_ANDROID_SECRET};" +
               "ios={APPCENTER_IOS_SECRET}", typeof(Microsoft.AppCenter.Analytics.Analytics),
               typeof(Microsoft.AppCenter.Crashes.Crashes));

            //Aggiorna il numero di versione "silenziosamente"
            VersionTracking.Track();

            // Reset on every resume, so a previous choice to go on without notifications does not
            // carry over.
            ContinueWithoutNotification = false;

            // Coming back from the system settings reruns the whole startup, navigation included,
            // once: a later resume is not a return from the settings.
            if (SonoUscitoPerAndareInSettings)
            {
                SonoUscitoPerAndareInSettings = false;
                OnInitialized();
            }
        }

        #endregion Eventi

        #region Metodi

        /// <summary>
        /// Every page is registered for navigation under its class name, e.g. "/FirstPage".
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Only types in exactly the Views namespace are included, not its sub-namespaces, and
            // each must derive from Page.
            foreach (Type pagina in typeof(App).Assembly.GetTypes().Where(t => t.Namespace == "ObneLin.Views" && typeof(Page).IsAssignableFrom(t)))
            {
                // The key is the bare class name, which is what the navigation strings in this
                // file use.
                containerRegistry.RegisterForNavigation(pagina, pagina.Name);
            }
        }

        /// <summary>
        /// Fills TuttiIColori with 15 hex colour strings in a fixed order.
        /// </summary>
        void PopolaColori()
        {
            List<string> colori = new List<string>();

            colori.Add("#f44336");
            colori.Add("#e91e63");
            colori.Add("#9c27b0");
            colori.Add("#673ab7");
            colori.Add("#2196f3");
            colori.Add("#03a9f4");
            colori.Add("#00bcd4");
            colori.Add("#009688");
            colori.Add("#4caf50");
            colori.Add("#8bc34a");
            colori.Add("#cddc39");
            colori.Add("#ffeb3b");
            colori.Add("#ffc107");
            colori.Add("#ff9800");
            colori.Add("#ff5722");

            TuttiIColori = colori;
        }

        /// <summary>
        /// A ten-second toast with black text on a fixed background, shown at the default position,
        /// unlike Toast below.
        /// </summary>
        public static void ShowToastNotification(string Testo)
        {
            ToastConfig toast = new ToastConfig(Testo);
            toast.SetDuration(10000);
            toast.MessageTextColor = (System.Drawing.Color)Xamarin.Forms.Color.Black;
            toast.SetBackgroundColor((System.Drawing.Color)Xamarin.Forms.Color.FromHex("#7BAE79"));
            UserDialogs.Instance.Toast(toast);
        }

        /// <summary>
        /// The host only has to end with the expected suffix, so subdomains match as well.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.Host.EndsWith("applinks.example", StringComparison.OrdinalIgnoreCase))
            {
                //Si gestiscono solo i link con destinazione e messaggio
                if (uri.Segments != null && uri.Segments.Length == 3)
                {                    
                    //Tolgo / dalla destinazione
                    string linkDestinazione = uri.Segments[1].Replace("/", "");
                    string msg = uri.Segments[2];                    

                    if (linkDestinazione == "BS")
                    {
                        if (!string.IsNullOrEmpty(msg))
                        {
                            // The alert is sent to the main thread, since app links can arrive
                            // outside it; each "&" in the message becomes a space.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("BS", msg.Replace("&", " "), "ok");
                            });
                        }                        
                    }
                    else
                    {
                        // Links with any other destination are handed back to the system to open.
                        Device.OpenUri(uri);
                    }
                }
            }
        }

        /// <summary>
        /// Returns without doing anything unless a neutral client id exists and the token is
        /// non-empty. It posts both as JSON strings; for example, id 42 and token "abc" give
        /// {"id":"42","device":"abc"}.
        /// </summary>
        public async static Task AddDeviceUser(string deviceID)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("App.xaml.cs | AddDeviceUser");

            if (ID_ClienteNeutro > 0 && !string.IsNullOrEmpty(deviceID))
            {
                if (NetworkCheck.IsInternet())
                {
                    Exception error = null;
                    string risultato = "";

                    try
                    {
                        using (var client = new HttpClient())
                        {
                            var uri = "https://functions.example/api/AddDeviceUser";
                            // The function key is fetched for this URI before the request, and it
                            // goes in the x-functions-key header.
                            client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(uri));

                            var dati = new Dictionary<String, String>
                            {
                                { "id", ID_ClienteNeutro.ToString() },
                                { "device", deviceID }
                            };
                            var content = new StringContent(JsonConvert.SerializeObject(dati), Encoding.UTF8, "application/json");
                            // With no arguments, string.Format returns the URI unchanged.
                            var urlCompleto = string.Format(uri);

                            // The HTTP status is not checked; only the body text decides success
                            // below.
                            HttpResponseMessage response = await client.PostAsync(urlCompleto, content);
                            string serviceResponse = await response.Content.ReadAsStringAsync();

                            risultato = serviceResponse;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }

                    // An exception anywhere in the request is logged as a connection problem, and
                    // TokenFCMInviato is left unchanged.
                    if (error != null)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO", new Dictionary<string, string>
                        { { "risultato", "Ci sono stati dei problemi con il collegamento, riprova per favore" } });
                    }
                    else
                    {
                        // Only a body of exactly "OK" counts as success and sets TokenFCMInviato;
                        // any other text is logged as an insert failure.
                        if (risultato == "OK")
                        {
                            Preferences.Set("TokenFCMInviato", true);

                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | OK", new Dictionary<string, string>
                            { { "risultato", "Operazione riuscita" } });
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO", new Dictionary<string, string>
                            { { "risultato", "Ci sono stati dei problemi con l'inserimento, riprova per favore" } });
                        }
                    }
                }
                else
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO", new Dictionary<string, string>
                    { { "risultato", "Internet non c'è" } });
                }
            }            
        }
        
        /// <summary>
        /// The background comes from the "PrimaryColor" application resource, which must exist and
        /// hold a Xamarin.Forms Color, or the lookup or the cast throws.
        /// </summary>
        static void Toast(string Testo, int Duration = 1000)
        {
            var toast = new ToastConfig(Testo);
            toast.SetDuration(Duration);
            toast.MessageTextColor = (System.Drawing.Color)Xamarin.Forms.Color.Black;
            toast.SetBackgroundColor((System.Drawing.Color)(Xamarin.Forms.Color)App.Current.Resources["PrimaryColor"]);
            toast.Position = ToastPosition.Top;
            UserDialogs.Instance.Toast(toast);
        }
        #endregion Metodi
    }
}
