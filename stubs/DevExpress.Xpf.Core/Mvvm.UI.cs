// Stand-in for DevExpress.Mvvm.UI and DevExpress.Mvvm.UI.Interactivity (DevExpress.Xpf.Core): behaviours attached
// through Interaction.Behaviors, EventToCommand, and the visual-tree helper the client calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject target)
        {
            AssociatedObject = target;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        internal DependencyObject Owner;

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject d)
        {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection { Owner = d };
                ((System.Collections.Specialized.INotifyCollectionChanged)behaviors).CollectionChanged += (s, e) =>
                {
                    if (e.OldItems != null) foreach (Behavior b in e.OldItems) b.Detach();
                    if (e.NewItems != null) foreach (Behavior b in e.NewItems) b.Attach(d);
                };
                d.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    /// <summary>Runs Command with CommandParameter when the associated element raises the event EventName.</summary>
    public class EventToCommand : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommand));

        Delegate _handler;
        EventInfo _event;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string EventName { get; set; }

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName);
            if (_event == null) throw new ArgumentException("No event " + EventName + " on " + AssociatedObject.GetType());
            var invoke = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, invoke);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching() => _event?.RemoveEventHandler(AssociatedObject, _handler);

        /// <summary>
        /// The event arguments never reach the command in this stub; CommandParameter is always
        /// passed. DevExpress's EventToCommand can pass the event arguments instead when
        /// PassEventArgsToCommand is set.
        /// </summary>
        void OnEvent(object sender, EventArgs e)
        {
            var parameter = CommandParameter;
            if (Command != null && Command.CanExecute(parameter)) Command.Execute(parameter);
        }
    }

    public static class LayoutTreeHelper
    {
        /// <summary>The visual (or, where there is none, logical) parents of element, nearest first.</summary>
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject element, DependencyObject stopNode = null)
        {
            var parent = Parent(element);
            while (parent != null && parent != stopNode)
            {
                yield return parent;
                parent = Parent(parent);
            }
        }

        static DependencyObject Parent(DependencyObject d) =>
            d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
    }
}
