/*
 * Code-behind for a page holding a Syncfusion calendar: it restyles year and month cells as the
 * calendar loads them, and hands the hardware back button to the bound view model.
 */
using ObneLin.ViewModels;
using Syncfusion.SfCalendar.XForms;
using System;

namespace ObneLin.Views
{
    public partial class DateRange
    {
        public DateRange() => InitializeComponent();

        void calendar_OnYearCellLoaded(object sender, YearCellLoadedEventArgs e)
        {
            e.MonthLayoutBackgroundColor = Xamarin.Forms.Color.FromHex("#3D4246");
            e.BackgroundColor = Xamarin.Forms.Color.FromHex("#3D4246");
            e.MonthHeaderBackgroundColor = Xamarin.Forms.Color.FromHex("#3D4246");
            e.MonthHeaderTextColor = Xamarin.Forms.Color.White;
        }

        void calendar_OnMonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
        {
            // This runs again for every month cell that loads, keeping blackout dates in highlight
            // mode.
            calendar.BlackoutDatesViewMode = BlackoutDatesViewMode.Highlight;
            DayOfWeek dayOfWeek = e.Date.DayOfWeek;
            if (dayOfWeek == DayOfWeek.Saturday)
            {
                e.TextColor = Xamarin.Forms.Color.Black;
            }

            // Weekends are tinted, Saturday black and Sunday red; weekdays keep the default text
            // color.
            if (dayOfWeek == DayOfWeek.Sunday)
            {
                e.TextColor = Xamarin.Forms.Color.Red;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DateRangeViewModel).GoBack();
            // Returning true marks the press as handled, so only GoBack decides navigation.
            return true;
        }
    }
}
