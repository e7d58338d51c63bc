/*
 * Shows a caller-supplied data source as a static chart. The title and a bracketed unit label come
 * from the caller, mouse navigation and the default context menu are removed, and the view is
 * fitted to the data once at construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolteZo.View
{
    /// <summary>
    /// SynShowCurveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SynShowCurveWindow : Window
    {
        public SynShowCurveWindow(Microsoft.Research.DynamicDataDisplay.DataSources.IPointDataSource source, string title, string unit)
        {
            InitializeComponent();
            this.Title = title;
            UnitText.Text = "(" + unit + ")";

            plotter.Children.Remove(plotter.MouseNavigation);
            plotter.Children.Remove(plotter.DefaultContextMenu);
            plotter.AxisGrid.DrawHorizontalMinorTicks = false;
            plotter.AxisGrid.DrawVerticalMinorTicks = false;
            lineGraph.DataSource = source;
            plotter.FitToView();
        }
    }
}
