/*
 * Loads the salon's prize catalogue while the view model is built, raising IsWaiting during the
 * read. The list is shown only when it comes back with at least one prize. Back navigates to
 * "/MainPage" as a new root, not as a step back.
 */
using System.Collections.ObjectModel;
using ObneLin.Helpers;
using ObneLin.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The second tab of Premi: the salon's prizes with their points.
    /// </summary>
    public class ElencoPremiViewModel : BindableBase
    {
        INavigationService _navigationService;
        ObservableCollection<Premio> _listaPremi;
        bool _listaPremiIsVisible;
        bool _isWaiting;

        public DelegateCommand BackCommand { get { return new DelegateCommand(GoBack); } }

        public ObservableCollection<Premio> ListaPremi
        {
            get { return _listaPremi; }
            set { SetProperty(ref _listaPremi, value); }
        }

        public bool ListaPremiIsVisible
        {
            get { return _listaPremiIsVisible; }
            set { SetProperty(ref _listaPremiIsVisible, value); }
        }

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public ElencoPremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The tabs are made with Premi, so each one reads its data as it is made.
            LeggiPremi();
        }

        public void GoBack()
        {
            _navigationService.NavigateAsync("/MainPage");
        }

        /// <summary>
        /// This method is async void and started from the constructor, which returns before
        /// ListaPremi is set; the bindings pick the list up later through SetProperty.
        /// </summary>
        async void LeggiPremi()
        {
            IsWaiting = true;
            ListaPremi = await LeggiInformazioniMancanti.LeggiPremi();
            // A null result and an empty list both hide the list; for example, 3 prizes give true
            // and 0 prizes give false.
            ListaPremiIsVisible = ListaPremi != null && ListaPremi.Count > 0;
            IsWaiting = false;
        }
    }
}
