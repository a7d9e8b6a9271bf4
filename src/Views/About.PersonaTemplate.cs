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
/// Children stack in order: picture, name, then job.
/// </summary>
internal object LoadDataTemplate()
{
var label = new StackLayout
{
Margin = new Thickness(0, 10, 0, 10)
};

var label1 = new SvgCachedImage
{
Margin = new Thickness(0, 0, 0, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
};

// Using nameof keeps the binding path in step with renames of Persona properties.
label1.SetBinding(CachedImage.SourceProperty, nameof(Persona.Image));
label.Children.Add(label1);
var label2 = new Label
{
Margin = new Thickness(0, 0, 0, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
HorizontalTextAlignment = TextAlignment.End
};

label2.FontFamily = (string)FindResource("HelveticaNeue");
// Passing the label sizes the font for a Label target.
label2.FontSize = Device.GetNamedSize(NamedSize.Small, label2);
label2.TextColor = (Color)FindResource("GrigioChiarissimo");
label2.SetBinding(Label.TextProperty, nameof(Persona.Nome));
label.Children.Add(label2);
var label3 = new Label
{
Margin = new Thickness(5, 0, 5, 0),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
HorizontalTextAlignment = TextAlignment.Center
};

label3.FontFamily = (string)FindResource("HelveticaNeue");
label3.FontSize = Device.GetNamedSize(NamedSize.Small, label3);
label3.TextColor = (Color)FindResource("GrigioChiarissimo");
label3.SetBinding(Label.TextProperty, nameof(Persona.Lavoro));
label.Children.Add(label3);
return label;
}

/// <summary>
/// Resources on the elements in parentValues take precedence over application resources, and the
/// first match wins. A missing key yields null, which the Color casts above cannot unbox, so every
/// key must resolve.
/// </summary>
private object FindResource(string key)
{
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
