using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace ObneLin.CustomControls
{
    /// <summary>
    /// A chip group with the corner radius of its chips (left, top, right, bottom), which the
    /// platform renderer applies.
    /// </summary>
    public class CustomChipGroup : SfChipGroup
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(CustomChipGroup), default(Thickness));

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
