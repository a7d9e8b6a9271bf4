/*
 * Builds in code a three-row Grid that serves as a per-item template. The first two rows hold the
 * station name and the date description. The third row stacks three views on top of each other: a
 * scrollable chip group of available dates, a tappable bordered label, and a gray box. Which of
 * these shows depends only on visibility flags bound on the item; the grid does not stop more than
 * one from showing at once. Commands are looked up on the nearest ancestor binding context of type
 * PrenotaQuando4ViewModel, so taps reach the page view model and not the item.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using System;
using ObneLin.Helpers;
using ObneLin.CustomControls;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;

namespace ObneLin.Views
{
    public partial class PrenotaQuando4 : ContentPage
    {
        /// <summary>
        /// Returns a new grid on each call. Path-only bindings resolve against whatever
        /// BindingContext the grid inherits, normally one list item.
        /// </summary>
        private Grid CreateDataPostazioneTemplate()
        {
            var grid = new Grid
            {
                WidthRequest = 100,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // The two Auto rows size to their labels. The Star row takes the remaining
                        // height, which the stacked row-2 views then fill.
                        Height = new GridLength(1,GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1,GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1,GridUnitType.Star)
                    }
                }
            };

            // No Grid.SetRow call here, so this label sits in the default row 0.
            var nomeLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            nomeLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            nomeLabel.SetBinding(Label.TextProperty, "NomePostazione");
            grid.Children.Add(nomeLabel);

            var dataLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(dataLabel, 1);
            dataLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            dataLabel.SetBinding(Label.TextProperty, "DataDescrizione");
            grid.Children.Add(dataLabel);

            var scrollView = new ScrollView
            {
                Margin = new Thickness(0)
            };
            Grid.SetRow(scrollView, 2);
            scrollView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDataScrollView");

            // Item text comes from each item's Descrizione property, read from the
            // DataListaDisponibili collection bound below.
            var chipGroup = new CustomChipGroup
            {
                ChipPadding = new Thickness(0, 10, 0, 0),
                ChipTextSize = Device.GetNamedSize(NamedSize.Medium, typeof(CustomChipGroup)),
                DisplayMemberPath = "Descrizione",
                Type = SfChipsType.Action
            };
            chipGroup.SetDynamicResource(SfChipGroup.ChipBackgroundColorProperty, "GrigioMedio");
            // Checks the page resources first and falls back to application resources. The
            // fallback indexer throws if the key exists in neither, and the cast throws if the
            // value is not a Color. Unlike SetDynamicResource, the value is read only once, so a
            // later change to ColoreTesto does not reach the chips.
            chipGroup.ChipTextColor = (Color)(Resources.TryGetValue("ColoreTesto", out var coloreTesto)
                ? coloreTesto
                : Application.Current.Resources["ColoreTesto"]);
            chipGroup.SetValue(CustomChipGroup.CornerRadiusProperty, new Thickness(0));
            // Chip taps go to ChipsCommand on the page view model, found by walking up the tree
            // past the item context.
            chipGroup.SetBinding(SfChipGroup.CommandProperty, new Binding("ChipsCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando4ViewModel))));
            chipGroup.SetBinding(SfChipGroup.ItemsSourceProperty, "DataListaDisponibili");
            // Wrapping row flex makes the chips flow onto new centred lines. When those lines grow
            // taller than the star row, the enclosing ScrollView takes over.
            chipGroup.ChipLayout = new FlexLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Start,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Center,
                Wrap = FlexWrap.Wrap
            };
            scrollView.Content = chipGroup;
            grid.Children.Add(scrollView);

            var seSiLiberaBorder = new SfBorder
            {
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Shares row 2 with the scroll view and the gray box. Children added later draw on
            // top, so if several flags are true, the box hides this border and the border hides
            // the chips.
            Grid.SetRow(seSiLiberaBorder, 2);
            seSiLiberaBorder.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleSeSiLibera");
            seSiLiberaBorder.SetDynamicResource(SfBorder.BorderColorProperty, "PrimaryColor");

            var seSiLiberaLabel = new Label
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            seSiLiberaLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            seSiLiberaLabel.SetBinding(Label.TextProperty,
                new TranslateExtension { Text = "SeSiLibera2" }.ProvideValue(null));

            var seSiLiberaTap = new TapGestureRecognizer();
            seSiLiberaTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SeSiLiberaCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando4ViewModel))));
            // The "." path passes the item's own binding context as the parameter, which tells
            // SeSiLiberaCommand which entry was tapped.
            seSiLiberaTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // The label fills the border, so a tap anywhere inside the border reaches this
            // recognizer.
            seSiLiberaLabel.GestureRecognizers.Add(seSiLiberaTap);

            seSiLiberaBorder.Content = seSiLiberaLabel;
            grid.Children.Add(seSiLiberaBorder);

            // This has no content; it is a plain gray fill over row 2, shown when
            // IsVisibleNoDisponibilita is true.
            var noDisponibilitaBox = new BoxView
            {
                BackgroundColor = Color.Gray
            };
            Grid.SetRow(noDisponibilitaBox, 2);
            noDisponibilitaBox.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNoDisponibilita");
            grid.Children.Add(noDisponibilitaBox);

            return grid;
        }
    }
}
