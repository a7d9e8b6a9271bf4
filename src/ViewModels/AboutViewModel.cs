/*
 * Backs the About page. The constructor fills the bindable properties: the app name chosen from
 * App.TipoProfessionista, the version and build label, a fixed staff collection and a credits
 * list, with three extra credits on Android. Each command calls a method that does one of three
 * things: opens an external URI through Launcher, navigates with the injected INavigationService,
 * or logs the customer out after a confirmation alert. DoToken reuses the Versione label to show
 * the FCM token.
 */
using Microsoft.AppCenter.Analytics;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Plugin.Fingerprint;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

using Xamarin.Forms;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObneLin.ViewModels
{
    public class AboutViewModel : BindableBase, IInitialize
    {
        #region Property

        List<Credits> _creditsToDisplay;

        INavigationService _navigationService;
        private ObservableCollection<Persona> _personeInAzienda;
        /// <summary>
        /// Both backing fields are static, so every AboutViewModel instance shares them.
        /// SetProperty still raises change notification only on the instance that calls it.
        /// </summary>
        static string _versione;
        /// <summary>
        /// If App.TipoProfessionista matches no case in NomeApplicazionePerProfessionista, the name
        /// keeps the value an earlier instance left here, or null on the first instance.
        /// </summary>
        static string _nomeAppPerProfessionista;


        /// <summary>
        /// Each expression-bodied property builds a new DelegateCommand on every read. None is
        /// given a CanExecute delegate, so each command can always execute.
        /// </summary>
        public DelegateCommand LogOutCommand => new DelegateCommand(LogOut);
        public DelegateCommand TokenCommand => new DelegateCommand(DoToken);
        public DelegateCommand InstagramCommand => new DelegateCommand(GoInstagram);
        public DelegateCommand FacebookCommand => new DelegateCommand(GoFacebook);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand SitoCommand => new DelegateCommand(GoSito);
        public DelegateCommand EmailCommand => new DelegateCommand(GoEmail);

        public string NomeAppPerProfessionista
        {
            get { return _nomeAppPerProfessionista; }
            set { SetProperty(ref _nomeAppPerProfessionista, value); }
        }

        public ObservableCollection<Persona> PersoneInAzienda
        {
            get { return _personeInAzienda; }
            set { SetProperty(ref _personeInAzienda, value); }
        }
        private bool _isVisibleSito;

        public bool IsVisibleSito
        {
            get { return _isVisibleSito; }
            set { SetProperty(ref _isVisibleSito, value); }
        }

        /// <summary>
        /// Nothing in this class sets IsWaiting to true; Initialize resets it to false.
        /// </summary>
        private bool _iswaiting;

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public string Versione
        {
            get { return _versione; }
            set { SetProperty(ref _versione, value); }
        }

        public List<Credits> CreditsToDisplay
        {
            get { return _creditsToDisplay; }
            set { SetProperty(ref _creditsToDisplay, value); }
        }
        #endregion


        public AboutViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Runs before the lists are built and only assigns the name when the professional code
            // matches a known case.
            NomeApplicazionePerProfessionista();

            // Example: version string 1.4.2 with build 57 gives "ver 1.4.2 (57)". DoToken later
            // overwrites this same property.
            Versione = "ver " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";

            // The staff collection is assigned once here, and nothing in this class changes it
            // afterwards.
            PersoneInAzienda = new ObservableCollection<Persona>
            {
                new Persona {Image ="franco.png",Nome ="Franco", Lavoro="CEO"},
                new Persona {Image ="stefano.png",Nome ="Stefano", Lavoro="Sales Manager"},
                new Persona {Image ="nino.png",Nome ="Nino", Lavoro="Web Developer"},
                new Persona {Image ="roberto.png",Nome ="Roberto", Lavoro="Marketing Specialist"},
                new Persona {Image ="enrico.png",Nome ="Enrico", Lavoro="Graphics Designer"},
                new Persona {Image ="davide.png",Nome ="Davide", Lavoro="Junior Developer"},
                 new Persona {Image ="simone.png",Nome ="Simone", Lavoro="Developer"}

            };
            // List raises no change events, so the entries must all be added here, straight after
            // assignment. Later Add calls would not be announced to a binding.
            CreditsToDisplay = new List<Credits>();

            CreditsToDisplay.Add(new Credits { Object = "Icona", Name = "Carlo Rinaldi" });
            CreditsToDisplay.Add(new Credits { Object = "Beta tester", Name = "Dario, Fabio" });
            CreditsToDisplay.Add(new Credits { Object = "ChatBot", Name = "Sergio Bellini" });
            CreditsToDisplay.Add(new Credits { Object = "Absence", Name = "Tom Ashby, GB" });
            CreditsToDisplay.Add(new Credits { Object = "Add event", Name = "Iconsphere" });
            CreditsToDisplay.Add(new Credits { Object = "Back", Name = "Ravi Mehta" });
            CreditsToDisplay.Add(new Credits { Object = "Birthday Cake", Name = "i cons, US" });
            CreditsToDisplay.Add(new Credits { Object = "Camera", Name = "Pixelgrove, GB" });
            CreditsToDisplay.Add(new Credits { Object = "Cart", Name = "Icon Lauk, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Chatbot", Name = "Julien Marchand, FR" });
            CreditsToDisplay.Add(new Credits { Object = "Check", Name = "Sinar Pagi, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Check", Name = "Nova_KRT, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Close", Name = "Icon Depot, IN" });
            CreditsToDisplay.Add(new Credits { Object = "Documents", Name = "Pavel Orlov, RU" });
            CreditsToDisplay.Add(new Credits { Object = "Down", Name = "Oleg Vetrov, RU" });
            CreditsToDisplay.Add(new Credits { Object = "Down2", Name = "Julien Marchand, FR" });
            CreditsToDisplay.Add(new Credits { Object = "Enter", Name = "Nguyễn Văn Bình, VN" });
            CreditsToDisplay.Add(new Credits { Object = "Exit", Name = "Erik Dahl, US" });
            CreditsToDisplay.Add(new Credits { Object = "FaceID", Name = "Ji Ho Park, KR" });
            CreditsToDisplay.Add(new Credits { Object = "Friends", Name = "Arun" });
            CreditsToDisplay.Add(new Credits { Object = "Garbage", Name = "Holly Brennan" });
            CreditsToDisplay.Add(new Credits { Object = "Graph", Name = " Vectorstall, PK" });
            CreditsToDisplay.Add(new Credits { Object = "Graph", Name = "Wiraguna " });
            CreditsToDisplay.Add(new Credits { Object = "Graph", Name = "Reid" });
            CreditsToDisplay.Add(new Credits { Object = "Graph", Name = "Pieter Claes, BE" });
            CreditsToDisplay.Add(new Credits { Object = "Graph", Name = "Rafka, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Greeting", Name = "Creative Stall, PK" });
            CreditsToDisplay.Add(new Credits { Object = "Help", Name = "Trident" });
            CreditsToDisplay.Add(new Credits { Object = "Image", Name = "Kevin Harlow, US" });
            CreditsToDisplay.Add(new Credits { Object = "Info", Name = "Brian, US" });
            CreditsToDisplay.Add(new Credits { Object = "Key", Name = "Eagle Eye" });
            CreditsToDisplay.Add(new Credits { Object = "List Numbered", Name = "Jonas Keller, DE" });
            CreditsToDisplay.Add(new Credits { Object = "List", Name = "Julien Marchand, FR" });
            CreditsToDisplay.Add(new Credits { Object = "List2", Name = "Igor Lenski, RU" });
            CreditsToDisplay.Add(new Credits { Object = "Lock", Name = "Руслан Гарипов, RU" });
            CreditsToDisplay.Add(new Credits { Object = "Megaphone", Name = "Uwe Brandt, DE" });
            CreditsToDisplay.Add(new Credits { Object = "Mobile", Name = "Dewi, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Money", Name = "Rafiq Ahmed, BD" });
            CreditsToDisplay.Add(new Credits { Object = "Note", Name = "Blue Fern Design" });
            CreditsToDisplay.Add(new Credits { Object = "Notification", Name = "Juraj Novak, SK" });
            CreditsToDisplay.Add(new Credits { Object = "Password", Name = "Diego Serrano, ES" });
            CreditsToDisplay.Add(new Credits { Object = "Plus", Name = "Anil K R, IN" });
            CreditsToDisplay.Add(new Credits { Object = "Profile", Name = "Humantech, ID" });
            CreditsToDisplay.Add(new Credits { Object = "QRcode", Name = "Budi Santoso, ID" });
            CreditsToDisplay.Add(new Credits { Object = "Rating", Name = "Victor Lanes" });
            CreditsToDisplay.Add(new Credits { Object = "Refresh", Name = "Krelo" });
            CreditsToDisplay.Add(new Credits { Object = "Sale", Name = "Three Six Five" });
            CreditsToDisplay.Add(new Credits { Object = "Salon chair", Name = "Vectors Market" });
            CreditsToDisplay.Add(new Credits { Object = "Scissors", Name = "Freepik" });
            CreditsToDisplay.Add(new Credits { Object = "Send", Name = "Owen Pryce" });
            CreditsToDisplay.Add(new Credits { Object = "Settings", Name = "Owen Pryce" });
            CreditsToDisplay.Add(new Credits { Object = "Settings", Name = "Karim Nassar" });
            CreditsToDisplay.Add(new Credits { Object = "Settings", Name = "Focus" });
            CreditsToDisplay.Add(new Credits { Object = "Share", Name = "Maxim Zorin, RU" });
            CreditsToDisplay.Add(new Credits { Object = "SMS", Name = "Luka Horvat" });
            CreditsToDisplay.Add(new Credits { Object = "Star", Name = "Ibrandify, PK" });
            CreditsToDisplay.Add(new Credits { Object = "Tag", Name = "By Xicons.co, IT" });
            CreditsToDisplay.Add(new Credits { Object = "Team", Name = "Neil Foster, GB" });
            CreditsToDisplay.Add(new Credits { Object = "Time", Name = "Marla T., US" });
            CreditsToDisplay.Add(new Credits { Object = "Tips", Name = "Julien Marchand, FR" });
            CreditsToDisplay.Add(new Credits { Object = "TouchID", Name = "Calvin Tan" });
            CreditsToDisplay.Add(new Credits { Object = "User", Name = "Dana Pierce, US" });
            CreditsToDisplay.Add(new Credits { Object = "User2", Name = "Lars Ekholm, SE" });

            // The three extra entries are appended to the end of the list only when
            // Device.RuntimePlatform equals "Android" exactly.
            if (Device.RuntimePlatform == "Android")
            { 
            CreditsToDisplay.Add(new Credits { Object = "PayPal", Name = "@ptrmoreau" });
            CreditsToDisplay.Add(new Credits { Object = "PayPal", Name = "@zenkode" });
            CreditsToDisplay.Add(new Credits { Object = "PayPal", Name = "@carlosvega" });
            }

        }

        #region Funzioni
        /// <summary>
        /// As an async void command target, nothing awaits this method. It returns to the command
        /// at its first await.
        /// </summary>
        public async void LogOut()
        {
            Analytics.TrackEvent("About | LogOut", null);

            string primapassword = "";
            // Passing true to IsAvailableAsync allows alternative authentication in the check.
            // When authentication is available the message gets no suffix. Otherwise the
            // SMS-password notice is added on a new line.
            if (await CrossFingerprint.Current.IsAvailableAsync(true))
            {
                primapassword = "";
            }
            else
            {
                primapassword = Environment.NewLine + AppResources.PasswordInviataTramiteSms;
            }


            // Title, message and button labels come from AppResources. answer is true only when
            // the accept button is pressed, and the cancel path does nothing.
            bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.Uscita, AppResources.AbbandonaAccount + primapassword, AppResources.Si, AppResources.No);
            if (answer)
            {
                Analytics.TrackEvent("ClienteLogOut", null);


                // Awaited so that navigation starts only after Utility.ClienteLogOut has
                // completed.
                await Utility.ClienteLogOut();

                // On iOS FirstPage is pushed relative to the current stack. Elsewhere the leading
                // slash makes Prism navigate to an absolute URI, replacing the stack with
                // FirstPage as the root.
                if (Device.RuntimePlatform == "iOS")
                {
                    await _navigationService.NavigateAsync("FirstPage");
                }
                else
                {
                    await _navigationService.NavigateAsync("/FirstPage");
                }


            }
        }

        private void NomeApplicazionePerProfessionista()
        {
            // Maps the two-letter code to a display name. BA has its own name, PA, ES, NA and BC
            // share one, and AL and RI share another. Any other code, including null, matches no
            // case and leaves the property untouched.
            switch (App.TipoProfessionista)
            {
                case "BA":
                    NomeAppPerProfessionista = "BARBERSHOP APP";
                    break;
                case "PA":
                case "ES":
                case "NA":
                case "BC":
                    NomeAppPerProfessionista = "NORVANIA.IT";
                    break;
                case "AL":
                case "RI":
                    NomeAppPerProfessionista = "TELRINOR.APP";
                    break;
            }
        }

        /// <summary>
        /// Puts the FCM token in the version label. It prefers the in-memory App.TokenFCM and falls
        /// back to the value saved in Preferences under "TokenFCM". If neither exists, the label
        /// becomes an empty string.
        /// </summary>
        public void DoToken()
        {
            if (!string.IsNullOrEmpty(App.TokenFCM))
            {
                Versione = App.TokenFCM;
            }
            else
            {
                Versione = Preferences.Get("TokenFCM", "");
            }


        }

        /// <summary>
        /// Opens the page through its app URI scheme. The catch block holds the web address of the
        /// same page.
        /// </summary>
        private void GoFacebook()
        {


            try
            {

                Launcher.OpenAsync(new Uri("fb://page/salonapp/"));
            }
            catch (Exception)
            {
                string uri = "https://www.facebook.com/salonapp/";

                Launcher.OpenAsync(new Uri(uri));
            }


        }
        /// <summary>
        /// Logs an analytics event, then opens the profile through the app URI scheme, with the web
        /// address in the catch block.
        /// </summary>
        public void GoInstagram()
        {
            Analytics.TrackEvent("About | GoInstagram", null);

            string url = "instagram://user?username=salon_app";
            try
            {

                Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception)
            {
                string uri = "https://www.instagram.com/salon_app/";

                Launcher.OpenAsync(new Uri(uri));
            }
        }

        /// <summary>
        /// Starts popping the current page and returns without waiting for the navigation task.
        /// </summary>
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Logs an analytics event and hands the site address to the device's default handler.
        /// </summary>
        public void GoSito()
        {
            Analytics.TrackEvent("About | GoSito", null);

            string uri = "https://www.salonapp.example/";

            Launcher.OpenAsync(new Uri(uri));

        }

        /// <summary>
        /// A mailto URI makes the device open its mail app with the address filled in.
        /// </summary>
        public void GoEmail()
        {
            Analytics.TrackEvent("About | GoEmail", null);

            string uri = "mailto:info@salonapp.example";

            Launcher.OpenAsync(new Uri(uri));

        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Prism calls this when the view model is initialized for navigation. It only resets
        /// IsWaiting and does not read the parameters.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            IsWaiting = false;
        }
        #endregion

    }

}
