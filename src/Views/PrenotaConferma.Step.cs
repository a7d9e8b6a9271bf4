/*
 * Builds a step cell in code: a 2-unit bar whose opacity and colour bind to a Step, above a
 * centred label bound to its Descrizione. Font and text colour come from resource keys, looked up
 * through the label, the grid, the parentValues chain and then the current Application.
 */
using System.Collections.Generic;
using ObneLin.Models;
using Xamarin.Forms;

namespace ObneLin.Views
{
	public partial class PrenotaConferma : ContentPage
	{
		private sealed partial class StepTemplate
		{
			/// <summary>
			/// FindResource walks this array after the new elements, so it must be set before
			/// LoadDataTemplate runs.
			/// </summary>
			internal object[] parentValues;
			internal PrenotaConferma root;

			public StepTemplate()
			{
			}

			internal object LoadDataTemplate()
			{
				// The Auto row shrinks to the bar's height, and the label fills the rest.
				var grid = new Grid
				{
					RowSpacing = 0d,
					ColumnSpacing = 0d,
					WidthRequest = 100d,
					Margin = new Thickness(0d, 0d, 0d, 0d),
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Star }
					}
				};

				var line = new BoxView { HeightRequest = 2d };
				Grid.SetRow(line, 0);
				line.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
				line.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
				grid.Children.Add(line);

				var label = new Label
				{
					Margin = new Thickness(0d, 5d, 0d, 0d),
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(label, 1);
				label.FontFamily = (string)FindResource("HelveticaNeue", label, grid);
				label.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
				label.LineBreakMode = LineBreakMode.TailTruncation;
				label.MaxLines = 2;
				label.TextColor = (Color)FindResource("Giallo", label, grid);
				label.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
				grid.Children.Add(label);

				return grid;
			}

			/// <summary>
			/// The first dictionary holding the key wins, so the label's own resources override the
			/// grid, parents and application.
			/// </summary>
			private object FindResource(string key, params VisualElement[] elements)
			{
				foreach (var element in elements)
				{
					if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}

				foreach (var parent in parentValues)
				{
					if (parent is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
						return value;
					if (parent is Application app && app.Resources != null && app.Resources.TryGetValue(key, out value))
						return value;
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				// A key that no dictionary holds fails the whole template build.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
