/*
 * A chart window for editing a list of points held by a SegmentControlViewModel, drawn as a line
 * plus draggable markers. The constructor strips the chart's own mouse navigation and context menu
 * so that mouse input drives point editing instead. Left-down on a marker picks a point and
 * captures the mouse, mouse-move drags and clamps it, and mouse-up ends the drag; right-click adds
 * a point. String messages from the view model's AsyncEvent queue a redraw or a clear on the
 * dispatcher. The drag state (IsBeginToMove, MovePointIndex) and the one-shot IsFitGraph flag are
 * shared across these handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using SolteZo.ViewModel;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace SolteZo.View
{
    /// <summary>
    /// SegmentControlReferenceWindow.xaml 的交互逻辑
    /// </summary>
    partial class SegmentControlReferenceWindow : Window
    {
        /// <summary>
        /// Same object as DataContext; every handler reads and edits the point list through it.
        /// </summary>
        SegmentControlViewModel Vm;
        public SegmentControlReferenceWindow(SegmentControlViewModel vm)
        {
            InitializeComponent();
            DataContext = Vm = vm;
            // The handler is attached only while AsyncEvent has no subscriber, so this path never
            // adds a second handler to the same view model.
            if (vm.AsyncEvent == null)
            {
                vm.AsyncEvent += VM_AsyncEvent;

            }
            // Without these removals, the chart's built-in mouse panning and zooming and its
            // right-click menu would compete with the marker drag and right-click-to-add handlers.
            plotter.Children.Remove(plotter.MouseNavigation);
            plotter.Children.Remove(plotter.DefaultContextMenu);
            plotter.AxisGrid.DrawHorizontalMinorTicks = false;
            plotter.AxisGrid.DrawVerticalMinorTicks = false;
            // Stays hidden until the pointer enters a marker.
            TipsPos.Visibility = Visibility.Hidden;
        }
         void RunCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.RunCurve(true);
        }
        void PreviewCurve_Click(object sender, RoutedEventArgs e)
        {            
            Vm.PreviewCurve();
        }

        private void DownloadCurve_Click(object sender, RoutedEventArgs e)
        {
            // Download and DownloadAll differ only in the flag passed to SendWritePrepareCommand.
            Vm.SendWritePrepareCommand(true);
        }

        private void ReadCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.SendReadPrepareCommand(true);
        }

        private void DownloadAllCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.SendWritePrepareCommand(false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Vm.CloseWindow();
        }

        /// <summary>
        /// Work is queued on this window's Dispatcher at Background priority, so the chart is
        /// touched on the UI thread. Strings other than "DrawImage" and "Clear" are ignored.
        /// </summary>
        void VM_AsyncEvent(string obj)
        {
            if (obj.Equals("DrawImage"))
            {
                // Set before queuing, so the queued DrawLines fits the view once and then clears
                // the flag.
                IsFitGraph = true;
                this.Dispatcher.BeginInvoke(new Action(DrawLines), DispatcherPriority.Background);
                return;
            }
            else if (obj.Equals("Clear"))
            {
                this.Dispatcher.BeginInvoke(new Action(ClearLines), DispatcherPriority.Background);
                return;
            }
           
        }
        /// <summary>
        /// Both graphs get one shared empty source. In curve mode the visible area is fixed: x 0 to
        /// 1000 for the ms unit and 0 to 30 otherwise, with y 0 to 1200 in both cases. Other wave
        /// types fit to view.
        /// </summary>
        public void ClearLines()
        {
            ObservableDataSource<Point> ds = new ObservableDataSource<Point>();
            this.MarkerGraph.DataSource = ds;
            this.lineGraph.DataSource = ds;
            if (Vm.SelectWaveType == (int)WaveSelect.Curve)
            {
                if (Vm.SelectXUnit == (int)XTimeType.MsUnit)
                    plotter.Visible = new DataRect(0, 0, 1000, 1200);
                else
                    plotter.Visible = new DataRect(0, 0, 30, 1200);
            }
            else
            {
                plotter.FitToView();
            }
        }
        /// <summary>
        /// One-shot request to fit the viewport on the next DrawLines; drag redraws leave it false
        /// and keep the user's zoom.
        /// </summary>
        private bool IsFitGraph = false;
        public void DrawLines()
        {
            // A fresh source is built from the view model on every call and shared by markers and
            // line, so both always show the same points.
            this.MarkerGraph.DataSource = this.lineGraph.DataSource = Vm.CreateLineDataSource();
            if (IsFitGraph)
            {                 
                this.plotter.Viewport.FitToView();
                IsFitGraph = false;
            }
            
        }
        private void SaveCurve_Click(object sender, RoutedEventArgs e)
        {
            // int.Parse throws if CurveIndexDisplay does not hold an integer.
            Vm.SaveCurve(int.Parse(Vm.CurveIndexDisplay));
        }

        /// <summary>
        /// Drag state: set on marker left-down, cleared on mouse-up or when a drag crosses a
        /// neighbour.
        /// </summary>
        private bool IsBeginToMove = false;
        private int MovePointIndex = 0;
        private void MarkerGraph_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double x = plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
            double y = plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;
            // This index is used by every following mouse move until the drag ends.
            MovePointIndex = Vm.ReturnPointIndex(x, y);
            IsBeginToMove = true;
            // The chart holds the mouse until mouse-up, so a release outside it still ends the
            // drag.
            plotter.CaptureMouse();
            e.Handled = true;
        }

        private void plotter_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsBeginToMove)
            {
                // Data coordinates are truncated toward zero, e.g. 12.9 becomes 12.
                int x = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
                int y = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;
                if (Vm.SelectWaveType == (int)WaveSelect.Curve && Vm.PointList.Count != 0)
                {
                    // X must stay strictly between the neighbours' PointNum values so the list
                    // stays ordered by X. A lone point has no neighbour and moves freely.
                    if ((MovePointIndex == 0 && (Vm.PointList.Count == 1 || x < Vm.PointList[MovePointIndex + 1].PointNum)) ||
                        ((MovePointIndex == Vm.PointList.Count - 1) && (x > Vm.PointList[MovePointIndex - 1].PointNum)) ||
                        ((MovePointIndex > 0 && MovePointIndex < Vm.PointList.Count - 1) && ((x > Vm.PointList[MovePointIndex - 1].PointNum) && (x < Vm.PointList[MovePointIndex + 1].PointNum))))
                    {
                        // Once ordering is satisfied, X is clamped by unit: 0–60, 0–60000 or
                        // 0–60000000. For example, in the ms unit x = -5 stores 0. An unmatched
                        // unit leaves PointNum unchanged.
                        if (Vm.SelectXUnit == (int)XTimeType.UsUnit)
                        {
                            if (x < 0)
                                Vm.PointList[MovePointIndex].PointNum = 0;
                            else if (x > 60)
                                Vm.PointList[MovePointIndex].PointNum = 60;
                            else
                                Vm.PointList[MovePointIndex].PointNum = x;
                        }
                        else if (Vm.SelectXUnit == (int)XTimeType.MsUnit)
                        {
                            if (x < 0)
                                Vm.PointList[MovePointIndex].PointNum = 0;
                            else if (x > 60000)
                                Vm.PointList[MovePointIndex].PointNum = 60000;
                            else
                                Vm.PointList[MovePointIndex].PointNum = x;
                        }
                        else if (Vm.SelectXUnit == (int)XTimeType.SUnit)
                        {
                            if (x < 0)
                                Vm.PointList[MovePointIndex].PointNum = 0;
                            else if (x > 60000000)
                                Vm.PointList[MovePointIndex].PointNum = 60000000;
                            else
                                Vm.PointList[MovePointIndex].PointNum = x;
                        }
                    }
                    else
                    {
                        // Crossing a neighbour deletes the dragged point and ends the drag. For
                        // example, with points at 10, 20 and 30, dragging the middle one to 35
                        // fails 35 < 30, so it is removed.
                        Vm.PointList.RemoveAt(MovePointIndex);
                        IsBeginToMove = false;
                        DrawLines();
                        return;
                    }
                    // In curve mode DacPercent is limited to 0..DefaultValue.
                    if (y < 0)
                        y = 0;
                    else if (y > SegmentControlViewModel.DefaultValue)
                        y = SegmentControlViewModel.DefaultValue;
                    Vm.PointList[MovePointIndex].DacPercent = y;
                }
                else
                {
                    // In other wave types only DacPercent moves, with a ceiling of DefaultValue ×
                    // 1.2 truncated; a DefaultValue of 1000 would give 1200.
                    if (y < 0)
                        y = 0;
                    else if (y > (int)(SegmentControlViewModel.DefaultValue * 1.2))
                        y = (int)(SegmentControlViewModel.DefaultValue * 1.2);
                    Vm.PointList[MovePointIndex].DacPercent = y;
                }
                DrawLines();
                // Margins are computed from the cursor position within plotter, offset by 50 and
                // 100, so the tip tracks the pointer during the drag.
                TipsPos.Margin = new Thickness(0, 0, plotter.ActualWidth - e.GetPosition(plotter).X - 50, plotter.ActualHeight - e.GetPosition(plotter).Y - 100);
                TipsPos.Text = Vm.PointDes(MovePointIndex);
            }
        }

        /// <summary>
        /// Ends any drag and releases the capture taken on marker left-down, wherever the button is
        /// released.
        /// </summary>
        private void plotter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TipsPos.Visibility = Visibility.Hidden;
            IsBeginToMove = false;
            plotter.ReleaseMouseCapture();
        }

        private void MarkerGraph_MouseEnter(object sender, MouseEventArgs e)
        {
            TipsPos.Margin = new Thickness(0, 0, plotter.ActualWidth - e.GetPosition(plotter).X - 50, plotter.ActualHeight - e.GetPosition(plotter).Y - 100);
            // Shows the description of the point index ReturnPointIndex gives for the entry
            // position.
            TipsPos.Text = Vm.PointDes(Vm.ReturnPointIndex(plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X, plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y));
            TipsPos.Visibility = Visibility.Visible;
        }

        private void MarkerGraph_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a drag the tip stays visible even after the pointer leaves the marker.
            if (!IsBeginToMove)
                TipsPos.Visibility = Visibility.Hidden;
        }

        private void MarkerGraph_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Points can be added only in curve mode.
            if (Vm.SelectWaveType != (int)WaveSelect.Curve)
                return;
            int x = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
            int y = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;
            // X uses the same per-unit limits as dragging.
            if (Vm.SelectXUnit == (int)XTimeType.UsUnit)
            {
                if (x < 0)
                    x = 0;
                else if (x > 60)
                    x = 60;
            }
            else if (Vm.SelectXUnit == (int)XTimeType.MsUnit)
            {
                if (x < 0)
                    x = 0;
                else if (x > 60000)
                    x = 60000;
            }
            else if (Vm.SelectXUnit == (int)XTimeType.SUnit)
            {
                if (x < 0)
                    x = 0;
                else if (x > 60000000)
                    x = 60000000;
            }
            // Unlike dragging, Y is capped at the literal 4095 rather than at DefaultValue.
            if (y < 0)
                y = 0;
            else if (y > 4095)
                y = 4095;
            Vm.AddPointIndex_Actual(x, y);
            DrawLines();
            // Marks the event handled so it does not propagate further.
            e.Handled = true;
        }

        private void FitScreen_Click(object sender, RoutedEventArgs e)
        {
            plotter.FitToView();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // The redraw makes the chart reflect the restored list.
            Vm.Restore();
            DrawLines();
        }

        private void Points_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and that value is passed on
            // unchanged.
            Vm.SelectPointIndex = (sender as ListView).SelectedIndex;
            DrawLines();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // After the list is emptied, ClearLines resets both graphs and the visible area.
            Vm.PointList.Clear();
            ClearLines();
        }
    }
}
