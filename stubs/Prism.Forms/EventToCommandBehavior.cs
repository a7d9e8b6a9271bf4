// Stand-in for Prism.Forms' EventToCommandBehavior: when the named event of the view fires, runs Command with
// CommandParameter, else with the event args' property named by EventArgsParameterPath, else with the event args;
// the behavior binds against the view's BindingContext (kept in step by BehaviorBase).
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    // Behavior<T> cannot be overridden for T = BindableObject directly, so the attach work sits in a generic base.
    public abstract class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        protected T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedBindingContextChanged;
            OnAttached();
        }

        protected override void OnDetachingFrom(T bindable)
        {
            OnDetaching();
            bindable.BindingContextChanged -= OnAssociatedBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        protected abstract void OnAttached();

        protected abstract void OnDetaching();

        void OnAssociatedBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject.BindingContext;
    }

    public class EventToCommandBehavior : BehaviorBase<BindableObject>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsParameterPathProperty =
            BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        EventInfo _event;
        Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string EventArgsParameterPath
        {
            get => (string)GetValue(EventArgsParameterPathProperty);
            set => SetValue(EventArgsParameterPathProperty, value);
        }

        protected override void OnAttached() => Hook();

        protected override void OnDetaching() => Unhook();

        static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior.AssociatedObject == null)
                return;
            behavior.Unhook();
            behavior.Hook();
        }

        void Hook()
        {
            if (string.IsNullOrEmpty(EventName))
                return;
            _event = AssociatedObject.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException("EventToCommandBehavior: " + AssociatedObject.GetType().Name + " has no event " + EventName);
            var method = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = method.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        void Unhook()
        {
            if (_handler != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            _handler = null;
        }

        void OnEvent(object sender, EventArgs e)
        {
            var command = Command;
            var parameter = CommandParameter;
            // Only one property name is looked up here, so a dotted path such as "Item.Name" gives
            // null and the command gets null; Prism walks each part of a dotted path. Prism also
            // offers EventArgsConverter, which this stub lacks.
            if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
                parameter = e.GetType().GetRuntimeProperty(EventArgsParameterPath)?.GetValue(e);
            else if (parameter == null && e != EventArgs.Empty)
                parameter = e;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
