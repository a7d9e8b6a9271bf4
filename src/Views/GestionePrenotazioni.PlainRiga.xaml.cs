/*
 * Builds, in code, the row template for a list of bookings. Each row is a Frame holding a
 * horizontal strip: a stacked date column, a thumbnail, the booking details and a lock switch. The
 * static factory returns a DataTemplate, and every control in a row is bound by property name to a
 * PrenotazioneInChiaro binding context.
 */
using Acr.UserDialogs;
using ObneLin.Models;
using ObneLin.Popups;
using ObneLin.Services;
using ObneLin.ViewModels;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePrenotazioni : ContentPage
    {
        public GestionePrenotazioni()
        {
            // Loads the XAML-declared part of the page; it must run before any element named in
            // that markup is used.
            InitializeComponent();
        }

        private static DataTemplate CreaTemplatePrenotazione()
        {
            // The list control calls this lambda for each row it creates, so every row gets its
            // own controls and no view instance is shared.
            return new DataTemplate(() =>
            {
                var immagine = new Image { HeightRequest = 48, WidthRequest = 48, Aspect = Aspect.AspectFill };
                immagine.SetBinding(Image.SourceProperty, nameof(PrenotazioneInChiaro.Immagine));

                var giornoSettimana = new Label { FontSize = 12 };
                // One DataOra value feeds four labels with different format strings: dddd and MMMM
                // give the full weekday and month names, dd the two-digit day, and HH:mm a 24-hour
                // time such as 09:05.
                giornoSettimana.SetBinding(Label.TextProperty, new Binding(nameof(PrenotazioneInChiaro.DataOra), stringFormat: "{0:dddd}"));

                var giorno = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
                giorno.SetBinding(Label.TextProperty, new Binding(nameof(PrenotazioneInChiaro.DataOra), stringFormat: "{0:dd}"));

                var mese = new Label { FontSize = 12 };
                mese.SetBinding(Label.TextProperty, new Binding(nameof(PrenotazioneInChiaro.DataOra), stringFormat: "{0:MMMM}"));

                var ora = new Label { FontSize = 14 };
                ora.SetBinding(Label.TextProperty, new Binding(nameof(PrenotazioneInChiaro.DataOra), stringFormat: "{0:HH:mm}"));

                var prestazione = new Label { FontAttributes = FontAttributes.Bold };
                prestazione.SetBinding(Label.TextProperty, nameof(PrenotazioneInChiaro.Prestazione));

                var note = new Label { FontSize = 12 };
                note.SetBinding(Label.TextProperty, nameof(PrenotazioneInChiaro.Note));

                var postazione = new Label { FontSize = 12 };
                postazione.SetBinding(Label.TextProperty, nameof(PrenotazioneInChiaro.Postazione));

                var bloccata = new Label { Text = "Bloccata", FontSize = 12 };
                // Locked drives both this label's visibility and the switch below, so the word can
                // only show while the switch is on.
                bloccata.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotazioneInChiaro.Locked));

                var blocco = new Switch();
                // Switch.IsToggled binds two-way by default, so flipping the switch writes back
                // into Locked on the item.
                blocco.SetBinding(Switch.IsToggledProperty, nameof(PrenotazioneInChiaro.Locked));

                var data = new StackLayout
                {
                    Spacing = 0,
                    Children = { giornoSettimana, giorno, mese, ora }
                };

                var dettagli = new StackLayout
                {
                    Spacing = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { prestazione, note, postazione, bloccata }
                };

                // Child order sets the left-to-right layout, with the details column expanding to
                // take the spare width.
                return new Frame
                {
                    Padding = 8,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { data, immagine, dettagli, blocco }
                    }
                };
            });
        }
    }
}
