// Stands in for Behavior / Behavior<T> of System.Windows.Interactivity: an object attached to one element,
// told through OnAttached / OnDetaching.
namespace System.Windows.Interactivity
{
    public abstract class Behavior
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            if (owner == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("Behavior is already attached to another element.");
            CheckOwner(owner);
            AssociatedObject = owner;
            OnAttached();
        }

        internal void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        internal virtual void CheckOwner(DependencyObject owner) { }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }

        internal override void CheckOwner(DependencyObject owner)
        {
            if (!(owner is T)) throw new InvalidOperationException("Behavior needs an element of type " + typeof(T).FullName + ".");
        }
    }
}
