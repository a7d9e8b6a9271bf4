/*
 * Turns a tap on any view into a command call. Attaching adds a TapGestureRecognizer and copies
 * the view's BindingContext onto the behavior so that a bound Command resolves; detaching removes
 * both hooks. Each tap awaits the scale animation and then runs Command if it can execute.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObneLin.Behaviors
{
    /// <summary>
    /// Makes any view a button: a tap plays the animation, then runs Command.
    /// </summary>
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior));

        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Scale);

        /// <summary>
        /// Set on attach and cleared on detach; OnTapped reads it to know whether the behavior is
        /// still attached.
        /// </summary>
        private View _view;
        private TapGestureRecognizer _tap;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Behaviors do not inherit the view's BindingContext, so the Command binding follows
            // the view's context by hand.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            _tap = new TapGestureRecognizer();
            _tap.Tapped += OnTapped;
            bindable.GestureRecognizers.Add(_tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            bindable.GestureRecognizers.Remove(_tap);
            _tap.Tapped -= OnTapped;
            _tap = null;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            // Copied to a local because detaching during the awaited animation sets the field to
            // null.
            var view = _view;
            if (view == null)
                return;

            if (AnimationType == AnimationType.Scale)
            {
                // Shrinks to 95% in 50 ms and returns to full size in 50 ms, so the command starts
                // about 100 ms after the tap.
                await view.ScaleTo(.95, 50, Easing.CubicOut);
                await view.ScaleTo(1, 50, Easing.CubicIn);
            }

            // Command gets a null parameter for both the check and the run; a Command that cannot
            // execute makes the tap only animate.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
