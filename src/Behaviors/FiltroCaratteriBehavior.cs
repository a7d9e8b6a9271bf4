/*
 * Filters an Entry's text on every change: each new text is passed character by character through
 * the subclass's Tieni, and the entry is rewritten only when something was dropped.
 */
using System.Linq;
using Xamarin.Forms;

namespace ObneLin.Behaviors
{
    /// <summary>
    /// Keeps in the entry only the characters that Tieni accepts, whether typed or pasted.
    /// </summary>
    public abstract class FiltroCaratteriBehavior : Behavior<Entry>
    {
        protected abstract bool Tieni(char c);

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

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                return;

            var filtrato = new string(e.NewTextValue.Where(Tieni).ToArray());
            // Writing Text raises TextChanged again, but the filtered text then passes unchanged,
            // so this comparison stops the loop after one extra round.
            if (filtrato != e.NewTextValue)
            {
                ((Entry)sender).Text = filtrato;
            }
        }
    }
}
