// Stand-in for Syncfusion's SfCircularProgressBar: a View holding the progress values and colours.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfCircularProgressBar : View
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfCircularProgressBar), 100d);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfCircularProgressBar), Color.Default);

        public static readonly BindableProperty TrackColorProperty =
            BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfCircularProgressBar), Color.Default);

        public static readonly BindableProperty ShowProgressValueProperty =
            BindableProperty.Create(nameof(ShowProgressValue), typeof(bool), typeof(SfCircularProgressBar), true);

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        public Color TrackColor
        {
            get => (Color)GetValue(TrackColorProperty);
            set => SetValue(TrackColorProperty, value);
        }

        public bool ShowProgressValue
        {
            get => (bool)GetValue(ShowProgressValueProperty);
            set => SetValue(ShowProgressValueProperty, value);
        }
    }
}
