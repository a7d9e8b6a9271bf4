/*
 * Lets the user pick a start and end date and checks the range against a minimum date, a maximum
 * date and a maximum day count that includes both ends, then hands the dates back to the page that
 * opened it. OnNavigatedTo must run first: it sets the limits and, for the "PrenotazionePeriodica"
 * action, stores the booking values passed in. DoAction reads SelectedRange and either returns
 * "Azione", "inizio" and "fine" to the caller or, for that action, sends the stored values plus
 * the dates on to "PrenotazionePeriodicaConferma". GoBack returns the stored values so the
 * previous step can be shown again, and moves the shared counter App.NStepPrenotazione back one.
 */
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Drawing;

namespace ObneLin.ViewModels
{
    public class DateRangeViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand DoActionCommand => new DelegateCommand(DoAction);
        /// <summary>
        /// Read only in DoAction, which copies its start and end into DataInizio and DataFine
        /// before any check.
        /// </summary>
        private SelectionRange _selectedRange;
        public SelectionRange SelectedRange
        {
            get { return _selectedRange; }
            set { SetProperty(ref _selectedRange, value); }
        }
        private string _selectedSegmentTop;
        public string SelectedSegmentTop
        {
            get { return _selectedSegmentTop; }
            set { SetProperty(ref _selectedSegmentTop, value);
            }
        }
        private bool _isWaiting;

        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            set
            {
                SetProperty(ref _isWaiting, value);
            }
        }

        /// <summary>
        /// The limits and both dates are compared in DoAction by calendar day; OnNavigatedTo resets
        /// MinData and MaxData on every arrival.
        /// </summary>
        private DateTime _inizio;
        private DateTime _fine;
        private DateTime _maxData;
        private DateTime _minData;
        public DateTime MinData
        {
            get
            {
                return _minData;
            }
            set
            {
                SetProperty(ref _minData, value);
            }
        }
        public DateTime MaxData
        {
            get
            {
                return _maxData;
            }
            set
            {
                SetProperty(ref _maxData, value);
            }
        }
        public DateTime DataInizio
        {
            get
            {
                return _inizio;
            }
            set
            {
                SetProperty(ref _inizio, value);
            }
        }
        public DateTime DataFine
        {
            get
            {
                return _fine;
            }
            set
            {
                SetProperty(ref _fine, value);
            }
        }
        private string _testoazione;
        public string TestoAzione
        {
            get
            {
                return _testoazione;
            }
            set
            {
                SetProperty(ref _testoazione, value);
            }
        }
        /// <summary>
        /// Starts as an empty collection and is replaced only when a "Prestazioni" parameter
        /// arrives, so GoBack and DoAction have a collection to send even when none was passed.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        string _azionecorrente;
        string _Giorno;
        string _Nome_ClienteCheStaPrenotando;
        string Postazioni;
        /// <summary>
        /// Largest number of days the range may cover, counting both the start and the end day;
        /// OnNavigatedTo sets it to 365 and no parameter changes it.
        /// </summary>
        int _MaxGiorni;
        int _ID_ClienteCheStaPrenotando;
        int frequenza;
        Prestazione _prestazioneDaPrenotazione;
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        FasciaConNPostazioni _Fascia;
        Postazione _postazione;
        /// <summary>
        /// The step list arrives as a parameter and is the same collection object the other pages
        /// of the booking flow hold, so changes made to its entries here are seen there as well.
        /// </summary>
        ObservableCollection<Step> _listaStepsDaVisualizzare;

        public DateRangeViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Defaults of today and tomorrow, kept until OnNavigatedTo reads "inizio" and "fine"
            // or DoAction overwrites them from SelectedRange.
            DataInizio = DateTime.Now.Date;
            DataFine = DateTime.Now.Date.AddDays(1);
        }

        public async void GoBack()
        {
            // Only the booking flow has state to restore; any other action just goes back with no
            // parameters.
            if (_azionecorrente == "PrenotazionePeriodica")
            {
                // The step at the current index is dimmed and cleared before the counter is moved
                // back one, so the previous page becomes the active step. This needs the "step"
                // list from OnNavigatedTo, otherwise _listaStepsDaVisualizzare is null here.
                _listaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Xamarin.Forms.Color.White;
                _listaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                _listaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                App.NStepPrenotazione--;
                // Sends back the values received in OnNavigatedTo so the previous page can rebuild
                // its state; the picked dates are not included.
                NavigationParameters param = new NavigationParameters
                {
                    { "Prestazione", _prestazioneDaPrenotazione },
                    {"Giorno", _Giorno },
                    {"ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                    {"Fascia", _Fascia },
                    {"Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                    {"Frequenza", frequenza },
                     {"step", _listaStepsDaVisualizzare }
                };
                if (_postazione != null)
                {
                    param.Add("Postazione", _postazione);
                }
                if (ElencoPrestazioni != null)
                {
                    param.Add("Prestazioni", ElencoPrestazioni);
                }
                await _navigationService.GoBackAsync(param);
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }
        /// <summary>
        /// The checks run in order and only the first one that fails shows its alert; a range
        /// leaves this page only if it passes all five.
        /// </summary>
        public async void DoAction()
        {
            // With no range selected the dates stay unset, and the first check refuses them.
            DataInizio = SelectedRange?.StartDate ?? default;
            DataFine = SelectedRange?.EndDate ?? default;
            Analytics.TrackEvent("DateRange | DoAction");
            // MinData is a whole date (DateTime.Today unless a MinData is passed), so a start on
            // today's date passes.
            if (DataInizio.Date < MinData)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.MsgAlertDateRangeWrongIniziale, AppResources.AlertOK);
            }
            else if (DataFine.Date < MinData)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.MsgAlertDateRangeWrongFinale, AppResources.AlertOK);
            }
            else if (DataInizio.Date > DataFine.Date)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.OtherMsgAlertDateRangeWrongFinale, AppResources.AlertOK);
            }
            else if (DataFine.Date > MaxData)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.OtherMsgAlertDateRangeWrongFinaleMax, AppResources.AlertOK);
            }
            else if ((DataFine - DataInizio).TotalDays + 1 > _MaxGiorni)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.DifferenzaTraLeDateInDateRange + _MaxGiorni.ToString() + AppResources.GG, AppResources.AlertOK);
            }
            else
            {
                // These three keys are sent in both branches below.
                NavigationParameters param = new NavigationParameters
                {
                    { "Azione", _azionecorrente },
                    { "inizio", DataInizio },
                    {"fine", DataFine }
                };
                // In the booking flow every value received in OnNavigatedTo is sent on, together
                // with MaxData, so the confirmation page gets the same limits.
                if (_azionecorrente == "PrenotazionePeriodica")
                {
                    param.Add("Prestazione", _prestazioneDaPrenotazione);
                    param.Add("Giorno", _Giorno);
                    param.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                    param.Add("Fascia", _Fascia);
                    param.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                    param.Add("MaxData", MaxData);
                    param.Add("Frequenza", frequenza);
                    if (_postazione != null)
                    {
                        param.Add("Postazione", _postazione);
                    }
                    if (elencoPP != null)
                    {
                        param.Add("elencoPP", elencoPP);
                    }
                    param.Add("Prestazioni", ElencoPrestazioni);
                    // The date step is at index 4 when a Postazione was passed in and at index 3
                    // otherwise. It is made fully visible and labelled with the start and end as
                    // dd/MM, one per line.
                    if (_postazione != null)
                    {
                        _listaStepsDaVisualizzare[4].Opacity = 1.0f;
                         _listaStepsDaVisualizzare[4].Descrizione = DataInizio.ToString("dd/MM") + Environment.NewLine + DataFine.ToString("dd/MM");
                    }
                    else
                    {
                        _listaStepsDaVisualizzare[3].Opacity = 1.0f;
                        _listaStepsDaVisualizzare[3].Descrizione = DataInizio.ToString("dd/MM")+ Environment.NewLine + DataFine.ToString("dd/MM");
                    }
                    param.Add("step", _listaStepsDaVisualizzare);
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaConferma", param);
                }
                else
                {
                    // Outside the booking flow the chosen dates go back to the page that opened
                    // this one.
                    await _navigationService.GoBackAsync(param);
                }
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// The limits are reset on every arrival, before the parameters are read, so values from an
        /// earlier visit do not carry over. In the booking flow MaxData and MinData are then
        /// replaced by the passed values, or by whole-date defaults when none are passed.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            IsWaiting = false;
            MinData = DateTime.Today;
            MaxData = DateTime.Now.AddYears(1);
            _MaxGiorni = 365;
            // Without an "Azione" parameter the page leaves at once and reads nothing else.
            if (parameters.ContainsKey("Azione"))
            {
                _azionecorrente = (string)parameters["Azione"];
                Analytics.TrackEvent("DateRange | " + _azionecorrente);
                if (_azionecorrente == "PrenotazionePeriodica")
                {
                    TestoAzione = AppResources.RiepilogoPrenotazione;
                    // Each value is read only when its key is present, and a missing key keeps the
                    // field's earlier value. A direct cast throws if the passed value has another
                    // type.
                    if (parameters.ContainsKey("inizio"))
                    {
                        DataInizio = (DateTime)parameters["inizio"];
                    }
                    if (parameters.ContainsKey("fine"))
                    {
                        DataFine = (DateTime)parameters["fine"];
                    }

                    if (parameters.ContainsKey("MaxData"))
                    {
                        MaxData = (DateTime)parameters["MaxData"];
                    }
                    else
                    {
                        MaxData = DateTime.Today.AddYears(1);
                    }
                    if(parameters.ContainsKey("MinData"))
                    {
                        MinData = (DateTime)parameters["MinData"];
                    }
                    else
                    {
                        MinData = DateTime.Today;
                    }
                    if (parameters.ContainsKey("Prestazione"))
                    {
                        _prestazioneDaPrenotazione = (Prestazione)parameters["Prestazione"];
                    }
                    if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                    {
                        _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
                    }
                    if (parameters.ContainsKey("Giorno"))
                    {
                        _Giorno = parameters["Giorno"].ToString();
                    }
                    if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                    {
                        _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                    }
                    if (parameters.ContainsKey("Fascia"))
                    {
                        _Fascia = (FasciaConNPostazioni)parameters["Fascia"];
                    }
                    if (parameters.ContainsKey("Frequenza"))
                    {
                        frequenza = (int)parameters["Frequenza"];
                    }
                    if (parameters.ContainsKey("Postazione"))
                    {
                        _postazione = (Postazione)parameters["Postazione"];
                    }
                    if (parameters.ContainsKey("Prestazioni"))
                    {
                        ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                    }
                    if (parameters.ContainsKey("step"))
                    {
                        _listaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
                    }
                }
            }
            else
            {
                _navigationService.GoBackAsync();
            }
        }
    }
}
