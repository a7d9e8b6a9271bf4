// Stand-in for Syncfusion's SfChipGroup: one Button chip per item of ItemsSource inside ChipLayout;
// clicking an Action chip executes Command with the chip's item.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// Only Action is defined in this stub, whereas Syncfusion's SfChipsType also has Input, Choice
    /// and Filter.
    /// </summary>
    public enum SfChipsType
    {
        Action
    }

    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup), null,
                propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfChipGroup), null,
                propertyChanged: OnChipsChanged);

        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(SfChipsType), typeof(SfChipGroup), SfChipsType.Action);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfChipGroup), null);

        public static readonly BindableProperty ChipLayoutProperty =
            BindableProperty.Create(nameof(ChipLayout), typeof(Layout<View>), typeof(SfChipGroup), null,
                propertyChanged: OnChipsChanged,
                defaultValueCreator: b => new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap });

        public static readonly BindableProperty ChipBackgroundColorProperty =
            BindableProperty.Create(nameof(ChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default,
                propertyChanged: OnChipsChanged);

        public static readonly BindableProperty ChipTextColorProperty =
            BindableProperty.Create(nameof(ChipTextColor), typeof(Color), typeof(SfChipGroup), Color.Default,
                propertyChanged: OnChipsChanged);

        public static readonly BindableProperty ChipTextSizeProperty =
            BindableProperty.Create(nameof(ChipTextSize), typeof(double), typeof(SfChipGroup), 14d,
                propertyChanged: OnChipsChanged);

        public static readonly BindableProperty ChipPaddingProperty =
            BindableProperty.Create(nameof(ChipPadding), typeof(Thickness), typeof(SfChipGroup), default(Thickness),
                propertyChanged: OnChipsChanged);

        public SfChipGroup()
        {
            Refresh();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public SfChipsType Type
        {
            get => (SfChipsType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Layout<View> ChipLayout
        {
            get => (Layout<View>)GetValue(ChipLayoutProperty);
            set => SetValue(ChipLayoutProperty, value);
        }

        public Color ChipBackgroundColor
        {
            get => (Color)GetValue(ChipBackgroundColorProperty);
            set => SetValue(ChipBackgroundColorProperty, value);
        }

        public Color ChipTextColor
        {
            get => (Color)GetValue(ChipTextColorProperty);
            set => SetValue(ChipTextColorProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double ChipTextSize
        {
            get => (double)GetValue(ChipTextSizeProperty);
            set => SetValue(ChipTextSizeProperty, value);
        }

        public Thickness ChipPadding
        {
            get => (Thickness)GetValue(ChipPaddingProperty);
            set => SetValue(ChipPaddingProperty, value);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (SfChipGroup)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= group.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += group.OnItemsChanged;
            group.Refresh();
        }

        static void OnChipsChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((SfChipGroup)bindable).Refresh();

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        // Rebuilds the chips: ChipLayout is the content, holding one Button per item.
        void Refresh()
        {
            var layout = ChipLayout;
            if (Content != layout)
                Content = layout;
            if (layout == null)
                return;
            layout.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                // Each chip here is a plain Xamarin.Forms Button, while Syncfusion's chip group
                // shows SfChip views, so only the background colour, text colour, font size and
                // padding set above reach the chips.
                var chip = new Button
                {
                    BackgroundColor = ChipBackgroundColor,
                    TextColor = ChipTextColor,
                    FontSize = ChipTextSize,
                    Margin = ChipPadding
                };
                chip.SetBinding(Button.TextProperty, new Binding(DisplayMemberPath ?? ".", source: item));
                var chipItem = item;
                chip.Clicked += (s, e) => OnChipClicked(chipItem);
                layout.Children.Add(chip);
            }
        }

        void OnChipClicked(object item)
        {
            var command = Command;
            if (Type == SfChipsType.Action && command != null && command.CanExecute(item))
                command.Execute(item);
        }
    }
}
