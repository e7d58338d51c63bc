/*
 * Handles after-sales actions for the main view: alert messages for light-path, FPGA and other
 * faults, appending a snapshot of the present readings to a CSV file, toggling the fault output,
 * and pulling the device's fault log into a timestamped text file. The save and read methods first
 * stop the poll timer and clear gIsSendCommand, then do their work. On both success and failure
 * they restore gIsSendCommand before restarting the timer. Commands go to the device through
 * mProtocolManager as text lines ending in CR LF.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using SolteZo.Language;
using System.Windows;
using Microsoft.Win32;
using System.Threading;
using SolteZo.View;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Timers;
using System.Windows.Controls.Primitives;
using SolteZo;
using DevExpress.Xpf.Charts;
using ChartControl = DevExpress.Xpf.Charts.ChartControl;
using System.Security.Policy;
using System.Threading.Tasks;

namespace SolteZo.ViewModel
{
    /// <summary>
    /// 主界面的viewModel
    /// </summary>
    partial class MainViewModel : IValidationExceptionHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the light-path fault detail; the alert is shown only while the light-path fault
        /// flag is set.
        /// </summary>
        internal async void AsyncShowLightPathFaultMessage(object sender, EventArgs e)
        {
            if (isLightPath)
            {
                // The RFC 2 reply fills the light-path text; SendCommand returns after it.
                mProtocolManager.SendCommand("RFC 2\r\n");
                await AsyncAction.ShowMessageAsync(lightPathFaultContent);

            }
        }

        /// <summary>
        /// Shows the FPGA fault detail; any non-zero FPGA state shows the alert.
        /// </summary>
        private async void AsyncShowFPGAFaultMessage(object sender, EventArgs e)
        {
            if (isFPGA != 0)
            {
                await AsyncAction.ShowMessageAsync(fpgaFaultContent);
            }
        }

        /// <summary>
        /// Shows the other faults' detail; any non-zero state shows the alert.
        /// </summary>
        private async void AsyncShowOtherFaultMessage(object sender, EventArgs e)
        {
            if (isOther != 0)
            {
                await AsyncAction.ShowMessageAsync(otherFaultContent);
            }
        }



        /// <summary>
        /// Appends one row of the present readings to AfterSaleInfo\Info.csv under the working
        /// directory, and reports the file path on success.
        /// </summary>
        public async void SavePresentInfo()
        {
            mPollTimer.Stop();
            gIsSendCommand = false;
            try
            {
                var dir = Directory.GetCurrentDirectory() + "\\AfterSaleInfo";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var filename = dir + "\\Info.csv";
                // The header is written only when the file does not exist yet, so each later save
                // appends just a data row.
                var isNeedHeader = !File.Exists(filename);
                using (StreamWriter sw = new StreamWriter(filename, true, Encoding.Default))
                {
                    if (isNeedHeader)
                    {
                        sw.WriteLine("时间,软件版本号,上位机版本号,序列号,产品号,电流1,电流2,电流3,电流4,电流5,电流6,电流7,电流8," +
                            "电流报警,PD1,报警,PD2,报警,PD3,报警,PD4,报警,PD总报警," +
                            "温度1,报警,温度2,报警,温度3,报警,温度4,报警,QBH报警,电压报警,互锁-水冷机报警,报警码");
                    }
                    // The row holds 35 values, one per header column: 5 identity fields, 8
                    // currents, the current shield state, 4 PD value and shield pairs, the total
                    // PD shield state, 4 temperature and shield pairs, three alarm states and the
                    // alarm code. A change to one side needs the same change to the other.
                    var writestring = "'" + DateTime.Now.ToString("G") + "," + SoftVersion + "," + computerVersion + "," + sequenceNum + "," +
                        productNum + ",";
                    // Expects Currents to have at least 8 entries, PDValues, TValues and
                    // IsTAlarmShields at least 4, and IsPDAlarmShields at least 5, with index 4
                    // being the total PD alarm. Fewer entries throw IndexOutOfRangeException,
                    // which the catch reports.
                    for (int i = 0; i < 8; i++)
                    {
                        writestring += Currents[i] + ",";
                    }
                    writestring += (isCurrentShield ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    for (int i = 0; i < 4; i++)
                    {
                        writestring += PDValues[i] + ",";
                        writestring += (IsPDAlarmShields[i] ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    }
                    writestring += (IsPDAlarmShields[4] ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    for (int i = 0; i < 4; i++)
                    {
                        writestring += TValues[i] + ",";
                        writestring += (IsTAlarmShields[i] ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    }
                    writestring += (isQBHAlarm ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    writestring += (isVoltageAlarm ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    writestring += (isWaterColdAlarm ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded")) + ",";
                    writestring += alarmCode;
                    sw.WriteLine(writestring);
                }
                await AsyncAction.ShowMessageAsync(filename + LanguageService.GetString("Save successfully"));
            }
            catch (Exception ex)
            {
                // A failed save, such as a CSV held open by a spreadsheet program, is reported
                // instead of the success message, and polling resumes all the same.
                await AsyncAction.ShowMessageAsync(ex.Message);
            }
            // Sending is re-enabled before the timer restarts, once the message await has
            // returned.
            gIsSendCommand = true;
            mPollTimer.Start();
        }

        /// <summary>
        /// Switches the laser's fault output to the other state (WFOUT 1 on, WFOUT 0 off).
        /// </summary>
        public void FaultOutputOpen()
        {
            IsFaultOutputOpen = !IsFaultOutputOpen;
            mProtocolManager.SendCommand("WFOUT " + (IsFaultOutputOpen ? "1" : "0") + "\r\n");
        }

        /// <summary>
        /// Reads the device's fault log with RFRAM and opens it in Notepad as a text file named by
        /// the time of the request.
        /// </summary>
        public async void ReadFaultInfo()
        {
            // The baud check applies only while the UART is connected, and the rate is read from
            // the text of UartName.
            if (isUartConnected && !UartName.Contains("115200"))
            {
                MessageBox.Show(LanguageService.GetString("Only support 115200 baud rate,please modify baud rate!"));
                return;
            }

            mPollTimer.Stop();
            gIsSendCommand = false;
            Thread.Sleep(100);
            var dir = Directory.GetCurrentDirectory() + "\\AfterSaleInfo";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The name is stored in troubleInfoFileName before RFRAM is sent. After the wait
            // below, the code expects a file at that path; if it is missing, StreamReader throws
            // into the catch.
            troubleInfoFileName = dir +
                                  string.Format("\\TroubleInfo{0}.txt", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            mProtocolManager.SendCommand("RFRAM\r\n");

            // The blur on the window and the prompt tip stay until the read ends either way.
            WindowsEffect = new BlurEffect();
            PromptViewModel tipData = new PromptViewModel(LanguageService.GetString("Updating"));
            var tip = new PromptTip(tipData);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                tip.Show();
            }));

            try
            {
                // The file work runs off the UI thread so the prompt can keep animating, and the
                // await resumes on the captured UI context before tip.Close.
                await TaskEx.Run(() =>
                {
                    Thread.Sleep(BOARDCAST_INTERNAL);
                    // The log is rewritten into a second file, named by the time after the wait,
                    // which then replaces the original at troubleInfoFileName.
                    var errorPath = dir + string.Format("\\TroubleInfo{0}.txt", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    using (var rd = new StreamReader(troubleInfoFileName, true))
                    {
                        using (var sw = new StreamWriter(errorPath, false))
                        {
                            while (!rd.EndOfStream)
                            {
                                var text = rd.ReadLine().Trim().Split(' ');
                                // A field 7 below 10 gets a leading zero, so 5 becomes 05; a
                                // non-numeric field 7 is kept as it is.
                                if (text.Length > 7 && int.TryParse(text[7], out int code) && code < 10)
                                {
                                    text[7] = text[7].PadLeft(2, '0');
                                }
                                // Lines with fewer than 7 fields are dropped. Fields 0 to 5 are
                                // padded to two digits and written as a date and time, and all
                                // fields from 6 on are joined without spaces, so "23 5 7 9 3 1 E
                                // 5" gives "23-05-07 09:03:01  E05".
                                if (text.Length > 6)
                                    sw.WriteLine(string.Format("{0}-{1}-{2} {3}:{4}:{5}  {6}", text[0].PadLeft(2, '0'), text[1].PadLeft(2, '0'), text[2].PadLeft(2, '0'), text[3].PadLeft(2, '0'), text[4].PadLeft(2, '0'), text[5].PadLeft(2, '0'), String.Join("", text.Skip(6))));
                            }
                        }
                    }
                    File.Delete(troubleInfoFileName);
                    File.Move(errorPath, troubleInfoFileName);
                });


                tip.Close();

                await AsyncAction.ShowMessageAsync(LanguageService.GetString("Read completed"));
                // Notepad opens the rewritten file only after the completion message's await
                // returns.
                Process.Start("notepad.exe", troubleInfoFileName);
            }
            catch (Exception ex)
            {
                // With no fault log to read (RFRAM answered with an error code or not at all),
                // the error is shown instead, and polling resumes all the same.
                tip.Close();
                await AsyncAction.ShowMessageAsync(ex.Message);
            }
            // Reached after both success and failure, so the blur is removed and polling resumes
            // in either case.
            WindowsEffect = null;
            gIsSendCommand = true;
            mPollTimer.Start();
        }
    }
}
