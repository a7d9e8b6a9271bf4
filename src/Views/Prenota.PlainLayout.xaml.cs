/*
 * Builds the page's layout in code, binding each control to a PrenotaViewModel member by name.
 */
using System;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Prism.Commands;
using ObneLin.Models;
using ObneLin.ViewModels;

namespace ObneLin.Views
{
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// The waiting spinner is added to the root grid last, so it draws over the main grid.
        /// </summary>
        private void InitializeComponent()
        {
            var headerBackButton = new Button
            {
                Text = "<",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            headerBackButton.SetBinding(Button.CommandProperty, nameof(PrenotaViewModel.BackCommand));

            var stepsView = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 60
            };
            stepsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaStepsDaVisualizzare));

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            headerGrid.Children.Add(headerBackButton, 0, 0);
            headerGrid.Children.Add(stepsView, 1, 0);

            var ordinamentiView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                HeightRequest = 150
            };
            ordinamentiView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaOrdinamenti));
            ordinamentiView.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsVisibleOrdinamento));

            var prestazioniView = new CollectionView
            {
                SelectionMode = SelectionMode.None
            };
            prestazioniView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaDaVisualizzare));

            var refreshView = new RefreshView
            {
                Content = prestazioniView
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PrenotaViewModel.IsRefreshing));
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(PrenotaViewModel.RefreshCommand));

            var footerBackButton = new Button
            {
                Text = "<",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            footerBackButton.SetBinding(Button.CommandProperty, nameof(PrenotaViewModel.BackCommand));

            var testoAvantiLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            testoAvantiLabel.SetBinding(Label.TextProperty, nameof(PrenotaViewModel.TestoAvanti));

            var testoAvantiDettaglioLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            testoAvantiDettaglioLabel.SetBinding(Label.TextProperty, nameof(PrenotaViewModel.TestoAvantiDettaglio));

            var avantiTap = new TapGestureRecognizer();
            avantiTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PrenotaViewModel.AvantiCommand));

            var avantiLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { testoAvantiLabel, testoAvantiDettaglioLabel }
            };
            avantiLayout.GestureRecognizers.Add(avantiTap);
            avantiLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsVisibleAvanti));

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children = { footerBackButton, avantiLayout }
            };

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            mainGrid.Children.Add(headerGrid, 0, 0);
            mainGrid.Children.Add(ordinamentiView, 0, 1);
            mainGrid.Children.Add(refreshView, 0, 2);
            mainGrid.Children.Add(footerLayout, 0, 3);

            var waitingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            waitingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PrenotaViewModel.IsWaiting));
            waitingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsWaiting));

            var rootGrid = new Grid();
            rootGrid.Children.Add(mainGrid);
            rootGrid.Children.Add(waitingIndicator);

            Content = rootGrid;
        }
    }
}
