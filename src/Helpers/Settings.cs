using Xamarin.Essentials;

namespace ObneLin.Helpers
{
    /// <summary>
    /// The app's settings, each kept in Preferences under its own name, so they survive a restart.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Minutes before a booking at which its local notification fires.
        /// </summary>
        public static int NMinutiAvviso
        {
            get => Preferences.Get(nameof(NMinutiAvviso), 60);
            set => Preferences.Set(nameof(NMinutiAvviso), value);
        }

        /// <summary>
        /// Minutes before a booking of the first and second alarm of its calendar event.
        /// </summary>
        public static int NMinutiPrimoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiPrimoAvvisoCalendario), 60);
            set => Preferences.Set(nameof(NMinutiPrimoAvvisoCalendario), value);
        }

        public static int NMinutiSecondoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiSecondoAvvisoCalendario), 1440);
            set => Preferences.Set(nameof(NMinutiSecondoAvvisoCalendario), value);
        }

        /// <summary>
        /// Width in minutes of the salon's time slots, saved by LeggiInformazioniMancanti.LeggiNMinutiFasciaOraria.
        /// </summary>
        public static int NMinutiFasciaOraria
        {
            get => Preferences.Get(nameof(NMinutiFasciaOraria), 0);
            set => Preferences.Set(nameof(NMinutiFasciaOraria), value);
        }

        /// <summary>
        /// How many password recoveries this device has asked for; it is never reset.
        /// </summary>
        public static int NumeroRichiestePassword
        {
            get => Preferences.Get(nameof(NumeroRichiestePassword), 0);
            set => Preferences.Set(nameof(NumeroRichiestePassword), value);
        }

        public static string NomeBarbiere
        {
            get => Preferences.Get(nameof(NomeBarbiere), "");
            set => Preferences.Set(nameof(NomeBarbiere), value);
        }

        public static string NomeBarbiereInPartenza
        {
            get => Preferences.Get(nameof(NomeBarbiereInPartenza), "");
            set => Preferences.Set(nameof(NomeBarbiereInPartenza), value);
        }

        /// <summary>
        /// The device calendar chosen for booking events; empty until the customer picks one.
        /// </summary>
        public static string NomeCalendario
        {
            get => Preferences.Get(nameof(NomeCalendario), "");
            set => Preferences.Set(nameof(NomeCalendario), value);
        }

        public static string PayPalID
        {
            get => Preferences.Get(nameof(PayPalID), "");
            set => Preferences.Set(nameof(PayPalID), value);
        }

        public static string PayPalIDInPartenza
        {
            get => Preferences.Get(nameof(PayPalIDInPartenza), "");
            set => Preferences.Set(nameof(PayPalIDInPartenza), value);
        }

        /// <summary>
        /// Whether the salon asks for a rating after a booking, and which of the five aspects it
        /// rates; saved by LeggiInformazioniMancanti.LeggiRatingBarbiere.
        /// </summary>
        public static bool RatingBarbiere
        {
            get => Preferences.Get(nameof(RatingBarbiere), false);
            set => Preferences.Set(nameof(RatingBarbiere), value);
        }

        public static bool RatingBarbiereAttenzioneEsigenzeCliente
        {
            get => Preferences.Get(nameof(RatingBarbiereAttenzioneEsigenzeCliente), false);
            set => Preferences.Set(nameof(RatingBarbiereAttenzioneEsigenzeCliente), value);
        }

        public static bool RatingBarbiereDisponibilitaCortesia
        {
            get => Preferences.Get(nameof(RatingBarbiereDisponibilitaCortesia), false);
            set => Preferences.Set(nameof(RatingBarbiereDisponibilitaCortesia), value);
        }

        public static bool RatingBarbiereIgiene
        {
            get => Preferences.Get(nameof(RatingBarbiereIgiene), false);
            set => Preferences.Set(nameof(RatingBarbiereIgiene), value);
        }

        public static bool RatingBarbiereRispettoAppuntamenti
        {
            get => Preferences.Get(nameof(RatingBarbiereRispettoAppuntamenti), false);
            set => Preferences.Set(nameof(RatingBarbiereRispettoAppuntamenti), value);
        }
    }
}
