// Stand-in for the Xamarin.Forms.PancakeView package: a ContentView with rounded corners.
namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// Only stores CornerRadius; unlike the package, nothing here draws the corners rounded.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
