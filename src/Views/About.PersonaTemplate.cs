/*
 * Builds, in code, the view for one Persona item: a vertical stack of an SVG image and two labels
 * bound to the item's Image, Nome and Lavoro properties. Fonts and colours come from FindResource,
 * which checks each element in parentValues in order and then the application's resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObneLin.ViewModels;
using ObneLin.Models;
using ObneLin.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
private sealed partial class PersonaTemplateLoader
{
/// <summary>
/// Returns a new StackLayout on each call, with bindings that resolve against the BindingContext
/// the host assigns, expected to be a Persona.
/// </summary>
internal object LoadDataTemplate()
{
var personaLayout = new StackLayout
{
Margin = new Thickness(0, 10, 0, 10)
};

var picture = new SvgCachedImage
{
Margin = new Thickness(0, 0, 0, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
};

picture.SetBinding(CachedImage.SourceProperty, nameof(Persona.Image));
personaLayout.Children.Add(picture);
var nameLabel = new Label
{
Margin = new Thickness(0, 0, 0, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
HorizontalTextAlignment = TextAlignment.End
};

nameLabel.FontFamily = (string)FindResource("HelveticaNeue");
// The named size is computed against this label, so the platform's Label defaults apply.
nameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, nameLabel);
// The key must resolve to a Color, since casting a null result to Color throws.
nameLabel.TextColor = (Color)FindResource("GrigioChiarissimo");
nameLabel.SetBinding(Label.TextProperty, nameof(Persona.Nome));
personaLayout.Children.Add(nameLabel);
var jobLabel = new Label
{
Margin = new Thickness(5, 0, 5, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
HorizontalTextAlignment = TextAlignment.Center
};

jobLabel.FontFamily = (string)FindResource("HelveticaNeue");
jobLabel.FontSize = Device.GetNamedSize(NamedSize.Small, jobLabel);
jobLabel.TextColor = (Color)FindResource("GrigioChiarissimo");
jobLabel.SetBinding(Label.TextProperty, nameof(Persona.Lavoro));
personaLayout.Children.Add(jobLabel);
return personaLayout;
}

private object FindResource(string key)
{
// The first parent whose Resources holds the key wins, application resources are only a fallback,
// and null means the key was found nowhere.
if (parentValues != null)
{
foreach (var parent in parentValues)
{
if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
return value;
}
}
if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
return appValue;
return null;
}
}
    }
}
