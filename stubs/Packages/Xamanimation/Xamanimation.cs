// Stand-in for Xamanimation (not served here): storyboards and shake animations that finish at once (no frames drawn),
// BeginAnimation for trigger EnterActions, and AnimationHelper's interpolation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty TargetProperty = BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase), null);
        /// <summary>
        /// Duration is stored but nothing here reads it. The real AnimationBase's Delay, Easing and
        /// RepeatForever properties are absent, so XAML that sets them fails to load.
        /// </summary>
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(AnimationBase), "1000");

        public VisualElement Target { get => (VisualElement)GetValue(TargetProperty); set => SetValue(TargetProperty, value); }
        public string Duration { get => (string)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }

        public Task Begin() => BeginAnimation();

        protected abstract Task BeginAnimation();
    }

    // Shakes the target sideways; the shake ends where it started, so finishing at once leaves TranslationX at 0.
    public class ShakeAnimation : AnimationBase
    {
        protected override Task BeginAnimation()
        {
            if (Target != null) Target.TranslationX = 0;
            return Task.CompletedTask;
        }
    }

    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        protected override async Task BeginAnimation()
        {
            foreach (var animation in Animations)
            {
                if (animation.Target == null) animation.Target = Target;
                await animation.Begin();
            }
        }
    }

    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            if (Animation == null) return;
            if (Animation.Target == null) Animation.Target = sender;
            _ = Animation.Begin();
        }
    }
}

namespace Xamanimation.Helpers
{
    public static class AnimationHelper
    {
        public static double GetDoubleValue(double from, double to, double progress) => from + (to - from) * progress;
    }
}
