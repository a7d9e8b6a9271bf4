/*
 * Builds the row layout for `Ordinamento` items: a round swatch, a thin colored bar and a text
 * label, all bound to the item's properties.
 */
using FFImageLoading.Transformations;
using ObneLin.Models;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.Licensing;
using Syncfusion.SfCalendar.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ListinoPrestazioni : ContentPage
  {
    /// <summary>
    /// Being static, one template is shared by every page instance, but the factory lambda runs
    /// once per displayed item, so each row gets its own views.
    /// </summary>
    private static readonly DataTemplate OrdinamentoTemplate = new DataTemplate(() =>
    {
      // A corner radius of half the 16-unit side turns the square into a circle.
      var sfera = new BoxView { CornerRadius = 8, WidthRequest = 16, HeightRequest = 16, VerticalOptions = LayoutOptions.Center };
      sfera.SetBinding(BoxView.ColorProperty, nameof(Ordinamento.ColoreSfera));
      // The swatch and the label bind the same `Opacity` value and fade together, while the bar
      // stays fully opaque.
      sfera.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

      // Only width is set; the bar takes the row's height in the horizontal stack.
      var periodo = new BoxView { WidthRequest = 4 };
      periodo.SetBinding(BoxView.ColorProperty, nameof(Ordinamento.ColorePeriodo));

      var descrizione = new Label { VerticalOptions = LayoutOptions.Center };
      descrizione.SetBinding(Label.TextProperty, nameof(Ordinamento.Descrizione));
      descrizione.SetBinding(VisualElement.OpacityProperty, nameof(Ordinamento.Opacity));

      return new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Children = { sfera, periodo, descrizione }
      };
    });
  }
}
