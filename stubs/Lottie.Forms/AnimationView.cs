// Stand-in for Lottie.Forms' AnimationView: a View holding the animation file and how it plays.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode
    {
        Infinite,
        Reverse
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView), null);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Infinite);

        public object Animation
        {
            get => GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// Setting AutoPlay only stores the value, and nothing loads or plays the animation here,
        /// whereas Lottie.Forms' view starts playing on its own.
        /// </summary>
        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }
    }
}
