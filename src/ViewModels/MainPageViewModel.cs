/*
 * Builds the main menu and the four bar shortcuts from fixed action names. On each arrival it
 * reads the customer, the next booking, the count of upcoming bookings and the earned prizes. Menu
 * items (through _azioniMenu) and bar slots (through _posizioniBarra) both end in Apri, which
 * turns an action name into a page plus the parameters that page reads. Booking actions go to
 * GestionePrenotazioniViewModel.DoAdd instead of navigating. All backend reads except the prizes
 * pass through Leggi, which serves the MonkeyCache Barrel under a per-customer key before asking
 * the backend.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// La pagina principale: il menu con tutte le funzioni dell'app, le quattro scorciatoie della
    /// barra, la nuova prenotazione, il cliente, la sua prossima prenotazione e quante ne ha.
    /// </summary>
    public class MainPageViewModel : BindableBase, INavigationAware
    {
        #region Property

        private readonly INavigationService _navigationService;

        // La pagina che apre ciascuna voce del menu (MenuDrawer non la porta con sé).
        private readonly Dictionary<MenuDrawer, string> _azioniMenu = new Dictionary<MenuDrawer, string>();

        /// <summary>
        /// This list is filled once in the constructor and looked up by NPosizione; if two entries
        /// share a slot number, Posizione returns the first.
        /// </summary>
        private readonly List<PosizioneBarraCliente> _posizioniBarra;

        public DelegateCommand<MenuDrawer> SelectVoceMenuCommand => new DelegateCommand<MenuDrawer>(SelezionaVoceMenu);
        public DelegateCommand NuovaPrenotazioneCommand => new DelegateCommand(async () => await Apri("Prenota"));
        /// <summary>
        /// This command passes ProssimaPrenotazione as it is when the command runs, which is null
        /// while IsVisibleProssimaPrenotazione is false.
        /// </summary>
        public DelegateCommand DettaglioPrenotazioneCommand => new DelegateCommand(async () =>
            await _navigationService.NavigateAsync("DettaglioPrenotazione", new NavigationParameters { { "Scheda", ProssimaPrenotazione } }));
        /// <summary>
        /// These commands cover slots 1 to 4 of the bar; a slot with no entry does nothing, because
        /// ApriPosizione returns a completed task.
        /// </summary>
        public DelegateCommand Command1 => new DelegateCommand(async () => await ApriPosizione(1));
        public DelegateCommand Command2 => new DelegateCommand(async () => await ApriPosizione(2));
        public DelegateCommand Command3 => new DelegateCommand(async () => await ApriPosizione(3));
        public DelegateCommand Command4 => new DelegateCommand(async () => await ApriPosizione(4));
        public DelegateCommand ChiudiPopupSocialCommand => new DelegateCommand(() => IsVisiblePopupSocial = false);
        public DelegateCommand ChiudiPopupPremioNonConsegnatoCommand => new DelegateCommand(() => IsVisiblePopupPremioNonConsegnato = false);

        public ObservableCollection<MenuDrawer> ListaMenu { get; } = new ObservableCollection<MenuDrawer>();

        /// <summary>
        /// These properties raise no change notification; they only follow _posizioniBarra, which
        /// is set in the constructor. A missing slot gives a null action, which TestoAzione returns
        /// unchanged as null.
        /// </summary>
        public string Testo1 => TestoAzione(Posizione(1)?.Azione);
        public string Testo2 => TestoAzione(Posizione(2)?.Azione);
        public string Testo3 => TestoAzione(Posizione(3)?.Azione);
        public string Testo4 => TestoAzione(Posizione(4)?.Azione);
        public string Icona1 => Posizione(1)?.Immagine;
        public string Icona2 => Posizione(2)?.Immagine;
        public string Icona3 => Posizione(3)?.Immagine;
        public string Icona4 => Posizione(4)?.Immagine;

        private string _nomeCliente;
        public string NomeCliente
        {
            get { return _nomeCliente; }
            set { SetProperty(ref _nomeCliente, value); }
        }

        private PrenotazioneInChiaro _prossimaPrenotazione;
        public PrenotazioneInChiaro ProssimaPrenotazione
        {
            get { return _prossimaPrenotazione; }
            set { SetProperty(ref _prossimaPrenotazione, value); }
        }

        private bool _isVisibleProssimaPrenotazione;
        public bool IsVisibleProssimaPrenotazione
        {
            get { return _isVisibleProssimaPrenotazione; }
            set { SetProperty(ref _isVisibleProssimaPrenotazione, value); }
        }

        private int _nProssimePrenotazioni;
        public int NProssimePrenotazioni
        {
            get { return _nProssimePrenotazioni; }
            set { SetProperty(ref _nProssimePrenotazioni, value); }
        }

        // Nessuna lettura del backend li apre: i premi non consegnati arrivano con i premi.
        private bool _isVisiblePopupSocial;
        public bool IsVisiblePopupSocial
        {
            get { return _isVisiblePopupSocial; }
            set { SetProperty(ref _isVisiblePopupSocial, value); }
        }

        private bool _isVisiblePopupPremioNonConsegnato;
        /// <summary>
        /// OnNavigatedTo recomputes this flag on each arrival, so closing the popup hides it only
        /// until the next visit.
        /// </summary>
        public bool IsVisiblePopupPremioNonConsegnato
        {
            get { return _isVisiblePopupPremioNonConsegnato; }
            set { SetProperty(ref _isVisiblePopupPremioNonConsegnato, value); }
        }

        #endregion

        public MainPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // The order of these calls is the order of the menu; each item's text comes from
            // TestoAzione and its page from Apri.
            AggiungiVoce("ListinoPrestazioni");
            AggiungiVoce("Prenota");
            AggiungiVoce("PrenotaPeriodica");
            AggiungiVoce("GestionePrenotazioni");
            AggiungiVoce("ListinoArticoli");
            AggiungiVoce("GestioneDocumenti");
            AggiungiVoce("MieiDocumenti");
            AggiungiVoce("ElencoGiftCard");
            AggiungiVoce("ElencoAbbonamenti");
            AggiungiVoce("Premi");
            AggiungiVoce("Galleria");
            AggiungiVoce("Bacheca");
            AggiungiVoce("ChatBot");
            AggiungiVoce("FeedBack");
            AggiungiVoce("About");

            // Le quattro posizioni della barra del cliente, da sinistra a destra.
            _posizioniBarra = new List<PosizioneBarraCliente>
            {
                new PosizioneBarraCliente { ID = 1, NPosizione = 1, Azione = "GestionePrenotazioni", Immagine = "resource://ObneLin.Resources.calendar.svg" },
                new PosizioneBarraCliente { ID = 2, NPosizione = 2, Azione = "ListinoPrestazioni", Immagine = "resource://ObneLin.Resources.list.svg" },
                new PosizioneBarraCliente { ID = 3, NPosizione = 3, Azione = "ListinoArticoli", Immagine = "resource://ObneLin.Resources.cart.svg" },
                new PosizioneBarraCliente { ID = 4, NPosizione = 4, Azione = "ElencoGiftCard", Immagine = "resource://ObneLin.Resources.giftcard.svg" }
            };
        }

        #region Navigazione

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Con le notifiche spente chiede prima di attivarle, finché il cliente non sceglie di
        /// continuare senza; poi legge il cliente, la sua prossima prenotazione e quante ne ha.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // NavigateAsync is awaited before the reads start, so they run with the popup pushed
            // above this page. The popup is asked for on every arrival while both flags stay
            // false.
            if (!App.IsPushNotificationEnabled && !App.ContinueWithoutNotification)
            {
                await _navigationService.NavigateAsync("PopUpAttivaNotifiche");
            }

            // The customer id in the key keeps one entry per account, for example
            // "LeggiDatiCliente|57" for customer 57; the entry lasts one day.
            Cliente cliente = await Leggi<Cliente>("LeggiDatiCliente|" + App.ID_Cliente, TimeSpan.FromDays(1),
                "LeggiDatiCliente", new Dictionary<string, string> { { "id", App.ID_Cliente.ToString() } });
            // If the read fails with no cache, the name shown before is kept.
            if (cliente != null)
            {
                App.NomeCliente = cliente.Descrizione;
                NomeCliente = cliente.Descrizione;
            }

            // Only the first booking of the list is shown, and a null or empty list hides the
            // card. The entry lasts an hour, and while it is valid this method does not ask the
            // backend.
            List<PrenotazioneInChiaro> prossime = await Leggi<List<PrenotazioneInChiaro>>("LeggiProssima|" + App.ID_Cliente, TimeSpan.FromHours(1),
                "ProssimaPrenotazioneCliente", DatiCliente());
            ProssimaPrenotazione = prossime?.FirstOrDefault();
            IsVisibleProssimaPrenotazione = ProssimaPrenotazione != null;

            // The count is read as int? so that a failed read yields null, shown as 0. A real 0 is
            // cached, because an int? is neither null nor a collection.
            int? conta = await Leggi<int?>("ContaProssimePrenotazioni|" + App.ID_Cliente, TimeSpan.FromHours(1),
                "ContaProssimePrenotazioni", DatiCliente());
            NProssimePrenotazioni = conta ?? 0;

            // Un premio guadagnato e non ancora consegnato si annuncia con il suo popup.
            var premi = await LeggiInformazioniMancanti.LeggiPremiCliente();
            // Comparing with true turns a null prize list into false; for example, prizes marked
            // delivered and not delivered show the popup.
            IsVisiblePopupPremioNonConsegnato = premi?.Any(p => !p.Consegnato) == true;
        }

        private async void SelezionaVoceMenu(MenuDrawer voce)
        {
            Analytics.TrackEvent("MainPage | SelezionaVoceMenu");
            // An item that is null or not found among the keys of _azioniMenu does nothing.
            if (voce != null && _azioniMenu.TryGetValue(voce, out string azione))
            {
                await Apri(azione);
            }
        }

        private Task ApriPosizione(int nPosizione)
        {
            Analytics.TrackEvent("MainPage | ApriPosizione");
            var posizione = Posizione(nPosizione);
            // An empty slot yields Task.CompletedTask, so the command awaits nothing.
            return posizione == null ? Task.CompletedTask : Apri(posizione.Azione);
        }

        /// <summary>
        /// Apre la pagina di un'azione con i parametri che quella pagina legge.
        /// </summary>
        private async Task Apri(string azione)
        {
            var parametri = new NavigationParameters();
            string pagina = azione;
            // For every action that navigates, the page name is the action name itself; the cases
            // below only add the parameters that page reads.
            switch (azione)
            {
                // Both booking actions return before navigating; DoAdd gets true only for
                // PrenotaPeriodica.
                case "Prenota":
                case "PrenotaPeriodica":
                    // La stessa strada del "+" di Le mie prenotazioni: PossoPrenotare, l'ordine, la postazione.
                    new GestionePrenotazioniViewModel(_navigationService).DoAdd(azione == "PrenotaPeriodica");
                    return;
                case "GestionePrenotazioni":
                    parametri.Add("IsVisiblePrenota", true);
                    break;
                case "ListinoPrestazioni":
                case "ListinoArticoli":
                    // Both price lists get the salon, its name and the customer as App and
                    // Settings hold them at this call.
                    parametri.Add("id_barbiere", App.ID_Barbiere);
                    parametri.Add("nomebarbiere", Settings.NomeBarbiere);
                    parametri.Add("id_cliente", App.ID_Cliente);
                    if (azione == "ListinoArticoli")
                    {
                        // Only the article list gets DaMenu, which tells it that it was opened
                        // from the menu.
                        parametri.Add("DaMenu", true);
                    }
                    break;
            }
            // Any action not listed above, such as Premi or Bacheca, navigates with empty
            // parameters.
            await _navigationService.NavigateAsync(pagina, parametri);
        }

        #endregion

        #region Funzioni

        private void AggiungiVoce(string azione)
        {
            // The new MenuDrawer instance is the key in _azioniMenu, so SelezionaVoceMenu finds
            // the action from the tapped item itself.
            var voce = new MenuDrawer { Descrizione = TestoAzione(azione) };
            _azioniMenu.Add(voce, azione);
            ListaMenu.Add(voce);
        }

        private PosizioneBarraCliente Posizione(int nPosizione) => _posizioniBarra.FirstOrDefault(x => x.NPosizione == nPosizione);

        /// <summary>
        /// This method maps an action to its label; Premi and Chat bot are fixed strings, not
        /// resources. An unknown action is returned as its own label, and null stays null.
        /// </summary>
        private static string TestoAzione(string azione)
        {
            switch (azione)
            {
                case "ListinoPrestazioni": return AppResources.Listino;
                case "Prenota": return AppResources.NuovaPrenotazione;
                case "PrenotaPeriodica": return AppResources.PrenotazionePeriodica;
                case "GestionePrenotazioni": return AppResources.LeMie + " " + AppResources.Prenotazioni.ToLower();
                case "ListinoArticoli": return AppResources.Articoli;
                case "GestioneDocumenti": return AppResources.IMiei + " " + AppResources.Ordini.ToLower();
                case "MieiDocumenti": return AppResources.IMiei + " " + AppResources.Documenti.ToLower();
                case "ElencoGiftCard": return AppResources.CarteRegalo;
                case "ElencoAbbonamenti": return AppResources.Abbonamenti;
                case "Premi": return "Premi";
                case "Galleria": return AppResources.Galleria;
                case "Bacheca": return AppResources.Bacheca;
                case "ChatBot": return "Chat bot";
                case "FeedBack": return AppResources.TiAscoltiamo;
                case "About": return AppResources.FattaDaNoi;
                default: return azione;
            }
        }

        /// <summary>
        /// Il cliente e il momento da cui contare le prossime prenotazioni.
        /// </summary>
        private static Dictionary<string, string> DatiCliente() => new Dictionary<string, string>
        {
            { "id_cliente", App.ID_Cliente.ToString() },
            { "giorno", DateTime.Now.Day.ToString() },
            { "mese", DateTime.Now.Month.ToString() },
            { "anno", DateTime.Now.Year.ToString() },
            { "ora", DateTime.Now.Hour.ToString() },
            { "minuti", DateTime.Now.Minute.ToString() }
        };

        /// <summary>
        /// Senza rete restituisce quanto è in cache anche se scaduto; con la rete la cache valida,
        /// altrimenti chiede la funzione al backend e tiene in cache per la durata data una risposta
        /// non vuota. Un errore restituisce il valore predefinito.
        /// </summary>
        private static async Task<T> Leggi<T>(string chiave, TimeSpan durata, string funzione, Dictionary<string, string> dati)
        {
            // The cache is used when an entry exists and either the device is offline, whatever
            // its age, or the entry is still valid. For example, an expired entry online goes to
            // the backend, and an expired entry offline is returned. With no entry, the backend is
            // asked even offline.
            if (Barrel.Current.Exists(chiave) && (!NetworkCheck.IsInternet() || !Barrel.Current.IsExpired(chiave)))
            {
                return Barrel.Current.Get<T>(chiave);
            }

            T risultato;
            try
            {
                // Any exception from the call or from parsing its answer ends in the catch below.
                risultato = JsonConvert.DeserializeObject<T>(await LeggiInformazioniMancanti.ChiamaFunzione(funzione, dati));
            }
            catch (Exception)
            {
                Analytics.TrackEvent("MainPage | Leggi | KO", new Dictionary<string, string> { { "funzione", funzione } });
                // For Cliente, lists and int? this default is null, which the callers treat as no
                // data; an expired cached entry is not used as a fallback here.
                return default(T);
            }

            // Null results and empty collections are not stored, so the next call asks the backend
            // again; an empty list of bookings is returned but not cached.
            if (risultato != null && !(risultato is System.Collections.ICollection lista && lista.Count == 0))
            {
                Barrel.Current.Add(chiave, risultato, durata);
            }
            return risultato;
        }

        #endregion
    }
}
