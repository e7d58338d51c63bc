/*
 * Edits, reads, writes and runs numbered curves on a device. A curve is either a trapezoid made of
 * X/Y points with a unit, or a point-by-point list of values. Text commands RDWAVE, WRWAVE and
 * RNWAVE go out through the ProtocolManager. Every reply arrives in MProtocol_ProtocolGetEvent,
 * which reads the static SerialProtocol.IsReadCode and IsUpdateCode flags to decide whether the
 * reply is a read frame or a download acknowledgement. A WRWAVE "OK" reply starts DownloadCurve,
 * which builds a binary frame either from PointList or, for all curves, from the Excel workbook
 * that SaveCurve fills. The view is updated through property-change notifications and through the
 * AsyncEvent signals "Clear" and "DrawImage".
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using SolteZo.Language;
using SolteZo.Model;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using log4net;

#endregion

namespace SolteZo.ViewModel
{
    /// <summary>
    ///     SegmentControl Model
    /// </summary>
    internal class SegmentControlViewModel : INotifyPropertyChanged,
                                             IValidationExceptionHandler
    {
        /// <summary>
        /// Static, so it is shared by every instance, and each constructor sets it again to 1130.
        /// Point-by-point curves are filled with it by the SelectWaveType setter, InitialCurve and
        /// Restore.
        /// </summary>
        public static int DefaultValue;

        #region 参数

        private bool isMultiSelected;

        /// <summary>
        /// Plain notifying flag; nothing in this class reads it.
        /// </summary>
        public bool IsMultiSelected
        {
            get
            {
                return isMultiSelected;
            }
            set
            {
                if(value != isMultiSelected)
                {
                    isMultiSelected = value;
                    OnPropertyChanged("IsMultiSelected");
                }
            }
        }

        private bool editTaskEnable;

        public bool EditTaskEnable
        {
            get
            {
                return editTaskEnable;
            }
            set
            {
                if(value != editTaskEnable)
                {
                    editTaskEnable = value;
                    OnPropertyChanged("EditTaskEnable");
                }
            }
        }

        private bool addEnable;

        public bool AddEnable
        {
            get
            {
                return addEnable;
            }
            set
            {
                if(value != addEnable)
                {
                    addEnable = value;
                    OnPropertyChanged("AddEnable");
                }
            }
        }

        #endregion

        #region 变量

        private int freq;

        /// <summary>
        /// Set from bytes 6 to 9 of a read frame. PreviewCurve and the drawing methods use it as
        /// the time base of a point-by-point curve, and they accept it only in the range 1 to
        /// 20000.
        /// </summary>
        public int Freq
        {
            get
            {
                return freq;
            }
            set
            {
                if(value != freq)
                {
                    freq = value;
                    OnPropertyChanged("Freq");
                }
            }
        }

        private int dutyCycle;

        /// <summary>
        /// Set from bytes 10 to 13 of a read frame. The drawing methods divide by it, and
        /// PreviewCurve accepts it only in the range 2 to 100.
        /// </summary>
        public int DutyCycle
        {
            get
            {
                return dutyCycle;
            }
            set
            {
                if(value != dutyCycle)
                {
                    dutyCycle = value;
                    OnPropertyChanged("DutyCycle");
                }
            }
        }

        public bool HaveRun;

        /// <summary>
        /// Curve number as text. It is put into the RDWAVE, WRWAVE and RNWAVE commands and passed
        /// to int.Parse in SendWritePrepareCommand and RunCurve, so it must hold digits before a
        /// write or a run.
        /// </summary>
        private string curveIndexDisplay;

        /// <summary>
        /// Index into AlreadyGetDatas; changing it through the property resets the edited curve.
        /// </summary>
        private int curveSelectCurveIndex;

        /// <summary>
        /// 0 is trapezoid, 1 is point-by-point. The constructor starts it at -1 so that its first
        /// assignment of 0 counts as a change.
        /// </summary>
        private int selectWaveType;

        private bool isOtherDataFollowEnable;

        private int selectXUnit;

        private bool isTraCountEnable;
        /// <summary>
        /// Public backing fields; assigning them directly skips the DataFollowX and DataFollowY
        /// notifications.
        /// </summary>
        public double dataFollowX = 0.0;
        public double dataFollowY = 0.0;

        public string CurveIndexDisplay
        {
            get
            {
                return curveIndexDisplay;
            }
            set
            {
                if(value != curveIndexDisplay)
                {
                    curveIndexDisplay = value;
                    OnPropertyChanged("CurveIndexDisplay");
                }
            }
        }

        /// <summary>
        /// 临时曲线使用的变量
        /// </summary>
        public int CurveSelectCurveIndex
        {
            get
            {
                return curveSelectCurveIndex;
            }
            // Switching curves drops the points being edited and tells the view to clear its plot.
            // Wave type and unit go back to 0 through their setters, which only act if their
            // values change.
            set
            {
                if(value != curveSelectCurveIndex)
                {
                    curveSelectCurveIndex = value;
                    PointList.Clear();
                    OnAsyncEvent("Clear");
                    SelectWaveType = 0;
                    SelectXUnit = 0;
                    // Clears all 32 read flags, not only those of the new curve, so after any
                    // switch every curve counts as not yet read.
                    Array.Clear(AlreadyGetDatas, 0, AlreadyGetDatas.Length);
                    OnPropertyChanged("CurveSelectCurveIndex");
                    // These four properties are computed from curveSelectCurveIndex and
                    // AlreadyGetDatas, so they are raised by hand.
                    OnPropertyChanged("IsAlreadyGetData");
                    OnPropertyChanged("IsAlreadyGetData1");
                    OnPropertyChanged("IsProcessAble");
                    OnPropertyChanged("IsProcessAble1");
                }
            }
        }

        public int SelectWaveType
        {
            get
            {
                return selectWaveType;
            }
            // Every real change of type empties PointList and clears the plot before the
            // type-specific setup below.
            set
            {
                if(value != selectWaveType)
                {
                    selectWaveType = value;
                    OnPropertyChanged("SelectWaveType");

                    PointList.Clear();
                    OnAsyncEvent("Clear");

                    //梯形
                    if(value == 0)
                    {
                        // Also sets the static IsTrapezoid, which every instance shares.
                        NumWidth = 35;
                        IsTrapezoid = true;
                        IsTraCountEnable = true;
                        IsOtherDataFollowEnable = false;

                        // While a read reply is being parsed, the read handler sets the unit from
                        // each point word, so the unit is reset only outside a read.
                        if(!SerialProtocol.IsReadCode)
                        {
                            SelectXUnit = 0;
                        }

                        PointValueContent = "Y(‰)";
                    }
                    else if(value == 1)
                    {
                        NumWidth = 0;
                        IsTrapezoid = false;
                        IsTraCountEnable = false;
                        IsOtherDataFollowEnable = true;

                        PointArgumentContent = "点数";
                        PointValueContent = "值(W)";

                        // During a read the handler adds the decoded points itself, so the default
                        // points are added only outside a read.
                        if(!SerialProtocol.IsReadCode)
                        {
                            // A point-by-point curve always starts with 64 points numbered 0 to
                            // 63, as the read handler numbers them.
                            for(int i = 0; i < 64; i++)
                            {
                                PointList.Add(new CurvePoint(i, DefaultValue));
                            }
                        }
                    }
                }
            }
        }

        public bool IsOtherDataFollowEnable
        {
            get
            {
                return isOtherDataFollowEnable;
            }
            set
            {
                if(value != isOtherDataFollowEnable)
                {
                    isOtherDataFollowEnable = value;
                    OnPropertyChanged("IsOtherDataFollowEnable");
                }
            }
        }

        public int SelectXUnit
        {
            get
            {
                return selectXUnit;
            }
            set
            {
                // The X label names the unit by casting the index to PointUnit.
                if(value != selectXUnit)
                {
                    selectXUnit = value;

                    if(selectWaveType == 0)
                    {
                        PointArgumentContent = "X(" + (PointUnit)selectXUnit + ")";
                    }

                    // Outside a read, a unit change on a trapezoid also empties the point list, so
                    // points entered under the previous unit are dropped. During a read only the
                    // label changes, which lets the handler set the unit point by point without
                    // losing points.
                    if(!SerialProtocol.IsReadCode && selectWaveType == 0)
                    {
                        PointArgumentContent = "X(" + (PointUnit)value + ")";
                        PointList.Clear();
                        OnAsyncEvent("Clear");
                    }

                    OnPropertyChanged("SelectXUnit");
                }
            }
        }

        public bool IsTraCountEnable
        {
            get
            {
                return isTraCountEnable;
            }
            set
            {
                if(value != isTraCountEnable)
                {
                    isTraCountEnable = value;
                    OnPropertyChanged("IsTraCountEnable");
                }
            }
        }

        public double DataFollowX
        {
            get
            {
                return dataFollowX;
            }
            set
            {
                if(value != dataFollowX)
                {
                    dataFollowX = value;
                    OnPropertyChanged("DataFollowX");
                }
            }
        }

        public double DataFollowY
        {
            get
            {
                return dataFollowY;
            }
            set
            {
                if(value != dataFollowY)
                {
                    dataFollowY = value;
                    OnPropertyChanged("DataFollowY");
                }
            }
        }

        private bool isProcessAble;

        public bool IsProcessAble
        {
            // Computed only from isUpdating; it is true while no command is waiting for its reply.
            get
            {
                return !isUpdating;
            }
        }

        private bool isProcessAble1 = false;

        public bool IsProcessAble1
        {
            // Also needs a valid plan and a selected index other than 0, so it is always false
            // while index 0 is selected.
            get
            {
                return !isUpdating && isValid && curveSelectCurveIndex != 0;
            }
        }

        private bool isUpdating;

        public bool IsUpdating
        {
            // Reports busy also while the plan is invalid, although the setter stores only
            // isUpdating.
            get
            {
                return isUpdating || !isValid;
            }
            set
            {
                if(value != isUpdating)
                {
                    isUpdating = value;
                    // IsProcessAble and IsProcessAble1 are computed from isUpdating, so they are
                    // raised here together with IsUpdating itself.
                    OnPropertyChanged("IsUpdating");
                    OnPropertyChanged("IsProcessAble");
                    OnPropertyChanged("IsProcessAble1");
                }
            }
        }

        private bool isWritingCode;

        /// <summary>
        /// Set before a single-curve write and cleared by any reply received in download mode.
        /// </summary>
        public bool IsWritingCode
        {
            get
            {
                return isWritingCode;
            }
            set
            {
                if(value != isWritingCode)
                {
                    isWritingCode = value;
                    OnPropertyChanged("IsWritingCode");
                }
            }
        }

        private bool canPreview;

        /// <summary>
        /// Set by PointList_CollectionChanged from the point colours.
        /// </summary>
        public bool CanPreview
        {
            get
            {
                return canPreview;
            }
            set
            {
                if(value != canPreview)
                {
                    canPreview = value;
                    OnPropertyChanged("CanPreview");
                }
            }
        }

        /// <summary>
        /// Two read flags for each of 16 indexes. IsAlreadyGetData1 uses slot curveSelectCurveIndex
        /// and IsAlreadyGetData uses slot curveSelectCurveIndex + 16. For example, index 3 uses
        /// slots 3 and 19. The +16 slot exists only for indexes 0 to 15.
        /// </summary>
        private bool[] AlreadyGetDatas = new bool[32];

        /// <summary>
        /// 根据当前是否已经读取过数据，显示按钮可用性
        /// </summary>
        public bool IsAlreadyGetData
        {
            get
            {
                // A negative index reads as not read.
                return curveSelectCurveIndex >= 0 && AlreadyGetDatas[curveSelectCurveIndex + 16];
            }
            set
            {
                if(curveSelectCurveIndex >= 0 && value != AlreadyGetDatas[curveSelectCurveIndex + 16])
                {
                    AlreadyGetDatas[curveSelectCurveIndex + 16] = value;
                    OnPropertyChanged("IsAlreadyGetData");
                }
            }
        }

        public bool IsAlreadyGetData1
        {
            get
            {
                // Index 0 or a negative index always reads as already read, whatever its flag
                // holds.
                return curveSelectCurveIndex <= 0 || AlreadyGetDatas[curveSelectCurveIndex];
            }
            set
            {
                if(curveSelectCurveIndex >= 0 && value != AlreadyGetDatas[curveSelectCurveIndex])
                {
                    AlreadyGetDatas[curveSelectCurveIndex] = value;
                    OnPropertyChanged("IsAlreadyGetData1");
                }
            }
        }

        private string pointArgumentContent;

        public string PointArgumentContent
        {
            get
            {
                return pointArgumentContent;
            }
            set
            {
                if(value != pointArgumentContent)
                {
                    pointArgumentContent = value;
                    OnPropertyChanged("PointArgumentContent");
                }
            }
        }

        private string pointValueContent;

        public string PointValueContent
        {
            get
            {
                return pointValueContent;
            }
            set
            {
                if(value != pointValueContent)
                {
                    pointValueContent = value;
                    OnPropertyChanged("PointValueContent");
                }
            }
        }

        /// <summary>
        /// Half of the curves, 0 to 15, belong to the first group and 16 to 31 to the second. The
        /// multi-curve download treats 31 as its last packet.
        /// </summary>
        public static readonly int CurveCount = 32;

        public bool CanRun
        {
            get
            {
                // Both operands are bool, so the non-short-circuit & gives the same result as &&.
                return canPreview & !isUpdating;
            }
        }

        /// <summary>
        /// Curve numbers of one group, filled once in the constructor.
        /// </summary>
        public AsyncObservableCollection<int> CurveNums { get; set; }

        /// <summary>
        /// Choices 4 to 64 inclusive, which makes 61 entries.
        /// </summary>
        public AsyncObservableCollection<int> PointNums { get; set; }

        /// <summary>
        /// The curve being edited. Trapezoid curves hold CurveXYpoint items kept in order of X.
        /// Point-by-point curves hold CurvePoint items whose PointNum is their position.
        /// </summary>
        public AsyncObservableCollection<CurvePoint> PointList { get; set; }

        /// <summary>
        /// Plot points rebuilt by DrawCurve and emptied by ClearCurve.
        /// </summary>
        public AsyncObservableCollection<Point> DrawPoints { get; set; }

        #endregion

        private bool isValid;

        /// <summary>
        /// Changing it raises IsUpdating, IsProcessAble and IsProcessAble1 as well, because all
        /// three read isValid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                if(value != isValid)
                {
                    isValid = value;
                    OnPropertyChanged("IsValid");
                    OnPropertyChanged("IsUpdating");
                    OnPropertyChanged("IsProcessAble");
                    OnPropertyChanged("IsProcessAble1");
                }
            }
        }

        private int numWidth;

        /// <summary>
        /// 35 for a trapezoid and 0 for point-by-point, as set by the SelectWaveType setter.
        /// </summary>
        public int NumWidth
        {
            get
            {
                return numWidth;
            }

            set
            {
                if(value != numWidth)
                {
                    numWidth = value;
                    OnPropertyChanged("NumWidth");
                }
            }
        }


        #region private

        private int maxPower;

        public int MaxPower
        {
            get
            {
                return maxPower;
            }
            set
            {
                if(value != maxPower)
                {
                    maxPower = value;
                    OnPropertyChanged("MaxPower");
                }
            }
        }

        int RatePower;

        string PannelNo;

        /// <summary>
        /// Part of the workbook file name built by SaveCurve.
        /// </summary>
        string SN;

        private int progress;

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                if(value != progress)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Chosen by the Send*Command methods. For true, the read handler decodes points and
        /// DownloadCurve encodes PointList. For false, points are skipped on read and rows come
        /// from CurveExcel on write.
        /// </summary>
        private bool isSingle;

        /// <summary>
        /// Packet number of the multi-curve download, running from 16 to 31.
        /// </summary>
        private ushort multiCurveIndex;

        private ProtocolManager mProtocolManager;

        /// <summary>
        /// Created on the first SaveCurve. Curve n uses column 2n-1 for the X text and column 2n
        /// for the value, from row 2 down; curve 3, for example, uses columns 5 and 6. A
        /// multi-curve write is refused until it exists.
        /// </summary>
        ExcelHelper CurveExcel;

        public AutoResetEvent WriteCodeEvent = new AutoResetEvent(false);
        #endregion

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="isRefer">
        /// true 表示引用第一组
        /// false 和引用第二组
        /// </param>
        public SegmentControlViewModel(ProtocolManager pm, int ratePower, string sn, bool isRefer, string panelno = "100A")
        {
            // The -1 values make the later SelectWaveType = 0, and the SelectXUnit = 0 it
            // triggers, count as changes, so the trapezoid setup and the X label run.
            selectWaveType = -1;
            selectXUnit = -1;
            PannelNo = panelno;

            #region 曲线编号

            CurveNums = new AsyncObservableCollection<int>(false);
            // The first group lists curves 0 to 15 and the second lists 16 to 31.
            if(isRefer == true) //第一组
            {
                for(int count = 0; count < CurveCount / 2; count++)
                {
                    CurveNums.Add(count);
                }
            }
            else //第二组
            {
                for(int count = CurveCount / 2; count < CurveCount; count++)
                {
                    CurveNums.Add(count);
                }
            }
            // curveSelectCurveIndex is already 0 here, so the setter's body does not run. That
            // body uses PointList, which does not exist yet at this point.
            CurveSelectCurveIndex = 0;
            #endregion

            #region 点数
            PointNums = new AsyncObservableCollection<int>(false);
            for(int count = 4; count <= 64; count++)
            {
                PointNums.Add(count);
            }
            #endregion

            PointList = new AsyncObservableCollection<CurvePoint>(false);
            DrawPoints = new AsyncObservableCollection<Point>(false);
            // A fresh window starts on the curve type, through the setter.
            SelectWaveType = 0;

            mProtocolManager = pm;
            // Replies from the protocol arrive on this handler until CloseWindow removes it.
            mProtocolManager.mProtocol.ProtocolGetEvent += MProtocol_ProtocolGetEvent;
            DefaultValue = 1130;
            RatePower = ratePower;
            SN = sn;

            // Assigned to the field, so no change notification is raised during construction.
            isValid = true;
        }

        /// <summary>
        /// Reference comparison with Brushes.Red: any red point disables preview, and an empty list
        /// enables it.
        /// </summary>
        void PointList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach(var point in PointList)
            {
                if(point.Color == Brushes.Red)
                {
                    CanPreview = false;
                    return;
                }
            }
            CanPreview = true;
        }


        /// <summary>
        /// IsUpdateCode is true only between the start of a binary download and its
        /// acknowledgement. All other replies are treated as answers to text commands.
        /// </summary>
        private void MProtocol_ProtocolGetEvent(ProtocolItem obj)
        {
            try
            {

                #region 下载曲线
                if(SerialProtocol.IsUpdateCode)
                {
                    // Multi-curve download sends one packet per curve, from packet 16 to packet
                    // 31, the last curve. Each "11" acknowledgement triggers the next packet, and
                    // the one for packet 31 ends the transfer. The next packet waits for its own
                    // reply, which this thread reads, so it is sent from a worker task.
                    if(obj.para.Equals("Multi"))
                    {
                        // "11" is success, "EE" a checksum error and "AA" a write error, as the
                        // messages they show.
                        if(obj.value.Equals("11"))
                        {
                            if(multiCurveIndex == CurveCount - 1)
                            {
                                AsyncAction.ShowMessageNoWait(LanguageService.GetString("Write waveform successfully"));
                                SerialProtocol.IsUpdateCode = false;
                                IsUpdating = false;
                            }
                            else
                            {
                                // The field is incremented before the task runs, so DownloadCurve
                                // sends the next packet number. For example, the acknowledgement
                                // of packet 16 sends packet 17.
                                multiCurveIndex++;
                                TaskEx.Run(() =>
                                {
                                    try
                                    {
                                        DownloadCurve((ushort)CurveCount, multiCurveIndex);
                                    }
                                    catch(Exception ex)
                                    {
                                        // As in the handler's own catch below.
                                        SerialProtocol.IsUpdateCode = false;
                                        MessageBox.Show(ex.Message);
                                        IsUpdating = false;
                                    }
                                });
                            }
                        }
                        else if(obj.value.Equals("EE"))
                        {
                            AsyncAction.ShowMessageNoWait(LanguageService.GetString("Multi CheckSum Error"));
                            IsUpdating = false;
                        }
                        else if(obj.value.Equals("AA"))
                        {
                            AsyncAction.ShowMessageNoWait(LanguageService.GetString("Multi Write Error"));
                            IsUpdating = false;
                        }
                    }
                    else if(obj.value.Equals("11"))
                    {
                        AsyncAction.ShowMessageNoWait(LanguageService.GetString("Write waveform successfully"));
                        SerialProtocol.IsUpdateCode = false;
                        IsUpdating = false;
                    }
                    else if(obj.value.Equals("EE"))
                    {
                        AsyncAction.ShowMessageNoWait(LanguageService.GetString("Multi CheckSum Error"));
                        IsUpdating = false;
                    }
                    else if(obj.value.Equals("AA"))
                    {
                        AsyncAction.ShowMessageNoWait(LanguageService.GetString("Multi Write Error"));
                        IsUpdating = false;
                    }
                    // Runs after every reply in download mode, including the intermediate
                    // multi-curve acknowledgements, so progress shows 100 after each packet.
                    IsWritingCode = false;
                    Progress = 100;

                }
                #endregion

                #region 读取曲线
                else
                {
                    if(obj.para.Contains("RDWAVE "))
                    {
                        if(obj.value.Equals("OK"))
                        {
                            // The "OK" reply only opens the read. The data frame arrives as a
                            // later reply, and this flag stops the setters from resetting units or
                            // adding default points while it is parsed.
                            SerialProtocol.IsReadCode = true;
                            return;
                        }
                        else if(obj.value.Equals("E0"))
                        {
                            TaskEx.Run(() => MessageBox.Show(LanguageService.GetString("Read error")));
                            IsUpdating = false;
                        }
                        else if(obj.paras.Count() > 0)
                        {
                            // A read frame starts as a trapezoid with unit 0. Point words with bit
                            // 31 clear switch the type to 1.
                            SelectWaveType = 0;
                            SelectXUnit = 0;

                            byte[] lens = new byte[2];
                            // Bytes 4 and 5 hold the big-endian data length, which is 8 bytes of
                            // frequency and duty cycle plus 4 bytes per point. A length of 0 or 8
                            // therefore carries no points.
                            obj.paras.CopyTo(4, lens, 0, 2);
                            ushort len = BitConverter.ToUInt16(lens.Reverse().ToArray(), 0);
                            if(len == 0 || len == 8)
                            {
                                AsyncAction.ShowMessageNoWait(LanguageService.GetString("No data"));
                            }
                            else if(obj.paras.Count == len + (MainViewModel.gIsTcp ? 9 : 7))
                            {
                                int index = 6;
                                byte[] data = new byte[4];
                                obj.paras.CopyTo(index, data, 0, 4);
                                Freq = BitConverter.ToInt32(data.Reverse().ToArray(), 0);

                                index += 4;
                                obj.paras.CopyTo(index, data, 0, 4);
                                DutyCycle = BitConverter.ToInt32(data.Reverse().ToArray(), 0);

                                PointList.Clear();
                                index += 4;
                                // Point words start at byte 14 and end at byte len + 6. They are
                                // decoded only for a single-curve read; otherwise the loop only
                                // advances.
                                while(index < len + 6)
                                {
                                    byte[] pointbytes = new byte[4];
                                    obj.paras.CopyTo(index, pointbytes, 0, 4);
                                    UInt32 allpoint = BitConverter.ToUInt32(pointbytes.Reverse().ToArray(), 0);
                                    if(isSingle)
                                    {
                                        //最高位为1表示梯形
                                        if(((allpoint >> 31) & 1) == 0)
                                        {
                                            // The first such word changes the type from 0 and so
                                            // empties PointList, which was already emptied above.
                                            // Later words change nothing.
                                            SelectWaveType = 1;
                                            OnPropertyChanged("SelectWaveType");

                                            int pointnum = (index - 12) / 4;
                                            int tempValue = (int) (allpoint & 0xfff);
                                            tempValue = (int) Math.Round(tempValue * 1000.0 / 2048.0);
                                            PointList.Add(new CurvePoint(pointnum, tempValue));
                                        }
                                        else
                                        {
                                            SelectWaveType = 0;
                                            // Trapezoid word: bits 12 to 27 hold the X number,
                                            // bits 28 to 30 the unit, and the low 12 bits the
                                            // value, scaled like a point-by-point value.
                                            UInt32 pointnum = (allpoint >> 12) & 0xffff;
                                            UInt32 tempValue = (allpoint & 0xfff);
                                            
                                            tempValue = (uint) Math.Round(tempValue * 1000.0 / 2048.0);
                                            PointList.Add(new CurveXYpoint((int) pointnum, (int) tempValue, PointList.Count + 1));
                                            // IsReadCode is true here, so this only updates the X
                                            // label and keeps the points.
                                            SelectXUnit = (int) ((allpoint >> 28) & 0x7);
                                        }
                                    }
                                    index += 4;
                                }
                                // A point-by-point curve without a usable frequency or duty cycle
                                // is rejected. The return skips the read flags below, so the curve
                                // stays marked as unread.
                                if(selectWaveType == 1)
                                {
                                    string tip = "";
                                    if(freq <= 0)
                                    {
                                        tip += LanguageService.GetString("Frequency invalid");
                                    }
                                    if(dutyCycle < 2)
                                    {
                                        tip += LanguageService.GetString("Dutycycle invalid");
                                    }
                                    if(!string.IsNullOrEmpty(tip))
                                    {
                                        TaskEx.Run(() => MessageBox.Show(tip));
                                        IsUpdating = false;
                                        SerialProtocol.IsReadCode = false;
                                        return;
                                    }
                                }

                                if(isSingle)
                                {
                                    PreviewCurve();
                                }
                            }
                        }
                        else
                        {
                            AsyncAction.ShowMessageNoWait(LanguageService.GetString("No data"));
                        }
                        // Reached after an "E0" reply, a "No data" frame or a parsed frame alike.
                        // It ends read mode, marks both read flags of the current index and frees
                        // the buttons.
                        SerialProtocol.IsReadCode = false;
                        IsAlreadyGetData = IsAlreadyGetData1 = true;
                        IsUpdating = false;
                    }
                    else if(obj.para.Contains("WRWAVE "))
                    {
                        if(obj.value.Equals("OK"))
                        {
                            // Runs on a worker task because of the one-second pauses and because
                            // the download waits for its reply.
                            TaskEx.Run(() =>
                            {
                                Progress = 20;
                                Thread.Sleep(1000);

                                Progress = 50;
                                Thread.Sleep(1000);

                                Progress = 70;

                                // Set before the frame is sent, so that its acknowledgement goes
                                // to the download branch and not to the text handlers.
                                SerialProtocol.IsUpdateCode = true;
                                // "WRWAVE n" sends curve n as one packet. "WRWAVE ALL" starts the
                                // multi-packet sequence at packet 16. A frame that cannot be built
                                // ends the download as the handler's own catch does.
                                try
                                {
                                    if(Regex.IsMatch(obj.para.Split(' ')[1], "[0-9]+"))
                                    {
                                        DownloadCurve(1, ushort.Parse(obj.para.Split(' ')[1]));
                                    }
                                    else
                                    {
                                        multiCurveIndex = 16;
                                        DownloadCurve((ushort)CurveCount, multiCurveIndex);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    SerialProtocol.IsUpdateCode = false;
                                    MessageBox.Show(ex.Message);
                                    IsUpdating = false;
                                }
                            });
                        }
                        else
                        {
                            AsyncAction.ShowMessageNoWait(obj.para + LanguageService.GetString("Fail to write command"));
                            IsUpdating = false;
                        }
                    }
                    else if(obj.para.Contains("RNWAVE "))
                    {
                        // Only reports the result; the busy state is not changed by this reply.
                        if(obj.value.Equals("OK"))
                        {
                            AsyncAction.ShowMessageNoWait(LanguageService.GetString("Run successfully"));
                        }
                        else
                        {
                            AsyncAction.ShowMessageNoWait(LanguageService.GetString("Failed to run"));
                        }
                    }
                }
                #endregion

            }
            catch(Exception ex)
            {
                // Any failure while handling a reply ends download mode and frees the buttons.
                SerialProtocol.IsUpdateCode = false;
                MessageBox.Show(ex.Message);
                IsUpdating = false;
            }

        }

        /// <summary>
        /// 初始化曲线数据
        /// </summary>
        /// <param name="isNone">isNone = true 表示无</param>
        /// <param name="data">默认值</param>
        public void InitialCurve(bool isNone, List<int> data = null)
        {
            // Both branches number the 64 points from 1 to 64. With isNone false, data must hold
            // at least 64 values.
            PointList.Clear();
            if(isNone == true)
            {
                for(int i = 1; i <= 64; i++)
                {
                    PointList.Add(new CurvePoint(i, DefaultValue));
                }
            }
            else
            {
                for(int i = 0; i < 64; i++)
                {
                    PointList.Add(new CurvePoint(i + 1, data[i]));
                }
            }
        }

        #region  INotifyPropertyChanged接口
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by every setter; it raises nothing while no view is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// The signal must be a string. The signals sent here are "Clear" to empty the plot and
        /// "DrawImage" to draw it.
        /// </summary>
        protected void OnAsyncEvent(object sign)
        {
            if(AsyncEvent != null)
            {
                AsyncEvent((string) sign);
            }
        }

        /// <summary>
        /// Only sends the request. The curve data goes out after the device answers "OK", in the
        /// WRWAVE branch of the reply handler.
        /// </summary>
        public void SendWritePrepareCommand(bool issingle = true)
        {
            if(!IsValid)
            {
                MessageBox.Show(LanguageService.GetString("Planning data error please replanning"));
                return;
            }

            if(MessageBoxEx.Show(LanguageService.GetString("Are you sure you want to write the waveform"), LanguageService.GetString("Tip"), true) == false)
            {
                return;
            }

            isSingle = issingle;
            if(issingle)
            {
                IsWritingCode = true;
                // Saving the current curve first keeps the workbook in step and creates it if
                // needed, so a later all-curve write can read it.
                SaveCurve(int.Parse(curveIndexDisplay));
                IsUpdating = true;
                mProtocolManager.SendCommand(string.Format("WRWAVE {0}\r\n", curveIndexDisplay));
            }
            else
            {
                // An all-curve write encodes workbook rows, so it needs a workbook created by an
                // earlier single write of this instance.
                if(CurveExcel == null)
                {
                    MessageBox.Show(LanguageService.GetString("Please plan at least a curve"));
                    return;
                }
                IsUpdating = true;
                mProtocolManager.SendCommand("WRWAVE ALL\r\n");
            }
        }

        public void SendReadPrepareCommand(bool issingle = true)
        {
            // The mode is stored before sending, because the reply handler reads it when the data
            // frame arrives.
            isSingle = issingle;
            IsUpdating = true;
            if(issingle)
            {
                mProtocolManager.SendCommand(string.Format("RDWAVE {0}\r\n", curveIndexDisplay));
            }
            else
            {
                mProtocolManager.SendCommand("RDWAVE ALL\r\n");
            }
        }

        public void SendReadCommand(int curveIndex)
        {
            isSingle = true;
            IsUpdating = true;
            // The D format writes the index as plain decimal digits, and the read is always
            // handled as a single curve.
            mProtocolManager.SendCommand(string.Format("RDWAVE {0:D}\r\n", curveIndex));
        }

        #region 曲线下载

        /// <summary>
        /// 下载一条曲线
        /// </summary>
        /// <param name="num">当前下载数据曲线</param>
        /// <param name="totalpacket">总包数</param>
        internal void DownloadCurve(ushort totalpacket, ushort num)
        {
            // Frame layout: AA 55, total packets (2 bytes), packet number (2), data length (2, at
            // bytes 6 and 7), frequency (4), duty cycle (4), one 4-byte word per point, checksum
            // byte, 55 AA. All multi-byte fields are big-endian, because the little-endian bytes
            // from BitConverter are reversed.
            List<byte> command = new List<byte>();
            command.Add(0xaa);
            command.Add(0x55);
            // The checksum is the byte sum, wrapping at 256, of the frequency, duty cycle and
            // point bytes only; the header is not included.
            byte sum = 0;

            //总包数
            command.AddRange(BitConverter.GetBytes(totalpacket).Reverse());
            //数据包数
            command.AddRange(BitConverter.GetBytes(num).Reverse());

            //数据包长度
            ushort len = (ushort) ((2 + PointList.Count) * 4);
            command.AddRange(BitConverter.GetBytes(len).Reverse());

            // The frame always carries frequency 1 and duty cycle 100. Both are written to the
            // fields without notifications.
            freq = 1;
            var freqBytes = BitConverter.GetBytes(freq).Reverse();
            command.AddRange(freqBytes);
            foreach(var by in freqBytes)
            {
                sum += by;
            }

            dutyCycle = 100;
            var dutyCycleBytes = BitConverter.GetBytes(dutyCycle).Reverse();
            command.AddRange(dutyCycleBytes);
            foreach(var by in dutyCycleBytes)
            {
                sum += by;
            }

            try
            {
                if(isSingle)
                {
                    foreach(var point in PointList)
                    {
                        int tempValue;
                        // 梯形第31位为1
                        if(selectWaveType == 0)
                        {
                            tempValue = 1 << 31;
                        }
                        else //其他类型第31位为0
                        {
                            tempValue = 0;
                        }

                        // Bits 28 to 30 carry the unit index in both wave types.
                        tempValue = tempValue | ((selectXUnit & 0x7) << 28);

                        //点数 12 ~ 29
                        tempValue = tempValue | (((selectWaveType == 0 ? point.PointNum : 0) & 0xffff) << 12);

                        // The value is scaled by 2048/1000 and kept to 12 bits. For example, 500
                        // becomes 1024. Only values up to 1999 fit, because 2000 scales to 4096
                        // and masks to 0.
                        uint tempDacPer = (uint) Math.Round(point.DacPercent * 2048.0 / 1000.0);
                        var tempbytes = BitConverter.GetBytes((uint) (tempValue | (tempDacPer & 0xfff))).Reverse();
                        command.AddRange(tempbytes);
                        foreach(var bytex in tempbytes)
                        {
                            sum += bytex;
                        }
                    }
                }
                else
                {
                    int i = 2;
                    // Reads rows from 2 until the first empty X cell of the curve's column.
                    while(!string.IsNullOrEmpty(CurveExcel[i, num * 2 - 1]))
                    {
                        int unit = -1;
                        // The first run of lowercase letters selects the unit: "s" gives 0, "ms" 1
                        // and "us" 2. Any other text, or no letters, leaves -1, which marks a
                        // point-by-point row.
                        string tempUnit = Regex.Match(CurveExcel[i, num * 2 - 1], "[a-z]+").Value;
                        string tempPointNum = Regex.Match(CurveExcel[i, num * 2 - 1], "[0-9]+").Value;
                        if(string.IsNullOrEmpty(tempUnit))
                        {
                            unit = -1;
                        }
                        else if(tempUnit.Equals("s"))
                        {
                            unit = 0;
                        }
                        else if(tempUnit.Equals("ms"))
                        {
                            unit = 1;
                        }
                        else if(tempUnit.Equals("us"))
                        {
                            unit = 2;
                        }

                        int tempValue = unit < 0 ? 0 : 1 << 31;

                        // For a row without a unit, -1 & 0x7 is 7, so such rows carry 7 in bits 28
                        // to 30 and 0 as their number.
                        tempValue = tempValue | ((unit & 0x7) << 28);

                        //点数 12 ~ 29
                        tempValue = tempValue | (((unit >= 0 ? (int) uint.Parse(tempPointNum) : 0) & 0xffff) << 12);

                        uint tempDacPer = (uint) Math.Round(double.Parse(CurveExcel[i, num * 2]) * 2048.0 / 1000.0);
                        var tempbytes = BitConverter.GetBytes((uint) (tempValue | (tempDacPer & 0xfff))).Reverse();
                        command.AddRange(tempbytes);
                        foreach(var bytex in tempbytes)
                        {
                            sum += bytex;
                        }
                        i++;
                    }
                    // i stops one past the last row, and rows start at 2, so i*4 equals (2 +
                    // rows)*4. For example, 10 rows give i = 12 and a length of 48. This
                    // overwrites the length computed from PointList at bytes 6 and 7.
                    len = (ushort) (i * 4);
                    byte[] lenBytes = BitConverter.GetBytes(len).Reverse().ToArray();
                    command[6] = lenBytes[0];
                    command[7] = lenBytes[1];
                }
                command.Add(sum);
                command.Add(0x55);
                command.Add(0xaa);
                // The workbook and the reply handler move progress from 70 to 80 here and to 100
                // on the acknowledgement.
                Progress = 80;
                mProtocolManager.SendCode(command, isSingle);
            }
            catch
            {
                // Any parse or workbook failure while encoding reaches the caller as this one
                // message.
                throw new Exception(LanguageService.GetString("CurveExcel invalid"));
            }
        }

        #endregion

        public void CloseWindow()
        {
            // Must be called when the window closes; otherwise this instance keeps receiving
            // protocol replies.
            mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
        }

        public void PreviewCurve()
        {
            // A trapezoid is drawn without checks. A point-by-point curve needs a valid frequency
            // and duty cycle, and its unit index is set to 2 above 10 and to 1 otherwise.
            if(selectWaveType == 1)
            {
                if(freq <= 0 || freq > 20000)
                {
                    MessageBox.Show(LanguageService.GetString("Frequency invalid"));
                    return;
                }

                if(dutyCycle < 2 || dutyCycle > 100)
                {
                    MessageBox.Show(LanguageService.GetString("Dutycycle invalid"));
                    return;
                }

                if(freq > 10)
                {
                    SelectXUnit = 2;
                }
                else
                {
                    SelectXUnit = 1;
                }
            }

            OnAsyncEvent("DrawImage");
        }

        public void RunCurve(bool isRefer = true)
        {
            // Sends the run command and snapshots the plot of the curve being run, except for
            // curve 0. The index parsed from the text is stored in a static field, which every
            // instance shares.
            mProtocolManager.SendCommand(string.Format("RNWAVE {0}\r\n", curveIndexDisplay));

            if(!curveIndexDisplay.Equals("0"))
            {
                HaveRunCurveSource = CreateLineDataSource();
            }

            RuningCurveIndex = int.Parse(curveIndexDisplay);
        }
        /// <summary>
        /// 保存至Excel文件
        /// </summary>
        /// <param name="selectIndex"></param>
        public void SaveCurve(int selectIndex)
        {
            if(CurveExcel == null)
            {
                // The workbook is kept under the working directory as "<SN>-CurveData.xlsx" and is
                // created on the first save of each instance.
                string dir = Directory.GetCurrentDirectory() + "\\SegmentControlCurve";
                if(!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string filePath = string.Format(@"{0}\{1}.xlsx", dir, SN + "-CurveData");
                CurveExcel = new ExcelHelper(filePath);
            }
            if(selectWaveType == 1)
            {
                foreach(CurvePoint point in PointList)
                {
                    // Point-by-point curves write rows keyed by point number: the index without a
                    // unit in the X column, as a new workbook has it, so the multi-curve download
                    // reads the row as a point-by-point entry, and the value beside it.
                    CurveExcel[point.PointNum + 2, selectIndex * 2 - 1] = (point.PointNum + 1).ToString();
                    CurveExcel[point.PointNum + 2, selectIndex * 2] = point.DacPercent.ToString();
                }
                // Rows after the last point are blanked as for a trapezoid, so a curve saved with
                // fewer points than before is downloaded without the old rows.
                for(int i = PointList.Count; i < 64; i++)
                {
                    CurveExcel[i + 2, selectIndex * 2 - 1] = "";
                    CurveExcel[i + 2, selectIndex * 2] = "";
                }
            }
            else if(selectWaveType == 0)
            {
                int i = 0;
                for(; i < PointList.Count; i++)
                {
                    // The X text is the point number followed by the PointUnit name. The workbook
                    // download recovers the unit from the letters in this text and the number from
                    // its digits.
                    CurveExcel[i + 2, selectIndex * 2 - 1] = PointList[i].PointNum + ((PointUnit) selectXUnit).ToString();
                    CurveExcel[i + 2, selectIndex * 2] = PointList[i].DacPercent.ToString();
                }

                // Clears the rows after the last point, up to row 65, so no rows from an earlier,
                // longer curve stay in the workbook.
                for(; i < 64; i++)
                {
                    CurveExcel[i + 2, selectIndex * 2 - 1] = "";
                    CurveExcel[i + 2, selectIndex * 2] = "";
                }
            }
            // Every call saves the workbook.
            CurveExcel.Save();
        }


        /// <summary>
        ///     清空绘图Marker
        /// </summary>
        public void ClearCurve()
        {
            DrawPoints.Clear();
         
        }

        /// <summary>
        ///     绘制目标曲线
        /// </summary>
        public void DrawCurve()
        {
            DrawPoints.Clear();
            
            // A trapezoid is drawn at (X, value) for each point.
            if(selectWaveType == 0)
            {
                for(int i = 0; i < PointList.Count; i++)
                {
                    DrawPoints.Add(new Point(PointList[i].PointNum, PointList[i].DacPercent));
                }
            }
            else
            {
                // For a point-by-point curve, the points fill the duty-cycle share of the period
                // and the remaining slots are drawn at 0. With 64 points and duty 50 there are 128
                // slots.
                int coutpoint = PointList.Count * 100 / DutyCycle;
                double length = 0;
                // Step between slots. With frequency 5, duty 50 and unit 1 it is 500/320 = 1.5625,
                // so 64 points reach 100 and 128 slots reach 200.
                if(selectXUnit == 1)
                {
                    length = ((double) DutyCycle * 10) / ((double) Freq * 64);
                }
                else
                {
                    length = ((double) DutyCycle * 10000) / ((double) Freq * 64);
                }
                for(int i = 0; i < PointList.Count; i++)
                {
                    DrawPoints.Add(new Point(i * length, PointList[i].DacPercent));
                }
                for(int i = PointList.Count; i < coutpoint; i++)
                {
                    DrawPoints.Add(new Point(i * length, 0));
                }
            }
        }




        public Microsoft.Research.DynamicDataDisplay.DataSources.IPointDataSource CreateLineDataSource()
        {
            Point[] pts;
            if(selectWaveType == 0)
            {
                pts = new Point[PointList.Count];
                for(int i = 0; i < PointList.Count; i++)
                {
                    pts[i] = new Point(PointList[i].PointNum, PointList[i].DacPercent);
                }
            }
            else if(freq <= 0 || freq > 20000 || dutyCycle < 2 || dutyCycle > 100)
            {
                // Until the frequency and duty cycle are valid (as PreviewCurve checks them), a
                // point-by-point curve has no time base, so nothing is drawn.
                pts = new Point[0];
            }
            else
            {
                // Same slot count and step as DrawCurve, but the points go into a chart data
                // source.
                int coutpoint = PointList.Count * 100 / DutyCycle;
                pts = new Point[coutpoint];
                double length = 0;
                if(selectXUnit == 1)
                {
                    length = ((double) DutyCycle * 10) / ((double) Freq * 64);
                }
                else
                {
                    length = ((double) DutyCycle * 10000) / ((double) Freq * 64);
                }
                for(int i = 0; i < PointList.Count; i++)
                {
                    pts[i] = new Point(i * length, PointList[i].DacPercent);
                }
                for(int i = PointList.Count; i < coutpoint; i++)
                {
                    pts[i] = new Point(i * length, 0);
                }
            }

            EnumerableDataSource<Point> DataSource = new EnumerableDataSource<Point>(pts);
            DataSource.SetXYMapping(pt => pt);
            // A marker is yellow when its X equals the X of the point at SelectPointIndex, and red
            // otherwise. SelectPointIndex must be -1 or a valid index into pts.
            DataSource.AddMapping(ShapePointMarker.FillProperty, dp =>
            {
                //如果不是选择点，则显示红色
                if(SelectPointIndex == -1 || dp.X != pts[SelectPointIndex].X)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Yellow;
                }
            });
            return DataSource;
        }

        /// <summary>
        /// -1 means no point is selected.
        /// </summary>
        public int SelectPointIndex = -1;

        /// <summary>
        /// Finds the point nearest to (x, y) in plot units. A point-by-point curve maps its X to
        /// PointNum * step, as the drawing methods do. It returns 0 for an empty list or when
        /// nothing lies within 4096.
        /// </summary>
        public int ReturnPointIndex(double x, double y)
        {
            int index = 0;
            double min = 4096;
            if(selectWaveType == 0)
            {
                for(int i = 0; i < PointList.Count; i++)
                {
                    double ss = Math.Sqrt(Math.Pow(PointList[i].PointNum - x, 2) + Math.Pow(PointList[i].DacPercent - y, 2));
                    if(ss < min)
                    {
                        min = ss;
                        index = i;
                    }
                }
            }
            else
            {
                double length = 0;
                if(selectXUnit == 1)
                {
                    length = ((double) DutyCycle * 10) / ((double) Freq * 64);
                }
                else
                {
                    length = ((double) DutyCycle * 10000) / ((double) Freq * 64);
                }

                for(int i = 0; i < PointList.Count; i++)
                {
                    double ss = Math.Sqrt(Math.Pow(PointList[i].PointNum * length - x, 2) + Math.Pow(PointList[i].DacPercent - y, 2));
                    if(ss < min)
                    {
                        min = ss;
                        index = i;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// 添加新的点
        /// </summary>
        public void AddPointIndex_Actual(int x, int y)
        {
            //梯形类型
            if(selectWaveType == 0)
            {
                if(PointList.Count == 0)
                {
                    PointList.Add(new CurveXYpoint(x, y, PointList.Count + 1));
                }
                else
                {
                    if(PointList.Count == 64)
                    {
                        MessageBox.Show(LanguageService.GetString("Point Number Warning"));
                        return;
                    }
                    for(int i = 0; i < PointList.Count; i++)
                    {
                        // A point goes before the first point with a larger X, and all points are
                        // then renumbered. For example, with Xs 10 and 30, adding 20 inserts at
                        // position 1 and numbers the three points 1, 2 and 3.
                        if(x - PointList[i].PointNum < 0)
                        {
                            PointList.Insert(i, new CurveXYpoint(x, y, i + 1));
                            RearrangingPointList();
                            return;
                        }
                        else if(x == PointList[i].PointNum)
                        {
                            return;
                        }
                    }

                    // Appending at the end needs no renumbering, because the new point takes the
                    // next number.
                    PointList.Add(new CurveXYpoint(x, y, PointList.Count + 1));
                }
            }
        }

        /// <summary>
        /// 重新排列点数序列
        /// </summary>
        public void RearrangingPointList()
        {
            // Num becomes the 1-based position for each CurveXYpoint; other point types keep their
            // numbers.
            for(int i = 0; i < PointList.Count; i++)
            {
                if(PointList[i] is CurveXYpoint)
                {
                    (PointList[i] as CurveXYpoint).Num = i + 1;
                }
            }
        }

        /// <summary>
        ///     显示的文字
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string PointDes(int index)
        {
            // Text such as "12,500" made from the point's number and value.
            return PointList[index].PointNum.ToString() + "," + PointList[index].DacPercent.ToString();
        }

        /// <summary>
        /// 恢复到默认值
        /// </summary>
        public void Restore()
        {
            // Only point-by-point values are reset to DefaultValue; a trapezoid is left as it is.
            if(selectWaveType == 1)
            {
                foreach(CurvePoint point in PointList)
                {
                    point.DacPercent = DefaultValue;
                }
            }
        }

        #region 异步事件
        /// <summary>
        /// Set by the view, which receives the "Clear" and "DrawImage" signals.
        /// </summary>
        public Action<string> AsyncEvent;
        #endregion

        /// <summary>
        /// Plot of the last curve run through RunCurve, built when the run is sent.
        /// </summary>
        public Microsoft.Research.DynamicDataDisplay.DataSources.IPointDataSource HaveRunCurveSource;

        public static int RuningCurveIndex = 0;

        /// <summary>
        /// Static and written by the SelectWaveType setter of any instance, so it reflects the last
        /// type set in any instance.
        /// </summary>
        public static bool IsTrapezoid = true;
    }

}
