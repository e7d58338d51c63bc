// Stand-in for DevExpress WPF Charts (DevExpress.Xpf.Charts): a plain renderer with only the members SolteZo calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// Shows DataSource (a sequence of items) in its Diagram, and redraws when the sequence
    /// raises CollectionChanged.
    /// </summary>
    public class ChartControl : Control
    {
        object dataSource;
        XYDiagram2D diagram;

        public ChartControl()
        {
            Diagram = new XYDiagram2D();
        }

        public object DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= OnCollectionChanged;
                dataSource = value;
                if (dataSource is INotifyCollectionChanged newSource) newSource.CollectionChanged += OnCollectionChanged;
                diagram?.InvalidateVisual();
            }
        }

        public XYDiagram2D Diagram
        {
            get => diagram;
            set
            {
                if (diagram != null)
                {
                    diagram.Chart = null;
                    RemoveVisualChild(diagram);
                    RemoveLogicalChild(diagram);
                }
                diagram = value;
                if (diagram != null)
                {
                    diagram.Chart = this;
                    AddVisualChild(diagram);
                    AddLogicalChild(diagram);
                }
                InvalidateMeasure();
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess()) diagram?.InvalidateVisual();
            else Dispatcher.BeginInvoke(new Action(() => diagram?.InvalidateVisual()));
        }

        protected override int VisualChildrenCount => diagram == null ? 0 : 1;
        protected override Visual GetVisualChild(int index) => diagram;
        protected override IEnumerator LogicalChildren => (diagram == null ? new object[0] : new object[] { diagram }).GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            diagram?.Measure(constraint);
            return diagram?.DesiredSize ?? new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            diagram?.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    /// <summary>
    /// Draws the chart's items as one polyline scaled to fit. An item's x is its first public
    /// property holding a DateTime or a number, its y the next numeric property after that
    /// (for an item with Name, Time and Para: Time and Para).
    /// </summary>
    public class XYDiagram2D : FrameworkElement
    {
        static readonly Pen Frame = Freeze(new Pen(Brushes.Gray, 1));
        static readonly Pen Line = Freeze(new Pen(Brushes.SteelBlue, 1.5));

        internal ChartControl Chart { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            var area = new Rect(RenderSize);
            dc.DrawRectangle(Brushes.White, Frame, area);
            if (!(Chart?.DataSource is IEnumerable source)) return;
            List<object> items;
            try
            {
                items = source.Cast<object>().Where(i => i != null).ToList();
            }
            catch (InvalidOperationException)
            {
                // Changed while being read from another thread: try again once it settles.
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
                return;
            }
            if (items.Count < 2) return;

            var properties = items[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Unlike DevExpress, where each series takes its argument and value from the data
            // members named on it, this stub picks x and y from the item type's property order.
            int xIndex = Array.FindIndex(properties, p => p.PropertyType == typeof(DateTime) || IsNumber(p.PropertyType));
            int yIndex = xIndex < 0 ? -1 : Array.FindIndex(properties, xIndex + 1, p => IsNumber(p.PropertyType));
            if (yIndex < 0) return;
            var points = items.Select(i => new Point(ToDouble(properties[xIndex].GetValue(i)), ToDouble(properties[yIndex].GetValue(i)))).ToList();

            double x0 = points.Min(p => p.X), x1 = points.Max(p => p.X), y0 = points.Min(p => p.Y), y1 = points.Max(p => p.Y);
            double w = x1 > x0 ? x1 - x0 : 1, h = y1 > y0 ? y1 - y0 : 1;
            var screen = points.Select(p => new Point((p.X - x0) / w * area.Width, area.Height - (p.Y - y0) / h * area.Height)).ToList();
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(screen[0], false, false);
                ctx.PolyLineTo(screen.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            dc.PushClip(new RectangleGeometry(area));
            dc.DrawGeometry(null, Line, geometry);
            dc.Pop();
        }

        static bool IsNumber(Type type) =>
            !type.IsEnum && Type.GetTypeCode(type) >= TypeCode.SByte && Type.GetTypeCode(type) <= TypeCode.Decimal;

        static double ToDouble(object value) =>
            value is DateTime time ? time.Ticks : Convert.ToDouble(value);

        static Pen Freeze(Pen pen)
        {
            pen.Freeze();
            return pen;
        }
    }
}
