// Stands in for Interaction.Behaviors and BehaviorCollection of System.Windows.Interactivity: the attached
// collection of behaviors of an element; adding one attaches it to that element.
namespace System.Windows.Interactivity
{
    using System.Collections.ObjectModel;

    public static class Interaction
    {
        // Registered under another name than "Behaviors" so XAML goes through GetBehaviors, which creates the
        // collection, instead of reading the (still empty) property itself.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner) { this.owner = owner; }

        protected override void InsertItem(int index, Behavior item)
        {
            if (item == null) throw new ArgumentNullException("item");
            item.Attach(owner);
            base.InsertItem(index, item);
        }
    }
}
