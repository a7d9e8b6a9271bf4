// Stand-in for the Xamarin.Forms.PancakeView package: a ContentView with rounded corners and a shadow setting.
namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public static readonly BindableProperty ShadowProperty =
            BindableProperty.Create(nameof(Shadow), typeof(object), typeof(PancakeView), null);

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public object Shadow
        {
            get => GetValue(ShadowProperty);
            set => SetValue(ShadowProperty, value);
        }
    }
}
