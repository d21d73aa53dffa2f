// Stand-in for Xamarin.Forms (not served here): styles, setters, triggers (property, data, multi), trigger actions,
// behaviors and the visual state manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [ContentProperty("Setters")]
    public sealed partial class Style
    {
        public Style([Parameter("TargetType")] Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        internal void Apply(BindableObject target)
        {
            foreach (var s in Setters) s.Apply(target, true);
            // In this stub, the style's triggers and behaviors are added to the element's own
            // Triggers and Behaviors lists, so they show up there. Xamarin.Forms attaches them to
            // the element without putting them in those lists.
            if (target is VisualElement ve) { foreach (var t in Triggers) ve.Triggers.Add(t); foreach (var b in Behaviors) ve.Behaviors.Add(b); }
        }

        internal void UnApply(BindableObject target)
        {
            foreach (var s in Setters) s.UnApply(target, true);
            if (target is VisualElement ve) { foreach (var t in Triggers) ve.Triggers.Remove(t); foreach (var b in Behaviors) ve.Behaviors.Remove(b); }
        }
    }

    [ContentProperty("Value")]
    public sealed partial class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        BindableObject Resolve(BindableObject target)
        {
            if (TargetName == null) return target;
            return (target as Element)?.FindByName(TargetName) as BindableObject; // not in a name scope yet: applied again once parented
        }

        internal void Apply(BindableObject target, bool fromStyle = false)
        {
            var t = Resolve(target);
            if (Property == null || t == null) return;
            if (Value is BindingBase b) { t.SetBinding(Property, b); return; }
            t.SetLayer(Property, Value, fromStyle ? 1 : 2, this);
        }

        internal void UnApply(BindableObject target, bool fromStyle = false)
        {
            var t = Resolve(target);
            if (Property == null || t == null) return;
            if (Value is BindingBase) { t.RemoveBinding(Property); return; }
            if (fromStyle) t.SetLayer(Property, BindableProperty.UnsetValue, 1, this);
            else t.SetLayer(Property, null, 3, this);
        }
    }

    public abstract partial class TriggerAction
    {
        protected TriggerAction(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void DoInvoke(object sender) => Invoke(sender);
    }

    public abstract partial class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public abstract partial class TriggerBase : BindableObject, IAttachedObject
    {
        internal TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();

        readonly ConditionalWeakTable<BindableObject, Watch> _watches = new ConditionalWeakTable<BindableObject, Watch>();

        internal abstract IEnumerable<Condition> GetConditions();

        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            var w = new Watch { Trigger = this, Target = bindable };
            _watches.AddOrUpdate(bindable, w);
            foreach (var c in GetConditions()) w.Probes.Add(c.Watch(bindable, w.Evaluate));
            w.Evaluate();
        }

        void IAttachedObject.DetachFrom(BindableObject bindable)
        {
            if (!_watches.TryGetValue(bindable, out var w)) return;
            foreach (var p in w.Probes) p();
            if (w.Active) foreach (var s in Setters) s.UnApply(bindable);
            _watches.Remove(bindable);
        }

        sealed class Watch
        {
            public TriggerBase Trigger; public BindableObject Target; public bool Active;
            public readonly List<Action> Probes = new List<Action>();
            public void Evaluate()
            {
                bool now = Trigger.GetConditions().All(c => c.IsTrue(Target));
                if (now == Active) return;
                Active = now;
                if (now)
                {
                    foreach (var s in Trigger.Setters) s.Apply(Target);
                    foreach (var a in Trigger.EnterActions) a.DoInvoke(Target);
                }
                else
                {
                    foreach (var s in Trigger.Setters) s.UnApply(Target);
                    foreach (var a in Trigger.ExitActions) a.DoInvoke(Target);
                }
            }
        }
    }

    public abstract partial class Condition
    {
        internal Condition() { }
        internal abstract bool IsTrue(BindableObject target);
        // Starts watching the target; returns the action that stops watching.
        internal abstract Action Watch(BindableObject target, Action changed);

        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            var conv = ValueConv.To(expected, actual.GetType(), out bool ok);
            return ok && Equals(actual, conv);
        }
    }

    [ContentProperty("Setters")]
    public sealed partial class Trigger : TriggerBase
    {
        readonly PropertyCondition _condition = new PropertyCondition();
        public Trigger([Parameter("TargetType")] Type targetType) : base(targetType) { }
        public BindableProperty Property { get => _condition.Property; set => _condition.Property = value; }
        public object Value { get => _condition.Value; set => _condition.Value = value; }
        internal override IEnumerable<Condition> GetConditions() { yield return _condition; }
    }

    [ContentProperty("Setters")]
    public sealed partial class DataTrigger : TriggerBase
    {
        readonly BindingCondition _condition = new BindingCondition();
        public DataTrigger([Parameter("TargetType")] Type targetType) : base(targetType) { }
        public BindingBase Binding { get => _condition.Binding; set => _condition.Binding = value; }
        public object Value { get => _condition.Value; set => _condition.Value = value; }
        internal override IEnumerable<Condition> GetConditions() { yield return _condition; }
    }

    [ContentProperty("Setters")]
    public sealed partial class MultiTrigger : TriggerBase
    {
        public MultiTrigger([Parameter("TargetType")] Type targetType) : base(targetType) { }
        public IList<Condition> Conditions { get; } = new List<Condition>();
        internal override IEnumerable<Condition> GetConditions() => Conditions;
    }

    public sealed partial class PropertyCondition : Condition
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override bool IsTrue(BindableObject target) => Property != null && Matches(target.GetValue(Property), Value);

        internal override Action Watch(BindableObject target, Action changed)
        {
            System.ComponentModel.PropertyChangedEventHandler h = (s, e) => { if (e.PropertyName == Property?.PropertyName) changed(); };
            target.PropertyChanged += h;
            return () => target.PropertyChanged -= h;
        }
    }

    public sealed partial class BindingCondition : Condition
    {
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        // One probe per target: a hidden bindable object whose context follows the target's BindingContext.
        readonly ConditionalWeakTable<BindableObject, Probe> _probes = new ConditionalWeakTable<BindableObject, Probe>();

        internal override bool IsTrue(BindableObject target) => _probes.TryGetValue(target, out var p) && Matches(p.GetValue(Probe.ValueProperty), Value);

        internal override Action Watch(BindableObject target, Action changed)
        {
            var probe = new Probe { Owner = target };
            _probes.AddOrUpdate(target, probe);
            Action ctx = () => BindableObject.SetInheritedBindingContext(probe, target.BindingContext);
            target.ContextChanged += ctx;
            BindableObject.SetInheritedBindingContext(probe, target.BindingContext);
            if (Binding != null) probe.SetBinding(Probe.ValueProperty, Binding);
            probe.Changed = changed;
            return () => { target.ContextChanged -= ctx; probe.Changed = null; probe.UnapplyBindings(); _probes.Remove(target); };
        }

        sealed class Probe : Element
        {
            public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Probe), null,
                propertyChanged: (b, o, n) => ((Probe)b).Changed?.Invoke());
            public Action Changed;
            public BindableObject Owner;
        }
    }

    public abstract partial class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            if (!AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException("bindable not an instance of AssociatedType");
            OnAttachedTo(bindable);
        }
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract partial class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public static partial class VisualStateManager
    {
        public static class CommonStates
        {
            public const string Normal = "Normal";
            public const string Disabled = "Disabled";
            public const string Focused = "Focused";
            public const string Selected = "Selected";
        }

        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(IList<VisualStateGroup>), typeof(VisualElement), null,
            propertyChanged: (b, o, n) =>
            {
                if (o is IList<VisualStateGroup> old) foreach (var g in old) g.Leave((VisualElement)b);
                UpdateState((VisualElement)b);
            },
            defaultValueCreator: b => new VisualStateGroupList { Owner = b as VisualElement });

        static readonly ConditionalWeakTable<VisualElement, string> Selected = new ConditionalWeakTable<VisualElement, string>();

        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement) => (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);
        public static void SetVisualStateGroups(VisualElement visualElement, IList<VisualStateGroup> value) => visualElement.SetValue(VisualStateGroupsProperty, value);

        public static bool GoToState(VisualElement visualElement, string name)
        {
            var groups = Existing(visualElement);
            if (groups == null) return false;
            foreach (var g in groups)
                if (g.States.Any(s => s.Name == name)) { g.GoTo(visualElement, name); return true; }
            return false;
        }

        public static bool HasVisualStateGroups(this VisualElement element) => element.IsSet(VisualStateGroupsProperty);

        internal static void SetSelected(VisualElement element, bool selected)
        {
            Selected.Remove(element);
            if (selected) Selected.Add(element, CommonStates.Selected);
            UpdateState(element);
        }

        // After a parent change, setters with TargetName may now find their target.
        // The element's groups if it has any, without making the default list.
        static IList<VisualStateGroup> Existing(VisualElement e) { var s = e.Slot(VisualStateGroupsProperty, false); return s != null && s.HasEffective ? s.Effective as IList<VisualStateGroup> : null; }

        internal static void Reapply(VisualElement element)
        {
            var groups = Existing(element);
            if (groups == null || groups.Count == 0) return;
            foreach (var g in groups) g.Leave(element);
            UpdateState(element);
        }

        internal static void UpdateState(VisualElement element)
        {
            var groups = Existing(element);
            if (groups == null || groups.Count == 0) return;
            if (!element.IsEnabled) GoToState(element, CommonStates.Disabled);
            else if (Selected.TryGetValue(element, out _) && GoToState(element, CommonStates.Selected)) { }
            else if (element.IsFocused && GoToState(element, CommonStates.Focused)) { }
            else GoToState(element, CommonStates.Normal);
        }
    }

    public partial class VisualStateGroupList : Collection<VisualStateGroup>
    {
        public VisualStateGroupList() { }
        /// <summary>
        /// The flag is dropped in this stub; in Xamarin.Forms it marks the list as the element's
        /// default one.
        /// </summary>
        public VisualStateGroupList(bool isDefault) { }
        internal VisualElement Owner; // set for the list an element makes for itself (XAML fills it in place)
        /// <summary>
        /// Group names are not checked here. Xamarin.Forms throws InvalidOperationException when
        /// two groups in the list share a name.
        /// </summary>
        protected override void InsertItem(int index, VisualStateGroup item) { base.InsertItem(index, item); if (Owner != null) VisualStateManager.UpdateState(Owner); }
    }

    [ContentProperty("States")]
    public sealed partial class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
        readonly ConditionalWeakTable<VisualElement, VisualState> _current = new ConditionalWeakTable<VisualElement, VisualState>();

        internal void GoTo(VisualElement element, string name)
        {
            _current.TryGetValue(element, out var cur);
            var next = States.FirstOrDefault(s => s.Name == name);
            if (cur == next) return;
            if (cur != null) foreach (var s in cur.Setters) s.UnApply(element);
            _current.AddOrUpdate(element, next);
            if (next != null) foreach (var s in next.Setters) s.Apply(element);
        }

        internal void Leave(VisualElement element)
        {
            if (_current.TryGetValue(element, out var cur) && cur != null) foreach (var s in cur.Setters) s.UnApply(element);
            _current.Remove(element);
        }
    }

    [ContentProperty("Setters")]
    public sealed partial class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}
