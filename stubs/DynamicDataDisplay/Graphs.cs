// Stand-in for DynamicDataDisplay (Microsoft Research): a plain renderer with only the members SolteZo calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A graph filling the plotter's plot area. It redraws when DataSource is set, when the
    /// source raises DataChanged and when the plotter's Visible rect changes. Only the drawn
    /// shapes take mouse input.
    /// </summary>
    public abstract class PointsGraphBase : FrameworkElement
    {
        IPointDataSource dataSource;
        ChartPlotter plotter;

        internal PointsGraphBase() { }

        public IPointDataSource DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource != null) dataSource.DataChanged -= OnDataChanged;
                dataSource = value;
                if (dataSource != null) dataSource.DataChanged += OnDataChanged;
                InvalidateVisual();
            }
        }

        internal ChartPlotter Plotter
        {
            get => plotter;
            set { plotter = value; InvalidateVisual(); }
        }

        void OnDataChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) InvalidateVisual();
            else Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (plotter == null || dataSource == null) return;
            var transform = plotter.Transform;
            Render(dc, dataSource.GetPoints().Select(transform.DataToScreen).ToList());
        }

        internal abstract void Render(DrawingContext dc, IList<Point> screenPoints);
    }

    /// <summary>Draws the points joined by a polyline.</summary>
    public class LineGraph : PointsGraphBase
    {
        static readonly Pen Stroke = Freeze(new Pen(Brushes.Blue, 2));

        internal override void Render(DrawingContext dc, IList<Point> points)
        {
            if (points.Count < 2) return;
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(points[0], false, false);
                ctx.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            dc.DrawGeometry(null, Stroke, geometry);
        }

        internal static Pen Freeze(Pen pen)
        {
            pen.Freeze();
            return pen;
        }
    }

    /// <summary>
    /// Draws a dot per point, filled with the brush the source maps to ShapePointMarker.FillProperty
    /// (that property's default when unmapped).
    /// </summary>
    public class MarkerPointsGraph : PointsGraphBase
    {
        static readonly Pen Outline = LineGraph.Freeze(new Pen(Brushes.Black, 1));

        internal override void Render(DrawingContext dc, IList<Point> points)
        {
            var fills = DataSource.GetValues(ShapePointMarker.FillProperty);
            var fallback = (Brush)ShapePointMarker.FillProperty.DefaultMetadata.DefaultValue;
            for (int i = 0; i < points.Count; i++)
            {
                var fill = (fills != null && i < fills.Count ? fills[i] as Brush : null) ?? fallback;
                dc.DrawEllipse(fill, Outline, points[i], 4, 4);
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    /// <summary>Only FillProperty, which a data source can map per point for MarkerPointsGraph.</summary>
    public class ShapePointMarker : DependencyObject
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(ShapePointMarker), new PropertyMetadata(Brushes.Red));
    }
}
