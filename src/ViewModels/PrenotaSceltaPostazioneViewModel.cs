/*
 * Drives the booking step where the user picks a station (Postazione) from a list. InitializeAsync
 * reads the navigation parameters: the services, the client id and name, the step list, the date
 * and the periodic flag. It takes over or builds the progress-step list, and goes back when
 * required data are missing. SceltaEffettuata records the chosen station, moves the step indicator
 * forward and opens the next page, chosen by App.OrdinePrenotazione and the periodic flag; GoBack
 * rolls the indicator back and returns to the matching earlier page. The step collection travels
 * between pages under "step", and App.NStepPrenotazione is the shared cursor into it, so every
 * page must keep the two in step.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using ObneLin.Models;
using Prism.Commands;
using ObneLin.Helpers;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements ILoaderInterface itself by forwarding Show and Hide to the platform loader that
    /// DependencyService resolves.
    /// </summary>
    public class PrenotaSceltaPostazioneViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        private ObservableCollection<Postazione> _listadavisualizzare;
        /// <summary>
        /// Stations shown by the view; received under "elencoPP" and passed on under the same key.
        /// </summary>
        public ObservableCollection<Postazione> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }

        private DelegateCommand<Postazione> _selItemCommand; // Differente dalla altre View perchè richiedo l'implementazione di "parameter"
        private string _Nome_ClienteCheStaPrenotando;
        private string _prestazioneScelta;
        /// <summary>
        /// True only when a "Periodica" parameter of true was received; it switches navigation to
        /// the periodic pages.
        /// </summary>
        private bool _periodica;
        private bool _sceltaPostazioneConFoto;
        private bool _sceltaPostazione;
        /// <summary>
        /// Stays null unless a "Data" parameter arrives; only then is it forwarded to the next
        /// page.
        /// </summary>
        private System.DateTime? _data;
        private Prestazione _prestazioneDaPrenotazione;
        /// <summary>
        /// Required: if "ID_ClienteCheStaPrenotando" is absent, initialization navigates back.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;

        private INavigationService _navigationService = null;
        /// <summary>
        /// A new command wrapping GoBack is built on every read of this property.
        /// </summary>
        public DelegateCommand BackCommand =>
            new DelegateCommand(GoBack);
        public DelegateCommand<Postazione> SelectItemCommand =>
              _selItemCommand ?? (_selItemCommand = new DelegateCommand<Postazione>(SceltaEffettuata));

        private ObservableCollection<ObneLin.Models.Step> _listaStepsDaVisualizzare;
        public ObservableCollection<ObneLin.Models.Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }
        /// <summary>
        /// Starts empty and is replaced by the "Prestazioni" parameter; it is forwarded unchanged
        /// both forwards and backwards.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();

        public PrenotaSceltaPostazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Restores the step indicator to the previous step and returns to the page that precedes
        /// this one in the current booking order.
        /// </summary>
        public void GoBack()
        {
            // decremento waterfall
            if (ListaStepsDaVisualizzare != null)
            {
                // The current step is reset to the inactive look before the cursor moves back, so
                // it no longer shows as reached.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                App.NStepPrenotazione -= 1;
            }
            // The same services, client and step list go back, so the earlier page can rebuild its
            // state; "SceltaPostazione" marks a return from this page.
            NavigationParameters paramsp = new NavigationParameters();
            paramsp.Add("Prestazioni", ElencoPrestazioni);
            paramsp.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            paramsp.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            paramsp.Add("step", ListaStepsDaVisualizzare);
            paramsp.Add("SceltaPostazione", true);
            // Periodica is added only when true; when it is false, the key is left out.
            if (_periodica)
            {
                paramsp.Add("Periodica", true);
            }
            // For "" or "COCHQUOR", the step now under the cursor is made active again with the
            // primary colour and full opacity.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].IsActive = true;
                _navigationService.NavigateAsync("Prenota", paramsp);
                
            }
            else { if (App.OrdinePrenotazione == "COQUCHOR") 
                    _navigationService.NavigateAsync("PrenotaData", paramsp);
                else
                    { if (App.OrdinePrenotazione == "CHCOQUOR") _navigationService.NavigateAsync("MainPage", null); }
                }
        }

        /// <summary>
        /// Handler for SelectItemCommand: builds the parameters for the next page from the chosen
        /// station and the state received in InitializeAsync, then navigates.
        /// </summary>
        public async void SceltaEffettuata(Postazione paramData)
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | SceltaEffettuata");

            Postazione postazione = paramData;
            // Only ID, Descrizione and Colore are copied into the object that is passed on.
            var ins_postazione = new Postazione();
            ins_postazione.ID = postazione.ID;
            ins_postazione.Descrizione = postazione.Descrizione;
            ins_postazione.Colore = postazione.Colore;

            // The station's description overwrites the name field, so it is the value sent under
            // Nome_ClienteCheStaPrenotando.
            _Nome_ClienteCheStaPrenotando = postazione.Descrizione;
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", ListaDaVisualizzare);
            // In COQUCHOR the day was chosen before the station: it goes on to the time.
            if (_data != null) parameters.Add("Data", _data.Value);
            // A positive ID adds "Postazione" and sets App.Qualunque false; an ID of 0 or below
            // sends no station and sets App.Qualunque true.
            if (ins_postazione.ID > 0)
            {
                parameters.Add("Postazione", ins_postazione);
                App.Qualunque = false;
            }
            else
                App.Qualunque = true;
            // incremento waterfall
            if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                // In CHCOQUOR, InitializeAsync builds no step list, so here the cursor is reset to
                // 0 and the list is given at least one Step that later pages can index.
                App.NStepPrenotazione = 0;
                if (ListaStepsDaVisualizzare == null)
                {
                    ListaStepsDaVisualizzare = new System.Collections.ObjectModel.ObservableCollection<Step>();
                }
                if (ListaStepsDaVisualizzare.Count == 0)
                {
                    Step newStep = new Step();
                    ListaStepsDaVisualizzare.Add(newStep);
                }
            }
            else
            {
                // Other orders write the station into the current step and advance the cursor; for
                // example, with the cursor at 1, step 1 shows the description and the cursor
                // becomes 2.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1f;
                App.NStepPrenotazione += 1;
            }

            // Names this page to the next one under "TornaA".
            parameters.Add("TornaA", "PrenotaSceltaPostazione");

            // "" and "COCHQUOR" always go to a day page, and "COQU" does so only when periodic; a
            // non-periodic "COQU" matches no branch below and stays here.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR" || (App.OrdinePrenotazione == "COQU" && _periodica))
            {
                if (_periodica)
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                else
                    await _navigationService.NavigateAsync("PrenotaData", parameters);
            }
            else { if (App.OrdinePrenotazione == "COQUCHOR")
                {
                    // The loader is shown and a 200 ms pause follows before the time page opens;
                    // InitializeAsync ends with Hide.
                    Show("un attimo...");
                    await Task.Delay(200);
                    if (_periodica)
                        await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", parameters);
                    else
                        await _navigationService.NavigateAsync("PrenotaOra", parameters);
                }
                    else
                    {
                        // In CHCOQUOR the periodic flow goes to PrenotazionePeriodicaOra,
                        // otherwise to Prenota.
                        if (App.OrdinePrenotazione == "CHCOQUOR")
                        {
                            Show("un attimo...");
                            await Task.Delay(200);
                            if (_periodica)
                                await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", parameters);
                            else
                                await _navigationService.NavigateAsync("Prenota", parameters);
                        }
                    }
            }
            
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Called by Prism with the incoming parameters. The step list is set before the client and
        /// service checks, so it exists even when one of those checks navigates back.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("SceltaPostazione")) _sceltaPostazione = (bool)parameters["SceltaPostazione"];
            if (parameters.ContainsKey("Data")) _data = (System.DateTime)parameters["Data"];

            if (parameters.ContainsKey("elencoPP"))
                ListaDaVisualizzare = (ObservableCollection<Postazione>)parameters["elencoPP"]; // elenco in memoria delle postazioni nel caso venisse richiamata la foto

            // The incoming collection is reused, not copied, so changes here show on every page
            // that holds it; the entry at the cursor gets the primary colour, half opacity and an
            // empty description.
            if (parameters.ContainsKey("step"))
            {
                // incremento nStep (WarefallStep)
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            }
            else
            {
                // With no incoming list, orders other than CHCOQUOR get four fresh steps with only
                // the first active; for CHCOQUOR the list stays null until SceltaEffettuata
                // creates it.
                if (App.OrdinePrenotazione != "CHCOQUOR")
                {
                    ObservableCollection<Step> listaSteps = new ObservableCollection<Step>();
                    listaSteps.Add(new Step() { Descrizione = "", IsActive = true, Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"], Opacity = 1f });
                    listaSteps.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f });
                    listaSteps.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f });
                    listaSteps.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f });

                    ListaStepsDaVisualizzare = listaSteps;
                }
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {

                // There is no return after going back, so the parameters below are still read.
                await _navigationService.GoBackAsync();

            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            if (parameters.ContainsKey("Periodica"))
            {
                _periodica = (bool)parameters["Periodica"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // Zero services navigate back, though execution still goes on to Hide; one service
                // gives its description, and two or more give AppResources.Varie.
                if (ElencoPrestazioni.Count == 0) await _navigationService.GoBackAsync();
                else
                {
                    if (ElencoPrestazioni.Count == 1)
                        _prestazioneScelta = ElencoPrestazioni[0].Descrizione;
                    else
                        _prestazioneScelta = ObneLin.Resources.AppResources.Varie;
                }
            }
            else
            {
                // Il caso in cui avrebbe qualcosa da errare e quindi si ritorna alla pagina precedente è se "Prestazioni" non contiene nulla
                if (App.OrdinePrenotazione != "CHCOQUOR")
                {
                    // The return skips Hide; in CHCOQUOR a missing "Prestazioni" is accepted and
                    // initialization goes on.
                    await _navigationService.GoBackAsync();
                    return;
                }
            }
            // Closes the loader, which may have been shown by SceltaEffettuata before navigation.
            this.Hide();
        }

        /// <summary>
        /// Tracks the exit and goes back, carrying the station list under "elencoPP".
        /// </summary>
        private void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | Esci");

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("elencoPP", _listadavisualizzare); // ripopolo l'elenco in memoria, nel caso in cui offrisse la scelta foto/non foto
            _navigationService.GoBackAsync(parameters);
        }

        /// <summary>
        /// The title argument is not forwarded: the loader always gets an empty string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
