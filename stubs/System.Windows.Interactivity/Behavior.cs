// Stands in for Behavior / Behavior<T> of System.Windows.Interactivity: an object attached to one element,
// told through OnAttached.
namespace System.Windows.Interactivity
{
    public abstract class Behavior
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            if (owner == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("Behavior is already attached to another element.");
            AssociatedObject = owner;
            OnAttached();
        }

        protected virtual void OnAttached() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }
}
