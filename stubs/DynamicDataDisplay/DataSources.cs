// Stand-in for DynamicDataDisplay (Microsoft Research): a plain renderer with only the members SolteZo calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>Points for a graph, plus optional per-point values mapped to dependency properties.</summary>
    public interface IPointDataSource
    {
        event EventHandler DataChanged;
        IList<Point> GetPoints();
        /// <summary>One value per point for property, or null when the property is not mapped.</summary>
        IList<object> GetValues(DependencyProperty property);
    }

    /// <summary>Points taken from a sequence through an x/y mapping (items are Points by default).</summary>
    public class EnumerableDataSource<T> : IPointDataSource
    {
        readonly IEnumerable<T> data;
        readonly Dictionary<DependencyProperty, Func<T, object>> mappings = new Dictionary<DependencyProperty, Func<T, object>>();
        Func<T, Point> xyMapping = item => (Point)(object)item;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public event EventHandler DataChanged;

        public void SetXYMapping(Func<T, Point> mapping)
        {
            xyMapping = mapping ?? throw new ArgumentNullException(nameof(mapping));
            RaiseDataChanged();
        }

        public void AddMapping(DependencyProperty property, Func<T, object> mapping)
        {
            mappings[property] = mapping ?? throw new ArgumentNullException(nameof(mapping));
            RaiseDataChanged();
        }

        public IList<Point> GetPoints() => data.Select(xyMapping).ToList();

        public IList<object> GetValues(DependencyProperty property) =>
            mappings.TryGetValue(property, out var mapping) ? data.Select(mapping).ToList() : null;

        protected void RaiseDataChanged() => DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A source over an empty collection of its own.</summary>
    public class ObservableDataSource<T> : EnumerableDataSource<T>
    {
        public ObservableDataSource() : base(new ObservableCollection<T>()) { }
    }
}
