// Stand-in for DynamicDataDisplay (Microsoft Research): a plain renderer with only the members SolteZo calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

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

    /// <summary>Title shown rotated left of the plot area.</summary>
    public class VerticalAxisTitle : ContentControl
    {
        public VerticalAxisTitle()
        {
            LayoutTransform = new RotateTransform(-90);
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(2);
        }
    }

    /// <summary>The plotter's grid settings; this stand-in draws no grid.</summary>
    public sealed class AxisGrid
    {
        internal AxisGrid() { }

        public bool DrawHorizontalMinorTicks { get; set; }

        public bool DrawVerticalMinorTicks { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    /// <summary>An axis of the plotter; this stand-in draws no ticks.</summary>
    public abstract class NumericAxis : FrameworkElement
    {
        internal NumericAxis() { }
    }

    public class HorizontalIntegerAxis : NumericAxis
    {
    }

    public class VerticalIntegerAxis : NumericAxis
    {
    }
}
