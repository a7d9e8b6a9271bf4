/*
 * Backs a Xamarin.Forms page with bindable state for signing in and registering: visibility and
 * enable flags, text typed into entry fields, colours, an image and a list of phone prefixes.
 * Every property setter goes through Prism's SetProperty, so the view is told about a change only
 * when a value actually differs. Commands are exposed as properties that wrap handler methods in
 * DelegateCommand. The shake commands, ShowDialogPrefissiCommand and the CambiaPagina callback are
 * settable instead, and they stay null until some code assigns them.
 */
using Prism.Navigation;
using Prism.Services.Dialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using MonkeyCache.FileStore;
using ObneLin.Models;
using System.Collections.ObjectModel;
using ObneLin.Views;
using Acr.UserDialogs;


using DebounceMonitoring;
using System.Net.Http;
using Polly;
using Xamarin.Forms.Shapes;
using Prism.Commands;
using System.Globalization;
using System.Windows.Input;
using Plugin.FirebasePushNotification;
using Lottie.Forms;

namespace ObneLin.ViewModels
{
    public partial class FirstPageViewModel : Prism.Mvvm.BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IDialogService _dialogService;



        /// <summary>
        /// Backing fields for the bindable flags below. As bool fields they all start false, so
        /// IsWaiting and every visibility and enable switch begins off until something sets it.
        /// </summary>
        bool _isVisibleGoogleAuth;
        bool _isVisibleSegmentRegistrati;
        bool _isVisibleRegistrazioneConCellulare;
        bool _isEnableBtnRegistra;
        bool _condizioniGenerali;
        bool _privacy;
        bool _iswaiting;
        bool _isVisibleTouchFaceID;
        bool isVisibleEmail;
        bool isVisibleAppleLogin;
        bool isWorkingGoogleAuth;
        bool marketing;
        bool isVisibleRegistrazioneConCellularePersonalizzata;


        /// <summary>
        /// These backing strings start null, not empty. Bound entries, and any code reading Nome,
        /// Password and the like, must allow for null before the user types anything.
        /// </summary>
        string _password;
        string _descrizione;
        string _nCellulare;
        string _testoFaceID;
        string _nome;
        string _cognome;
        string email1;
        string _prefissoScelto;
        string emailDaAltroProvider;
        string facebookID;
        string facebookPhotoURL;
        string appleUserID;
        string testoRegistrazioneConCellulare;



        ImageSource _imageSourceImmagine;


        /// <summary>
        /// Color is a struct, so these fields start as the struct default rather than null.
        /// Bindings read that default until a colour is assigned.
        /// </summary>
        Color _thumbColore;
        Color _fontColoreDisattivo;
        Color _fontColoreAttivo;
        Color _coloreBackgroundelementi;
        Color _coloreFirstPage;

        /// <summary>
        /// Exposed through ListaPrefissi. The ObservableCollection notifies the view when items are
        /// added or removed, while replacing the whole collection goes through SetProperty and
        /// raises a property change instead.
        /// </summary>
        ObservableCollection<Prefisso> _listaPrefissi;

        /// <summary>
        /// Compile-time constant, so its text is copied into every place that uses it.
        /// </summary>
        const string authenticationUrl = "https://auth.example/mobileauth/";

        System.Globalization.CultureInfo language;

        ObservableCollection<string> _listaFiltroPagina;

        #region Commands

        /// <summary>
        /// Expression-bodied, so each read of the property builds a fresh DelegateCommand. Two
        /// reads give two different instances, which matters to code that compares or caches them.
        /// The same holds for every =&gt; command below.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(DoRefresh);

        /// <summary>
        /// Plain delegate assigned from outside. Invoking it while it is still null throws
        /// NullReferenceException, so callers need a null check or ?.Invoke.
        /// </summary>
        public System.Action<int> CambiaPagina { get; set; }

        public DelegateCommand AttivaRegistrazioneConCellulareCommand => new DelegateCommand(AttivaRegistrazioneConCellulare);

        public DelegateCommand LoginFacebookCommand => new DelegateCommand(DoLoginFacebook);

        public DelegateCommand LoginGoogleCommand => new DelegateCommand(DoLoginGoogle);

        public DelegateCommand LoginAppleCommand => new DelegateCommand(DoLoginApple);

        #endregion


        /* Shake Behavior */


        public ICommand ShakeCommandCognome { get; set; }
        /// <summary>
        /// Auto-properties with no initializer, so each one is null until assigned. A view binding
        /// to one before then gets no command to run.
        /// </summary>
        public ICommand ShakeCommandNome { get; set; }

        public ICommand ShakeCommandP { get; set; }
        public ICommand ShakeCommandD { get; set; }
        public ICommand ShakeCommandER { get; set; }
        public ICommand ShakeCommandC { get; set; }
        public ICommand ShakeCommandE { get; set; }

        #region Commands Methods

        public DelegateCommand LoginCommand => new DelegateCommand(Entra);

        /// <summary>
        /// The async lambda becomes an async void delegate. DelegateCommand therefore returns
        /// before RecuperoPassword finishes, and any exception it throws is not handed back to
        /// whoever executed the command.
        /// </summary>
        public DelegateCommand RecuperaPasswordCommand => new DelegateCommand(async () => await RecuperoPassword());

        public DelegateCommand IDCommand => new DelegateCommand(GoID);
        public DelegateCommand CondizioniGeneraliCommand => new DelegateCommand(GoCondizioniGenerali);

        public DelegateCommand PrivacyCommand => new DelegateCommand(GoPrivacy);

        public DelegateCommand RegistraCommand => new DelegateCommand(Registra);

