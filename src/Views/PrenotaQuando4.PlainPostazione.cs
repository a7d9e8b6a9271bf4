/*
 * Builds the template for one bound entry: it stacks the name, a date description, a horizontally
 * scrolling row of available items, a conditional button and a conditional label. Which of these
 * show is driven by visibility flags on the entry.
 */
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.ViewModels;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace ObneLin.Views {
    public partial class PrenotaQuando4 : Xamarin.Forms.ContentPage {
        private static DataTemplate CreaTemplatePostazione() {
            return new DataTemplate(() => {
                var nomePostazione = new Label();
                nomePostazione.SetBinding(Label.TextProperty, nameof(DataPostazioneUnica.NomePostazione));

                var dataDescrizione = new Label();
                dataDescrizione.SetBinding(Label.TextProperty, nameof(DataPostazioneUnica.DataDescrizione));

                var listaDisponibili = new StackLayout();
                // Used as a bindable layout, so each element of DataListaDisponibili becomes one
                // child of this StackLayout.
                listaDisponibili.SetBinding(BindableLayout.ItemsSourceProperty, nameof(DataPostazioneUnica.DataListaDisponibili));

                var dataScrollView = new ScrollView {
                    Orientation = ScrollOrientation.Horizontal,
                    Content = listaDisponibili
                };
                dataScrollView.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleDataScrollView));

                var seSiLibera = new Button();
                seSiLibera.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleSeSiLibera));
                // "." binds the whole entry, so the command receives the item whose button was
                // tapped.
                seSiLibera.SetBinding(Button.CommandParameterProperty, ".");
                seSiLibera.SetBinding(Button.TextProperty, new TranslateExtension { Text = "SeSiLibera2" }.ProvideValue(null));
                // The button's binding context is the entry, not the view model.
                // FindAncestorBindingContext walks up to the nearest ancestor whose context is a
                // PrenotaQuando4ViewModel, where SeSiLiberaCommand is resolved.
                seSiLibera.SetBinding(Button.CommandProperty, new Binding("SeSiLiberaCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando4ViewModel))));

                var noDisponibilita = new Label();
                noDisponibilita.SetBinding(VisualElement.IsVisibleProperty, nameof(DataPostazioneUnica.IsVisibleNoDisponibilita));

                return new StackLayout {
                    Children = {
                        nomePostazione,
                        dataDescrizione,
                        dataScrollView,
                        seSiLibera,
                        noDisponibilita
                    }
                };
            });
        }
    }
}
