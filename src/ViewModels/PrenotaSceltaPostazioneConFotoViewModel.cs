/*
 * Drives the booking step where a work station is picked, each station shown with a photo when one
 * is found in storage. Prism calls InitializeAsync first. It copies the booking state handed over
 * by the previous page, fetches a storage access token into App.StorageConnection, then sets each
 * station's photo path. Choosing a station runs SceltaEffettuata, which marks the step bar and
 * forwards the same state to the next page, while GoBack rolls the step bar back one place. Which
 * page comes next or before depends on App.OrdinePrenotazione, and the step position is shared
 * between pages through App.NStepPrenotazione.
 */
using System;
using MonkeyCache.FileStore;
using Xamarin.Essentials;
using ObneLin.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ObneLin.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using ObneLin.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using FFImageLoading.Transformations;
using Prism.Services;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The class implements ILoaderInterface only by forwarding Show and Hide to the platform
    /// loader that DependencyService resolves, so other code can use it as a loader.
    /// </summary>
    public class PrenotaSceltaPostazioneConFotoViewModel : BindableBase, IInitializeAsync, Helpers.ILoaderInterface
    {
        /// <summary>
        /// A new command is built on every read of the property, unlike SelectItemCommand below,
        /// which is created once and cached in _selItemCommand.
        /// </summary>
        public DelegateCommand BackCommand { get { return new DelegateCommand(GoBack); } }
        public DelegateCommand<Postazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Postazione>(SceltaEffettuata));
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public ObservableCollection<Postazione> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }
        private ObservableCollection<Postazione> _listadavisualizzare;
        private DelegateCommand<Postazione> _selItemCommand;
        private string _Nome_ClienteCheStaPrenotando;
        private string _prestazioneScelta;
        private bool _periodica;
        /// <summary>
        /// Stays null unless the incoming parameters carry "Data". It is forwarded to the next page
        /// only when set.
        /// </summary>
        private System.DateTime? _data;
        private bool _sceltaPostazioneConFoto;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Starts as an empty collection, so GoBack can pass "Prestazioni" even when no list came
        /// in.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private Prestazione _prestazioneDaPrenotazione;
        private int _ID_ClienteCheStaPrenotando;
        private INavigationService _navigationService;

        public PrenotaSceltaPostazioneConFotoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Undoes this page's step before leaving. For example, with NStepPrenotazione at 2, step 2
        /// is greyed and cleared and the index becomes 1. In the "" or COCHQUOR order, step 1 is
        /// then re-activated in the primary colour before going to "Prenota". Navigation is started
        /// without being awaited.
        /// </summary>
        public void GoBack()
        {
            if (ListaStepsDaVisualizzare != null)
            {
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione = App.NStepPrenotazione - 1;
            }
            var navigationParams = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                { "SceltaPostazioneConFoto", SceltaPostazioneConFoto }
            };
            if (_periodica)
            {
                navigationParams.Add("Periodica", true);
            }
            // The back target depends on the booking order. Any order not listed here leaves the
            // step index already decremented but navigates nowhere.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].IsActive = true;
                _navigationService.NavigateAsync("Prenota", navigationParams,null,false);
            }
            else if (App.OrdinePrenotazione == "COQUCHOR")
            {
                _navigationService.NavigateAsync("PrenotaData", navigationParams,null,false);
            }
            else if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                _navigationService.NavigateAsync("MainPage", navigationParams,null, false);
            }
        }

        /// <summary>
        /// A copy of the chosen station carries only ID, Descrizione and Colore. It is sent on as
        /// "Postazione" only when its ID is positive. An ID of zero or less sets App.Qualunque
        /// instead and sends no station. The station's description also replaces
        /// _Nome_ClienteCheStaPrenotando, so the "Nome_ClienteCheStaPrenotando" parameter carries
        /// it.
        /// </summary>
        public async void SceltaEffettuata(Postazione paramData)
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | SceltaEffettuata");
            Postazione selvalue,newvalue;
            selvalue = paramData;
            newvalue = new Postazione();
            newvalue.ID = selvalue.ID;
            newvalue.Descrizione = selvalue.Descrizione;
            newvalue.Colore = selvalue.Colore;
            _Nome_ClienteCheStaPrenotando = selvalue.Descrizione;
            var navigationParams = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                {"elencoPP", ListaDaVisualizzare },
                { "SceltaPostazioneConFoto", SceltaPostazioneConFoto }
            };
            // In COQUCHOR the day was chosen before the station: it goes on to the time.
            if (_data != null) navigationParams.Add("Data", _data.Value);
            if (_periodica)
            {
                navigationParams.Add("Periodica", true);
            }
            if (newvalue.ID > 0)
            {
                navigationParams.Add("Postazione", newvalue);
                App.Qualunque = false;

            }
            else { App.Qualunque = true; }
            // In CHCOQUOR the step bar is reset to index 0. If no list arrived, at least one step
            // is created so later pages can index it.
            if(App.OrdinePrenotazione == "CHCOQUOR")
            {
                App.NStepPrenotazione = 0;
                if (ListaStepsDaVisualizzare == null)
                {
                    ListaStepsDaVisualizzare = new ObservableCollection<Step>();
                }
                if (ListaStepsDaVisualizzare.Count == 0)
                {
                    Step step1 = new Step();
                    ListaStepsDaVisualizzare.Add(step1);
                }
            }
            else
            {
                // In the other orders the station fills step 1 with its description in the primary
                // colour, and the index then moves to 2 for the next page.
                App.NStepPrenotazione = 1;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                App.NStepPrenotazione++;
            }
            // "TornaA" tells the next page which station page to return to, with or without
            // photos.
            if (SceltaPostazioneConFoto)
            {
                navigationParams.Add("TornaA", "PrenotaSceltaPostazioneConFoto");
            }
            else
            {
                navigationParams.Add("TornaA", "PrenotaSceltaPostazione");
            }
            // The next page depends on the order and on whether the booking is periodic. With a
            // periodic booking, COQU also goes to the day choice; with a one-off booking it
            // matches no branch and nothing happens.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR" || ( App.OrdinePrenotazione == "COQU" && _periodica ))
            {
                if (_periodica)
                {
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", navigationParams, null, false);
                }
                else
                {
                    await _navigationService.NavigateAsync("PrenotaData", navigationParams,null,false);
                }
            }
            else if (App.OrdinePrenotazione == "COQUCHOR")
            {
                // The loader is shown and a 200 ms pause given before opening the time page.
                Show("un attimo...");
                await Task.Delay(200);
                if (_periodica)
                {
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", navigationParams,null,false);
                }
                else
                {
                    await _navigationService.NavigateAsync("PrenotaOra", navigationParams, null, false);
                }
            }
            else if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                Show("un attimo...");
                // This call uses the navigation service's default animation, unlike the other
                // calls here, which pass false.
                await _navigationService.NavigateAsync("Prenota", navigationParams);
            }
           
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
            
        }


        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }


        /// <summary>
        /// Parameters are read in a fixed order. "step" and the booking order decide the step bar.
        /// A missing client ID, or a missing or empty service list outside CHCOQUOR, sends the user
        /// straight back. Those early returns skip the final Hide.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {           
            if (parameters.ContainsKey("Data")) _data = (System.DateTime)parameters["Data"];
            if (parameters.ContainsKey("elencoPP"))
            {
                ListaDaVisualizzare = (ObservableCollection<Postazione>)parameters["elencoPP"];
                
            }
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
                // The incoming bar is kept, and the entry at the shared index is shown half-faded
                // in the primary colour with its text cleared.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            }
            else if (App.OrdinePrenotazione != "CHCOQUOR")
            {
                // Without an incoming bar, outside CHCOQUOR, four fresh steps are built with only
                // the first active and fully opaque. In CHCOQUOR the list stays null until a
                // station is chosen.
                ObservableCollection<Step> ListaSteps = new ObservableCollection<Step>();
                var step1 = new Step
                {
                    Descrizione = "",
                    IsActive = true,
                    Colore = (Color)Application.Current.Resources["PrimaryColor"],
                    Opacity = 1f
                };
                ListaSteps.Add(step1);
                var step2 = new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = Color.Black,
                    Opacity = 0.5f
                };
                ListaSteps.Add(step2);
                var step3 = new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = Color.Black,
                    Opacity = 0.5f
                };
                ListaSteps.Add(step3);
                var step4 = new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = Color.Black,
                    Opacity = 0.5f
                };
                ListaSteps.Add(step4);
                ListaStepsDaVisualizzare = ListaSteps;
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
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
                // The service count sets _prestazioneScelta. For example, one service gives that
                // service's description, while three give the shared "Varie" resource text.
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    _prestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    _prestazioneScelta = AppResources.Varie;
                }
            }
            else if (App.OrdinePrenotazione != "CHCOQUOR")
            {
                await _navigationService.GoBackAsync();
                return;
            }
            // The connection value is cleared first. If the token request fails or returns too
            // little, no value from an earlier page remains.
            App.StorageConnection = "";
            await ChiediSAS("R");
            // Each station gets a photo source. ID 0 gets the bundled logo. For other IDs the blob
            // name is built from the ID, for example station 7 gives "Postazione-7-Foto.png",
            // prefixed with App.GUID_Barbiere and "/" when LeggiBlobPerGuid returns true. If no
            // such blob exists, the photo is empty and the activity indicator is hidden.
            foreach (Postazione item in ListaDaVisualizzare)
            {
                if (item.ID == 0)
                {
                    item.Foto = "logo.png";
                    item.IsVisibleActivityIndicator = false;
                }
                else
                {
                    string localblob = "";
                    if (await LeggiInformazioniMancanti.LeggiBlobPerGuid())
                    {
                        localblob = App.GUID_Barbiere + "/" + "Postazione-" + item.ID.ToString() + "-Foto.png";
                    }
                    else
                    {
                        localblob = "Postazione-" + item.ID.ToString() + "-Foto.png";
                    }
                    if (AzureStorage.CheckBlob(localblob))
                    {
                        item.Foto = "https://mediastorage.example/barbershop/" + localblob;
                        item.IsVisibleActivityIndicator = true;
                    }
                    else
                    {
                        item.Foto = "";
                        item.IsVisibleActivityIndicator = false;
                    }
                }
            }
            Hide();
        }

        /// <summary>
        /// Posts {"tipo": TipoAccesso} as JSON, with a key header from RecuperaKey, and takes the
        /// response body as the token. Without internet nothing is requested. On an exception the
        /// failure is only logged to Analytics. A body of two characters or fewer is not stored.
        /// </summary>
        private async Task ChiediSAS(string TipoAccesso)
        {
            Analytics.TrackEvent("ProfiloDati | ChiediSAS");
            if (NetworkCheck.IsInternet())
            {
                Exception error = null;
                string stringData = "";
                try
                {
                    using (var client = new HttpClient())
                    {
                        var url = "https://functions.example/api/ChiediSAS";
                        client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                        var param = new Dictionary<string, string>();
                        param.Add("tipo", TipoAccesso);
                        var jsonString = JsonConvert.SerializeObject(param);
                        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                        HttpResponseMessage webResponse = await client.PostAsync(string.Format(url), content);
                        string sasToken = await webResponse.Content.ReadAsStringAsync();
                        stringData = sasToken;
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (error != null)
                {
                    Analytics.TrackEvent("ChiediSAS | Errore collegamento");
                }
                else if (stringData.Length > 2)
                {
                    App.StorageConnection = stringData;
                }
            }
        }

        /// <summary>
        /// Returns to the previous page and passes back the current station list as "elencoPP".
        /// </summary>
        private void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | Esci");
            _navigationService.GoBackAsync(new NavigationParameters
            {
                {"elencoPP", ListaDaVisualizzare }
            });
        }
        /// <summary>
        /// The title argument is not forwarded; the platform loader always receives an empty
        /// string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<Helpers.ILoaderInterface>().Show("");
        }
        public void Hide()
        {
            DependencyService.Get<Helpers.ILoaderInterface>().Hide();
        }
    }
}
