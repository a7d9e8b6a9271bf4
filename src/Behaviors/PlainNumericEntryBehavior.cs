using System.Linq;
using Xamarin.Forms;

namespace ObneLin.Behaviors
{
    /// <summary>
    /// Keeps only digits in the entry: any other character typed or pasted is dropped.
    /// </summary>
    public class PlainNumericEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                return;

            var soloCifre = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
            if (soloCifre != e.NewTextValue)
            {
                ((Entry)sender).Text = soloCifre;
            }
        }
    }
}
