// Stand-in for DynamicDataDisplay (Microsoft Research): a plain renderer with only the members SolteZo calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>Marker child of ChartPlotter; callers remove it to turn mouse navigation off.</summary>
    public sealed class MouseNavigation
    {
        internal MouseNavigation() { }
    }

    /// <summary>Marker child of ChartPlotter; callers remove it to turn the context menu off.</summary>
    public sealed class DefaultContextMenu
    {
        internal DefaultContextMenu() { }
    }

    /// <summary>Title shown rotated left of the vertical axis.</summary>
    public class VerticalAxisTitle : ContentControl
    {
        public VerticalAxisTitle()
        {
            LayoutTransform = new RotateTransform(-90);
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(2);
        }
    }

    /// <summary>
    /// Grid lines behind the graphs at the axes' ticks. DrawHorizontalMinorTicks adds lines at
    /// the horizontal axis' minor ticks (fifths of a step), DrawVerticalMinorTicks likewise.
    /// </summary>
    public sealed class AxisGrid : FrameworkElement
    {
        static readonly Pen Major = LineGraph.Freeze(new Pen(Brushes.LightGray, 1));
        static readonly Pen Minor = LineGraph.Freeze(new Pen(new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0)), 1));
        readonly ChartPlotter plotter;
        bool horizontalMinor = true, verticalMinor = true;

        internal AxisGrid(ChartPlotter plotter)
        {
            this.plotter = plotter;
            IsHitTestVisible = false;
        }

        public bool DrawHorizontalMinorTicks
        {
            get => horizontalMinor;
            set { horizontalMinor = value; InvalidateVisual(); }
        }

        public bool DrawVerticalMinorTicks
        {
            get => verticalMinor;
            set { verticalMinor = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var r = plotter.Visible;
            var t = plotter.Transform;
            double xStep = NumericAxis.Step(r.Width, ActualWidth), yStep = NumericAxis.Step(r.Height, ActualHeight);
            if (horizontalMinor) Lines(dc, Minor, NumericAxis.Ticks(r.XMin, r.XMax, xStep / 5), x => t.DataToScreen(new Point(x, r.YMin)).X, true);
            if (verticalMinor) Lines(dc, Minor, NumericAxis.Ticks(r.YMin, r.YMax, yStep / 5), y => t.DataToScreen(new Point(r.XMin, y)).Y, false);
            Lines(dc, Major, NumericAxis.Ticks(r.XMin, r.XMax, xStep), x => t.DataToScreen(new Point(x, r.YMin)).X, true);
            Lines(dc, Major, NumericAxis.Ticks(r.YMin, r.YMax, yStep), y => t.DataToScreen(new Point(r.XMin, y)).Y, false);
        }

        void Lines(DrawingContext dc, Pen pen, IEnumerable<double> ticks, Func<double, double> toScreen, bool vertical)
        {
            foreach (var tick in ticks)
            {
                double s = toScreen(tick);
                if (vertical) dc.DrawLine(pen, new Point(s, 0), new Point(s, ActualHeight));
                else dc.DrawLine(pen, new Point(0, s), new Point(ActualWidth, s));
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    /// <summary>An axis with whole-number ticks about every 50 pixels, following the plotter's Visible rect.</summary>
    public abstract class NumericAxis : FrameworkElement
    {
        protected static readonly Pen TickPen = LineGraph.Freeze(new Pen(Brushes.Black, 1));
        ChartPlotter plotter;

        internal NumericAxis() { }

        internal ChartPlotter Plotter
        {
            get => plotter;
            set { plotter = value; InvalidateVisual(); }
        }

        internal static double Step(double range, double pixels)
        {
            double raw = range / Math.Max(1, pixels / 50);
            if (!(raw > 0) || double.IsInfinity(raw)) return 0;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / magnitude;
            return Math.Max(1, (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * magnitude);
        }

        internal static IEnumerable<double> Ticks(double min, double max, double step)
        {
            if (!(step > 0) || double.IsInfinity(max - min)) yield break;
            double first = Math.Ceiling(min / step) * step;
            for (int i = 0; i < 1000 && first + i * step <= max; i++) yield return first + i * step;
        }

        protected FormattedText Label(double value) => new FormattedText(
            Math.Round(value).ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Black,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    public class HorizontalIntegerAxis : NumericAxis
    {
        protected override Size MeasureOverride(Size availableSize) => new Size(0, 22);

        protected override void OnRender(DrawingContext dc)
        {
            if (Plotter == null) return;
            var r = Plotter.Visible;
            var t = Plotter.Transform;
            foreach (var x in Ticks(r.XMin, r.XMax, Step(r.Width, ActualWidth)))
            {
                double s = t.DataToScreen(new Point(x, r.YMin)).X;
                var text = Label(x);
                dc.DrawLine(TickPen, new Point(s, 0), new Point(s, 4));
                dc.DrawText(text, new Point(s - text.Width / 2, 5));
            }
        }
    }

    public class VerticalIntegerAxis : NumericAxis
    {
        protected override Size MeasureOverride(Size availableSize) => new Size(44, 0);

        protected override void OnRender(DrawingContext dc)
        {
            if (Plotter == null) return;
            var r = Plotter.Visible;
            var t = Plotter.Transform;
            foreach (var y in Ticks(r.YMin, r.YMax, Step(r.Height, ActualHeight)))
            {
                double s = t.DataToScreen(new Point(r.XMin, y)).Y;
                var text = Label(y);
                dc.DrawLine(TickPen, new Point(40, s), new Point(44, s));
                dc.DrawText(text, new Point(38 - text.Width, s - text.Height / 2));
            }
        }
    }
}
