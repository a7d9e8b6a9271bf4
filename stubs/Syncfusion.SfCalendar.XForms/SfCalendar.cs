// Stand-in for Syncfusion's SfCalendar: a View holding the selection. Setting SelectedDate from outside is a
// user's pick (a date outside MinDate..MaxDate is refused); in range mode two picks make SelectedRange.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum CalendarSelectionMode
    {
        SingleSelection,
        RangeSelection
    }

    public enum BlackoutDatesViewMode
    {
        Stripes,
        Highlight
    }

    public class SfCalendar : View
    {
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
                coerceValue: CoerceSelectedDate, propertyChanged: OnSelectedDateChanged);

        public static readonly BindableProperty SelectedRangeProperty =
            BindableProperty.Create(nameof(SelectedRange), typeof(SelectionRange), typeof(SfCalendar), null, BindingMode.TwoWay);

        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);

        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue);

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(CalendarSelectionMode), typeof(SfCalendar), CalendarSelectionMode.SingleSelection);

        public static readonly BindableProperty FirstDayofWeekProperty =
            BindableProperty.Create(nameof(FirstDayofWeek), typeof(int), typeof(SfCalendar), 0);

        public static readonly BindableProperty ShowNavigationButtonsProperty =
            BindableProperty.Create(nameof(ShowNavigationButtons), typeof(bool), typeof(SfCalendar), false);

        public static readonly BindableProperty ShowYearViewProperty =
            BindableProperty.Create(nameof(ShowYearView), typeof(bool), typeof(SfCalendar), true);

        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfCalendar), null);

        public static readonly BindableProperty MonthViewSettingsProperty =
            BindableProperty.Create(nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null);

        public static readonly BindableProperty BlackoutDatesViewModeProperty =
            BindableProperty.Create(nameof(BlackoutDatesViewMode), typeof(BlackoutDatesViewMode), typeof(SfCalendar), BlackoutDatesViewMode.Stripes);

        object contextSeen;
        DateTime? rangeStart;
        DateTime shownMonth;

        public event EventHandler<MonthCellLoadedEventArgs> OnMonthCellLoaded;

        // The year view is never shown (every page sets ShowYearView="False"), so no year cell loads.
#pragma warning disable CS0067
        public event EventHandler<YearCellLoadedEventArgs> OnYearCellLoaded;
#pragma warning restore CS0067

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public SelectionRange SelectedRange
        {
            get => (SelectionRange)GetValue(SelectedRangeProperty);
            set => SetValue(SelectedRangeProperty, value);
        }

        public DateTime MinDate
        {
            get => (DateTime)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime MaxDate
        {
            get => (DateTime)GetValue(MaxDateProperty);
            set => SetValue(MaxDateProperty, value);
        }

        public CalendarSelectionMode SelectionMode
        {
            get => (CalendarSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public int FirstDayofWeek
        {
            get => (int)GetValue(FirstDayofWeekProperty);
            set => SetValue(FirstDayofWeekProperty, value);
        }

        public bool ShowNavigationButtons
        {
            get => (bool)GetValue(ShowNavigationButtonsProperty);
            set => SetValue(ShowNavigationButtonsProperty, value);
        }

        public bool ShowYearView
        {
            get => (bool)GetValue(ShowYearViewProperty);
            set => SetValue(ShowYearViewProperty, value);
        }

        public ICommand SelectionChangedCommand
        {
            get => (ICommand)GetValue(SelectionChangedCommandProperty);
            set => SetValue(SelectionChangedCommandProperty, value);
        }

        public MonthViewSettings MonthViewSettings
        {
            get => (MonthViewSettings)GetValue(MonthViewSettingsProperty);
            set => SetValue(MonthViewSettingsProperty, value);
        }

        public BlackoutDatesViewMode BlackoutDatesViewMode
        {
            get => (BlackoutDatesViewMode)GetValue(BlackoutDatesViewModeProperty);
            set => SetValue(BlackoutDatesViewModeProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            contextSeen = BindingContext;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                ShowMonth(SelectedDate ?? DateTime.Today);
        }

        // A value that arrives while the bindings of a new BindingContext are applied is the view
        // model's, not a pick.
        bool IsPick => ReferenceEquals(BindingContext, contextSeen);

        static object CoerceSelectedDate(BindableObject bindable, object value)
        {
            var calendar = (SfCalendar)bindable;
            if (value is DateTime date && calendar.IsPick
                && (date.Date < calendar.MinDate.Date || date.Date > calendar.MaxDate.Date))
                return calendar.SelectedDate;
            return value;
        }

        static void OnSelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (SfCalendar)bindable;
            if (!(newValue is DateTime date))
                return;
            if (calendar.Parent != null)
                calendar.ShowMonth(date);
            if (!calendar.IsPick)
                return;
            if (calendar.SelectionMode == CalendarSelectionMode.RangeSelection)
            {
                if (calendar.rangeStart is DateTime start)
                {
                    calendar.rangeStart = null;
                    calendar.SelectedRange = date < start ? new SelectionRange(date, start) : new SelectionRange(start, date);
                }
                else
                {
                    calendar.rangeStart = date;
                    calendar.SelectedRange = new SelectionRange(date, date);
                }
            }
            var command = calendar.SelectionChangedCommand;
            if (command != null && command.CanExecute(calendar))
                command.Execute(calendar);
        }

        // The month on show loads its cells (six weeks from FirstDayofWeek) after the current work on
        // the main thread, as a rendered calendar would.
        void ShowMonth(DateTime date)
        {
            var month = new DateTime(date.Year, date.Month, 1);
            if (month == shownMonth)
                return;
            shownMonth = month;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (month != shownMonth)
                    return;
                var first = month.AddDays(-((7 + (int)month.DayOfWeek - FirstDayofWeek % 7) % 7));
                for (int i = 0; i < 42; i++)
                    OnMonthCellLoaded?.Invoke(this, new MonthCellLoadedEventArgs(first.AddDays(i)));
            });
        }
    }

    public class SelectionRange
    {
        internal SelectionRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        internal MonthCellLoadedEventArgs(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }

        public Color TextColor { get; set; }
    }

    public class YearCellLoadedEventArgs : EventArgs
    {
        public Color MonthLayoutBackgroundColor { get; set; }

        public Color BackgroundColor { get; set; }

        public Color MonthHeaderBackgroundColor { get; set; }

        public Color MonthHeaderTextColor { get; set; }
    }
}
