// Stand-in for Syncfusion's SfSwitch: a Switch whose IsOn (bool?) follows IsToggled both ways.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSwitch : Switch
    {
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false,
                propertyChanged: (b, o, n) => ((SfSwitch)b).IsToggled = (bool?)n == true);

        public SfSwitch()
        {
            Toggled += (s, e) => IsOn = e.Value;
        }

        public bool? IsOn
        {
            get => (bool?)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }
    }
}
