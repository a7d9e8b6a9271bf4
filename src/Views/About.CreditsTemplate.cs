/*
 * Builds, in code, the row layout for a list of credits. The page loads its XAML in the
 * constructor, and a nested loader returns a one-row grid holding a name label and an object label
 * bound to Credits properties. Label fonts and colours come from FindResource, which checks
 * parentValues before the application resources.
 */
using System;
using ObneLin.Models;
using ObneLin.ViewModels;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms.PlatformConfiguration;
using ObneLin.Helpers;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using DebounceMonitoring;

namespace ObneLin.Views
{
	public partial class About : ContentPage
	{
		public About ()
		{
			InitializeComponent ();
		}

		private sealed partial class CreditsTemplateLoader
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					RowSpacing = 0d,
					ColumnSpacing = 0d,
					Margin = new Thickness(0d, 5d, 0d, 0d)
				};
				// The star widths split the row 6:4, so the name gets 60% and the object 40% of
				// the width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var nameLabel = new Label
				{
					Margin = new Thickness(0d, 0d, 0d, 0d),
					HorizontalTextAlignment = TextAlignment.Start,
					FontFamily = (string)FindResource("HelveticaNeue"),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					TextColor = (Color)FindResource("GrigioChiarissimo")
				};
				nameLabel.SetBinding(Label.TextProperty, nameof(Credits.Name));
				grid.Children.Add(nameLabel);

				var objectLabel = new Label
				{
					Margin = new Thickness(10d, 0d, 2d, 0d),
					HorizontalTextAlignment = TextAlignment.Start,
					FontFamily = (string)FindResource("HelveticaNeue"),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					TextColor = (Color)FindResource("GrigioChiarissimo")
				};
				// The name label stays in column 0 by default, so only the object label needs
				// moving, into the second column.
				Grid.SetColumn(objectLabel, 1);
				objectLabel.SetBinding(Label.TextProperty, nameof(Credits.Object));
				grid.Children.Add(objectLabel);

				return grid;
			}

			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						// Elements are checked in parentValues order, and the first one holding
						// the key wins.
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
							return value;
					}
				}
				// Reached when no element has the key or parentValues is null.
				return Application.Current.Resources[key];
			}
		}
    }
}
