/*
 * Builds, in code, the row template for a list of Postazione items. Each row shows a small
 * coloured circle followed by a vertical stack of three labels. The colour and text of these views
 * come from bindings to the row's item, and the list that uses the template supplies that item.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Models;
using ObneLin.Utilities;
using ObneLin.ViewModels;
using Lottie.Forms;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando : ContentPage
    {
        /// <summary>
        /// Static, so one value is shared by every instance of this page.
        /// </summary>
        static Item itemSelezionato = null;
		#region PROPERTIES

		#region INTERNAL

		#endregion

		#region EXTERNAL

		#endregion

		#endregion

		#region CONSTRUCTORS
		#endregion

		#region TEMPLATES

		DataTemplate CreaTemplatePostazione()
		{
			// The factory runs for each row created, so every row gets its own views.
			return new DataTemplate(() =>
			{
				var contenitore = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(10, 5)
				};
				// Binds the container to its own data item, so the bindings below resolve against
				// the Postazione.
				contenitore.SetBinding(BindableObject.BindingContextProperty, ".");

				// A 16 by 16 frame with corner radius 8, half its side, draws as a circle.
				var sfera = new Frame
				{
					HeightRequest = 16,
					WidthRequest = 16,
					CornerRadius = 8,
					Padding = 0,
					HasShadow = false,
					VerticalOptions = LayoutOptions.Center
				};
				sfera.SetBinding(VisualElement.BackgroundColorProperty, nameof(Postazione.ColoreSfera));

				var testi = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 2,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				var lblDescrizione = new Label();
				lblDescrizione.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
				lblDescrizione.SetBinding(Label.TextProperty, nameof(Postazione.Descrizione));

				var lblDescrizioneGiorno = new Label();
				lblDescrizioneGiorno.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
				lblDescrizioneGiorno.SetBinding(Label.TextProperty, nameof(Postazione.DescrizioneGiorno));
				// Only this label can be hidden, when IsVisibleGiorno is false.
				lblDescrizioneGiorno.SetBinding(VisualElement.IsVisibleProperty, nameof(Postazione.IsVisibleGiorno));

				var lblGiorno = new Label();
				lblGiorno.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
				lblGiorno.SetBinding(Label.TextProperty, nameof(Postazione.Giorno));

				testi.Children.Add(lblDescrizione);
				testi.Children.Add(lblDescrizioneGiorno);
				testi.Children.Add(lblGiorno);

				contenitore.Children.Add(sfera);
				contenitore.Children.Add(testi);

				// List rows need a cell rather than a bare view, so the layout is wrapped in a
				// ViewCell.
				return new ViewCell { View = contenitore };
			});
		}

		#endregion
    }
}
