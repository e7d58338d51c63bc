/*
 * Turns each reply from the device protocol into view-model state. MProtocol_ProtocolGetEvent
 * receives a ProtocolItem whose para holds the command as sent and whose value holds the device's
 * answer, and picks a branch by command name. Free-form answers go to a message box, and write
 * commands (para starting with W) only change the status line. Read commands update bound
 * properties, the module collections, the analysis curves and the fault texts. Fault handling
 * spans several replies: RFS and RFC raise flags and open lock windows, and RFC 1 to RFC 7 rebuild
 * the per-group fault texts before signalling systemFaultEvent or faultOccurEvent. Layout replies
 * (RDN, RTPOS, RPDPOS, RDP) build the module lists that later value and alarm replies index into,
 * and any parse failure is caught and logged without undoing state already written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SolteZo.Language;
using Spire.Xls;
using SolteZo.Model;
using System.Text.RegularExpressions;
using SolteZo.View;
using System.Windows.Interactivity;
using System.Threading.Tasks;
namespace SolteZo.ViewModel
{
    partial class MainViewModel : INotifyPropertyChanged, IValidationExceptionHandler
    {
        /// <summary>
        /// Handles one protocol reply. obj.para is the command text, with any module number after a
        /// space (for example "RT 2"), and obj.value is the answer. Branches are tried from top to
        /// bottom and the first match wins. An E0 or E1 answer to any read command is therefore
        /// handled by those two checks, whatever the command. Exact-match commands such as "RFC 1"
        /// are kept apart from the prefix and Contains tests. UI windows are opened through the
        /// dispatcher, while most properties are assigned directly.
        /// </summary>
        private void MProtocol_ProtocolGetEvent(ProtocolItem obj)
        {
            // commandstr is declared before the try so that the catch can log it together with the
            // raw value.
            string commandstr = obj.para;
            try
            {
                // isFree marks an answer that is not parsed here. It is shown to the user as
                // command:answer, and nothing else changes apart from the OLOGIN case.
                if (obj.isFree)
                {
                    string answer = obj.value;
                    if (commandstr.Equals("OLOGIN"))
                    {
                        // A free-form OLOGIN answer also turns on the red light visibility flag
                        // before the answer is shown.
                        IsRedLightVisibility = true;
                    }
                    // The message box call runs on a background task, so the handler does not wait
                    // on it.
                    TaskEx.Run(() =>
                    {
                        MessageBoxEx.Show(commandstr + ":" + answer, LanguageService.GetString("Answer"), false);
                    });
                }
                else
                {
                    // Write commands all start with W. Their answer is E0 for failure, OK for
                    // success, or anything else, and they only ever change StatusContent.
                    if (obj.para.StartsWith("W"))
                    {

                        if (obj.value.Equals("E0"))
                        {
                            StatusContent = commandstr + LanguageService.GetString("Fail to write command");
                        }
                        else if (obj.value.Equals("OK"))
                        {
                            // A successful password write (WPWD) shows a fixed text rather than
                            // the command text followed by the success text.
                            if (obj.para.Contains("WPWD"))
                            {

                                StatusContent = LanguageService.GetString("Secret right");
                            }
                            else
                            {
                                StatusContent = commandstr + LanguageService.GetString("Success to write command");
                            }
                        }
                        else
                        {
                            // A password write answering COUNTOUT leaves the status line
                            // unchanged. Any other unexpected answer is reported after the command
                            // name.
                            if (!(obj.para.Contains("WPWD") && obj.value.Equals("COUNTOUT")))
                            {
                                StatusContent = commandstr + LanguageService.GetString("Disable to recognize value") + obj.value;
                            }
                        }
                    }
                    else
                    {

                        // Read commands. E0 and E1 are checked first for every read command. E0
                        // also resets the display for the few commands below that have an empty
                        // state.
                        if (obj.value.Equals("E0"))
                        {
                            // A failed humidity read blanks both temperature and humidity instead
                            // of logging an error.
                            if (obj.para.Equals("RHUMI"))
                            {
                                HumidityRecv = TemRecv = LanguageService.GetString("None");
                            }
                            else
                            {
                                // Any other read command that fails logs the failure with its
                                // command text.
                                mLog.Error(string.Format(LanguageService.GetString("Send Replay"), commandstr) + "ERROR");
                            }
                            // These checks run after the logging step, so these commands both log
                            // and reset their state. RQBHFMG and RFMMSK clear their discharge
                            // flags, and RFLOW and RQBHFLOW show the not-signed text.
                            if (obj.para.Equals("RQBHFMG"))
                            {
                                IsHaveQBHDischarge = false;
                            }
                            if (obj.para.Equals("RFMMSK"))
                            {
                                IsHaveLaserDischarge = false;
                            }
                            if (obj.para.Equals("RFLOW"))
                            {

                                Discharge = LanguageService.GetString("Not Sign");
                            }
                            if (obj.para.Equals("RQBHFLOW"))
                            {
                                QBHDischarge = LanguageService.GetString("Not Sign");
                            }
                        }
                        else if (obj.value.Equals("E1"))
                        {
                            // E1 is logged as no power. Unlike E0, it resets no display value.
                            mLog.Error(string.Format(LanguageService.GetString("Send Replay"), commandstr) + "No Power");
                        }
                        else if (obj.para.Equals("RULONT"))
                        {
                            // Total light-out time arrives as two integers and is shown
                            // zero-padded, so "3 7" becomes "03:07". Any other token count is
                            // ignored, and a non-numeric token throws to the outer catch.
                            string[] vs = obj.value.Split(' ');
                            if (vs.Length == 2)
                            {
                                UserLightOutTotalTime = string.Format("{0:D2}:{1:D2}", Convert.ToInt32(vs[0]), Convert.ToInt32(vs[1]));
                            }
                        }
                        else if (obj.para.Equals("REN"))
                        {

                            // Only a single 0 or 1 is accepted. isDeviceEnabled also decides later
                            // whether RP and RCPR feed the set power or zero into the analysis
                            // data.
                            if (Regex.IsMatch(obj.value, "^(0|1)$"))
                            {
                                isDeviceEnabled = obj.value == "1" ? true : false;
                                // UpdateOpenBtnContent is called with the new state on every valid
                                // REN reply, even when the state did not change.
                                UpdateOpenBtnContent(isDeviceEnabled);
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RDN"))
                        {
                            // This is the number of sub-modules. When it differs from
                            // App.gSubDeviceCount, SubModulars is rebuilt with modules numbered 1
                            // to n and the analysis channel list is refreshed. An unchanged count
                            // keeps the existing module objects and their data.
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                if (App.gSubDeviceCount != int.Parse(obj.value))
                                {
                                    int deviceNum = int.Parse(obj.value);
                                    App.gSubDeviceCount = deviceNum;
                                    SubModulars.Clear();
                                    for (int i = 0; i < deviceNum; i++)
                                    {
                                        SubModulars.Add(new SubModular(i + 1));
                                    }
                                    AnalysisVM.UpdateControlChannelList();

                                }



                                // Visibility is set on every RDN reply, for slots 1 to n. Slot 0
                                // is not touched, and this loop only sets true, so slots above a
                                // smaller new count keep their earlier value here. For "3", slots
                                // 1, 2 and 3 become visible.
                                int num = int.Parse(obj.value);
                                for (int i = 1; i < num + 1; i++)
                                {
                                    IsMod_Visibility[i] = true;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Contains("RNEN "))
                        {
                            // The module number follows the space in the command, so "RNEN 3"
                            // updates slot 3 of both IsMod_Checked and BackgroundColor.
                            int tag = Convert.ToInt32(obj.para.Split(' ')[1]);
                            if (obj.value.Equals("E0") || obj.value.Equals("E1"))
                            {
                                IsMod_Checked[tag] = false;
                            }
                            else
                            {
                                // Only an exact 1 after trimming counts as enabled. An enabled row
                                // is painted SpringGreen, and any other answer makes it
                                // transparent.
                                IsMod_Checked[tag] = obj.value.Trim() == "1" ? true : false;
                                BackgroundColor[tag] = obj.value.Trim() == "1" ? Brushes.SpringGreen : Brushes.Transparent;
                            }
                        }
                        else if (obj.para.Equals("RLOCK"))
                        {
                            // RLOCK reports the main lock. FOREVER hides the countdown, N stores N
                            // and hides it, and a list of numbers shows the remaining time.
                            if (obj.value.Equals("FOREVER"))
                            {
                                RemainDaysVisible = Visibility.Collapsed;
                            }
                            else if (obj.value.Equals("N"))
                            {
                                RemainDays = obj.value;
                                RemainDaysVisible = Visibility.Collapsed;

                            }
                            else if (Regex.IsMatch(obj.value, "^([0-9]+( ?))+$"))
                            {
                                // A numeric answer marks the shared countdown text as the main
                                // lock's. RKEY sets IsSubSecret true for the sub lock.
                                IsSubSecret = false;
                                string[] days = obj.value.Split(' ');
                                // One token is a whole day count, so "12" shows 12 followed by the
                                // Days text. Three tokens are days, hours and minutes. Any other
                                // count changes only IsSubSecret.
                                if (days.Length == 1)
                                {
                                    RemainDays = days[0] + LanguageService.GetString("Days");
                                    RemainDaysVisible = Visibility.Visible;
                                }
                                else if (days.Length == 3)
                                {
                                    // With days above zero, only the days are shown. With zero
                                    // days the hours and minutes are shown, so "0 5 7" becomes
                                    // "05:07". The visibility is also flipped between Visible and
                                    // Hidden on each reply, so repeated replies make the value
                                    // blink.
                                    if (int.Parse(days[0]) > 0)
                                    {
                                        RemainDays = days[0] + LanguageService.GetString("Days");
                                        RemainDaysVisible = Visibility.Visible;
                                    }
                                    else
                                    {
                                        RemainDays = string.Format("{0:D2}:{1:D2}", int.Parse(days[1]), int.Parse(days[2]));
                                        RemainDaysVisible = RemainDaysVisible == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RKEY"))
                        {
                            // RKEY mirrors RLOCK for the sub lock. It writes the same RemainDays
                            // text but drives SubRemainDaysVisible, and it has no FOREVER case.
                            if (obj.value.Equals("N"))
                            {
                                SubRemainDaysVisible = Visibility.Collapsed;
                            }
                            else if (Regex.IsMatch(obj.value, "^([0-9]+( ?))+$"))
                            {
                                // IsSubSecret set to true marks the shared RemainDays text as
                                // belonging to the sub lock.
                                IsSubSecret = true;
                                string[] days = obj.value.Split(' ');
                                if (days.Length == 1)
                                {
                                    RemainDays = days[0] + LanguageService.GetString("Days");
                                    SubRemainDaysVisible = Visibility.Visible;
                                }
                                else if (days.Length == 3)
                                {

                                    // The split is the same as for RLOCK: the day count when it is
                                    // above zero, otherwise a blinking hh:mm built from the second
                                    // and third tokens.
                                    if (int.Parse(days[0]) > 0)
                                    {
                                        RemainDays = days[0] + LanguageService.GetString("Days");
                                        SubRemainDaysVisible = Visibility.Visible;
                                    }
                                    else
                                    {
                                        RemainDays = string.Format("{0:D2}:{1:D2}", int.Parse(days[1]), int.Parse(days[2]));
                                        // SubRemainDaysVisible blinks here the same way
                                        // RemainDaysVisible does under RLOCK.
                                        SubRemainDaysVisible = SubRemainDaysVisible == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RMMODE"))
                        {
                            // RMMODE, RPIMODE and RENMODE each accept only a single 0 or 1, and
                            // map 1 to true.
                            if (Regex.IsMatch(obj.value, "^(0|1)$"))
                            {
                                IsModuleInter = obj.value == "0" ? false : true;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RPIMODE"))
                        {
                            if (Regex.IsMatch(obj.value, "^(0|1)$"))
                            {
                                IsPowerInter = obj.value == "0" ? false : true;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RHUMI"))
                        {
                            // Temperature comes in tenths of a degree and humidity as a whole
                            // percentage, so "253 45" shows 25.3℃ and 45%. The pattern already
                            // requires exactly two tokens.
                            if (Regex.IsMatch(obj.value, "^[0-9]+ [0-9]+$"))
                            {
                                string[] temStrArray = obj.value.Split(' ');
                                if (temStrArray.Length == 2)
                                {
                                    TemRecv = (double.Parse(temStrArray[0]) / 10).ToString() + "℃";
                                    HumidityRecv = temStrArray[1] + "%";
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RP"))
                        {


                            // This is output power. When productNum contains ratedPower, the raw
                            // value is shown. Otherwise the value is shown as a percentage of
                            // RatedPower with one decimal, so 500 against 1000 gives 50.0. A
                            // RatedPower that does not parse throws to the outer catch.
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                if (productNum != null && productNum.Contains(ratedPower))
                                {
                                    PowerRecv = obj.value;
                                }
                                else
                                {
                                    double powerRate = (double.Parse(obj.value) / double.Parse(RatedPower));
                                    PowerRecv = string.Format("{0:F1}", powerRate * 100);
                                }
                                // The analysis curve records the set power while the device is
                                // enabled, and 0 otherwise, not the measured power. The logging
                                // and plotting run on a background task.
                                TaskEx.Run(() =>
                                {
                                    mLog.Info("POWER = " + PowerRecv);
                                    if (isDeviceEnabled)
                                    {
                                        // SetPowerRecvOn is kept up to date by the RCPR branch.
                                        // Both it and isDeviceEnabled are read when the task runs,
                                        // so they hold whatever RCPR and REN stored last.
                                        AnalysisVM.AddPower(Convert.ToDouble(SetPowerRecvOn));
                                    }
                                    else
                                    {
                                        AnalysisVM.AddPower(0);
                                    }
                                });
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RCMF"))
                        {
                            // RCMF, RCBI and RCDC store the digits as text without conversion. A
                            // non-numeric answer is only logged.
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                FrequencyRecv = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RCBI"))
                        {
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                OffsetCurrent = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RCDC"))
                        {
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                DutyCycleRecv = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RSN"))
                        {
                            // The serial number is accepted on length alone, from 9 to 12
                            // characters, and its content is not checked.
                            if (obj.value.Count() >= 9 && obj.value.Count() <= 12)
                            {
                                SequenceNum = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if(obj.para.Equals("RPN")){
                            // The product number is stored as sent, with no format check. The RP
                            // branch reads productNum when it chooses how to show power.
                            ProductNum = obj.value;
                        }
                        else if (obj.para.Equals("REXSIG"))
                        {
                            // External signal state arrives as an enable flag, a PWM flag and an
                            // AD reading. For example, "1 0 512" gives IsEn true, IsPWM false and
                            // ADValue 512.
                            if (Regex.IsMatch(obj.value, @"^(0|1) (0|1) [0-9]+$"))
                            {
                                string[] exSigArr = obj.value.Split(' ');
                                if (exSigArr.Length == 3)
                                {
                                    IsEn =  exSigArr[0] == "1" ? true : false;
                                    IsPWM =  exSigArr[1] == "1" ? true : false;
                                    ADValue =  exSigArr[2];
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RWAVE"))
                        {
                            // A non-numeric wave number is dropped without a log entry.
                            if (Regex.IsMatch(obj.value, "^[0-9]+$"))
                            {
                                RunningWaveNo = obj.value;
                            }
                        }

                        else if (obj.para.Equals("RFC"))
                        {
                            // RFC lists the fault groups that are active. ExtraSignalFault is
                            // cleared on every reply, and the rest runs only when isMutiVisible is
                            // set.
                            ExtraSignalFault = "";
                            if (isMutiVisible)
                            {
                                // All seven group texts and flags are reset before the codes are
                                // read, so a group missing from this reply stops showing as
                                // faulty. The RFC 1 to RFC 7 replies fill the group texts again.
                                systemFaultContent = "";
                                voltageFaultContent = "";
                                currentFaultContent = "";
                                temFaultContent = "";
                                lightPathFaultContent = "";
                                communicationFaultContent = "";
                                useFaultContent = "";
                                isSystem = false;
                                isCommunication = false;
                                isVoltage = false;
                                isLightPath = false;
                                isTem = false;
                                isCurrent = false;
                                isUse = false;

                                // Each space-separated token is a group code from 1 to 7, and
                                // other numbers are ignored. A non-numeric token throws to the
                                // outer catch, which leaves the flags partly set and the
                                // notifications below unsent.
                                string[] fauleStr = obj.value.Split(' ');
                                foreach (var fs in fauleStr)
                                {

                                    int fsInt = Convert.ToInt32(fs);
                                    switch (fsInt)
                                    {
                                        case 1:
                                            isSystem = true;
                                            // Group 1 reads its codes (RFC 1) and starts
                                            // SystemFault on a background task. The other groups
                                            // only raise their flags.
                                            TaskEx.Run(() =>
                                            {
                                                // The RFC 1 request is sent only when comm reports
                                                // an open port, but SystemFault is called either
                                                // way.
                                                isAutoSendRFS1 = true;
                                                if (comm != null && comm.IsOpened())
                                                {
                                                    mProtocolManager.SendCommand("RFC 1\r\n");
                                                }
                                                SystemFault();
                                            });
                                            break;
                                        case 2:
                                            isLightPath = true;
                                            break;
                                        case 3:
                                            isTem = true;
                                            break;
                                        case 4:
                                            isCurrent = true;
                                            break;
                                        case 5:
                                            isVoltage = true;
                                            break;
                                        case 6:
                                            isCommunication = true;
                                            break;
                                        case 7:
                                            // Group 7 is not flagged when the latest RFS reply
                                            // held only humidity code 8, because RFS shows that
                                            // state as a tip.
                                            if(!isOnlyHumidityHigh)
                                            {
                                                isUse = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // The flags above are written directly, so change notifications
                                // for the seven matching properties are raised here, once the
                                // whole list has been read.
                                OnPropertyChanged("IsSystem");
                                OnPropertyChanged("IsLightPath");
                                OnPropertyChanged("IsTem");
                                OnPropertyChanged("IsCurrent");
                                OnPropertyChanged("IsVoltage");
                                OnPropertyChanged("IsCommunication");
                                OnPropertyChanged("IsUse");

                            }
                        }
                        else if (obj.para.Equals("RATIME"))
                        {
                            // Absolute time arrives as six numbers. Each is converted with
                            // Convert.ToByte, so a value above 255 throws to the outer catch. The
                            // first field and the last three are padded to two digits, while the
                            // second and third are printed as they are.
                            if (Regex.IsMatch(obj.value, @"^([0-9]+ ){5}[0-9]+$"))
                            {
                                string[] timestr = obj.value.Split(' ');
                                if (timestr.Length == 6)
                                {
                                    AbsoluteTimeStr = string.Format("{0:D2}/{1:D}/{2:D} {3:D2}:{4:D2}:{5:D2}", Convert.ToByte(timestr[0]), Convert.ToByte(timestr[1]), Convert.ToByte(timestr[2]), Convert.ToByte(timestr[3]), Convert.ToByte(timestr[4]), Convert.ToByte(timestr[5]));
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RENMODE"))
                        {
                            if (Regex.IsMatch(obj.value, "^(0|1)$"))
                            {
                                IsEnableInter = obj.value == "0" ? false : true;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RLED"))
                        {
                            // LED state is a bit mask of one or two digits: bit 1 is battery, bit
                            // 2 is light out (also copied to IsEnable), bit 4 is warning and bit 8
                            // is red light. For 10 (binary 1010), IsLightOut, IsEnable and
                            // IsRedLightOut are true and the rest are false.
                            if (Regex.IsMatch(obj.value, "^[0-9]{1,2}$"))
                            {
                                uint ledFlag = Convert.ToUInt32(obj.value);

                                IsBattery = ((ledFlag & (0x01)) == 0x01) ? true : false;
                                IsLightOut = ((ledFlag & (0x02)) == 0x02) ? true : false;
                                IsEnable = IsLightOut;
                                IsWarning = ((ledFlag & (0x04)) == 0x04) ? true : false;
                                IsRedLightOut = ((ledFlag & (0x08)) == 0x08) ? true : false;

                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RBWT"))
                        {
                            // Only the exact answer SOLTEZO marks the laser as connected. Any
                            // other answer is logged, and IsLaserConnected is not set false here.
                            if (obj.value.Equals("SOLTEZO"))
                            {
                                IsLaserConnected = true;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.StartsWith("RT "))
                        {
                            // These are per-module temperatures. The number after the space
                            // selects the module: 0 for MainModulars and n for SubModulars[n - 1].
                            // Values are in tenths of a degree, so "253" shows 25.3.
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?))*$"))
                            {
                                int index = int.Parse(obj.para.Trim().Split(' ')[1]);
                                string[] strs = obj.value.Trim().Split(' ');
                                try
                                {
                                    // The update and the analysis feed run on a background task.
                                    // strs and index are locals captured by the lambda, so a later
                                    // reply does not change them. The surrounding catch only sees
                                    // failures in starting the task, not failures inside the loop.
                                    TaskEx.Run(() =>
                                    {
                                        //如果是主控模组，因为第0位的报文是整机温度，所以需要加1，用于与协议对应****增加实时分析数据

                                        for (int j = 0; j < strs.Length; j++)
                                        {
                                            if (index == 0)
                                            {
                                                // Slot 0 of each Temperatures list holds the header
                                                // row that RTPOS puts first, so reading j goes to
                                                // slot j + 1. The reading is also passed to
                                                // AnalysisVM under that row's name.
                                                MainModulars.Temperatures[j + 1].Factor = (Convert.ToDouble(strs[j]) / 10.0).ToString("F1");
                                                AnalysisVM.AddTemperature(index, (MainModulars.Temperatures[j + 1] as Item).Name, Convert.ToDouble(strs[j]) / 10.0);

                                            }
                                            else
                                            {
                                                SubModulars[index - 1].Temperatures[j + 1].Factor = (Convert.ToDouble(strs[j]) / 10.0).ToString("F1");
                                                AnalysisVM.AddTemperature(index, (SubModulars[index - 1].Temperatures[j + 1] as Item).Name, Convert.ToDouble(strs[j]) / 10.0);
                                            }
                                        }
                                    });

                                }
                                catch (Exception)
                                {

                                    throw;
                                }

                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RT"))
                        {
                            // The single device's temperatures fill TValues as RPD fills PDValues.
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?)){4}$"))
                            {
                                // Exactly four numbers are accepted. They fill TValues from slot
                                // 0, as text.
                                string[] strs = obj.value.Split(' ');
                                for (int j = 0; j < strs.Length; j++)
                                {
                                    TValues[j] = strs[j];
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Contains("RI "))
                        {

                            // These are the currents of sub-module n, written from slot 1 because
                            // slot 0 holds the header row that RDP adds. Index n selects
                            // SubModulars[n - 1].
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?))*$"))
                            {
                                string[] strs = obj.value.Split(' ');
                                int index = int.Parse(obj.para.Split(' ')[1]);
                                for (int j = 0; j < strs.Length; j++)
                                {
                                    SubModulars[index - 1].Currents[j + 1].Factor = strs[j];
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RI"))
                        {
                            // All eight Currents slots are blanked before filling, so a shorter
                            // list leaves the later slots empty instead of showing old values. For
                            // "12 15", slots 0 and 1 get 12 and 15 and slots 2 to 7 are empty.
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?))+$"))
                            {
                                //先将电流值清空
                                for (int i = 0; i < 8; i++)
                                {
                                    Currents[i] = "";
                                }
                                string[] strs = obj.value.Split(' ');
                                for (int j = 0; j < strs.Length; j++)
                                {
                                    Currents[j] = strs[j];
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Contains("RIALM "))
                        {
                            // These are current shield flags per sub-module, applied only in the
                            // multi-module view. Row i (counting from 1) takes token i - 1, and 1
                            // shows Shielded. A list shorter than the rows throws to the outer
                            // catch after the earlier rows have been updated.
                            if (Regex.IsMatch(obj.value, @"^((1|0)( ?))*$"))
                            {
                                if (isMutiVisible)
                                {
                                    string[] strTemp = obj.value.Split(' ');
                                    SubModular subModular = SubModulars[int.Parse(obj.para.Split(' ')[1]) - 1];
                                    for (int index = 1; index < subModular.Currents.Count; index++)
                                    {
                                        subModular.Currents[index].Status = strTemp[index - 1] == "1" ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded");
                                    }
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RIALM"))
                        {
                            // This is the single-module current shield: Y shields and N unshields.
                            if (Regex.IsMatch(obj.value, "^(Y|N)$"))
                            {
                                IsCurrentShield = obj.value == "Y" ? true : false;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }

                        else if (obj.para.Contains("RPD "))
                        {
                            // These are per-module PD readings, up to four numbers, stored as text
                            // from slot 1 after the header row. Module 0 is MainModulars and
                            // module n is SubModulars[n - 1].
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?)){0,4}$"))
                            {
                                string[] strs = obj.value.Split(' ');
                                int index = int.Parse(obj.para.Split(' ')[1]);
                                string[] strtemp = new string[strs.Length];
                                for (int j = 0; j < strs.Length; j++)
                                {
                                    strtemp[j] = strs[j];
                                    if (index == 0)
                                    {
                                        MainModulars.PDs[j + 1].Factor = strtemp[j];
                                    }
                                    else
                                    {
                                        SubModulars[index - 1].PDs[j + 1].Factor = strtemp[j];
                                    }
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RPD"))
                        {
                            // These are four PD readings for the single-module view, stored in
                            // PDValues from slot 0.
                            if (Regex.IsMatch(obj.value, @"^(\d+( ?)){4}$"))
                            {
                                string[] strs = obj.value.Split(' ');
                                for (int j = 0; j < strs.Length; j++)
                                {
                                    PDValues[j] = strs[j];
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Contains("RVALM "))
                        {
                            // In the multi-module view the voltage alarm goes to MainModulars,
                            // otherwise to the single-module IsVoltageAlarm. The module number in
                            // the command is not used.
                            if (Regex.IsMatch(obj.value, "^(1|0)$"))
                            {
                                if (isMutiVisible)
                                {
                                    MainModulars.IsVoltageAlarm = obj.value == "1" ? true : false;
                                }
                                else
                                {
                                    IsVoltageAlarm = obj.value == "1" ? true : false;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RWCALM"))
                        {
                            // In the multi-module view the water-cooling alarm sets
                            // MainModulars.IsLock, otherwise it sets IsWaterColdAlarm.
                            if (Regex.IsMatch(obj.value, "^(1|0)$"))
                            {
                                if (isMutiVisible)
                                {
                                    MainModulars.IsLock = obj.value == "1" ? true : false;
                                }
                                else
                                {
                                    IsWaterColdAlarm = obj.value == "1" ? true : false;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RQBHALM"))
                        {
                            // The QBH alarm is split the same way, between MainModulars.IsQBH and
                            // IsQBHAlarm.
                            if (Regex.IsMatch(obj.value, "^(1|0)$"))
                            {
                                if (isMutiVisible)
                                {
                                    MainModulars.IsQBH = obj.value == "1" ? true : false;
                                }
                                else
                                {
                                    IsQBHAlarm = obj.value == "1" ? true : false;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Contains("RPDALM "))
                        {
                            // These are PD shield flags per module. Each row is matched to a token
                            // by the last character of its name. '1' has char code 49, so PD4 ends
                            // in '4' (52) and reads token 3. Rows come from RPDPOS, so PDs that
                            // were skipped there do not shift the tokens of the others.
                            if (Regex.IsMatch(obj.value, "^((1|0)( ?))*$"))
                            {
                                if (isMutiVisible)
                                {
                                    string[] strTemp = obj.value.Split(' ');
                                    int index = int.Parse(obj.para.Split(' ')[1]);
                                    Modular modular = null;
                                    if (index == 0)
                                    {
                                        modular = MainModulars;
                                    }
                                    else
                                    {
                                        modular = SubModulars[index - 1];
                                    }
                                    for (int i = 1; i < modular.PDs.Count; i++)
                                    {
                                        modular.PDs[i].Status = strTemp[((modular.PDs[i] as Item).Name.Last()) - 49] == "1" ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded");
                                    }
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RPDALMSK"))
                        {

                            // Exactly five Y or N flags are accepted. They fill IsPDAlarmShields
                            // from slot 0.
                            if (Regex.IsMatch(obj.value, "^((Y|N)( ?)){5}$"))
                            {
                                string[] values = obj.value.Split(' ');
                                for (int i = 0; i < values.Length; i++)
                                {
                                    IsPDAlarmShields[i] = values[i] == "Y" ? true : false;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Contains("RTALM "))
                        {
                            // These are temperature shield flags per module, matched to tokens by
                            // the last character of each row name, as in the PD case, so
                            // Temperature3 reads token 2. Unlike the PD and current cases, this
                            // applies in both views.
                            if (Regex.IsMatch(obj.value, "^((1|0)( ?))*$"))
                            {
                                string[] strTemp = obj.value.Split(' ');
                                int index = int.Parse(obj.para.Split(' ')[1]);
                                Modular modular = null;
                                if (index == 0)
                                {
                                    modular = MainModulars;
                                }
                                else
                                {
                                    modular = SubModulars[index - 1];
                                }
                                for (int i = 1; i < modular.Temperatures.Count; i++)
                                {
                                    modular.Temperatures[i].Status = strTemp[((modular.Temperatures[i] as Item).Name.Last()) - 49] == "1" ? LanguageService.GetString("Shielded") : LanguageService.GetString("Unshielded");
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RTALM"))
                        {
                            // These are single-module temperature shields. The indexes of
                            // unshielded sensors go to AnalysisVM.UpdateSingleCurve, so "Y N N Y"
                            // passes 1 and 2.
                            if (Regex.IsMatch(obj.value, "^((Y|N)( ?))+$"))
                            {
                                string[] values = obj.value.Split(' ');
                                List<int> unshieldTemIndex = new List<int>();
                                for (int i = 0; i < values.Length; i++)
                                {
                                    IsTAlarmShields[i] = values[i] == "Y" ? true : false;
                                    //需要显示的温度曲线对应的温度编号
                                    if (!IsTAlarmShields[i])
                                    {
                                        unshieldTemIndex.Add(i);
                                    }
                                }
                                AnalysisVM.UpdateSingleCurve(unshieldTemIndex);
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.StartsWith("RRALR "))
                        {
                            // Red light power is stored as text. The module number in the command
                            // is not read.
                            if (Regex.IsMatch(obj.value, "^\\d+$"))
                            {
                                RedlightPowerRecv = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.StartsWith("RRAL "))
                        {
                            // This is the red light state of module n, from the number after the
                            // space. 1 checks the row and paints it LightPink, and any other
                            // answer clears both.
                            int tag = Convert.ToInt32(obj.para.Split(' ')[1]);
                            if (obj.value.Equals("E0") || obj.value.Equals("E1"))
                            {
                                IsRedLight_Checked[tag] = false;
                            }
                            else
                            {
                                IsRedLight_Checked[tag] = obj.value.Trim() == "1" ? true : false;
                                RedLightBackgroundColor[tag] = obj.value.Trim() == "1" ? Brushes.LightPink : Brushes.Transparent;
                            }
                        }
                        else if (obj.para.Equals("RQBHFMG"))
                        {
                            // For QBH discharge, 0 means none and any other number means present.
                            // Non-numeric answers are dropped without a log entry.
                            if (Regex.IsMatch(obj.value, @"^\d+$"))
                            {
                                if (obj.value.Equals("0"))
                                {
                                    IsHaveQBHDischarge = false;
                                }
                                else
                                {
                                    IsHaveQBHDischarge = true;
                                }

                            }
                        }
                        else if (obj.para.Equals("RQBHFLOW"))
                        {
                            // QBH flow is shown with one decimal. With isNewFlowMeter the value is
                            // in tenths, so "125" shows 12.5L/min. Without it, "125" shows
                            // 125.0L/min. RFMNUM sets the meter type.
                            if (Regex.IsMatch(obj.value, @"^\d+$"))
                            {
                                QBHDischarge = string.Format("{0:F1}L/min", double.Parse(obj.value) / (isNewFlowMeter ? 10 : 1));
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RFLOW 1"))
                        {
                            // The flow of channel 1 is shown as the raw digits with no scaling,
                            // unlike RFLOW.
                            if (Regex.IsMatch(obj.value, @"^\d+$"))
                            {
                                Discharge = obj.value + "L/min";
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RFLOW"))
                        {
                            // Laser flow may carry one decimal place. It is scaled by the meter
                            // type, as for RQBHFLOW.
                            if (Regex.IsMatch(obj.value, @"^(\d+[.]?\d?)$"))
                            {
                                Discharge = string.Format("{0:F1}L/min", double.Parse(obj.value) / (isNewFlowMeter ? 10 : 1));
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }
                        }
                        else if (obj.para.Equals("RFMMSK"))
                        {
                            // For the laser flow mask, 1 means no laser discharge and any other
                            // number means present. This is the opposite sense from RQBHFMG, where
                            // 0 means none.
                            if (Regex.IsMatch(obj.value, @"^\d+$"))
                            {
                                if (obj.value.Equals("1"))
                                {
                                    IsHaveLaserDischarge = false;
                                }
                                else
                                {
                                    IsHaveLaserDischarge = true;
                                }
                            }
                        }
                        else if (obj.para.Equals("RCPR"))
                        {

                            if (Regex.IsMatch(obj.value, @"^(\d+[.]?\d?)$"))
                            {
                                SetPowerRecv = obj.value;
                                // SetPowerRecvOn holds the set power only while the device is
                                // enabled. It is what RP feeds to the analysis curve.
                                if (isDeviceEnabled)
                                {
                                    SetPowerRecvOn = obj.value;
                                }
                                else
                                {
                                    SetPowerRecvOn = "0";
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RRP"))
                        {
                            if (Regex.IsMatch(obj.value, "^\\d+$"))
                            {
                                // Rated power is stored as text. RP divides by it to get the
                                // percentage.
                                RatedPower = obj.value;
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }

                        else if (obj.para.Equals("RFML"))
                        {
                            if (Regex.IsMatch(obj.value, "^\\d+$"))
                            {
                                // The flow lower limit is parsed to an int. Digits beyond the int
                                // range throw to the outer catch.
                                flowLowerLimit = Convert.ToInt32(obj.value);
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RFRAM"))
                        {
                            // Fault records are appended to troubleInfoFileName, opening and
                            // closing the file on each reply. The text 99 becomes a line break and
                            // a space ends each chunk, so "12 99 34" is written as "12 ", a line
                            // break, then " 34 ".
                            using (StreamWriter sw = new StreamWriter(troubleInfoFileName, true))
                            {
                                sw.Write(obj.value.Replace("99", "\r\n") + " ");
                            }
                        }
                        else if (obj.para.Contains("RSWV"))
                        {

                            // The version must start with V and three dot-separated numbers, and
                            // only the start is matched. Plain RSWV or RSWV 0 is the main module,
                            // and any other module number is the sub-module.
                            if (Regex.IsMatch(obj.value, "^V\\d+[.]\\d+[.]\\d+"))
                            {
                                if (obj.para.Equals("RSWV") || obj.para.Equals("RSWV 0"))
                                {
                                    SoftVersion = obj.value;
                                }
                                else
                                {
                                    SubSoftVersion = obj.value;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Contains("RFPGA"))
                        {
                            // The FPGA version is split between main and sub-module by the same
                            // rule as RSWV.
                            if (Regex.IsMatch(obj.value, "^V\\d+[.]\\d+[.]\\d+"))
                            {
                                if (obj.para.Equals("RFPGA") || obj.para.Equals("RFPGA 0"))
                                {
                                    FPGAVersion = obj.value;
                                }
                                else
                                {
                                    SubFPGAVersion = obj.value;
                                }
                            }
                            else
                            {
                                mLog.Error(string.Format(LanguageService.GetString("Command format does not match"), commandstr));
                            }

                        }
                        else if (obj.para.Equals("RFMNUM"))
                        {
                            // Exactly 1 selects the older meter. Any other answer selects the new
                            // meter, which makes flow values be read in tenths.
                            if (obj.value.Equals("1"))
                            {
                                IsNewFlowMeter = false;
                            }
                            else
                            {
                                IsNewFlowMeter = true;
                            }
                        }
                        else if (obj.para.Equals("RFC 1"))
                        {
                            // Each token adds a segment ending in ";\r\n", so unknown codes leave
                            // empty lines. systemFaultEvent is set once the text is built; a token
                            // that fails to parse throws before it.
                            systemFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                switch (fsInt)
                                {
                                    case 8:
                                    case 9:
                                        // Codes 8 and 9 are discharge channels 1 and 2 (code minus
                                        // 7).
                                        systemFaultContent = systemFaultContent + LanguageService.GetString("Discharge") + (fsInt - 7) + " " + LanguageService.GetString("Fault");
                                        break;
                                    
                                    case 11:
                                        systemFaultContent += LanguageService.GetString("Customer interlock");
                                        break;
                                    case 12:
                                        systemFaultContent += LanguageService.GetString("QBH fault");
                                        break;
                                    case 13:
                                        systemFaultContent += LanguageService.GetString("Panel emergency stop");
                                        break;
                                    case 14:
                                        systemFaultContent += LanguageService.GetString("Password expired");
                                        // The password window is opened only once, guarded by
                                        // isSecretShow. Dispatcher.Invoke runs SetSecretWindowShow
                                        // on the UI thread and waits for it.
                                        if (!isSecretShow)
                                        {
                                            isSecretShow = true;
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    SetSecretWindowShow();
                                                }));
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                systemFaultContent += ";\r\n";
                            }
                            systemFaultEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 2"))
                        {
                            // Light-path codes work as follows. 200 to 203 are main-module PD 1 to
                            // 4 (code minus 199), and 209 is the main control line alarm. 210 to
                            // 369 add a generic light-path text. 1600 is the main module PD lock,
                            // and 1601 to 1632 are the locks of modules 1 to 32.
                            lightPathFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                if (fsInt > 199 && fsInt < 204)
                                {
                                    lightPathFaultContent = lightPathFaultContent + LanguageService.GetString("Main Modular") + "PD" + (fsInt - 199) + LanguageService.GetString("Fault");
                                }
                                else if (fsInt > 209 && fsInt < 370)
                                {
                                    lightPathFaultContent += string.Format(LanguageService.GetString("LightPath Abnormal"));
                                }
                                else if (fsInt == 209)
                                {
                                    lightPathFaultContent += LanguageService.GetString("MainCtrl Line Alarm");
                                }
                                else if (fsInt == 1600)
                                {
                                    lightPathFaultContent += string.Format("{0} {1}", LanguageService.GetString("Main Modular"), LanguageService.GetString("PD locked"));
                                    // gIsPDLocked records locks by module: slot 0 for the main
                                    // module and slot n for module n. This branch only sets
                                    // entries.
                                    gIsPDLocked[0] = true;
                                }
                                else if (fsInt>1600 && fsInt<1633)
                                {
                                    lightPathFaultContent += string.Format("{0}{1} {2}", LanguageService.GetString("Modular"), fsInt - 1600, LanguageService.GetString("PD locked"));
                                    gIsPDLocked[fsInt - 1600] = true;
                                }
                                lightPathFaultContent += ";\r\n";
                            }
                            // faultOccurEvent is set only after the text has been passed through
                            // ReOrderString.
                            lightPathFaultContent = ReOrderString(lightPathFaultContent);
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 3"))
                        {
                            temFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                // Main-module temperature limits use codes 400 to 409; minus 400
                                // gives 0 to 9. The sensor is that value mod 5 plus 1, and 5 or
                                // more means the upper limit, so 407 is temperature 3, upper
                                // limit.
                                if (fsInt > 399 && fsInt < 410)
                                {
                                    fsInt -= 400;
                                    temFaultContent = temFaultContent + LanguageService.GetString("Main Modular") + LanguageService.GetString("Temperature") + ((fsInt % 5) + 1) + (fsInt > 4 ? LanguageService.GetString("Upper limit") : LanguageService.GetString("Lower limit"));
                                }
                                else if (fsInt > 409 && fsInt < 538)
                                {
                                    // Sub-module limits use codes 410 to 537; minus 410 gives 0 to
                                    // 127, four codes per module. The module is value / 4 + 1, the
                                    // sensor is value mod 2 + 1, and a value mod 4 of 2 or 3 means
                                    // the upper limit. So 415 gives 5: module 2, temperature 2,
                                    // lower limit.
                                    fsInt -= 410;
                                    temFaultContent = temFaultContent + LanguageService.GetString("Modular") + ((fsInt / 4) + 1) + LanguageService.GetString("Temperature") + ((fsInt % 2) + 1) + ((fsInt % 4) > 1 ? LanguageService.GetString("Upper limit") : LanguageService.GetString("Lower limit"));
                                }
                                else if (fsInt == 95)
                                {
                                    temFaultContent = temFaultContent + LanguageService.GetString("Dehumidifier") + "1 " + LanguageService.GetString("Fault");
                                }
                                else if (fsInt == 96)
                                {
                                    temFaultContent = temFaultContent + LanguageService.GetString("Dehumidifier") + "2 " + LanguageService.GetString("Fault");
                                }
                                temFaultContent += ";\r\n";
                            }
                            temFaultContent = ReOrderString(temFaultContent);
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 4"))
                        {
                            currentFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                // Open-circuit codes 800 to 863 carry two drives per module, so
                                // 805 gives 5: module 3, drive 2. Overcurrent codes 600 to 791
                                // carry six per module, so 613 gives 13: module 3, drive 2.
                                if (fsInt > 799 && fsInt < 864)
                                {
                                    fsInt -= 800;
                                    currentFaultContent = currentFaultContent + LanguageService.GetString("Modular") + (fsInt / 2 + 1) + LanguageService.GetString("Drive") + (fsInt % 2 + 1) + LanguageService.GetString("Open Circuit");
                                }
                                else if (fsInt > 599 && fsInt < 792)
                                {
                                    fsInt -= 600;
                                    currentFaultContent = currentFaultContent + LanguageService.GetString("Modular") + (fsInt / 6 + 1) + LanguageService.GetString("Drive") + (fsInt % 6 + 1) + LanguageService.GetString("Overcurrent");
                                }
                                currentFaultContent += ";\r\n";
                            }
                            currentFaultContent = ReOrderString(currentFaultContent);
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 5"))
                        {
                            voltageFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                // The 3.3V faults use codes 900 to 963, two per module, with even
                                // for high and odd for low. So 903 is module 2, low voltage.
                                if (fsInt > 899 && fsInt < 964)
                                {
                                    fsInt -= 900;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Modular") + (fsInt / 2 + 1) + "-3.3V" + (fsInt % 2 == 0 ? LanguageService.GetString("HighVol fault") : LanguageService.GetString("LowVol fault"));
                                }
                                else if (fsInt >= 1200 && fsInt <= 1231)
                                {
                                    fsInt -= 1200;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Switching Power Supply") + (fsInt + 1) + LanguageService.GetString("AC Input fault") + LanguageService.GetString("Starting") + LanguageService.GetString("Fault");
                                }
                                else if (fsInt >= 1250 && fsInt <= 1281)
                                {
                                    fsInt -= 1250;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Switching Power Supply") + (fsInt + 1) + LanguageService.GetString("DC Output fault") + LanguageService.GetString("Starting") + LanguageService.GetString("Fault");
                                }
                                else if (fsInt >= 1300 && fsInt <= 1331)
                                {
                                    fsInt -= 1300;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Switching Power Supply") + (fsInt + 1) + LanguageService.GetString("AC Input fault") + LanguageService.GetString("Processing") + LanguageService.GetString("Fault");
                                }
                                else if (fsInt >= 1350 && fsInt <= 1381)
                                {
                                    fsInt -= 1350;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Switching Power Supply") + (fsInt + 1) + LanguageService.GetString("DC Output fault") + LanguageService.GetString("Processing") + LanguageService.GetString("Fault");
                                }
                                else if (fsInt > 999 && fsInt < 1099)
                                {
                                    fsInt -= 1000;
                                    voltageFaultContent = voltageFaultContent + LanguageService.GetString("Switching Power Supply") + LanguageService.GetString("Modular") + ((fsInt / 3) + 1);
                                    switch (fsInt % 3)
                                    {
                                        case 0:
                                            voltageFaultContent += LanguageService.GetString("Overvol");
                                            break;
                                        case 1:
                                            voltageFaultContent += LanguageService.GetString("Overcurrent");
                                            break;
                                        case 2:
                                            voltageFaultContent += LanguageService.GetString("Overtemp");
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else if (fsInt == 60)
                                {
                                    voltageFaultContent += LanguageService.GetString("24V Fault");
                                }
                                else if (fsInt == 62)
                                {
                                    voltageFaultContent += LanguageService.GetString("Highvoltage fault of 5V");
                                }
                                else if (fsInt == 63)
                                {
                                    voltageFaultContent += LanguageService.GetString("Highvoltage fault of 12V");
                                }
                                else if (fsInt == 66)
                                {
                                    voltageFaultContent += LanguageService.GetString("Lowvoltage fault of 5V");
                                }
                                else if (fsInt == 67)
                                {
                                    voltageFaultContent += LanguageService.GetString("Lowvoltage fault of 12V");
                                }
                                else if (fsInt == 69)
                                {
                                    voltageFaultContent += LanguageService.GetString("Highvoltage fault of -5V");
                                }
                                else if (fsInt == 70)
                                {
                                    voltageFaultContent += LanguageService.GetString("Lowvoltage fault of -5V");
                                }
                                voltageFaultContent += ";\r\n";
                            }
                            voltageFaultContent = ReOrderString(voltageFaultContent);
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 6"))
                        {
                            communicationFaultContent = "";
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                // Communication codes work as follows. 99 is the self-check. 100
                                // to 131, 132 to 163 and 164 to 195 give module or supply 1 to 32
                                // (code minus 99, 131 or 163), inserted into a format text. 1401
                                // to 1430 give sub-module code minus 1400 plus 1, so 1401 names
                                // sub-module 2. 15 and 4 are main-module links.
                                if (fsInt == 99)
                                {
                                    communicationFaultContent += LanguageService.GetString("SelfCheck is fail");
                                }
                                else if (fsInt > 99 && fsInt < 132)
                                {
                                    fsInt -= 99;
                                    communicationFaultContent += string.Format(LanguageService.GetString("Modular MCU and FPGA communication fault"), fsInt);
                                }
                                else if (fsInt > 131 && fsInt < 164)
                                {
                                    fsInt -= 131;
                                    communicationFaultContent += string.Format(LanguageService.GetString("Modular is offline"), fsInt);
                                }
                                else if (fsInt > 163 && fsInt < 196)
                                {
                                    fsInt -= 163;
                                    communicationFaultContent += string.Format(LanguageService.GetString("Switching Power Supply Communication fault"), fsInt);
                                }
                                else if (fsInt > 1400 && fsInt < 1431)
                                {
                                    fsInt -= 1400;
                                    communicationFaultContent = communicationFaultContent + LanguageService.GetString("Submodular") + (fsInt + 1) + LanguageService.GetString("MCU") + LanguageService.GetString("Fault");
                                }
                                else if (fsInt == 15)
                                {
                                    communicationFaultContent += LanguageService.GetString("Main Modular MCU and FPGA communication fault");
                                }
                                else if (fsInt == 4)
                                {
                                    communicationFaultContent += LanguageService.GetString("MainCtrl FPGA Commuicate of Line Fault");
                                }
                                // Segments here end with a line break only, without the semicolon
                                // the other groups add.
                                communicationFaultContent += "\r\n";
                            }
                            communicationFaultContent = ReOrderString(communicationFaultContent);
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFC 7"))
                        {
                            useFaultContent = "";
                            // The flow alarm background is reset on each reply and turns red only
                            // when code 10 is present.
                            FlowAlarmBackGround = Brushes.Transparent;
                            string[] fauleStr = obj.value.Split(' ');
                            foreach (var fs in fauleStr)
                            {
                                int fsInt = Convert.ToInt32(fs);
                                // Usage codes work as follows. 5 is QBH flow, 6 and 7 are ambient
                                // temperature low and high, 8 is humidity and 9 is laser flow. 10
                                // is water cooling, 18 is PWM frequency, 19 and 20 are leakage 1
                                // and 2, and 2004 is air conditioning. 1500 to 1531 are module
                                // parameters 1 to 32, 1550 is sub control sync, and 1700 to 1732
                                // are module fans 1 to 33.
                                if (fsInt == 5)
                                {
                                    useFaultContent += "QBH" + LanguageService.GetString("Water flow fault");

                                }
                                else if (fsInt == 6 || fsInt == 7)
                                {
                                    useFaultContent += LanguageService.GetString("Environment") + LanguageService.GetString("Temperature") + (fsInt == 6 ? LanguageService.GetString("Too Low") : LanguageService.GetString("Too High"));
                                }
                                else if (fsInt == 8)
                                {

                                    useFaultContent += LanguageService.GetString("Environment") + LanguageService.GetString("humidity") + LanguageService.GetString("Too High");
                                }
                                else if (fsInt == 9)
                                {

                                    useFaultContent += LanguageService.GetString("Laser") + LanguageService.GetString("Water flow fault");
                                }
                                else if (fsInt == 10)
                                {
                                    useFaultContent += LanguageService.GetString("Water cold fault");
                                    FlowAlarmBackGround = Brushes.Red;
                                }
                                else if (fsInt == 18)
                                {
                                    useFaultContent += LanguageService.GetString("PWM Out of frequency");
                                }
                                else if (fsInt == 19 || fsInt == 20)
                                {
                                    useFaultContent += LanguageService.GetString("Leakage Detection") + (fsInt - 18);
                                }
                                else if (fsInt == 2004)
                                {
                                    useFaultContent += LanguageService.GetString("Air Conditioning Disconnected");
                                }
                                else if (fsInt > 1499 && fsInt < 1532)
                                {
                                    useFaultContent += string.Format(LanguageService.GetString("Module Parameter Error"), (fsInt - 1499).ToString());
                                }
                                else if (fsInt == 1550)
                                {
                                    useFaultContent += LanguageService.GetString("Sub Control Parameters Sync Error");
                                }
                                else if (fsInt > 1699 && fsInt < 1733)
                                {
                                    useFaultContent += string.Format(LanguageService.GetString("Module Fan Error"), (fsInt - 1699).ToString());
                                }
                                useFaultContent += ";\r\n";
                            }
                            // Unlike groups 2 to 6, this text is not passed through ReOrderString
                            // before the event is set.
                            faultOccurEvent.Set();
                        }
                        else if (obj.para.Equals("RFS"))
                        {
                            // RFS carries the active fault codes. The humidity-only state, its
                            // background and the tip are reset first, and are set again only when
                            // code 8 is present. The raw list is kept in both
                            // MainModulars.AlarmCode and AlarmCode.
                            isOnlyHumidityHigh = false;
                            HumiAlarmBackGround = Brushes.Transparent;
                            MainModulars.AlarmCode = obj.value;
                            TipVisible = Visibility.Collapsed;
                            AlarmCode = obj.value;
                            string[] faulesigns = obj.value.Split(' ');
                            foreach (var sign in faulesigns)
                            {
                                if (Convert.ToInt32(sign) == 1600)  //报警类型定义有问题，按照逻辑应该当燃料包泄露没有解锁时就报警，
                                                                  //oem软件没有发，所以特殊处理
                                {
                                    //当前解锁弹窗没有弹出时
                                    TaskEx.Run(() =>
                                    {
                                        // Only one unlock window is open at a time: isUnlockShow
                                        // is tested and set inside the background task, and the
                                        // window is created on the UI thread. Code 1600 opens the
                                        // PD lock window for module 0.
                                        if (!isUnlockShow)
                                        {
                                            isUnlockShow = true;
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                PDLockWindow win = new PDLockWindow(mProtocolManager, sequenceNum, absoluteTimeStr, SoftVersion,0);
                                                win.Closed += Win_Closed;
                                                win.Show();
                                            }));
                                        }

                                    });
                                }
                                else if (Convert.ToInt32(sign) > 1600 && Convert.ToInt32(sign) < 1633)  //报警类型定义有问题，按照逻辑应该当燃料包泄露没有解锁时就报警，
                                                                  //oem软件没有发，所以特殊处理
                                {
                                    //当前解锁弹窗没有弹出时
                                    TaskEx.Run(() =>
                                    {
                                        if (!isUnlockShow)
                                        {
                                            isUnlockShow = true;
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                PDLockWindow win = new PDLockWindow(mProtocolManager, sequenceNum, absoluteTimeStr, SoftVersion, Convert.ToInt32(sign)-1600);
                                                win.Closed += Win_Closed;
                                                win.Show();
                                            }));
                                        }

                                    });
                                }

                                else if (Convert.ToInt32(sign) > 1709 && Convert.ToInt32(sign) < 1774)
                                {
                                    //当前解锁弹窗没有弹出时
                                    TaskEx.Run(() =>
                                    {
                                        if (!isUnlockShow)
                                        {
                                            isUnlockShow = true;
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                TEMPLockWindow win = new TEMPLockWindow(mProtocolManager, sequenceNum, absoluteTimeStr, SoftVersion, (int)Math.Ceiling((Convert.ToInt32(sign) - 1709) * 1.0 / 2));
                                                win.Closed += Win_Closed;
                                                win.Show();
                                            }));

                                        }
                                    });

                                }
                                else if (8 == Convert.ToInt32(sign) && 1 == faulesigns.Length)         //只有湿度报警
                                {
                                    isOnlyHumidityHigh = true;
                                    HumiAlarmBackGround = Brushes.Moccasin;
                                    TipText = "," + LanguageService.GetString("Please connect CDA");
                                    TipVisible = Visibility.Visible;
                                }
                                else if (8 == Convert.ToInt32(sign))
                                {
                                    HumiAlarmBackGround = Brushes.Moccasin;                            //湿度报警异常并非故障，它其实是一种警告,同时提醒客户清理/疏通cda管道
                                    TipText = "," + LanguageService.GetString("Please connect CDA");
                                    TipVisible = Visibility.Visible;
                                }
                            }
                        }
                        else if (obj.para.Equals("RBLE"))
                        {
                            // The Bluetooth version is stored as sent.
                            BluetoothVersion = obj.value;
                        }
                        else if (obj.para.Equals("OLOGIN"))
                        {
                            // Any OLOGIN answer other than E0 or E1 marks the session as logged
                            // in.
                            isLogin = true;
                        }
                        else if (obj.para.Contains("RDP "))
                        {
                            // RDP lists which current channels sub-module n has, as 0/1 flags. The
                            // list is rebuilt as a header row plus one row per 1 flag, named by
                            // position, so "1 0 1" gives Current1 and Current3. A list holding one
                            // item or none is not cleared, so its existing first row stays.
                            int index = int.Parse(obj.para.Split(' ')[1]);
                            if (SubModulars[index - 1].Currents.Count() > 1)
                            {
                                SubModulars[index - 1].Currents.Clear();
                                SubModulars[index - 1].Currents.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
                            }
                            string[] strTemp = obj.value.Split(' ');
                            for (int i = 0; i < strTemp.Length; i++)
                            {
                                if (strTemp[i].Equals("1"))
                                {
                                    SubModulars[index - 1].Currents.Add(new Item("", "", LanguageService.GetString("Current") + (i + 1)));
                                }
                            }
                        }
                        else if (obj.para.Contains("RTPOS "))
                        {
                            // RTPOS builds the temperature rows the same way, for module 0
                            // (MainModulars) or module n. These row names are what RTALM maps back
                            // to token positions.
                            int index = int.Parse(obj.para.Split(' ')[1]);
                            Modular modular = null;
                            if (index == 0)
                            {
                                modular = MainModulars;
                            }
                            else
                            {
                                modular = SubModulars[index - 1];
                            }
                            if (modular.Temperatures.Count > 1)
                            {
                                modular.Temperatures.Clear();
                                modular.Temperatures.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
                            }

                            string[] values = obj.value.Split(' ');
                            for (int i = 0; i < values.Length; i++)
                            {
                                if (values[i].Equals("1"))
                                {
                                    modular.Temperatures.Add(new Item("", "", LanguageService.GetString("Temperature") + (i + 1)));
                                }
                            }

                        }
                        else if (obj.para.Contains("RPDPOS "))
                        {
                            // RPDPOS builds the PD rows, so "1 1 0 1" gives PD1, PD2 and PD4.
                            // RPDALM later reads tokens 0, 1 and 3 for them.
                            int index = int.Parse(obj.para.Split(' ')[1]);
                            Modular modular = null;
                            if (index == 0)
                            {
                                modular = MainModulars;
                            }
                            else
                            {
                                modular = SubModulars[index - 1];
                            }
                            if (modular.PDs.Count > 1)
                            {
                                modular.PDs.Clear();
                                modular.PDs.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
                            }
                            string[] values = obj.value.Split(' ');
                            for (int i = 0; i < values.Length; i++)
                            {
                                if (values[i].Equals("1"))
                                {
                                    modular.PDs.Add(new Item("", "", "PD" + (i + 1)));
                                }
                            }
                        }
                    }
                }
                // The return still runs the finally block below.
                return;
            }
            catch (Exception ex)
            {
                // Any parse or index failure in a branch lands here. It is logged with the command
                // and the raw value, and properties already set in that branch keep their new
                // values.
                mLog.Error(ex.Message + ";" + commandstr + " " + obj.value);
            }
            finally
            {

                // These five fault-status commands signal faultOccurEvent whatever their answer,
                // even after an exception. They have no branch of their own above.
                if (obj.para.Equals("RLFS") || obj.para.Equals("RPDFS") || obj.para.Equals("RTFS") || obj.para.Equals("RIFS") || obj.para.Equals("RVFS"))
                {
                    faultOccurEvent.Set();
                }
            }


        }
    }
}
