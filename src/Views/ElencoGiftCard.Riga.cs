/*
 * Builds in code the row shown for each gift card on the list page: a grid with the translated
 * titles Totale and Utilizzato beside the formatted total and used amounts, plus a thin separator
 * beneath. Tapping a row runs SelezionaCartaRegaloDaModificareCommand of the nearest ancestor view
 * model of type ElencoGiftCardViewModel, with the row's card as the parameter. Fonts and colors
 * come from the page's resources, falling back to the application's.
 */
using ObneLin.Helpers;
using ObneLin.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoGiftCard : ContentPage
    {
        /// <summary>
        /// The row template's loader that InitializeComponent hands to the list: each row is one
        /// CreaElementoGiftCard of the page.
        /// </summary>
        private class ItemTemplateLoader
        {
            public object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate runs, or the call throws.
            /// </summary>
            public ElencoGiftCard root;

            public object LoadDataTemplate()
            {
                // Builds a new row on every call, so rows share no controls.
                return root.CreaElementoGiftCard();
            }
        }

        private object CreaElementoGiftCard()
        {
            // Column 0 takes the remaining width, and the three amount columns size to their
            // content. Row 0 holds the four labels and row 1 the separator.
            var griglia = new Grid
            {
                ColumnSpacing = 10,
                Margin = new Thickness(0, 5, 0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var tocco = new TapGestureRecognizer();
            // The row's own BindingContext is the card, so the command is found by walking up to
            // the first ancestor whose BindingContext is an ElencoGiftCardViewModel. The binding
            // to . passes that card as the command parameter.
            tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding(nameof(ElencoGiftCardViewModel.SelezionaCartaRegaloDaModificareCommand),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ElencoGiftCardViewModel))));
            tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            griglia.GestureRecognizers.Add(tocco);

            // Titles and amounts alternate across columns 0 to 3 and, with no row set, sit in row
            // 0.
            griglia.Children.Add(CreaTitolo(0, "Totale"));
            griglia.Children.Add(CreaImporto(1, "ImportoTotaleStringa"));
            griglia.Children.Add(CreaTitolo(2, "Utilizzato"));
            griglia.Children.Add(CreaImporto(3, "ImportoConsumatoStringa"));

            var separatore = new BoxView { HeightRequest = 0.5 };
            Grid.SetRow(separatore, 1);
            Grid.SetColumnSpan(separatore, 4);
            // Set as a dynamic resource, so the separator follows later changes to PrimaryColor,
            // while the label colors are read only once.
            separatore.SetDynamicResource(BoxView.ColorProperty, "PrimaryColor");
            griglia.Children.Add(separatore);

            // The SwipeView is given no swipe items, only a transparent background around the
            // grid.
            return new SwipeView
            {
                BackgroundColor = Color.Transparent,
                Content = griglia
            };
        }

        private Label CreaTitolo(int colonna, string testo)
        {
            var etichetta = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Opacity = 0.8,
                TextColor = (Color)Risorsa("PrimaryColor")
            };
            Grid.SetColumn(etichetta, colonna);
            // The value from ProvideValue is applied as a binding, so the title text is whatever
            // TranslateExtension yields for the given key.
            etichetta.SetBinding(Label.TextProperty, new TranslateExtension { Text = testo }.ProvideValue(null));
            return etichetta;
        }

        private Label CreaImporto(int colonna, string percorso)
        {
            var etichetta = new Label
            {
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            Grid.SetColumn(etichetta, colonna);
            // Binds to the strings Filtra fills in and appends the euro sign, so 50.00 shows as
            // 50.00 €.
            etichetta.SetBinding(Label.TextProperty, new Binding(percorso, stringFormat: "{0} €"));
            return etichetta;
        }

        private object Risorsa(string chiave)
        {
            // Page resources take priority over application ones. A key missing from both makes
            // the application's indexer throw, and a value of the wrong type breaks the casts in
            // the callers.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;

            return Application.Current.Resources[chiave];
        }
    }
}
