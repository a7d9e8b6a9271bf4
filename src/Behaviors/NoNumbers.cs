using System.Linq;
using Xamarin.Forms;

namespace ObneLin.Behaviors
{
    /// <summary>
    /// Drops every digit typed or pasted into the entry.
    /// </summary>
    public class NoNumbers : Behavior<Entry>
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

            var senzaCifre = new string(e.NewTextValue.Where(c => !char.IsDigit(c)).ToArray());
            if (senzaCifre != e.NewTextValue)
            {
                ((Entry)sender).Text = senzaCifre;
            }
        }
    }
}