        public DelegateCommand ElencoBarbieriCommand => new DelegateCommand(GoElencoBarbieri);

        /// <summary>
        /// Generic command whose Execute receives a Prefisso. Unlike the commands above it is a
        /// settable property, so it keeps one instance and is null until assigned.
        /// </summary>
        public DelegateCommand<Prefisso> ShowDialogPrefissiCommand { get; set; }

        #endregion

        /// <summary>
        /// SetProperty compares the old and new values with the default equality comparer, then
        /// stores the value and raises PropertyChanged only if they differ. Setting the same text
        /// twice in a row raises one notification, not two.
        /// </summary>
        public string TestoRegistrazioneConCellulare
        {
            set { SetProperty(ref testoRegistrazioneConCellulare, value); }
            get { return testoRegistrazioneConCellulare; }
        }
        public bool IsVisibleRegistrazioneConCellularePersonalizzata
        {
            set { SetProperty(ref isVisibleRegistrazioneConCellularePersonalizzata, value); }
            get { return isVisibleRegistrazioneConCellularePersonalizzata; }
        }
        public bool IsVisibleGoogleAuth
        {
            set { SetProperty(ref _isVisibleGoogleAuth, value); }
            get { return _isVisibleGoogleAuth; }
        }
        public bool Marketing
        {
            set { SetProperty(ref marketing, value); }
            get { return marketing; }
        }
        public bool IsVisibleRegistrazioneConCellulare
        {
            set { SetProperty(ref _isVisibleRegistrazioneConCellulare, value); }
            get { return _isVisibleRegistrazioneConCellulare; }
        }
        public bool IsVisibleAppleLogin
        {
            set { SetProperty(ref isVisibleAppleLogin, value); }
            get { return isVisibleAppleLogin; }
        }
        public string PrefissoScelto
        {
            set { SetProperty(ref _prefissoScelto, value); }
            get { return _prefissoScelto; }
        }
        /// <summary>
        /// Stored on its own, apart from CondizioniGenerali and Privacy. Changing those two values
        /// does not alter this flag by itself.
        /// </summary>
        public bool IsEnableBtnRegistra
        {
            set { SetProperty(ref _isEnableBtnRegistra, value); }
            get { return _isEnableBtnRegistra; }
        }
        public ObservableCollection<string> ListaFiltroPagina
        {
            set { SetProperty(ref _listaFiltroPagina, value); }
            get { return _listaFiltroPagina; }
        }
        public string Email1
        {
            set { SetProperty(ref email1, value); }
            get { return email1; }
        }
        public bool IsVisibleEmail
        {
            set { SetProperty(ref isVisibleEmail, value); }
            get { return isVisibleEmail; }
        }
        /// <summary>
        /// Assigning a new collection raises a change for ListaPrefissi, but assigning the same
        /// instance again raises nothing, because the references compare equal.
        /// </summary>
        public ObservableCollection<Prefisso> ListaPrefissi
        {
            set { SetProperty(ref _listaPrefissi, value); }
            get { return _listaPrefissi; }
        }
        public string Nome
        {
            set { SetProperty(ref _nome, value); }
            get { return _nome; }
        }
        public string Cognome
        {
            set { SetProperty(ref _cognome, value); }
            get { return _cognome; }
        }
        public Color FontColoreDisattivo
        {
            set { SetProperty(ref _fontColoreDisattivo, value); }
            get { return _fontColoreDisattivo; }
        }
        public Color ThumbColore
        {
            set { SetProperty(ref _thumbColore, value); }
            get { return _thumbColore; }
        }
        public Color FontColoreAttivo
        {
            set { SetProperty(ref _fontColoreAttivo, value); }
            get { return _fontColoreAttivo; }
        }
        public Color ColoreBackgroundelementi
        {
            set { SetProperty(ref _coloreBackgroundelementi, value); }
            get { return _coloreBackgroundelementi; }
        }
        public Color ColoreFirstPage
        {
            set { SetProperty(ref _coloreFirstPage, value); }
            get { return _coloreFirstPage; }
        }

        /// <summary>
        /// Same SetProperty pattern as the other properties; the expanded braces add no extra
        /// logic.
        /// </summary>
        public string TestoFaceID
        {
            set
            {
                SetProperty(ref _testoFaceID, value);

            }
            get
            {
                return _testoFaceID;
            }
        }
        public ImageSource Immagine
        {
            set { SetProperty(ref _imageSourceImmagine, value); }
            get { return _imageSourceImmagine; }
        }

        /// <summary>
        /// Each change to this flag reaches the view through SetProperty. Setting it to the value
        /// it already holds raises no notification.
        /// </summary>
        public bool IsWaiting
        {
            set { SetProperty(ref _iswaiting, value); }
            get { return _iswaiting; }
        }
        public bool IsVisibleTouchFaceID
        {
            set { SetProperty(ref _isVisibleTouchFaceID, value); }
            get { return _isVisibleTouchFaceID; }
        }

        public string Password
        {
            set { SetProperty(ref _password, value); }
            get { return _password; }
        }
        public string Descrizione
        {
            set { SetProperty(ref _descrizione, value); }
            get { return _descrizione; }
        }
        public string NCellulare
        {
            set { SetProperty(ref _nCellulare, value); }
            get { return _nCellulare; }
        }
        /// <summary>
        /// CondizioniGenerali and Privacy both start false and change only through their setters,
        /// each of which notifies the view.
        /// </summary>
        public bool CondizioniGenerali
        {
            set { SetProperty(ref _condizioniGenerali, value); }
            get { return _condizioniGenerali; }
        }
        public bool Privacy
        {
            set { SetProperty(ref _privacy, value); }
            get { return _privacy; }
        }
    }
}
