// Stand-in for Xamarin.CommunityToolkit (not served here): TouchEffect's attached properties (a view with a touch command
// gets a tap gesture that runs it, as the native effect does on touch), EventToCommandBehavior and DockLayout.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Effects
{
    public class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null, propertyChanged: OnCommandChanged);
        public static readonly BindableProperty PressedScaleProperty =
            BindableProperty.CreateAttached("PressedScale", typeof(double), typeof(TouchEffect), 1d);
        public static readonly BindableProperty PressedOpacityProperty =
            BindableProperty.CreateAttached("PressedOpacity", typeof(double), typeof(TouchEffect), 1d);
        public static readonly BindableProperty AnimationDurationProperty =
            BindableProperty.CreateAttached("AnimationDuration", typeof(int), typeof(TouchEffect), 0);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        // The touch is the view's own tap: one tap gesture per view, running whatever command is set now.
        static readonly BindableProperty GestureProperty =
            BindableProperty.CreateAttached("TouchEffectGesture", typeof(TapGestureRecognizer), typeof(TouchEffect), null);

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view)) return;
            if (view.GetValue(GestureProperty) is TapGestureRecognizer) return;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                var command = GetCommand(view);
                if (command != null && command.CanExecute(null)) command.Execute(null);
            };
            view.SetValue(GestureProperty, tap);
            view.GestureRecognizers.Add(tap);
        }
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    // Runs Command when the attached view raises EventName; its bindings see the view's BindingContext.
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        VisualElement _view;
        EventInfo _event;
        Delegate _handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            _event = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException($"EventToCommandBehavior: Couldn't resolve the event {EventName}.", nameof(EventName));
            var invoke = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnTriggerHandled));
            _handler = invoke.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            if (_event != null) _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null; _event = null; _handler = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = _view?.BindingContext;

        void OnTriggerHandled(object sender, object eventArgs)
        {
            var parameter = CommandParameter;
            var command = Command;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    // Docks its children to the sides; without drawing it is a plain container.
    public class DockLayout : Layout<View> { }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // The namespace is imported by app files; none of its extensions is called.
    public static class NavigationExtensions { }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    // The namespace is imported by app files; none of its types is used.
    public abstract class ObservableObject { }
}
