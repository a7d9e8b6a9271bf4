// Stand-in for Syncfusion's SfCalendar month view settings: the colours the pages set.
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class MonthViewSettings : BindableObject
    {
        public static readonly BindableProperty CurrentMonthBackgroundColorProperty =
            BindableProperty.Create(nameof(CurrentMonthBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty CurrentMonthTextColorProperty =
            BindableProperty.Create(nameof(CurrentMonthTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty DateSelectionColorProperty =
            BindableProperty.Create(nameof(DateSelectionColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty DayHeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(DayHeaderBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty DayHeaderTextColorProperty =
            BindableProperty.Create(nameof(DayHeaderTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty HeaderTextColorProperty =
            BindableProperty.Create(nameof(HeaderTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty PreviousMonthBackgroundColorProperty =
            BindableProperty.Create(nameof(PreviousMonthBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty SelectedDayTextColorProperty =
            BindableProperty.Create(nameof(SelectedDayTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty TodaySelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(TodaySelectionBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty TodaySelectionTextColorProperty =
            BindableProperty.Create(nameof(TodaySelectionTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty TodayTextColorProperty =
            BindableProperty.Create(nameof(TodayTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty WeekEndBackgroundColorProperty =
            BindableProperty.Create(nameof(WeekEndBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty WeekEndTextColorProperty =
            BindableProperty.Create(nameof(WeekEndTextColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public Color CurrentMonthBackgroundColor
        {
            get => (Color)GetValue(CurrentMonthBackgroundColorProperty);
            set => SetValue(CurrentMonthBackgroundColorProperty, value);
        }

        public Color CurrentMonthTextColor
        {
            get => (Color)GetValue(CurrentMonthTextColorProperty);
            set => SetValue(CurrentMonthTextColorProperty, value);
        }

        public Color DateSelectionColor
        {
            get => (Color)GetValue(DateSelectionColorProperty);
            set => SetValue(DateSelectionColorProperty, value);
        }

        public Color DayHeaderBackgroundColor
        {
            get => (Color)GetValue(DayHeaderBackgroundColorProperty);
            set => SetValue(DayHeaderBackgroundColorProperty, value);
        }

        public Color DayHeaderTextColor
        {
            get => (Color)GetValue(DayHeaderTextColorProperty);
            set => SetValue(DayHeaderTextColorProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public Color HeaderTextColor
        {
            get => (Color)GetValue(HeaderTextColorProperty);
            set => SetValue(HeaderTextColorProperty, value);
        }

        public Color PreviousMonthBackgroundColor
        {
            get => (Color)GetValue(PreviousMonthBackgroundColorProperty);
            set => SetValue(PreviousMonthBackgroundColorProperty, value);
        }

        public Color SelectedDayTextColor
        {
            get => (Color)GetValue(SelectedDayTextColorProperty);
            set => SetValue(SelectedDayTextColorProperty, value);
        }

        public Color TodaySelectionBackgroundColor
        {
            get => (Color)GetValue(TodaySelectionBackgroundColorProperty);
            set => SetValue(TodaySelectionBackgroundColorProperty, value);
        }

        public Color TodaySelectionTextColor
        {
            get => (Color)GetValue(TodaySelectionTextColorProperty);
            set => SetValue(TodaySelectionTextColorProperty, value);
        }

        public Color TodayTextColor
        {
            get => (Color)GetValue(TodayTextColorProperty);
            set => SetValue(TodayTextColorProperty, value);
        }

        public Color WeekEndBackgroundColor
        {
            get => (Color)GetValue(WeekEndBackgroundColorProperty);
            set => SetValue(WeekEndBackgroundColorProperty, value);
        }

        public Color WeekEndTextColor
        {
            get => (Color)GetValue(WeekEndTextColorProperty);
            set => SetValue(WeekEndTextColorProperty, value);
        }
    }
}
