/*
 * Hosts the interactive editor for a segment curve. Clicks and drags on the chart edit the view
 * model's PointList directly, and every redraw hands the view model's line data source to both the
 * line and marker graphs. The view model asks for a redraw or a reset by raising AsyncEvent with
 * "DrawImage" or "Clear", and that work is queued onto the UI dispatcher. A drag runs in three
 * steps: left-button-down picks a point and captures the mouse, mouse-move clamps, writes and
 * redraws, and mouse-up releases the capture. IsBeginToMove and MovePointIndex carry the drag
 * state between those handlers.
 */
using SolteZo.Language;
using SolteZo.ViewModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteZo.View
{
    /// <summary>
    /// SegmentControlWindow.xaml 的交互逻辑
    /// </summary>
    internal partial class SegmentControlWindow : Window
    {
        SegmentControlViewModel Vm;
        /// <summary>
        /// True from a left-button press on a marker until mouse-up or until the dragged point is
        /// removed; mouse-move edits nothing while it is false.
        /// </summary>
        private bool IsBeginToMove;
        /// <summary>
        /// Set only by a "DrawImage" event and cleared by the next DrawLines, so only redraws the
        /// view model asks for refit the viewport, and redraws during a drag keep the current zoom.
        /// </summary>
        private bool IsFitGraph;
        /// <summary>
        /// PointList index chosen at press time by ReturnPointIndex and reused for every move event
        /// of the same drag.
        /// </summary>
        private int MovePointIndex;
        public SegmentControlWindow(SegmentControlViewModel vm)
        {
            InitializeComponent();
            this.DataContext = Vm = vm;

            // The handler is attached only when AsyncEvent has no subscriber yet; otherwise this
            // window receives no redraw or clear events from the view model.
            if (vm.AsyncEvent == null)
            {
                vm.AsyncEvent += VM_AsyncEvent;
            }
            // The IsMouseEnable app setting must exist and read true or false, since bool.Parse
            // throws otherwise; false removes panning and zooming the chart by mouse.
            if (bool.Parse(ConfigurationManager.AppSettings["IsMouseEnable"]) == false)
                plotter.Children.Remove(plotter.MouseNavigation);
            
            plotter.Children.Remove(plotter.DefaultContextMenu);
            plotter.AxisGrid.DrawHorizontalMinorTicks = false;
            plotter.AxisGrid.DrawVerticalMinorTicks = false;
            TipsPos.Visibility = System.Windows.Visibility.Hidden;
        }

        private void RunCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.RunCurve(false);
        }

        private void PreviewCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.PreviewCurve();
        }

        private void DownloadCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.SendWritePrepareCommand();
        }

        private void ReadCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.SendReadPrepareCommand();
        }

        private void DownloadAllCurve_Click(object sender, RoutedEventArgs e)
        {
            Vm.SendWritePrepareCommand(false);
        }

        /// <summary>
        /// 窗口关闭的时候，以下代码能禁止关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while the view model reports it cannot process; otherwise the
            // view model is told to close before the window goes.
            if (!Vm.IsProcessAble)
            {
                e.Cancel = true;
            }
            else
            {
                Vm.CloseWindow();
            }
        }

        private void VM_AsyncEvent(string obj)
        {
            // Drawing is queued through the dispatcher at Background priority so the graphs are
            // touched only on the UI thread; strings other than these two are ignored.
            if (obj.Equals("DrawImage"))
            {
                IsFitGraph = true;
                Dispatcher.BeginInvoke(new Action(DrawLines), System.Windows.Threading.DispatcherPriority.Background);
            }
            else if (obj.Equals("Clear"))
            {
                Dispatcher.BeginInvoke(new Action(ClearLines), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        public void ClearLines()
        {
            // Both graphs get one shared empty source, so the line and its markers vanish
            // together.
            MarkerGraph.DataSource = lineGraph.DataSource =
                      new Microsoft.Research.DynamicDataDisplay.DataSources.ObservableDataSource<System.Windows.Point>();

            // For wave type Curve the view is set to a fixed range instead of fitted: X runs 0 to
            // 60 when SelectXUnit is 0 and 0 to 1000 otherwise, and Y runs 0 to 1200 in both
            // cases.
            if (Vm.SelectWaveType == (int)WaveSelect.Curve)//动态
            {
                if (Vm.SelectXUnit == 0)
                {
                    plotter.Visible = new Microsoft.Research.DynamicDataDisplay.DataRect(0, 0, 60, 1200);
                }
                else
                {
                    plotter.Visible = new Microsoft.Research.DynamicDataDisplay.DataRect(0, 0, 1000, 1200);
                }
            }
            else
            {
                plotter.FitToView();
            }
        }
        public void DrawLines()
        {
            // The marker graph and the line graph share one source object, so the markers sit on
            // the line's points.
            MarkerGraph.DataSource = lineGraph.DataSource = Vm.CreateLineDataSource();

            if (IsFitGraph)
            {
                plotter.Viewport.FitToView();
                IsFitGraph = false;
            }
        }

        private void SaveCurve_Click(object sender, RoutedEventArgs e)
        {
            // CurveIndexDisplay must hold an integer string, since int.Parse throws on anything
            // else.
            Vm.SaveCurve(int.Parse(Vm.CurveIndexDisplay));
        }

        private void MarkerGraph_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click is converted from screen pixels into chart data coordinates, and the view
            // model maps those to a PointList index.
            double X = plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
            double Y = plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;
            MovePointIndex = Vm.ReturnPointIndex(X, Y);
            IsBeginToMove = true;
            // The chart holds the mouse until mouse-up, so a release outside it still ends the
            // drag.
            plotter.CaptureMouse();
            // Marking the event handled keeps the press from reaching other handlers further along
            // the route.
            e.Handled = true;
        }

        private void plotter_MouseMove(object sender, MouseEventArgs e)
        {
            int X, Y;
            if (IsBeginToMove)
            {
                // The int cast truncates toward zero, so 12.9 becomes 12 and -0.5 becomes 0.
                X = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
                Y = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;
                if (Vm.SelectWaveType == (int)WaveSelect.Curve)//动态
                {
                    if (Vm.PointList.Count != 0)
                    {
                        // For wave type 0 a dragged point must stay strictly between its
                        // neighbours' PointNum. Dragging it onto or past a neighbour removes the
                        // point. A lone point has no neighbour and moves freely.
                        if ((MovePointIndex == 0 && (Vm.PointList.Count == 1 || X < Vm.PointList[MovePointIndex + 1].PointNum)) //等于第一个的时候
                            || (MovePointIndex == Vm.PointList.Count - 1 && X > Vm.PointList[MovePointIndex - 1].PointNum)   //等于最后一个的时候
                            || (MovePointIndex > 0 && MovePointIndex < Vm.PointList.Count - 1 && X > Vm.PointList[MovePointIndex - 1].PointNum && X < Vm.PointList[MovePointIndex + 1].PointNum))//中间的时候
                        {
                            // Example: with neighbours at PointNum 10 and 30, X from 11 to 29
                            // moves the point and X of 30 removes it. Clamping runs after that
                            // test: 0 to 60 for unit 0, 0 to 60000 for unit 1 and 0 to 60000000
                            // for unit 2, and any other unit leaves PointNum unchanged.
                            if (Vm.SelectXUnit == 0)
                            {
                                if (X < 0) X = 0;
                                else if (X > 60) X = 60;
                                Vm.PointList[MovePointIndex].PointNum = X;
                            }
                            else if (Vm.SelectXUnit == 1)
                            {
                                if (X < 0) X = 0;
                                else if (X > 60000) X = 60000;
                                Vm.PointList[MovePointIndex].PointNum = X;
                            }
                            else if (Vm.SelectXUnit == 2)
                            {
                                if (X < 0) X = 0;
                                else if (X > 60000000) X = 60000000;
                                Vm.PointList[MovePointIndex].PointNum = X;
                            }
                        }
                        else//删除点
                        {
                            // After removal MovePointIndex no longer names the dragged point, so
                            // the drag ends and the method returns before the Y update and the tip
                            // refresh.
                            Vm.PointList.RemoveAt(MovePointIndex);
                            Vm.RearrangingPointList();
                            IsBeginToMove = false;
                            DrawLines();
                            return;
                        }
                        // A Y outside 0 to DefaultValue is clamped only in the local variable and
                        // not written, so DacPercent keeps its last in-range value while the
                        // cursor is beyond the limit.
                        if (Y < 0) Y = 0;
                        else if (Y > SegmentControlViewModel.DefaultValue) Y = SegmentControlViewModel.DefaultValue;
                        else
                        {
                            Vm.PointList[MovePointIndex].DacPercent = Y;
                        }
                    }
                    else
                    {
                        if (Y < 0) Y = 0;
                        else if (Y > (int)(SegmentControlViewModel.DefaultValue * 1.2)) Y = (int)(SegmentControlViewModel.DefaultValue * 1.2);
                        else
                        {
                            Vm.PointList[MovePointIndex].DacPercent = Y;
                        }
                    }
                }
                else
                {
                    // Other wave types allow Y up to 1.2 times DefaultValue, truncated to int, and
                    // they also write DacPercent only when Y is within range.
                    if (Y < 0) Y = 0;
                    else if (Y > (int)(SegmentControlViewModel.DefaultValue * 1.2)) Y = (int)(SegmentControlViewModel.DefaultValue * 1.2);
                    else
                    {
                        Vm.PointList[MovePointIndex].DacPercent = Y;
                    }
                }
                DrawLines();
                // The tip is placed through its right and bottom margins; with a chart 800 wide
                // and the cursor at x 300, the right margin is 800 - 300 - 50 = 450.
                TipsPos.Margin = new Thickness(0, 0, plotter.ActualWidth - e.GetPosition(plotter).X - 50, plotter.ActualHeight - e.GetPosition(plotter).Y - 100);
                TipsPos.Text = Vm.PointDes(MovePointIndex);
            }
        }

        private void plotter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TipsPos.Visibility = System.Windows.Visibility.Hidden;
            IsBeginToMove = false;
            // Pairs with the capture taken at the left-button press.
            plotter.ReleaseMouseCapture();
        }

        private void MarkerGraph_MouseEnter(object sender, MouseEventArgs e)
        {
            TipsPos.Margin = new Thickness(0, 0, plotter.ActualWidth - e.GetPosition(plotter).X - 50, plotter.ActualHeight - e.GetPosition(plotter).Y - 100);
            TipsPos.Text = Vm.PointDes(Vm.ReturnPointIndex(plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X, plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y));
            TipsPos.Visibility = System.Windows.Visibility.Visible;
        }

        private void MarkerGraph_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a drag the cursor often leaves the marker it grabbed, so the tip stays up
            // until mouse-up hides it.
            if (!IsBeginToMove)
            {
                TipsPos.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void MarkerGraph_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int X, Y;

            // Right-click adds a point only for wave type Curve; for other types the event is left
            // unhandled.
            if (Vm.SelectWaveType == (int)WaveSelect.Curve)//动态
            {
                X = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).X;
                Y = (int)plotter.Transform.ScreenToData(e.GetPosition(MarkerGraph)).Y;

                if (Vm.SelectXUnit == 0)
                {
                    if (X < 0) X = 0;
                    else if (X > 60) X = 60;
                }
                else if (Vm.SelectXUnit == 1)
                {
                    if (X < 0) X = 0;
                    else if (X > 60000) X = 60000;
                }
                else if (Vm.SelectXUnit == 2)
                {
                    if (X < 0) X = 0;
                    else if (X > 60000000) X = 60000000;
                }
                // New points get the same X limits per unit as dragging and Y from 0 to
                // DefaultValue.
                if (Y < 0) Y = 0;
                else if (Y > SegmentControlViewModel.DefaultValue) Y = SegmentControlViewModel.DefaultValue;
                Vm.AddPointIndex_Actual(X, Y);//前面已经对X、Y做了限制
                DrawLines();
                e.Handled = true;
            }
        }

        private void FitScreen_Click(object sender, RoutedEventArgs e)
        {
            plotter.FitToView();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            Vm.Restore();
            DrawLines();
        }

        private void Points_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and that value is passed on unchanged.
            Vm.SelectPointIndex = (sender as ListView).SelectedIndex;
            DrawLines();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The points are cleared in place; ClearLines then swaps in an empty source and resets
            // the view range.
            Vm.PointList.Clear();
            ClearLines();
        }
    }
}
