/*
 * Shows a dialog that lists phone prefixes passed in through navigation, filters them by the
 * search text, and returns the chosen value to the previous page. OnNavigatedTo stores the
 * incoming list as the full copy and displays it. FiltraEOrdina rebuilds the displayed list from
 * that full copy each time the filter command runs. Selecting an item stores its Valore and
 * navigates back with it under the key "prefissoncellulare". The close command navigates back with
 * no parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Contiene i dati per gestire la dialog dei prefissi.
    /// </summary>
    public class DialogPrefissiViewModel : BindableBase, INavigatedAware
    {
       
        #region -- Public Commands --

        public DelegateCommand CloseCommand { get; }

        DelegateCommand<Models.Prefisso> _selItemCommand;
        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public DelegateCommand<Models.Prefisso> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Models.Prefisso>(SceltaEffettuata));

        DelegateCommand<string> _testofiltro;
        /// <summary>
        /// Also created once and cached; the filter reads TestoRicerca, not the string argument the
        /// command receives.
        /// </summary>
        public DelegateCommand<string> FiltroCommand => _testofiltro ?? (_testofiltro = new DelegateCommand<string>(FiltraEOrdina));
        #endregion

        #region -- Public Properties --


        /// <summary>
        /// Set by SceltaEffettuata just before navigating back, and passed back as the parameter
        /// value.
        /// </summary>
        string _prefissoScelto;
        /// <summary>
        /// Rappresenta il prefisso scelto dall'utente.
        /// </summary>
        public string PrefissoScelto
        {
            get => _prefissoScelto;
            set => SetProperty(ref _prefissoScelto, value);
        }

        /// <summary>
        /// Contiene l'elenco dei prefissi
        /// </summary>
        ObservableCollection<Models.Prefisso> _listaPrefissi;
        /// <summary>
        /// The displayed list is either the full list instance itself or a new collection built by
        /// the filter.
        /// </summary>
        public ObservableCollection<Models.Prefisso> ListaPrefissi
        {
            get => _listaPrefissi;
            set => SetProperty(ref _listaPrefissi, value);
        }

        bool _isVisibleSearchBarForiOS;
        /// <summary>
        /// True only when the platform name is "iOS". It is set once in the constructor.
        /// </summary>
        public bool IsVisibleSearchBarForiOS
        {
            get => _isVisibleSearchBarForiOS;
            set => SetProperty(ref _isVisibleSearchBarForiOS, value);
        }

        string _testoricerca;
        /// <summary>
        /// Starts as an empty string, so running the filter before any typing shows the full list.
        /// </summary>
        public string TestoRicerca
        {
            get => _testoricerca;
            set => SetProperty(ref _testoricerca, value);
        }


        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Replaced in OnNavigatedTo by the collection received from the caller; the empty initial
        /// instance applies only before navigation.
        /// </summary>
        private ObservableCollection<Models.Prefisso> _listaPrefissiCompleta = new ObservableCollection<Models.Prefisso>();

        private readonly INavigationService _navigationService;

        #endregion





        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="DialogPrefissiViewModel"/>
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogPrefissiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                IsVisibleSearchBarForiOS = true;
            }
            else
            {
                IsVisibleSearchBarForiOS = false;
            }
            TestoRicerca = "";
            // Goes back without parameters, so the previous page receives no prefix.
            CloseCommand = new DelegateCommand(() =>
            {
                _navigationService.GoBackAsync();
            });
        }

        /// <summary>
        /// Filtra ed ordina la lista di prefissi sulla base dei dati inseriti nella barra di ricerca.
        /// </summary>
        /// <param name="paramData"></param>
        void FiltraEOrdina(string paramData)
        {
            // Null text leaves the displayed list unchanged; empty text restores the full list.
            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    // Case-insensitive substring match on Nazione or Valore. For example, text
                    // "39" keeps an item whose Valore is "+39".
                    ListaPrefissi = new ObservableCollection<Models.Prefisso>(_listaPrefissiCompleta.Where(item => item.Nazione.ToLower().Contains(TestoRicerca.ToLower()) || item.Valore.ToLower().Contains(TestoRicerca.ToLower())));
                }
                else
                {
                    // Assigns the same full-list instance, not a copy.
                    ListaPrefissi = _listaPrefissiCompleta;
                }
            }
        }

        /// <summary>
        /// Aggiorna il prefisso salvato
        /// </summary>
        /// <param name="paramData"></param>
        async void SceltaEffettuata(Models.Prefisso paramData)
        {
            PrefissoScelto = paramData.Valore;

            // The previous page reads the chosen prefix from this key.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "prefissoncellulare", PrefissoScelto }
            };
            await _navigationService.GoBackAsync(navigationParameters);
        }

        #region -- NavigationAware implementation --

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _listaPrefissiCompleta = parameters.GetValue<ObservableCollection<Models.Prefisso>>("ListaPrefissi");
            // The displayed list and the full list start out as the same instance.
            ListaPrefissi = _listaPrefissiCompleta;

        }

        #endregion
    }
}
