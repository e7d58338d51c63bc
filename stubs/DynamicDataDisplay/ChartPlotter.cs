// Stand-in for DynamicDataDisplay (Microsoft Research): a plain renderer with only the members SolteZo calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts.Axes")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>A rectangle in data coordinates; (XMin, YMin) is its lower left corner.</summary>
    public struct DataRect
    {
        public DataRect(double x, double y, double width, double height)
        {
            XMin = x; YMin = y; Width = width; Height = height;
        }

        public double XMin { get; }
        public double YMin { get; }
        public double Width { get; }
        public double Height { get; }
        public double XMax => XMin + Width;
        public double YMax => YMin + Height;
    }

    /// <summary>Linear map between the visible data rect and the plot area (screen y grows downwards).</summary>
    public sealed class CoordinateTransform
    {
        readonly DataRect data;
        readonly double width, height;

        internal CoordinateTransform(DataRect data, Size screen)
        {
            this.data = data;
            width = screen.Width > 0 ? screen.Width : 1;
            height = screen.Height > 0 ? screen.Height : 1;
        }

        public Point ScreenToData(Point p) =>
            new Point(data.XMin + p.X / width * data.Width, data.YMax - p.Y / height * data.Height);

        internal Point DataToScreen(Point p) =>
            new Point((p.X - data.XMin) / data.Width * width, (data.YMax - p.Y) / data.Height * height);
    }

    /// <summary>The plotter's viewport; only fitting is offered.</summary>
    public sealed class Viewport2D
    {
        readonly ChartPlotter plotter;
        internal Viewport2D(ChartPlotter plotter) { this.plotter = plotter; }
        public void FitToView() => plotter.FitToView();
    }

    /// <summary>
    /// Plot area with a vertical title on the left; the axes are kept but not drawn.
    /// Graphs in Children fill the plot area, so positions taken relative to a graph are plot
    /// area positions, which Transform maps to data. MouseNavigation and DefaultContextMenu are
    /// plain markers in Children that callers remove; this stand-in neither pans nor zooms.
    /// </summary>
    [ContentProperty("Children")]
    public class ChartPlotter : Control
    {
        readonly Grid root = new Grid { Background = Brushes.White };
        readonly Grid dataArea = new Grid { ClipToBounds = true };
        readonly Border titleHost = new Border();
        DataRect visible = new DataRect(0, 0, 1, 1);

        public ChartPlotter()
        {
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            Place(titleHost, 0);
            Place(dataArea, 1);
            AddVisualChild(root);
            AddLogicalChild(root);

            // DrawHorizontalMinorTicks and DrawVerticalMinorTicks are stored and read by nothing
            // in this stub, whereas DynamicDataDisplay draws its axis grid behind the graphs.
            AxisGrid = new AxisGrid();
            Viewport = new Viewport2D(this);
            MouseNavigation = new MouseNavigation();
            DefaultContextMenu = new DefaultContextMenu();
            Children.CollectionChanged += OnChildrenChanged;
            // In DynamicDataDisplay these two children pan on drag, zoom on the wheel and open a
            // right-click menu. Here they sit in Children with no effect, so removing them changes
            // nothing on screen.
            Children.Add(MouseNavigation);
            Children.Add(DefaultContextMenu);
        }

        public ObservableCollection<object> Children { get; } = new ObservableCollection<object>();
        public MouseNavigation MouseNavigation { get; }
        public DefaultContextMenu DefaultContextMenu { get; }
        public AxisGrid AxisGrid { get; }
        public Viewport2D Viewport { get; }
        public CoordinateTransform Transform => new CoordinateTransform(visible, dataArea.RenderSize);

        public DataRect Visible
        {
            get => visible;
            set
            {
                visible = value;
                foreach (UIElement child in dataArea.Children) child.InvalidateVisual();
            }
        }

        public NumericAxis HorizontalAxis { get; set; }

        public NumericAxis VerticalAxis { get; set; }

        /// <summary>Sets Visible to the bounds of all graphs' points; does nothing without points.</summary>
        public void FitToView()
        {
            var points = dataArea.Children.OfType<PointsGraphBase>().Where(g => g.DataSource != null)
                .SelectMany(g => g.DataSource.GetPoints()).ToList();
            if (points.Count == 0) return;
            double x0 = points.Min(p => p.X), y0 = points.Min(p => p.Y);
            double w = points.Max(p => p.X) - x0, h = points.Max(p => p.Y) - y0;
            Visible = new DataRect(w > 0 ? x0 : x0 - 0.5, h > 0 ? y0 : y0 - 0.5, w > 0 ? w : 1, h > 0 ? h : 1);
        }

        void Place(UIElement element, int column)
        {
            Grid.SetColumn(element, column);
            root.Children.Add(element);
        }

        void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in e.OldItems ?? new object[0])
            {
                if (item is PointsGraphBase graph) graph.Plotter = null;
                if (item is VerticalAxisTitle) titleHost.Child = null;
                else if (item is UIElement element) dataArea.Children.Remove(element);
            }
            foreach (var item in e.NewItems ?? new object[0])
            {
                if (item is PointsGraphBase graph) graph.Plotter = this;
                if (item is VerticalAxisTitle title) titleHost.Child = title;
                else if (item is UIElement element) dataArea.Children.Add(element);
            }
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => root;
        protected override IEnumerator LogicalChildren => new object[] { root }.GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
