using System.Linq;
using ObneLin.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The first tab of Premi: the customer's points and the next prize they count toward.
    /// </summary>
    public class SituazionePremiViewModel : BindableBase
    {
        INavigationService _navigationService;
        int _nPunti;
        int _nPuntiProssimo;
        string _descrizioneProssimo;
        bool _isWaiting;

        public DelegateCommand BackCommand { get { return new DelegateCommand(GoBack); } }

        public int NPunti
        {
            get { return _nPunti; }
            set { SetProperty(ref _nPunti, value); }
        }

        /// <summary>
        /// The points of the next prize, the end of the progress circle.
        /// </summary>
        public int NPuntiProssimo
        {
            get { return _nPuntiProssimo; }
            set { SetProperty(ref _nPuntiProssimo, value); }
        }

        public string DescrizioneProssimo
        {
            get { return _descrizioneProssimo; }
            set { SetProperty(ref _descrizioneProssimo, value); }
        }

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public SituazionePremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The tabs are made with Premi, so each one reads its data as it is made.
            LeggiSituazione();
        }

        public void GoBack()
        {
            _navigationService.NavigateAsync("/MainPage");
        }

        async void LeggiSituazione()
        {
            IsWaiting = true;
            var punti = await LeggiInformazioniMancanti.LeggiPuntiCliente();
            var premi = await LeggiInformazioniMancanti.LeggiPremi();
            if (punti >= 0 && premi != null)
            {
                NPunti = punti;
                // The points count toward the first prize they have not reached yet.
                var prossimo = premi.OrderBy(p => p.NPunti).FirstOrDefault(p => p.NPunti > punti);
                NPuntiProssimo = prossimo?.NPunti ?? 0;
                DescrizioneProssimo = prossimo?.Descrizione ?? "";
            }
            IsWaiting = false;
        }
    }
}
