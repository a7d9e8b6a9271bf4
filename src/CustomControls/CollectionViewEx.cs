/*
 * Lets a view model scroll the list by binding: each new ScrollToItem value triggers an animated
 * ScrollTo that moves only as far as needed to show the item.
 */
using Xamarin.Forms;

namespace ObneLin.CustomControls
{
    /// <summary>
    /// A collection view that scrolls to the item bound to ScrollToItem whenever it changes.
    /// </summary>
    public class CollectionViewEx : CollectionView
    {
        public static readonly BindableProperty ScrollToItemProperty =
            BindableProperty.Create(nameof(ScrollToItem), typeof(object), typeof(CollectionViewEx), null, propertyChanged: OnScrollToItemChanged);

        public object ScrollToItem
        {
            get => GetValue(ScrollToItemProperty);
            set => SetValue(ScrollToItemProperty, value);
        }

        private static void OnScrollToItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null is ignored, and the handler runs only on a change, so setting the same item
            // again does not scroll.
            if (newValue != null)
            {
                ((CollectionViewEx)bindable).ScrollTo(newValue, position: ScrollToPosition.MakeVisible, animate: true);
            }
        }
    }
}
