/*
 * Styles each calendar month cell as it loads, colouring weekend dates and setting how blackout
 * dates are drawn, and sends the back button to the bound view model's back-navigation handler.
 */
using System;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using ObneLin.ViewModels;

namespace ObneLin.Views
{
    public partial class PopUpSceltaData : ContentPage
    {
        public PopUpSceltaData()
        {
            InitializeComponent();
        }

        private void calendar_OnMonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
        {
            calendar.BlackoutDatesViewMode = BlackoutDatesViewMode.Stripes; 

            DayOfWeek dayOfWeek = e.Date.DayOfWeek;

            // Only weekend cells get a text colour here; other days keep their default.
            if (dayOfWeek.Equals(DayOfWeek.Saturday))
            {
                e.TextColor = Color.Black;
            }
            if (dayOfWeek.Equals(DayOfWeek.Sunday))
            {
                e.TextColor = Color.Red;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PopUpSceltaDataViewModel).OnNavigateBackCommandExecuted();
            // Returning true marks the press as handled, so the platform's default back navigation
            // does not run.
            return true;
        }
    }
}
