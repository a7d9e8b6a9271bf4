/*
 * Sends the finished order by email when the page opens and reports whether it went through. Prism
 * calls InitializeAsync on arrival, and it runs InviaEmailOrdine, which wraps InviaEmailOrdine2 in
 * a retry policy. InitializeAsync then hides the platform loader and sets EmailSent from the
 * reply. The order held in App.nuovoOrdine is what gets sent to the server, and DoClose returns to
 * the main page.
 */
using ObneLin.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class FineOrdineViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        private INavigationService _navigationService;

        public DelegateCommand CloseCommand { get => new DelegateCommand(DoClose); }
        private bool _emailSent;

        public bool EmailSent { get => _emailSent; set => SetProperty(ref _emailSent, value); }

        public FineOrdineViewModel(INavigationService navigationService) {
            _navigationService = navigationService;
        }

        public void DoClose()
        {
            // The fourth argument turns animation off. Off iOS, the leading slash makes an
            // absolute URI, which replaces the whole navigation stack with MainPage.
            if (Device.RuntimePlatform == $"iOS")
            {
                _navigationService.NavigateAsync("MainPage", null, null, false);
            }
            else
            {
                _navigationService.NavigateAsync("/MainPage", null, null, false);
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var risultato = await InviaEmailOrdine();
            // Runs whatever the outcome, before EmailSent is set.
            Hide();
            // Exact, case-sensitive comparison with the reply body. "OK" sets true, while "ok", a
            // quoted "\"OK\"" or the empty string from a failed send all set false.
            if(risultato == "OK")
            {
                EmailSent = true;
            } else
            {
                EmailSent = false;
            }
        }


        private async Task<string> InviaEmailOrdine()
        {
            Analytics.TrackEvent("InviaEmailOrdine");

            // Up to 5 retries with waits of 2, 4, 8, 16 and 32 s; the inner method lets these
            // network exceptions through, and a send that still fails yields an empty string.
            var retryPolicy = Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            var res = await retryPolicy.ExecuteAndCaptureAsync(async () => await InviaEmailOrdine2());

            return res.Outcome == OutcomeType.Successful ? res.Result : "";
        }



        /// <summary>
        /// No status code check is made here. Whatever body the server returns, even with an error
        /// status, comes back for InitializeAsync to judge.
        /// </summary>
        private async Task<string> InviaEmailOrdine2()
        {
            Analytics.TrackEvent("InviaEmailOrdine2");

            string risultato = "";
            var error = default(Exception);

            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/InvioEmailOrdine";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var dic = new Dictionary<string, string>();
                    // The order is first serialized to a JSON string, and that string becomes a
                    // value in the outer object, so the body carries it escaped a second time.
                    dic.Add("nuovoordine",JsonConvert.SerializeObject(App.nuovoOrdine));
                    var content = new StringContent(JsonConvert.SerializeObject(dic), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            if (error != null)
            {
                Analytics.TrackEvent("LeggiSocialB2 | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }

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
