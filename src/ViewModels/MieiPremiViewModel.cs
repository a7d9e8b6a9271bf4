using System.Collections.ObjectModel;
using ObneLin.Helpers;
using ObneLin.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The third tab of Premi: the prizes the customer has earned and whether they were handed over.
    /// </summary>
    public class MieiPremiViewModel : BindableBase
    {
        INavigationService _navigationService;
        ObservableCollection<PremioCliente> _listaPremiCliente;
        bool _listaMieiPremiIsVisible;
        bool _isWaiting;

        public DelegateCommand BackCommand { get { return new DelegateCommand(GoBack); } }

        public ObservableCollection<PremioCliente> ListaPremiCliente
        {
            get { return _listaPremiCliente; }
            set { SetProperty(ref _listaPremiCliente, value); }
        }

        /// <summary>
        /// False shows the "no prizes yet" text instead of the list.
        /// </summary>
        public bool ListaMieiPremiIsVisible
        {
            get { return _listaMieiPremiIsVisible; }
            set { SetProperty(ref _listaMieiPremiIsVisible, value); }
        }

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public MieiPremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The tabs are made with Premi, so each one reads its data as it is made.
            LeggiPremiCliente();
        }

        public void GoBack()
        {
            _navigationService.NavigateAsync("/MainPage");
        }

        async void LeggiPremiCliente()
        {
            IsWaiting = true;
            ListaPremiCliente = await LeggiInformazioniMancanti.LeggiPremiCliente();
            ListaMieiPremiIsVisible = ListaPremiCliente != null && ListaPremiCliente.Count > 0;
            IsWaiting = false;
        }
    }
}
