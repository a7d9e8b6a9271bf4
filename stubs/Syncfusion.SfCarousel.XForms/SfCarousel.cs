// Stand-in for Syncfusion's SfCarousel: one view per item of ItemsSource (from ItemTemplate); tapping an
// item or swiping the carousel left/right selects it and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SfCarousel : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel), null,
                propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel), null,
                propertyChanged: (b, o, n) => ((SfCarousel)b).Refresh());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0,
                propertyChanged: OnSelectedIndexChanged);

        readonly StackLayout itemViews = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly List<object> items = new List<object>();

        public SfCarousel()
        {
            Content = itemViews;
            var next = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            next.Swiped += (s, e) => Move(1);
            var previous = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            previous.Swiped += (s, e) => Move(-1);
            GestureRecognizers.Add(next);
            GestureRecognizers.Add(previous);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (SfCarousel)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= carousel.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += carousel.OnItemsChanged;
            carousel.Refresh();
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (SfCarousel)bindable;
            int index = (int)newValue;
            var item = index >= 0 && index < carousel.items.Count ? carousel.items[index] : null;
            carousel.SelectionChanged?.Invoke(carousel, new SelectionChangedEventArgs(item));
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        // Next (+1) or previous (-1) item; at either end it stops.
        void Move(int step)
        {
            int index = SelectedIndex + step;
            if (items.Count == 0)
                return;
            if (index >= 0 && index < items.Count)
                SelectedIndex = index;
        }

        void Refresh()
        {
            itemViews.Children.Clear();
            items.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                int index = items.Count;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => SelectedIndex = index;
                view.GestureRecognizers.Add(tap);
                items.Add(item);
                itemViews.Children.Add(view);
            }
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }
}
