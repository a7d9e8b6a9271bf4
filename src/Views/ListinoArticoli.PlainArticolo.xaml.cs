/*
 * Builds, in code, the item template for an article list on a page whose layout comes from
 * compiled XAML. Each item stacks a picture with a loading spinner over it, then the description,
 * then a price block. The price block shows either offer labels or a normal price, depending on
 * the item's offer flag. Every control binds by property name to the article set as the template's
 * binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Commands;
using Prism.Navigation;

using Acr.UserDialogs;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using ObneLin.Models;
using ObneLin.UserControls;
using Prism.Services;
using ObneLin.Constants;
using ObneLin.Components;
using Microsoft.AppCenter.Analytics;
using ObneLin.ViewModels;
using ObneLin.Services;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
        public ListinoArticoli()
        {
            // Loads the compiled XAML layout, so it must run before anything defined there is
            // used.
            InitializeComponent();
        }

        private DataTemplate CreateArticoloTemplate()
        {
            // The factory runs once per created cell, so every item gets its own controls instead
            // of sharing instances.
            return new DataTemplate(() =>
            {
                var caricamento = new ActivityIndicator { IsRunning = true };
                caricamento.SetBinding(IsVisibleProperty, nameof(Articolo.IsVisibleActivityIndicator));

                var immagine = new Image { Aspect = Aspect.AspectFit, HeightRequest = 120 };
                immagine.SetBinding(Image.SourceProperty, nameof(Articolo.Immagine));

                var descrizione = new Label { FontAttributes = FontAttributes.Bold };
                descrizione.SetBinding(Label.TextProperty, nameof(Articolo.Descrizione));

                var badgeOfferta = new Label { Text = "Offerta", TextColor = Color.Red };
                badgeOfferta.SetBinding(IsVisibleProperty, nameof(Articolo.InOfferta));

                var prezzoOriginale = new Label { TextDecorations = TextDecorations.Strikethrough };
                prezzoOriginale.SetBinding(IsVisibleProperty, nameof(Articolo.InOfferta));
                // C2 formats as currency with two decimals in the current culture, so 12.5 shows
                // as 12.50 with that culture's currency symbol.
                prezzoOriginale.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVendita), stringFormat: "{0:C2}");

                var prezzoOfferta = new Label { TextColor = Color.Red };
                prezzoOfferta.SetBinding(IsVisibleProperty, nameof(Articolo.InOfferta));
                prezzoOfferta.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVenditaInOfferta), stringFormat: "{0:C2}");

                // The plain price has no direct visibility binding. The trigger hides it while
                // InOfferta is true, so it appears exactly when the three offer labels are hidden.
                var prezzo = new Label();
                var nonInOfferta = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(Articolo.InOfferta)),
                    Value = true
                };
                nonInOfferta.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
                prezzo.Triggers.Add(nonInOfferta);
                prezzo.SetBinding(Label.TextProperty, nameof(Articolo.PrezzoVendita), stringFormat: "{0:C2}");

                // The spinner is added after the image, so the grid draws it on top until
                // IsVisibleActivityIndicator turns false.
                var immagineGrid = new Grid();
                immagineGrid.Children.Add(immagine);
                immagineGrid.Children.Add(caricamento);

                return new StackLayout
                {
                    Padding = 5,
                    Children =
                    {
                        immagineGrid,
                        descrizione,
                        badgeOfferta,
                        prezzoOriginale,
                        prezzoOfferta,
                        prezzo
                    }
                };
            });
        }
    }
}
