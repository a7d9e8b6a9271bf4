/*
 * Runs the date-choice step of a booking flow. Prism navigation parameters bring in the chosen
 * services, the client, an optional station and the shared step bar. The view model asks a remote
 * service which days can be booked and fills ListaGiorni with the entries the page shows.
 * InitializeAsync takes one of two paths: a single request that returns tagged text
 * (ChiediDateDisponibili), or, when the first service carries a station per row, a day-by-day
 * search (ChiediDateDisponibiliPacchetto) that checks whether the whole chain of services fits
 * back to back. Picking an entry goes through SceltaEffettuata, which opens a date popup, opens a
 * popup of occupied slots, or moves forward through GoNext, while the static App.NStepPrenotazione
 * indexes the step list that GoNext and GoBack move along. Every remote call posts JSON with a key
 * fetched per URL, and all but ContaDisponibilita are wrapped in a Polly retry.
 */
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the incoming navigation parameters because the class
    /// implements IInitializeAsync. The ILoaderInterface members do no loading themselves: Show and
    /// Hide forward to the implementation that DependencyService resolves.
    /// </summary>
    public class PrenotaDataViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        INavigationService _navigationService;
        /// <summary>
        /// The expression body builds a new DelegateCommand on every read, so a binding gets a
        /// fresh command each time it reads the property.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        DelegateCommand<Giorno> _selItemCommand;
        /// <summary>
        /// The command is built on first read and then reused, so every binding shares one
        /// instance.
        /// </summary>
        public DelegateCommand<Giorno> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Giorno>(SceltaEffettuata));

        /// <summary>
        /// The services being booked, in order. Index 0 is the first service of the chain in
        /// ChiediFasceDisponibiliPacchetto, and the swap in ChiediDateDisponibiliPacchetto changes
        /// this order for a while and then restores it. InitializeAsync replaces this empty default
        /// with the collection passed in under "Prestazioni".
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();

        private bool _iswaiting, _sceltaPostazioneConFoto;

        private DateTime _firstDate;

        /// <summary>
        /// Sent as id_cliente in most requests and passed on to the next pages. It stays 0 when the
        /// parameter is missing.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando = 0;
        /// <summary>
        /// Opening bounds read in InitializeAsync from a "min|max" string. The slot requests send
        /// them only when both are above zero, so a missing or unparsable value leaves the bounds
        /// out of the request.
        /// </summary>
        private int orarioMin, orarioMax;
        /// <summary>
        /// Backing field for the "you can book until" text that ChiediDateDisponibili and
        /// ChiediDateDisponibiliPacchetto build.
        /// </summary>
        private string _ultimaDisponibilita;

        /// <summary>
        /// _tornaA is the page GoBack returns to. GoBack falls back to "Prenota" when no "TornaA"
        /// parameter set it.
        /// </summary>
        private string _Nome_ClienteCheStaPrenotando, _tornaA;
        /// <summary>
        /// Optional station. When it is set, its ID goes out as id_postazione and the object is
        /// forwarded as "Postazione" to the next pages.
        /// </summary>
        private Postazione postazioneScelta;
        /// <summary>
        /// Starts as an empty collection rather than null, so the "elencoPP != null" checks pass
        /// unless a navigation parameter sets it to null.
        /// </summary>
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private ObservableCollection<Giorno> _listaGiorni;

        /// <summary>
        /// Holds every cache key for which LeggiFasceDisponibiliPacchetto1 actually sent a request,
        /// without duplicates. A cache hit returns before the key is added.
        /// </summary>
        private List<string> _elencoKeyPacchettoDaCancellare = new List<string>();

        /// <summary>
        /// Only read from the incoming parameters and passed forward unchanged to the following
        /// pages.
        /// </summary>
        public bool SceltaPostazioneConFoto
        {
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
            get { return _sceltaPostazioneConFoto; }
        }

        /// <summary>
        /// Entries shown as selectable days. ChiediDateDisponibiliPacchetto replaces the whole
        /// collection with a date-sorted copy, so the setter raises a change notification for the
        /// new instance.
        /// </summary>
        public ObservableCollection<Giorno> ListaGiorni
        {
            set { SetProperty(ref _listaGiorni, value); }
            get { return _listaGiorni; }
        }

        /// <summary>
        /// The step bar shared by the booking pages. Each page writes to the item at
        /// App.NStepPrenotazione, so this list and that static index must stay in step.
        /// </summary>
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
            get { return _listaStepsDaVisualizzare; }
        }

        /// <summary>
        /// Set to true by the request methods while a call is running and reset when the call ends.
        /// </summary>
        public bool IsWaiting
        {
            set { SetProperty(ref _iswaiting, value); }
            get { return _iswaiting; }
        }

        public string UltimaDisponibilita
        {
            set { SetProperty(ref _ultimaDisponibilita, value); }
            get { return _ultimaDisponibilita; }
        }

        /// <summary>
        /// The collection is created here so that ChiediDateDisponibili can call Count and Clear on
        /// it before any data arrives.
        /// </summary>
        public PrenotaDataViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            ListaGiorni = new ObservableCollection<Giorno>();
        }

        /// <summary>
        /// Handles a tap on a day entry. The entry is told apart by its Descrizione text: the
        /// "choose another date" label opens the date popup, an entry flagged SeSiLibera opens the
        /// popup of occupied slots, and any other entry goes on to GoNext with its date and label.
        /// </summary>
        private async void SceltaEffettuata(Giorno paramData)
        {
            // The match is on the localized text, so this works only because both this method and
            // the code that builds the list read the same AppResources.ScegliUnAltraData string.
            if (paramData.Descrizione == AppResources.ScegliUnAltraData)
            {
                var navigationParams = new NavigationParameters();

                navigationParams.Add("Prestazioni", ElencoPrestazioni);
                if (postazioneScelta != null)
                {
                    navigationParams.Add("Postazione", postazioneScelta);
                }

                navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);

                navigationParams.Add("step", ListaStepsDaVisualizzare);

                navigationParams.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

                // The popup's upper date bound comes from the same helper that GoNext uses for its
                // check, so a date picked in the popup stays within the range GoNext accepts.
                DateTime dataUltimaDisponibilità = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("");

                navigationParams.Add("MinDate", DateTime.Today);
                navigationParams.Add("MaxDate", dataUltimaDisponibilità);

                if (elencoPP != null)
                {
                    // "Periodica" is always false from this page and is sent only together with
                    // the station list.
                    navigationParams.Add("Periodica", false);
                    navigationParams.Add("elencoPP", elencoPP);
                }

                // TornaA and VaiA tell the popup where back and forward lead: back to this page
                // and forward to the time-choice page.
                navigationParams.Add("TornaA", "PrenotaData");
                navigationParams.Add("VaiA", "PrenotaOra");

                // The loader is shown and given 200 ms before the navigation starts.
                Show("un attimo...");
                await Task.Delay(200);

                _navigationService.NavigateAsync("PopUpSceltaData", navigationParams).Await();
            }
            else
            {
                if (paramData.SeSiLibera)
                {
                    // The task is not awaited, so the handler returns while the occupied slots are
                    // still being read.
                    ChiediFasceOccupate(paramData.Data);
                }
                else
                {
                    GoNext(paramData.Data, paramData.Descrizione);
                }
            }
        }

        /// <summary>
        /// Undoes the current step before leaving: the step at App.NStepPrenotazione goes back to
        /// black, half opacity and empty text, and the index is then decremented. The index is
        /// static, so it has to move back in step with the pages being left.
        /// </summary>
        public void GoBack()
        {
            // This indexes the shared step list with the static counter. If the counter already
            // points past the end of the list, the indexer throws before any navigation happens.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black.ToSDColor();
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            App.NStepPrenotazione--;

            var navigationParams = new NavigationParameters();
            navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            navigationParams.Add("step", ListaStepsDaVisualizzare);
            navigationParams.Add("Prestazioni", ElencoPrestazioni);
            navigationParams.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            // Unlike SceltaEffettuata and GoNext, "Postazione" is always added here, even when it
            // is null.
            navigationParams.Add("Postazione", postazioneScelta);
            if (elencoPP != null)
            {
                navigationParams.Add("Periodica", false);
                navigationParams.Add("elencoPP", elencoPP);
            }

            if (_tornaA == null)
            {
                _tornaA = "Prenota";
            }

            // Navigation goes to a page by name, not back through the navigation stack, so the
            // target page receives all the state again through these parameters.
            _navigationService.NavigateAsync(_tornaA, navigationParams);
        }

        /// <summary>
        /// Moves forward after a concrete day is picked. It rejects a date past the last bookable
        /// day, writes a short label into the current step, advances App.NStepPrenotazione, and
        /// then picks the next page from App.OrdinePrenotazione.
        /// </summary>
        public async void GoNext(DateTime _bookingDate, string Descrizione)
        {
            Analytics.TrackEvent("PrenotaData | GoNext");

            Show("un attimo...");
            await Task.Delay(200);

            DateTime dataUltimaDisponibilità = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("");
            // Only the date parts are compared, so any time on the last bookable day passes. On
            // rejection the method shows an alert and returns before the step index moves.
            if (_bookingDate.Date > dataUltimaDisponibilità.Date)
            {
                await (App.Current as App).MainPage.DisplayAlert(AppResources.VerificaDati, AppResources.DataNonMaggioreDallUltimaDisponibile, AppResources.AlertOK);
                return;
            }

            string descrizioneStep = Descrizione;
            // A label that contains a space is replaced by the date in "dd/MM" form so the step
            // stays short. A one-word label such as the localized "today" is kept, while a long
            // date written with {0:D} always contains spaces and is shortened.
            if (descrizioneStep.Contains(" "))
            {
                descrizioneStep = _bookingDate.ToString("dd/MM");
            }

            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = descrizioneStep;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1f;
            // From here on the current step is the next one, so the code below that writes to
            // ListaStepsDaVisualizzare[App.NStepPrenotazione] fills in the step after the date.
            App.NStepPrenotazione++;

            var parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", _bookingDate);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("TornaA", _tornaA);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }

            if (elencoPP != null)
            {
                parameters.Add("elencoPP", elencoPP);
            }

            Show("un attimo...");
            await Task.Delay(200);

            // Which page comes next depends on the configured ordering code. An empty value or
            // either of the first two codes goes straight to the time page, and the third code
            // goes through station choice. For any other value this method navigates nowhere.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR" || App.OrdinePrenotazione == "CHCOQUOR")
            {
                await _navigationService.NavigateAsync("PrenotaOra", parameters);
            }
            else if (App.OrdinePrenotazione == "COQUCHOR")
            {
                // With exactly one station there is nothing to choose. That station is written
                // into the next step and sent as "Postazione", and the flow skips to the time
                // page.
                if (elencoPP.Count == 1)
                {
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = elencoPP[0].Descrizione;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];

                    // A fresh Postazione is built with only the ID, Descrizione and Colore copied
                    // from the list item.
                    var pp = new Postazione();
                    pp.ID = elencoPP[0].ID;
                    pp.Descrizione = elencoPP[0].Descrizione;
                    pp.Colore = elencoPP[0].Colore;

                    parameters.Add("Postazione", pp);

                    Show("un attimo...");
                    await Task.Delay(200);

                    await _navigationService.NavigateAsync("PrenotaOra", parameters);
                }
                else
                {
                    //devo visualizzare il menù di scelta della postazione con il titolo "Scegli"
                    parameters.Add("elencoPP", elencoPP);
                    // The "titolo" parameter sets the title of the station-choice page.
                    parameters.Add("titolo", "Scegli");

                    await _navigationService.NavigateAsync("PrenotaSceltaPostazione", parameters);
                }
            }
        }

        #region chiedi date disponibili
        /// <summary>
        /// Builds the day list from the tagged text returned by LeggiDateDisponibili. The tags are
        /// substrings such as "[Today]", "[NOTomorrow]", "[FirstDate|...]", "[Suggested|...]" and
        /// "[LastDate|...]", and each block below looks for one kind of tag with Contains or
        /// IndexOf.
        /// </summary>
        private async Task ChiediDateDisponibili()
        {
            Analytics.TrackEvent("PrenotaData | ChiediDateDisponibili");

            // The list is emptied first, so calling this method again does not leave entries from
            // an earlier call.
            if (ListaGiorni.Count > 0) { ListaGiorni.Clear(); }

            string risultato = await LeggiDateDisponibili();

            // When the reply is exactly the server's error text, the code asks for slots on today,
            // tomorrow and the day after one day at a time and appends the matching day tags
            // itself. The reply is then parsed below like a normal one. For example, if only
            // tomorrow has slots, risultato ends with "[Tomorrow]".
            if (risultato == "Ci sono stati dei problemi")
            {
                DateTime GiornoDaVerificare = DateTime.Today;

                for (int i = 0; i < 3; i++)
                {
                    ObservableCollection<FasciaConNPostazioni> risultato2 = await LeggiFasceDisponibili(GiornoDaVerificare.AddDays(i));
                    // A day counts as free only when the first returned slot is not the "NESSUN
                    // ORARIO DISPONIBILE" placeholder. A null result from a failed request counts
                    // as not free.
                    if (risultato2 != null && risultato2.Count > 0 && risultato2[0].Descrizione != "NESSUN ORARIO DISPONIBILE")
                    {
                        switch (i)
                        {
                            case 0:
                                { risultato += "[Today]"; break; }
                            case 1:
                                { risultato += "[Tomorrow]"; break; }
                            case 2:
                                { risultato += "[DayAfterTomorrow]"; break; }
                        }
                    }
                }
            }

            // An empty string is what the retry wrapper gives after a failure. In that case the
            // list stays empty and UltimaDisponibilita is not updated.
            if (risultato != "")
            {
                // Each of the first three days has three possible outcomes: a day tag adds a plain
                // black entry, a "NO" tag adds nothing, and no tag at all adds a grey "if a slot
                // frees up" entry with SeSiLibera set. For example, with "[Today]" and
                // "[NOTomorrow]" present and no tag for the day after, the list gets "today" and a
                // grey entry for the day after.
                if (risultato.Contains("[Today]"))
                {
                    ListaGiorni.Add(new Giorno { Descrizione = AppResources.Oggi, Data = DateTime.Now, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                }
                else
                {
                    if (risultato.Contains("[NOToday]"))
                    {
                        //non deve fare nulla
                    }
                    else
                    {
                        ListaGiorni.Add(new Giorno { Descrizione = AppResources.SeSiLiberaOggi, Data = DateTime.Now, ColoreDescrizione = Color.Gray, ColoreBoxView = Color.Transparent, SeSiLibera = true });
                    }
                }

                if (risultato.Contains("[Tomorrow]"))
                {
                    ListaGiorni.Add(new Giorno { Descrizione = AppResources.Domani, Data = DateTime.Now.AddDays(1), ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                }
                else
                {
                    if (risultato.Contains("[NOTomorrow]"))
                    {
                        //non deve fare nulla
                    }
                    else
                    {
                        ListaGiorni.Add(new Giorno { Descrizione = AppResources.SeSiLiberaDomani, Data = DateTime.Now.AddDays(1), ColoreDescrizione = Color.Gray, ColoreBoxView = Color.Transparent, SeSiLibera = true });
                    }
                }

                if (risultato.Contains("[DayAfterTomorrow]"))
                {
                    ListaGiorni.Add(new Giorno { Descrizione = AppResources.DopoDomaniDiffFormattato, Data = DateTime.Now.AddDays(2), ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                }
                else
                {
                    if (risultato.Contains("[NODayAfterTomorrow]"))
                    {
                        //non deve fare nulla
                    }
                    else
                    {
                        ListaGiorni.Add(new Giorno { Descrizione = AppResources.SeSiLiberaDopoDomani, Data = DateTime.Now.AddDays(2), ColoreDescrizione = Color.Gray, ColoreBoxView = Color.Transparent, SeSiLibera = true });
                    }
                }
                #region prima data libera
                // The tag is followed by a fixed-width date: a four-digit year, one separator, a
                // two-digit month, one separator and a two-digit day. If the tag starts at
                // position 10, index becomes 21, so the year is read from 21 to 24, the month from
                // 26 to 27 and the day from 29 to 30.
                string searchString = "[FirstDate|";
                if (risultato.Contains(searchString))
                {
                    int index = risultato.IndexOf(searchString);
                    index += searchString.Length;

                    //leggo l'anno
                    int.TryParse(risultato.Substring(index, 4), out int anno);

                    //leggo il mese
                    int.TryParse(risultato.Substring(index + 5, 2), out int mese);

                    //leggo il giorno
                    int.TryParse(risultato.Substring(index + 8, 2), out int giorno);

                    // The date is built only when the parsed year and month are positive. Its
                    // label is the long date pattern of the current culture.
                    if (anno > 0 && mese > 0 && anno > 0)
                    {
                        DateTime DataDaConsiderare = new DateTime(anno, mese, giorno);
                        ListaGiorni.Add(new Giorno { Descrizione = string.Format("{0:D}", DataDaConsiderare), Data = DataDaConsiderare, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                    }
                }
                #endregion

                #region seconda data libera
                // Same fixed-width parsing as for the first date, with its own tag.
                searchString = "[SecondDate|";
                if (risultato.Contains(searchString))
                {
                    int index = risultato.IndexOf(searchString);
                    index += searchString.Length;

                    //leggo l'anno
                    int.TryParse(risultato.Substring(index, 4), out int anno);

                    //leggo il mese
                    int.TryParse(risultato.Substring(index + 5, 2), out int mese);

                    //leggo il giorno
                    int.TryParse(risultato.Substring(index + 8, 2), out int giorno);

                    if (anno > 0 && mese > 0 && anno > 0)
                    {
                        DateTime DataDaConsiderare = new DateTime(anno, mese, giorno);
                        ListaGiorni.Add(new Giorno { Descrizione = string.Format("{0:D}", DataDaConsiderare), Data = DataDaConsiderare, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                    }
                }
                #endregion

                #region terza data libera
                // Same fixed-width parsing again, for the third tag.
                searchString = "[ThirdDate|";
                if (risultato.Contains("[ThirdDate|"))
                {
                    int index = risultato.IndexOf(searchString);
                    index += searchString.Length;

                    //leggo l'anno
                    int.TryParse(risultato.Substring(index, 4), out int anno);

                    //leggo il mese
                    int.TryParse(risultato.Substring(index + 5, 2), out int mese);

                    //leggo il giorno
                    int.TryParse(risultato.Substring(index + 8, 2), out int giorno);

                    if (anno > 0 && mese > 0 && anno > 0)
                    {
                        DateTime DataDaConsiderare = new DateTime(anno, mese, giorno);
                        ListaGiorni.Add(new Giorno { Descrizione = string.Format("{0:D}", DataDaConsiderare), Data = DataDaConsiderare, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                    }
                }
                #endregion

                // The "choose another date" entry always comes after the dated entries. It has no
                // Data, and SceltaEffettuata recognizes it by its text.
                ListaGiorni.Add(new Giorno { Descrizione = AppResources.ScegliUnAltraData, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });

                #region date suggerite
                // Suggestions mark entries that already exist: each "|Day]" ending found in the
                // text flags the first entry whose label matches the localized day name. A
                // suggestion for a day that has no entry, or has only a grey entry, marks nothing.
                if (risultato.Contains("[Suggested|"))
                {
                    if (risultato.Contains("|DayAfterTomorrow]"))
                    {
                        Giorno itemG = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.DopoDomaniDiffFormattato);
                        if (itemG != null)
                        {
                            itemG.Suggerito = true;
                        }
                    }

                    if (risultato.Contains("|Tomorrow]"))
                    {
                        Giorno itemG = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.Domani);
                        if (itemG != null)
                        {
                            itemG.Suggerito = true;
                        }
                    }

                    if (risultato.Contains("|Today]"))
                    {
                        Giorno itemG = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.Oggi);
                        if (itemG != null)
                        {
                            itemG.Suggerito = true;
                        }
                    }
                }
                #endregion

                //data ultima disponibilità
                DateTime dataUltimaDisponibilità = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("");
                // A "[LastDate|" tag overrides the date from the helper. The text up to the next
                // "]" is split on '|' and read as day, month, year. If the tag starts at 0 and the
                // "]" is at 20, the part read runs from 10 with length 20 - 0 - 10 = 10.
                if (risultato.Contains("[LastDate|"))
                {
                    int indiceInizioData = 0;
                    int indiceFineData = 0;
                    string txtDaCercare = "[LastDate|";
                    indiceInizioData = risultato.IndexOf(txtDaCercare);
                    if (indiceInizioData > -1)
                    {
                        indiceFineData = risultato.IndexOf("]", indiceInizioData + 1);
                        if (indiceInizioData > -1)
                        {
                            string dataTemp = risultato.Substring(indiceInizioData + txtDaCercare.Length, indiceFineData - indiceInizioData - txtDaCercare.Length);

                            string[] elementi = dataTemp.Split('|');

                            int primoElemento = 0;
                            int secondoElemento = 0;
                            int terzoElemento = 0;

                            if (elementi.Length > 0)
                            {
                                int.TryParse(elementi[0], out terzoElemento);
                            }

                            if (elementi.Length > 0)
                            {
                                int.TryParse(elementi[1], out secondoElemento);
                            }

                            if (elementi.Length > 1)
                            {
                                int.TryParse(elementi[2], out primoElemento);
                            }

                            // The parts are rearranged into year, month, day for the constructor.
                            dataUltimaDisponibilità = new DateTime(primoElemento, secondoElemento, terzoElemento);

                            //___salvo la data
                            string Key = "LeggiDataUltimaDisponibile|B" + App.ID_Barbiere.ToString() + "|";

                            // The date is saved for seven days under a key that includes
                            // App.ID_Barbiere. It is stored as "year|month|day", which is the
                            // reverse of the day|month|year order it arrived in.
                            MonkeyCache.FileStore.Barrel.Current.Add(Key: Key,
                                data: primoElemento.ToString() + "|" + secondoElemento.ToString() + "|" + terzoElemento.ToString(),
                                expireIn: TimeSpan.FromDays(7),
                                eTag: null);
                        }
                    }
                }

                // Uses the day-of-week, day, month-name, year pattern of the current culture.
                UltimaDisponibilita = AppResources.PuoiPrenotareFinoA + " " + dataUltimaDisponibilità.ToString("ddd dd MMMM yyyy");
            }
        }

        /// <summary>
        /// Up to six attempts: the first call plus five retries after waits of 2^attempt seconds,
        /// so 2, 4, 8, 16 and 32 seconds, 62 seconds in all. Only the three network exception types
        /// listed are retried. ExecuteAndCaptureAsync captures any other exception instead of
        /// throwing it.
        /// </summary>
        private async Task<string> LeggiDateDisponibili()
        {
            Analytics.TrackEvent("PrenotaData | LeggiDateDisponibili");

            return (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>() //  
              .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) //exponential back off   
              ).ExecuteAndCaptureAsync(async () => await LeggiDateDisponibili2())).Result ?? "";
        }

        /// <summary>
        /// Returns the raw tagged text from the server. A failure is thrown to the retry policy,
        /// which gives an empty string once it gives up.
        /// </summary>
        private async Task<string> LeggiDateDisponibili2()
        {
            // IsWaiting is set at the start of each attempt and cleared before any rethrow, so it
            // drops briefly between retries.
            Analytics.TrackEvent("PrenotaData | LeggiDateDisponibili2");
            IsWaiting = true;

            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    // This method sends no EnsureSuccessStatusCode call, so the body of any
                    // response, whatever its status, is returned as text.
                    string url = "https://booking-functions.example/api/ChiediDateDisponibili";

                    // The function key is looked up per URL before each request.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var values = new Dictionary<string, string>
                            {
                                { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                            };

                    StringBuilder sb = new StringBuilder();

                    // Joins the service IDs with '|' and then removes the trailing separator: IDs
                    // 12 and 7 give "12|7|" and then "12|7". With an empty service list the Remove
                    // call throws. The catch below rethrows that exception, and because it is not
                    // a retried type the wrapper only captures it.
                    ElencoPrestazioni.Select(s => new { s.ID })
                        .ToList()
                        .ForEach(s =>
                        {
                            sb.Append(s.ID.ToString() + "|");
                        });

                    sb.Remove(sb.Length - 1, 1);

                    values.Add("prestazioni", sb.ToString());

                    if (postazioneScelta != null)
                    {
                        values.Add("id_postazione", postazioneScelta.ID.ToString());
                    }

                    sb.Clear();
                    // The current moment is sent as "year|month|day|hour|minute" without zero
                    // padding, so five past nine ends in "|9|5".
                    sb.Append(DateTime.Today.Year.ToString() + "|");

                    sb.Append(DateTime.Today.Month.ToString() + "|");
                    sb.Append(DateTime.Today.Day.ToString() + "|");
                    sb.Append(DateTime.Now.Hour.ToString() + "|");
                    sb.Append(DateTime.Now.Minute.ToString());

                    values.Add("momentoattuale", sb.ToString());
                    // The request always asks for three days.
                    values.Add("ngiorniminimo", "3");

                    // A single service with zero minutes makes the request send mostratutto;
                    // LeggiFasceDisponibili2 uses the same rule.
                    if (ElencoPrestazioni.Count == 1 && ElencoPrestazioni[0].NMinuti == 0)
                    {
                        values.Add("mostratutto", "True");
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);

                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaData | ChiediDateDisponibili | KO");
                throw error;
            }

            return risultato;
        }

        /// <summary>
        /// Day-by-day search used when the first service has a station per row. Starting from
        /// today, it tries one day at a time. ContaDisponibilita must report availability, and
        /// ChiediFasceDisponibiliPacchetto must find a full chain of the services, before the day
        /// is added. The search stops after three days with availability, past the last bookable
        /// day, or when the device goes offline.
        /// </summary>
        private async Task ChiediDateDisponibiliPacchetto(int id_postazione)
        {
            DateTime giornoRiferimento = DateTime.Today;
            int nGiorniProvati = 0;
            string descrizione = "";
            DateTime dataLimite = (await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("")).Date;

            Show("un attimo...");
            await Task.Delay(200);

            // Only the first service of type "B" and the first of type "T" are looked at. When
            // both exist, the search runs twice, first in the given order and then with those two
            // services swapped.
            Prestazione _tempB = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "B");
            Prestazione _tempT = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "T");

            if (_tempB != null && _tempT != null)
            {
                int indiceB = ElencoPrestazioni.IndexOf(_tempB);
                int indiceT = ElencoPrestazioni.IndexOf(_tempT);

                Toast(AppResources.StoCercandoLeDateLibereSecondoOrdinePredefinito);
                // Being a do-while loop, the first day is always tried, even when today is already
                // past dataLimite.
                do
                {
                    //verifico prima se ci sono disponibilità per quella data

                    if (await ContaDisponibilita(giornoRiferimento, id_postazione))
                    {
                        // The label is the localized day name for today, tomorrow and the day
                        // after, and the short date from the third day onward.
                        if (giornoRiferimento == DateTime.Today.AddDays(2))
                        {
                            descrizione = AppResources.DopoDomaniDiffFormattato;
                        }

                        if (giornoRiferimento == DateTime.Today.AddDays(1))
                        {
                            descrizione = AppResources.Domani;
                        }

                        if (giornoRiferimento == DateTime.Today)
                        {
                            descrizione = AppResources.Oggi;
                        }

                        if (giornoRiferimento > DateTime.Today.AddDays(2))
                        {
                            descrizione = giornoRiferimento.ToShortDateString();
                        }

                        // A day with availability but no complete chain still counts toward the
                        // three tried days, even though it adds no entry.
                        if (await ChiediFasceDisponibiliPacchetto(giornoRiferimento))
                        {
                            ListaGiorni.Add(new Giorno { Descrizione = descrizione, Data = giornoRiferimento, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                        }

                        nGiorniProvati++;

                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);

                } while (nGiorniProvati < 3 && giornoRiferimento <= dataLimite && NetworkCheck.IsInternet());

                // Swaps the two services in place. For example, [B, T, X] becomes [T, B, X], so
                // the second pass starts the chain with the other service.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;

                giornoRiferimento = DateTime.Today;
                nGiorniProvati = 0;

                Toast(AppResources.StoCercandoLeDateLibereSecondoOrdineInverso);

                do
                {
                    //verifico prima se ci sono disponibilità per quella data

                    if (await ContaDisponibilita(giornoRiferimento, id_postazione))
                    {
                        if (giornoRiferimento == DateTime.Today.AddDays(2))
                        {
                            descrizione = AppResources.DopoDomaniDiffFormattato;
                        }

                        if (giornoRiferimento == DateTime.Today.AddDays(1))
                        {
                            descrizione = AppResources.Domani;
                        }

                        if (giornoRiferimento == DateTime.Today)
                        {
                            descrizione = AppResources.Oggi;
                        }

                        if (giornoRiferimento > DateTime.Today.AddDays(2))
                        {
                            descrizione = giornoRiferimento.ToShortDateString();
                        }

                        if (await ChiediFasceDisponibiliPacchetto(giornoRiferimento))
                        {
                            // Days already found in the first pass are not added again. The match
                            // is on Data, which is always midnight here because the search starts
                            // from DateTime.Today.
                            if (ListaGiorni.FirstOrDefault(s => s.Data == giornoRiferimento) == null)
                            {
                                ListaGiorni.Add(new Giorno { Descrizione = descrizione, Data = giornoRiferimento, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                            }
                        }

                        nGiorniProvati++;

                    }

                    giornoRiferimento = giornoRiferimento.AddDays(1);

                } while (nGiorniProvati < 3 && giornoRiferimento <= dataLimite && NetworkCheck.IsInternet());

                // Puts the services back in their original positions, so later steps receive the
                // list in the order the previous page sent.
                ElencoPrestazioni[indiceT] = _tempT;
                ElencoPrestazioni[indiceB] = _tempB;

                // The two passes can add days out of order, so the list is replaced by a copy
                // sorted by date.
                ListaGiorni = new ObservableCollection<Giorno>(ListaGiorni.OrderBy(item => item.Data));
            }
            else
            {
                do
                {
                    //verifico prima se ci sono disponibilità per quella data

                    if (await ContaDisponibilita(giornoRiferimento, id_postazione))
                    {
                        if (giornoRiferimento == DateTime.Today.AddDays(2))
                        {
                            descrizione = AppResources.DopoDomaniDiffFormattato;
                        }

                        if (giornoRiferimento == DateTime.Today.AddDays(1))
                        {
                            descrizione = AppResources.Domani;
                        }

                        if (giornoRiferimento == DateTime.Today)
                        {
                            descrizione = AppResources.Oggi;
                        }

                        if (giornoRiferimento > DateTime.Today.AddDays(2))
                        {
                            descrizione = giornoRiferimento.ToShortDateString();
                        }

                        if (await ChiediFasceDisponibiliPacchetto(giornoRiferimento))
                        {
                            ListaGiorni.Add(new Giorno { Descrizione = descrizione, Data = giornoRiferimento, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                        }

                        nGiorniProvati++;

                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);

                } while (nGiorniProvati < 3 && giornoRiferimento <= dataLimite && NetworkCheck.IsInternet());

            }
            // Hide is called before the final entry is added. UltimaDisponibilita is set only
            // after one more lookup of the last bookable day.
            Hide();

            ListaGiorni.Add(new Giorno { Descrizione = AppResources.ScegliUnAltraData, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });

            DateTime dataUltimaDisponibilità = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("");
            UltimaDisponibilita = AppResources.PuoiPrenotareFinoA + " " + dataUltimaDisponibilità.ToString("ddd dd MMMM yyyy");

        }

        /// <summary>
        /// Returns true when at least one start time on the given day fits every service in order.
        /// The slots of the first service are read first. Then, for each slot, every later service
        /// must have a slot starting exactly where the previous one ends. Slots that break the
        /// chain are dropped.
        /// </summary>
        public async Task<bool> ChiediFasceDisponibiliPacchetto(DateTime DataDaVerificare)
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibiliPacchetto");

            ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            int tempID_Prestazione = 0;

            // A first service with an ID of zero or less is matched to a real service with the
            // same length, taken from the bookable list. If there is none, the ID stays 0.
            if (ElencoPrestazioni[0].ID > 0)
            {
                tempID_Prestazione = ElencoPrestazioni[0].ID;
            }
            else
            {
                Prestazione prest = (await LeggiPrestazioni(0, false))?.FirstOrDefault(s => s.NMinuti == ElencoPrestazioni[0].NMinuti);
                if (prest != null)
                {
                    tempID_Prestazione = prest.ID;
                }
            }

            ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto1(tempID_Prestazione, ElencoPrestazioni[0].ID_PostazionePerRiga, DataDaVerificare, false);
            // A null result, from a failed request or the server's error text, means no chain can
            // start, so the day is rejected.
            if (ListaDaVisualizzareCompleta == null)
            {
                return false;
            }

            // Each slot starts as active with empty package lists. The loop below fills these
            // lists with one entry per service in the chain.
            foreach (var item in ListaDaVisualizzareCompleta)
            {
                item.Attiva = true;
                item.ID_DisponibilitaPacchetto = new List<int>();
                item.InizioMezzaFasciaPacchetto = new List<bool>();
            }

            TimeSpan fineFasciaPrecedente = new TimeSpan();
            foreach (var itemF in ListaDaVisualizzareCompleta)
            {
                // new TimeSpan(0, 0, N, 0) is N minutes in the days, hours, minutes, seconds form,
                // so a first service of 30 minutes starting at 9:00 needs the next service to
                // start at 9:30.
                fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));

                itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);

                for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                {
                    if (ElencoPrestazioni[iPrestazione].ID > 0)
                    {
                        // The full slot list of the service is requested (mostratutto true) and
                        // searched for an exact start-time match. The 5-minute cache in
                        // LeggiFasceDisponibiliPacchetto1 lets the same service and day be read
                        // from the cache for every slot of the outer loop, once a non-empty reply
                        // is stored.
                        var temp = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, DataDaVerificare, true))?.FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);

                        if (temp == null)
                        {
                            // One service without a matching slot makes the whole starting slot
                            // unusable, and the remaining services are skipped for that slot.
                            itemF.Attiva = false;
                            break;
                        }

                        // The three-argument TimeSpan is hours, minutes, seconds, so this adds the
                        // service's minutes too.
                        fineFasciaPrecedente = temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                        itemF.ID_DisponibilitaPacchetto.AddRange(temp.ID_Disponibilita);
                        itemF.InizioMezzaFasciaPacchetto.Add(temp.InizioMezzaFascia);
                    }
                    else
                    {
                        //è negativo, aggiungo dei 0 con i quali compenso il tempo vuoto necessario per la prossima prestazione
                        fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));

                        var temp = new List<int>();
                        temp.Add(0);
                        itemF.ID_DisponibilitaPacchetto.AddRange(temp);
                        itemF.InizioMezzaFasciaPacchetto.Add(false);
                    }
                }

            }

            //cancella quelle con attiva==false
            ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva));

            // A single remaining slot that carries the upper-case "no time available" text is the
            // server's empty-day placeholder and counts as no availability.
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count == 1)
                    {
                        //se provo a cercare per lo stesso giorno e la lista torna "NESSUN ORARIO DISPONIBILE MAIUSCOLO" non devo aggiungerlo, perché significa che non c'è disponibilità
                        if (ListaDaVisualizzareCompleta[0].Descrizione == AppResources.NessunOrarioDisponibileMaiuscolo)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the slots of one service on one day through a file cache keyed on date, service,
        /// station and the mostratutto flag. For example, service 12, station 3 and false give a
        /// key ending in "|12|3|False".
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto1(int id_prestazione, int id_postazione, DateTime Data, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto1");

            string Key = "LeggiFasceDisponibiliPacchetto|" + Data.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString() + "|" + mostratutto.ToString();
            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();

            // When offline, a cached entry is returned even if expired. When offline with nothing
            // cached, the code goes on to the checks and the request below.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //se non sono online e c'è un dato disponibile in MonkeyCache, indipendentemente dalla validità, lo restituisco
                if (MonkeyCache.FileStore.Barrel.Current.Exists(Key))
                {
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(Key);
                }
            }

            // When online, a cached entry is reused only while it has not expired.
            if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(Key) && MonkeyCache.FileStore.Barrel.Current.Exists(Key))
            {
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(Key);
            }

            // Same 2, 4, 8, 16, 32-second retry as the other wrappers. A failure ends as a null
            // Result.
            risultato = (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>() //  
              .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) //exponential back off   
              ).ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, Data, mostratutto))).Result;

            if (risultato != null)
            {
                // Only non-empty replies are cached, for five minutes, so a null or empty reply is
                // requested again next time.
                if (risultato.Count > 0)
                {
                    MonkeyCache.FileStore.Barrel.Current.Add(Key, risultato, TimeSpan.FromMinutes(5));
                }
            }

            if (!_elencoKeyPacchettoDaCancellare.Contains(Key))
            {
                _elencoKeyPacchettoDaCancellare.Add(Key);
            }

            return risultato;
        }

        /// <summary>
        /// One request for the slots of a single service. EnsureSuccessStatusCode turns a
        /// non-success status into an HttpRequestException, which the caller's policy retries.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, DateTime Data, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto2");

            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://booking-functions.example/api/ChiediFascieDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var values = new Dictionary<string, string>
                    {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "id_prestazione", id_prestazione.ToString() },
                        { "giornoscelto", Data.Day.ToString() },
                        { "mesescelto", Data.Month.ToString() },
                        { "annoscelto", Data.Year.ToString() },
                        { "giornoattuale", (DateTime.Now).Day.ToString() },
                        { "meseattuale", DateTime.Now.Month.ToString() },
                        { "annoattuale", DateTime.Now.Year.ToString() },
                        { "oreattuale", DateTime.Now.Hour.ToString() },
                        { "minutiattuale", DateTime.Now.Minute.ToString() },
                        { "id_postazione", id_postazione.ToString() }
                    };

                    if (mostratutto)
                    {
                        values.Add("mostratutto", "True");
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();
                    var responseString = await response.Content.ReadAsStringAsync();

                    risultato = responseString;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                throw error;
            }

            // The server's error text becomes null rather than an exception, so the policy does
            // not retry it. The callers treat null as no slots.
            if (risultato.Contains("Ci sono stati dei problemi"))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }

        #endregion

        #region conta disponibilità
        /// <summary>
        /// Asks whether a station has any availability on a day. There is no retry: any exception,
        /// or a reply that does not parse as an integer, gives 0 and therefore false.
        /// </summary>
        private async Task<bool> ContaDisponibilita(DateTime giorno, int id_postazione)
        {
            Analytics.TrackEvent("PrenotaData | ContaDisponibilita");

            // When offline, the alert is shown and false is returned. In the loops of
            // ChiediDateDisponibiliPacchetto, the NetworkCheck.IsInternet() condition then ends
            // the search.
            if (NetworkCheck.IsInternet())
            {
                int nDisponibilita = 0;
                Exception error = null;

                try
                {
                    using (var client = new HttpClient())
                    {
                        string url = "https://booking-functions.example/api/ContaDisponibilita";

                        client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                        var values = new Dictionary<string, string>
                            {
                                { "id", App.ID_Barbiere.ToString() },
                                { "iniziogiorno", giorno.Day.ToString() },
                                { "iniziomese", giorno.Month.ToString() },
                                { "inizioanno", giorno.Year.ToString() },
                                { "id_postazione", id_postazione.ToString() }
                            };

                        var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(url, content);

                        var responseString = await response.Content.ReadAsStringAsync();

                        Int32.TryParse(responseString, out nDisponibilita);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                if (error != null)
                {
                    Analytics.TrackEvent("PrenotaData | ContaDisponibilita | KO");
                    return false;
                }



                return nDisponibilita > 0;
            }
            else
            {
                await (App.Current as App).MainPage.DisplayAlert("Internet", AppResources.InternetNecessarioPerInformazioni, AppResources.AlertOK);
                return false;
            }
        }
        #endregion

        #region chiedi fasce occupate
        /// <summary>
        /// Reads the occupied slots of the chosen day and opens the "if a slot frees up" popup with
        /// them. A null list, after a failed read, opens nothing.
        /// </summary>
        private async Task ChiediFasceOccupate(DateTime giornoscelto)
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceOccupate");
            //devo leggere prima le fasce occupate, poi chiamo il pop up passando l'elenco delle fasce occupate
            ObservableCollection<FasciaConNPostazioni> elenco = await LeggiFasceOccupate(giornoscelto);
            if (elenco != null)
            {//aggiungo la fascia "TUTTE" con tutti gli ID di disponibilità
                FasciaConNPostazioni fasciaTutti = new FasciaConNPostazioni();
                fasciaTutti.Descrizione = AppResources.Tutte;

                List<int> lID = new List<int>();
                foreach (FasciaConNPostazioni item in elenco)
                {
                    foreach (var ID in item.ID_Disponibilita)
                    {
                        lID.Add(ID);
                    }
                }

                fasciaTutti.ID_Disponibilita = lID;

                elenco.Add(fasciaTutti);

                // NavigateAsync is not awaited. Only the first service is passed, along with the
                // client ID.
                _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters { { "elenco", elenco }, { "Prestazione", ElencoPrestazioni[0] }, { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando } });
            }
        }

        /// <summary>
        /// Same retry wrapper as the others. Any failure, including a body the JSON deserializer
        /// cannot read, ends as a null Result.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate(DateTime giornoscelto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate");

            return (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>() //  
              .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) //exponential back off   
              ).ExecuteAndCaptureAsync(async () => await LeggiFasceOccupate2(giornoscelto))).Result;
        }

        /// <summary>
        /// Uses the same endpoint as the free-slot query, but with "occupate" set so the reply
        /// lists occupied slots. The server's error text is not checked here, so such a reply
        /// reaches the deserializer directly.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2(DateTime giornoscelto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2");
            IsWaiting = true;

            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://booking-functions.example/api/ChiediFascieDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var values = new Dictionary<string, string>
                    {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                    };

                    StringBuilder sb = new StringBuilder();

                    ElencoPrestazioni.Select(s => new { s.ID })
                        .ToList()
                        .ForEach(s =>
                        {
                            sb.Append(s.ID.ToString() + "|");
                        });

                    sb.Remove(sb.Length - 1, 1);

                    values.Add("prestazioni", sb.ToString());
                    values.Add("giornoscelto", giornoscelto.Day.ToString());
                    values.Add("mesescelto", giornoscelto.Month.ToString());
                    values.Add("annoscelto", giornoscelto.Year.ToString());
                    values.Add("giornoattuale", DateTime.Now.Day.ToString());
                    values.Add("meseattuale", DateTime.Now.Month.ToString());
                    values.Add("annoattuale", DateTime.Now.Year.ToString());
                    values.Add("oreattuale", DateTime.Now.Hour.ToString());
                    values.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    values.Add("occupate", "X");
                    if (postazioneScelta != null)
                    {
                        values.Add("id_postazione", postazioneScelta.ID.ToString());
                    }

                    // Opening bounds are sent only when both values are positive.
                    if (orarioMin > 0 && orarioMax > 0)
                    {
                        values.Add("orariomin", orarioMin.ToString());
                        values.Add("orariomax", orarioMax.ToString());
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();
                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2 | KO");
                throw error;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }
        #endregion

        #region prestazioni
        /// <summary>
        /// The retry wrapper that ChiediFasceDisponibiliPacchetto uses to find a real service of
        /// the same length. A failure ends as a null Result, which the caller handles with ?.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Analytics.TrackEvent("Prenota | LeggiPrestazioni");

            return (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>() //  
              .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) //exponential back off   
              ).ExecuteAndCaptureAsync(async () => await LeggiPrestazioni2(id_PrestazioneSingola, ancheUsoInterno))).Result;
        }

        /// <summary>
        /// Two request shapes. An ID of 0 asks for the client's bookable services with their rows,
        /// and ancheusointerno is added only when requested. A non-zero ID asks for that single
        /// service for App.ID_Barbiere and always includes ancheusointerno.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Exception error = null;

            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://booking-functions.example/api/ListaPrestazioni";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var values = new Dictionary<string, string>();

                    if (id_PrestazioneSingola == 0)
                    {
                        values.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        values.Add("soloprenotabili", "1");
                        values.Add("conrighe", "1");
                        if (ancheUsoInterno)
                        {
                            values.Add("ancheusointerno", "1");
                        }
                    }
                    else
                    {
                        values.Add("id", id_PrestazioneSingola.ToString());
                        values.Add("id_barbiere", App.ID_Barbiere.ToString());
                        values.Add("ancheusointerno", "1");
                    }

                    // This field is sent in both shapes.
                    values.Add("richiestoda", "B");

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();
                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("Prenota | CreateList | KO");
                throw error;
            }
            return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
        }
        #endregion

        #region leggi fasce disponibili
        /// <summary>
        /// The retry wrapper used by the three-day fallback in ChiediDateDisponibili. A null Result
        /// means the day counts as not free.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili(DateTime DataDaVerificare)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili");

            return (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>() //  
              .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) //exponential back off   
              ).ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibili2(DataDaVerificare))).Result;
        }

        /// <summary>
        /// Free-slot request for the whole service list on one day. It adds "esciappenatrovata"
        /// and, for a single zero-minute service, "mostratutto". The server's error text becomes
        /// null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2(DateTime DataDaVerificare)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili2");
            IsWaiting = true;

            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://booking-functions.example/api/ChiediFascieDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var values = new Dictionary<string, string>
                    {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                    };

                    StringBuilder sb = new StringBuilder();

                    ElencoPrestazioni.Select(s => new { s.ID })
                        .ToList()
                        .ForEach(s =>
                        {
                            sb.Append(s.ID.ToString() + "|");
                        });

                    // Joins the service IDs like LeggiDateDisponibili2 does. An empty list throws
                    // here in the same way.
                    sb.Remove(sb.Length - 1, 1);

                    values.Add("prestazioni", sb.ToString());
                    values.Add("giornoscelto", DataDaVerificare.Day.ToString());
                    values.Add("mesescelto", DataDaVerificare.Month.ToString());
                    values.Add("annoscelto", DataDaVerificare.Year.ToString());
                    values.Add("giornoattuale", DateTime.Now.Day.ToString());
                    values.Add("meseattuale", DateTime.Now.Month.ToString());
                    values.Add("annoattuale", DateTime.Now.Year.ToString());
                    values.Add("oreattuale", DateTime.Now.Hour.ToString());
                    values.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    if (postazioneScelta != null)
                    {
                        values.Add("id_postazione", postazioneScelta.ID.ToString());
                    }

                    if (orarioMin > 0 && orarioMax > 0)
                    {
                        values.Add("orariomin", orarioMin.ToString());
                        values.Add("orariomax", orarioMax.ToString());
                    }

                    if (ElencoPrestazioni.Count == 1 && ElencoPrestazioni[0].NMinuti == 0)
                    {
                        values.Add("mostratutto", "True");
                    }

                    values.Add("esciappenatrovata", "X");

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();

                    var responseString = await response.Content.ReadAsStringAsync();

                    risultato = responseString;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                throw error;
            }

            if (risultato.Contains("Ci sono stati dei problemi"))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }
        #endregion

        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor. The static method
        /// runs no matter which page is on top.
        /// </summary>
        private static void Toast(string Testo)
        {
            var toastConfig = new ToastConfig(Testo);
            toastConfig.SetDuration(1000);
            toastConfig.MessageTextColor = Color.Black.ToSDColor();
            toastConfig.SetBackgroundColor(((Color)Application.Current.Resources["PrimaryColor"]).ToSDColor());
            UserDialogs.Instance.Toast(toastConfig);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Reads the incoming state and styles the current step. It then loads the opening bounds
        /// and starts the date search that fits the first service. The date search is not awaited,
        /// so this method returns before the day list is filled.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }

            if (parameters.ContainsKey("TornaA"))
            {
                _tornaA = parameters["TornaA"].ToString();
            }

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            // A missing or empty service list starts a GoBackAsync that is not awaited, and
            // execution goes on. The later reads of ElencoPrestazioni[0] assume at least one
            // service.
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync();
                }
            }
            else
            {
                _navigationService.GoBackAsync();
            }

            // A missing client ID also starts GoBackAsync without awaiting it. The ID then stays
            // 0.
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }

            // The current step is marked with PrimaryColor, half opacity and no text. GoNext later
            // fills in its text and sets full opacity.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = ((Color)Application.Current.Resources["PrimaryColor"]).ToSDColor();
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // Any loader still showing, for example the one started by SceltaEffettuata or GoNext
            // before navigating, is hidden here.
            Hide();

            string orarioMinMaGiornaliero = await LeggiInformazioniMancanti.LeggiOrariMinMax();
            // The bounds string is split on '|': "8|20" gives orarioMin 8 and orarioMax 20. A
            // value without '|' leaves both at 0, and the slot requests then leave the bounds out.
            if (orarioMinMaGiornaliero.Contains("|"))
            {
                string[] DateeOre = orarioMinMaGiornaliero.Split('|');

                if (DateeOre.Length > 0)
                {
                    Int32.TryParse(DateeOre[0], out int orarioMinLetto);
                    orarioMin = orarioMinLetto;
                }

                if (DateeOre.Length > 1)
                {
                    Int32.TryParse(DateeOre[1], out int orarioMaxLetto);
                    orarioMax = orarioMaxLetto;
                }
            }

            // A station per row on the first service selects the day-by-day search for that
            // station. Otherwise the single tagged-text request is used.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                ChiediDateDisponibiliPacchetto(ElencoPrestazioni[0].ID_PostazionePerRiga);
            }
            else
            {
                ChiediDateDisponibili();
            }
        }

        /// <summary>
        /// The title argument is never used. The platform loader always receives an empty string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        /// <summary>
        /// Forwards to the platform loader, the same one Show uses.
        /// </summary>
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
