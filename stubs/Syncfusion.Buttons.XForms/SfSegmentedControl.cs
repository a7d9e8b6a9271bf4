// Stand-in for Syncfusion's SfSegmentedControl: one Button segment per item of ItemsSource; clicking a
// segment sets SelectedIndex (TwoWay by default) and then raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null,
                propertyChanged: OnSegmentsChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1,
                BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty FontColorProperty =
            BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: OnLookChanged);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: OnLookChanged);

        public static readonly BindableProperty SelectionTextColorProperty =
            BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: OnLookChanged);

        public static readonly BindableProperty SegmentHeightProperty =
            BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl), -1d,
                propertyChanged: OnLookChanged);

        public static readonly BindableProperty VisibleSegmentsCountProperty =
            BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfSegmentedControl), null,
                propertyChanged: OnLookChanged);

        readonly StackLayout segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        object contextSeen;

        public SfSegmentedControl()
        {
            Content = segments;
        }

        public event EventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color SelectionTextColor
        {
            get => (Color)GetValue(SelectionTextColorProperty);
            set => SetValue(SelectionTextColorProperty, value);
        }

        public double SegmentHeight
        {
            get => (double)GetValue(SegmentHeightProperty);
            set => SetValue(SegmentHeightProperty, value);
        }

        public int VisibleSegmentsCount
        {
            get => (int)GetValue(VisibleSegmentsCountProperty);
            set => SetValue(VisibleSegmentsCountProperty, value);
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            contextSeen = BindingContext;
        }

        static void OnSegmentsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SfSegmentedControl)bindable;
            control.segments.Children.Clear();
            if (newValue == null)
                return;
            foreach (var item in (IEnumerable)newValue)
            {
                var segment = new Button { Text = item?.ToString() };
                int index = control.segments.Children.Count;
                segment.Clicked += (s, e) => control.SelectedIndex = index;
                control.segments.Children.Add(segment);
            }
            control.UpdateLook();
        }

        static void OnLookChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((SfSegmentedControl)bindable).UpdateLook();

        // A new selection is the user's (a segment clicked, or the value set from outside); a value
        // that arrives while the bindings of a new BindingContext are applied raises nothing.
        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SfSegmentedControl)bindable;
            control.UpdateLook();
            if (ReferenceEquals(control.BindingContext, control.contextSeen))
                control.SelectionChanged?.Invoke(control, EventArgs.Empty);
        }

        void UpdateLook()
        {
            for (int i = 0; i < segments.Children.Count; i++)
            {
                var segment = (Button)segments.Children[i];
                bool selected = i == SelectedIndex;
                segment.TextColor = selected ? SelectionTextColor : FontColor;
                segment.BackgroundColor = selected && SelectionIndicatorSettings != null ? SelectionIndicatorSettings.Color : Color;
                segment.HeightRequest = SegmentHeight;
            }
        }
    }

    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }
}
