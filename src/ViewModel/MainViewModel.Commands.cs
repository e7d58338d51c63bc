/*
 * Connects the laser controller over a serial link, a TCP connection or UDP discovery, and turns
 * device replies into UI fields and alarm dialogs. A link is opened by SetUart, or by
 * SetTCPServer, which starts UDP discovery. Discovery replies fill SNList and lead either to
 * ConnectSelectedLaser or straight to a TCP client. Once a link is open, GetStyle sends one-off
 * identity queries and then PollCommand starts a timer that resends a fixed read list on each
 * tick. The flags isCommandEnd, isCommandSend and gIsSendCommand are shared between that timer
 * thread and the UI methods that pause polling. CloseComm stops the timer and detaches the
 * handlers that opening attached.
 */
namespace SolteZo.ViewModel
{
    using SolteZo.Language;
    using SolteZo.Model;
    using SolteZo.View;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    internal partial class MainViewModel : INotifyPropertyChanged, IValidationExceptionHandler
    {
        private void Win_Closed(object sender, EventArgs e)
        {
            isUnlockShow = false;
        }

        /// <summary>
        /// Regroups CRLF-separated lines into about 25 lines. Text of fewer than 25 lines comes
        /// back unchanged. Otherwise each run of Length/25 lines is joined with no breaks, and a
        /// CRLF follows each run. Example: 60 lines give dwLF = 2, so line pairs are joined into 30
        /// output lines, the last ending in CRLF; 61 lines also give dwLF = 2 and leave the final
        /// line without one. A trailing CRLF counts as one more, empty, line.
        /// </summary>
        private string ReOrderString(string scr)
        {
            string[] LineItem = Regex.Split(scr, "\r\n", RegexOptions.IgnoreCase);
            string scrRet = "";
            if (LineItem.Length / 25 > 0)
            {
                int dwLF = LineItem.Length / 25;
                for (int i = 0; i < LineItem.Length; ++i)
                {
                    scrRet += LineItem[i];
                    if (i % dwLF == dwLF - 1)
                    {
                        scrRet += "\r\n";
                    }
                }
                return scrRet;
            }
            else
            {
                return scr;
            }
        }

        /// <summary>
        /// 比较两个UartSoft版本号大小
        /// </summary>
        /// <param name="version1">版本1</param>
        /// <param name="version2">版本2</param>
        /// <returns>1表示版本1比较大，0表示两个版本一样，-1表示版本2比较大 </returns>
        private int CompareVersion(string version1, string version2)
        {
            // Drops the first character of each string, such as the V of "V8.0.0", then splits on
            // dots. The next statement reads parts 1 and 2 of both versions outside the try, so
            // each version needs at least three parts.
            version1 = version1.Substring(1);
            version2 = version2.Substring(1);
            string[] VersionItme1 = version1.Split('.');
            string[] VersionItme2 = version2.Split('.');
            // Each part gets a decimal field as wide as the longest of the second and third parts
            // of either version, so the parts compare like digits of one number. Example: "V8.0.0"
            // against "V8.1.12" gives width 2 and the values 80000 and 80112, so the result is -1.
            int WeishuMax = Math.Max(Math.Max(VersionItme1[1].Length, VersionItme1[2].Length),
                Math.Max(VersionItme2[1].Length, VersionItme2[2].Length));
            int lValue1 = 0, lValue2 = 0;
            try
            {
                // The loop runs over version1's part count and uses it as the exponent base for
                // both values. Extra parts in version2 are ignored. A non-numeric part, or a
                // version2 with fewer parts, ends in the catch.
                for (int i = 0; i < VersionItme1.Length; ++i)
                {
                    lValue1 += int.Parse(VersionItme1[i]) * (int)Math.Pow(10, (VersionItme1.Length - i - 1) * WeishuMax);
                    lValue2 += int.Parse(VersionItme2[i]) * (int)Math.Pow(10, (VersionItme1.Length - i - 1) * WeishuMax);
                }
                if (lValue1 < lValue2)
                {
                    return -1;
                }
                else if (lValue1 == lValue2)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch(Exception e)
            {
                // The error is logged and -2 is returned. This is outside the three results listed
                // in the summary, so a caller testing only 1, 0 or -1 sees no order.
                mLog.Error(e.Message);
                return -2;
            }
        }

        /*----------------系统故障故障报警------------------*/
        public void SystemFault()
        {
            // Invoke runs the async lambda on the UI thread only up to its first incomplete await.
            // The caller therefore waits while the dialog is built but not until it is closed. The
            // text comes from LanguageService, so it shows in the current language. Each alarm
            // method below follows this pattern with its own message key.
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Hardware System Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------温度故障报警------------------*/
        public void TemFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Temprature Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------电流故障报警------------------*/
        public void CurrentFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Current Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------光路指示报警------------------*/
        public void LightPathFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Light-Path-Indicate Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------电压故障故路报警------------------*/
        public void VoltageFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Voltage Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------通信故障报警------------------*/
        public void CommunicationFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Communication Fault");
                await dlg.ShowDialog();
            }));
        }

        /*----------------使用故障故路报警------------------*/
        public void UseFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Use Fault");
                await dlg.ShowDialog();
            }));
        }

        /*---------------UI更新----------------*/
        void UITimer_Tick(object sender, EventArgs e)
        {
            // UITimer is stopped and this handler removed in Close. Until then, every tick
            // overwrites UITime with the local time.
            UITime = DateTime.Now;
        }

        private void ConnectLaser()
        {
            // At most two RBWT attempts are made, and each is followed by a ConnectLaserTime sleep
            // that blocks the calling thread. The loop ends early once isLaserConnected is true
            // after a wait. The worst case is two sends and twice ConnectLaserTime of waiting.
            for (int nConnectCount = 0; nConnectCount < 2; nConnectCount++)
            {
                mProtocolManager.SendCommand("RBWT\r\n");
                Thread.Sleep(ConnectLaserTime);
                if (isLaserConnected) break;
            }
        }

        /// <summary>
        /// 清零一些界面现实
        /// </summary>
        public void ClearUI()
        {
            // SetUart and SetTCPServer call this before opening a link, so readings from the
            // previous device are emptied and every status flag is cleared. The three interface
            // states go to null rather than false.
            TemRecv = "";
            ProductNum = SequenceNum = "";
            RatedPower = "";
            SetPowerRecv = SetPowerRecvOn = "";
            HumidityRecv = "";
            FrequencyRecv = "";
            DutyCycleRecv = "";
            RemainDays = Discharge = "";
            IsLightOut = IsRedLightOut = false;
            IsWarning = false;
            IsUse = false;
            IsCurrent = IsVoltage = IsTem = false;
            IsCommunication = false;
            IsLightPath = false;
            IsSystem = false;
            IsBattery = false;
            IsModuleInter = IsEnableInter = IsPowerInter = null;
            // The reset layout shows the main remaining days and hides the sub ones.
            // SetSecretWindowShow later treats RemainDaysVisible Collapsed as isMainSecretForever.
            RemainDaysVisible = Visibility.Visible;
            IsSubSecret = false;
            SubRemainDaysVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// 获取初始化信息
        /// </summary>
        public void GetStyle()
        {
            // Sets isFirstLogin to true. OpenCloseLaser reruns this method whenever isFirstLogin
            // is false before emitting.
            App.IsHeartBegin = true;
            isFirstLogin = true;
            // RPN is the only query sent without checking the link. Every later query checks
            // IsOpened again, so a link that closes midway stops the sequence with no further
            // sends.
            mProtocolManager.SendCommand("RPN\r\n");
            if (comm.IsOpened())
            {
                mProtocolManager.SendCommand("RSN\r\n");
            }

            if (comm.IsOpened())
            {
                mProtocolManager.SendCommand("RRP\r\n");
            }

            // isMutiVisible selects the multi-station forms. With it set, indexed reads such as
            // RSWV 0 and RSWV 1 replace plain RSWV, RFPGA is handled the same way, and OLOGIN,
            // RDN, RFML and RQBHFMG are added. Without it, RTALM, RSWV and RFPGA are sent in their
            // plain forms.
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("OLOGIN\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RDN\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RFML\r\n");
            }
            if (comm.IsOpened() && !isMutiVisible)
            {
                mProtocolManager.SendCommand("RTALM\r\n");
            }
            if (comm.IsOpened() && !isMutiVisible)
            {
                mProtocolManager.SendCommand("RSWV\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RSWV 0\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RSWV 1\r\n");
            }
            if (comm.IsOpened() && !isMutiVisible)
            {
                mProtocolManager.SendCommand("RFPGA\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RFPGA 0\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RFPGA 1\r\n");
            }
            if (comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RQBHFMG\r\n");
            }
            // RFMNUM needs the new flow-meter protocol as well as the multi-station form.
            if (IsFlowMeterNewPro && comm.IsOpened() && isMutiVisible)
            {
                mProtocolManager.SendCommand("RFMNUM\r\n");
            }
            // The per-station position and PD reads go out only when isLogin is true.
            if (isLogin)
            {
                // The bound includes App.gSubDeviceCount, so station 0 plus each sub-device is
                // queried. Example: 3 sub-devices give stations 0 to 3. Current rows (RDP) exist
                // for sub-devices only.
                for (int nStationIndex = 0; nStationIndex <= App.gSubDeviceCount; ++nStationIndex)
                {
                    if (comm.IsOpened() && isMutiVisible)
                    {
                        mProtocolManager.SendCommand("RTPOS " + nStationIndex + "\r\n");
                        mProtocolManager.SendCommand("RPDPOS " + nStationIndex + "\r\n");
                        if (nStationIndex > 0)
                        {
                            mProtocolManager.SendCommand("RDP " + nStationIndex + "\r\n");
                        }
                    }
                }
            }
            // Polling starts only if the link survived the one-off queries; otherwise no poll
            // timer is created.
            if (comm.IsOpened())
            {
                PollCommand();
            }
        }

        private void PollCommand()
        {
            // Each call makes a new list and a new timer, so the poll set is rebuilt from the
            // current isMutiVisible, IsFlowMeterNewPro and gSubDeviceCount. The list order is the
            // send order on each tick.
            mPollCommandList = new List<string>();
            mPollCommandList.Add("RMMODE\r\n");
            mPollCommandList.Add("RPIMODE\r\n");
            mPollCommandList.Add("RP\r\n");
            mPollCommandList.Add("RCPR\r\n");
            mPollCommandList.Add("RHUMI\r\n");
            mPollCommandList.Add("RCMF\r\n");
            mPollCommandList.Add("RCDC\r\n");
            mPollCommandList.Add("RENMODE\r\n");
            mPollCommandList.Add("RLED\r\n");
            mPollCommandList.Add("RATIME\r\n");
            mPollCommandList.Add("RLOCK\r\n");
            mPollCommandList.Add("RKEY\r\n");
            mPollCommandList.Add("REN\r\n");
            // RFLOW is used with the new flow-meter protocol; otherwise RFLOW 1 is used only for
            // multi-station. A single unit on the old protocol gets no flow read.
            if (IsFlowMeterNewPro)
                mPollCommandList.Add("RFLOW\r\n");
            else if (isMutiVisible)
                mPollCommandList.Add("RFLOW 1\r\n");

            if (isMutiVisible)
            {

                // Index 0 is the main unit, so gSubDeviceCount + 1 temperature and PD reads are
                // polled; currents (RI) for sub-devices only.
                for (byte cnt = 0; cnt < App.gSubDeviceCount + 1; ++cnt)
                {
                    // Example with gSubDeviceCount 2: RT 0, RPD 0, RT 1, RPD 1, RI 1, RT 2, RPD 2,
                    // RI 2, in that order.
                    mPollCommandList.Add("RT " + cnt + "\r\n");
                    mPollCommandList.Add("RPD " + cnt + "\r\n");
                    if (cnt > 0)
                    {
                        mPollCommandList.Add("RI " + cnt + "\r\n");
                    }
                }
            }
            else
            {
                // A single unit reads its one temperature with the unindexed RT.
                mPollCommandList.Add("RT\r\n");
            }
            mPollCommandList.Add("REXSIG\r\n");
            mPollCommandList.Add("RWAVE\r\n");
            mPollCommandList.Add("RFS\r\n");
            mPollCommandList.Add("RFC\r\n");
            mPollCommandList.Add("RFMMSK\r\n");
            AddAfterSalesPollCommand();
             
            // With all three flags true, the first tick sends the whole list.
            gIsSendCommand = isCommandSend = isCommandEnd = true;

            mPollTimer = new System.Timers.Timer();
            // The period is TCPIPPollPeriod when isTCPClientBtnEnable is true, and UartPollPeriod
            // otherwise. A System.Timers.Timer repeats by default and raises Elapsed on a
            // thread-pool thread, so the handler runs off the UI thread.
            mPollTimer.Interval = isTCPClientBtnEnable ? TCPIPPollPeriod : UartPollPeriod;
            mPollTimer.Elapsed += MPollTimer_Elapsed;
            mPollTimer.Start();
        }

        /// <summary>
        /// Adds the reads whose replies fill the after-sales values: currents, PD values and
        /// temperatures with their alarm shields, the voltage, water-cooling and QBH alarms.
        /// </summary>
        private void AddAfterSalesPollCommand()
        {
            // These are appended after the main list, so they go out last in the list on each
            // tick, before RQBHFLOW and the added list.
            mPollCommandList.Add("RI\r\n");
            mPollCommandList.Add("RIALM\r\n");
            mPollCommandList.Add("RPD\r\n");
            mPollCommandList.Add("RPDALMSK\r\n");
            mPollCommandList.Add("RTALM\r\n");
            mPollCommandList.Add("RVALM 0\r\n");
            mPollCommandList.Add("RWCALM\r\n");
            mPollCommandList.Add("RQBHALM\r\n");
        }

        /// <summary>
        /// isCommandEnd stays false for the whole pass. A tick that arrives while a pass is still
        /// sending therefore does nothing instead of starting a second pass.
        /// </summary>
        private void MPollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (isCommandEnd)
            {
                isCommandEnd = false;
                foreach (string command in mPollCommandList)
                {
                    // isCommandSend is false only while a send is in progress. With gIsSendCommand
                    // false, as Segmentcontrol sets it, every command is skipped, but the pass
                    // still finishes and sets isCommandEnd again.
                    if (isCommandSend && gIsSendCommand)
                    {
                        isCommandSend = false;
                        if (!mProtocolManager.SendCommand(command))
                        {
                            // A failed send returns with isCommandEnd and isCommandSend both
                            // false. Later ticks then send nothing until PollCommand sets the
                            // flags again.
                            return;
                        }                        
                        isCommandSend = true;
                    }
                }

                // RQBHFLOW is read only when IsHaveQBHDischarge is true. It uses the same failure
                // rule as the list above.
                if (IsHaveQBHDischarge && isCommandSend && gIsSendCommand)
                {
                    isCommandSend = false;
                    if(!mProtocolManager.SendCommand("RQBHFLOW\r\n"))
                        return;
                    isCommandSend = true;
                }

                // mPollAddCommandList is sent when isAddCommandSend is true. Its RRAL and RNEN
                // entries are skipped unless IsRedLightVisibility is true. isCommandSend is
                // restored either way, so later entries still go out.
                if (isAddCommandSend)
                {
                    foreach (string command in mPollAddCommandList)
                    {
                        if (isCommandSend && gIsSendCommand)
                        {
                            isCommandSend = false;
                            if (command.StartsWith("RRAL ") || command.StartsWith("RNEN "))
                            {
                                if (IsRedLightVisibility)
                                {
                                    if (!mProtocolManager.SendCommand(command))
                                        return;
                                }

                            }
                            else
                            {
                                if (!mProtocolManager.SendCommand(command))
                                    return;
                            }

                            isCommandSend = true;
                        }
                    }
                }
                // This is reached only when no send failed, which lets the next tick start a new
                // pass.
                isCommandEnd = true;
            }
        }

        /// <summary>
        /// 检测IP地址有效性
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <returns>有效性</returns>
        public bool CheckNetworkStatus(string ip)
        {
            // Ping.Send blocks the caller until a reply arrives or the default timeout passes.
            // Only IPStatus.Success gives true, so a timeout or unreachable host gives false. A
            // host name that cannot be resolved makes Send throw rather than return false.
            PingReply pr;
            using (Ping ping = new Ping())
            {
                pr = ping.Send(ip);
            }
            if (pr.Status == IPStatus.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 切换串口
        /// </summary>
        public void SetUart()
        {
            // Works as a toggle: an open link is closed; otherwise the device state and sub-device
            // count are reset and the UART is opened.
            if (comm != null && comm.IsOpened())
            {
                CloseComm();
            }
            else
            {
                softVersion = "";
                ClearUI();
                AnalysisVM.ClearUCview();
                App.gSubDeviceCount = 0;
                IsTCPConected = false;
                ratedPower = "";
                isNewFlowMeter = false;
                isFlowMeterNewPro = false;
                InitialUartComm();
                
            }
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void CloseComm()
        {
            // The waveform list and UDP server are handled before the comm check. The flags and
            // button states at the end are reset even when comm is null.
            if (WaveFormNums != null)
            {
                WaveFormNums.Clear();

            }
            CloseUdpServer(); 
            if (comm != null)
            {
                // Stopping the timer first means no new tick starts a pass on the adapter being
                // closed.
                if (mPollTimer != null && mPollTimer.Enabled)
                {
                    mPollTimer.Stop();
                }
                App.IsHeartBegin = false;
                // The text is built from IsTCPConected before it is cleared below, so it names the
                // TCP client or the UART according to the link that was open.
                StatusContent = IsTCPConected ? string.Format(SolteZo.Language.LanguageService.GetString("Close successfully"), SolteZo.Language.LanguageService.GetString("TCP Client")) :
                                                string.Format(SolteZo.Language.LanguageService.GetString("Close successfully"), SolteZo.Language.LanguageService.GetString("Uart"));

                // The handlers are removed with new delegate instances. This works because
                // delegates compare equal by target and method.
                comm.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
                comm.Close();
                mProtocolManager.mProtocol.ProtocolGetEvent -= new Action<ProtocolItem>(MProtocol_ProtocolGetEvent);
            }
            IsUartConnected = IsTCPConected = IsLaserConnected =false;
            IsTCPClientBtnEnable = IsUartBtnEnable = true;
            IsDeviceStyleEnable = true;
            OpenBtnContent = LanguageService.GetString("open device");
        }
        /// <summary>
        /// Closes only the device link. The UDP server, the connection flags other than
        /// IsLaserConnected, the button states and the status text stay as they are. Nothing
        /// happens when comm is null.
        /// </summary>
        public void CloseCommWithouUDP()
        {
            if (comm != null)
            {
                if (mPollTimer != null && mPollTimer.Enabled)
                {
                    mPollTimer.Stop();
                }
                App.IsHeartBegin = false;
                comm.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
                comm.Close();
                IsLaserConnected = false;
                mProtocolManager.mProtocol.ProtocolGetEvent -= new Action<ProtocolItem>(MProtocol_ProtocolGetEvent);
                OpenBtnContent = LanguageService.GetString("open device");
            }
        }

        /// <summary>
        /// 切换TCP服务器
        /// </summary>
        public void SetTCPServer()
        {
            // A second toggle, for network mode. With an open link, or a TCP connection marked, it
            // closes everything and clears the selection and the discovery list. Otherwise it
            // resets the UI and starts UDP discovery.
            if (comm != null && comm.IsOpened())
            {
                CloseComm();
                SelectedClientIndex = -1;
                // SNList is locked because the UDP reply and error handlers lock it while changing
                // it.
                lock (SNList)
                {
                    SNList.Clear();
                }
            }
            else if (IsTCPConected)
            {
                CloseComm();
                SelectedClientIndex = -1;
                lock (SNList)
                {
                    SNList.Clear();
                }
            }
            else
            {
                ClearUI();
                AnalysisVM.ClearUCview();
                App.gSubDeviceCount = 0;
                IsTCPConected = false;
                IsUartConnected = false;
                ratedPower = "";

                OpenUDPServer();
            }
        }

        /// <summary>
        /// 开启UDPServer
        /// </summary>
        public void OpenUDPServer()
        {
            // The searching prompt shows only while no laser has been found. PromptAbout(true, "")
            // in the reply handlers ends it.
            if (SNList.Count == 0)
            {
                PromptAbout(false, LanguageService.GetString("Searching Lasers"));
            }
            // Each call makes a new protocol manager and UDP adapter. The adapter type comes from
            // the Description attribute of Comms/UDPServer in the app configuration.
            mProtocolManagerUDP = new ProtocolManager(ProtocolStyle.UDPPro);
            UdpServer = CommFactory.Create(AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "UDPServer").GetAttribute("Description"));
            mProtocolManagerUDP.SetAdapter(UdpServer);

            UdpServer.CommAdapterError += new CommAdapter.CommAdapterErrorHandler(UdpServer_CommAdapterError);
            // On failure the error handler is detached and UdpServer is set to null, so
            // CloseUdpServer skips the close. The reply handler is attached only on success.
            if (!UdpServer.Open())
            {
                UdpServer.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(UdpServer_CommAdapterError);
                StatusContent = string.Format(LanguageService.GetString("Open failed"), SolteZo.Language.LanguageService.GetString("UDP Server"));
                UdpServer = null;
            }
            else
            {
                StatusContent = string.Format(LanguageService.GetString("Open successfully"), SolteZo.Language.LanguageService.GetString("UDP Server"));

                mProtocolManagerUDP.mProtocol.ProtocolGetEvent += mProtocolManagerUDP_ProtocolGetEvent;
                // The broadcast timer starts with boradCastCount reset to 0.
                BroadcastTimer.Start();
                boradCastCount = 0;
            }
        }

        /// <summary>
        /// 关闭UDPServer
        /// </summary>
        public void CloseUdpServer()
        {
            // Handles a server that never opened. The broadcast timer is stopped first; then the
            // reply handler is detached if a manager exists, and the adapter is closed only when
            // it is open.
            BroadcastTimer.Stop();
            if (mProtocolManagerUDP != null)
            {
                mProtocolManagerUDP.mProtocol.ProtocolGetEvent -= new Action<ProtocolItem>(mProtocolManagerUDP_ProtocolGetEvent);
            }
            if (UdpServer != null && UdpServer.IsOpened()) 
            {
                UdpServer.Close();
                UdpServer.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(UdpServer_CommAdapterError); 
            }
        }

        void UdpServer_CommAdapterError(CommAdapter sender, string errInfo)
        {
            string[] errItem = errInfo.Split(' ');
            // Error text is expected to start with the IP address, followed by a space. Only the
            // first SN entry that contains that IP is removed. The list is locked as the discovery
            // replies lock it to add.
            lock (SNList)
            {
                foreach (string tempIp in SNList)
                {
                    if (tempIp.Contains(errItem[0]))
                    {
                        SNList.Remove(tempIp);
                        // Leaving the loop right after Remove is required: changing a List during
                        // foreach makes the next MoveNext throw.
                        break;
                    }
                }
            }
            StatusContent = errItem[0] + SolteZo.Language.LanguageService.GetString("Laser Out");
        }

        void mProtocolManagerUDP_ProtocolGetEvent(ProtocolItem obj)
        {
            // Matches a discovery reply: the prefix, then four digit runs each optionally followed
            // by any one character, then a space, which is a dotted address form. The second and
            // third space-separated fields, address and serial number, are stored as one "address
            // serial" entry. A repeated reply adds nothing.
            string addInfoPattern = "^SOLDERIOFiberLasers ([0-9]+.?){4} ";
            if (Regex.IsMatch(obj.value, addInfoPattern))
            {
                string[] recvItem = obj.value.Split(' ');
                string laserInfo = recvItem[1] + " " + recvItem[2];
                lock (SNList)
                {
                    if (!SNList.Contains(laserInfo))
                    {
                        SNList.Add(laserInfo);
                        StatusContent = laserInfo.Split(' ')[0] + SolteZo.Language.LanguageService.GetString("Laser up");
                    }
                }
                // Any matching reply marks the network reachable, closes the prompt and labels the
                // link LAN.
                IsTCPConected = true;
                PromptAbout(true, "");
                NetInfo = " " + SolteZo.Language.LanguageService.GetString("LAN");
            }
            else if (obj.value.Contains("SOLDERIOFiberLasers "))
            {
                // This branch also matches discovery replies, so it must stay after them. The text
                // after the first space is compared with SequenceNum, and the link is closed when
                // it names the connected laser.
                string snStr = obj.value.Substring(obj.value.IndexOf(' ') + 1);
                if (isLaserConnected && snStr.Equals(SequenceNum))
                {
                    CloseComm();
                }
            }
            else if (obj.value.Contains("Connected "))
            {
                // For a "Connected " reply, the text after the first space is stored, discovery
                // ends and a TCP client is opened from Comms/TCPClient. The link is labelled
                // Internet, and GetStyle runs on the thread that raised this event.
                string line = obj.value.Substring(obj.value.IndexOf(' ') + 1);
                lock (SNList)
                {
                    if (!SNList.Contains(line))
                    {
                        SNList.Add(line);
                    }
                }
                CloseUdpServer();
                this.InitialTCPClientComm(AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "TCPClient").GetAttribute("Description"));
                PromptAbout(true, "");
                NetInfo = " " + SolteZo.Language.LanguageService.GetString("Internet");
                GetStyle();
            }
            else if (obj.value.Contains("No "))
            {
                // "No ", "Timeout" and "Busy" are substring tests checked in this order. Each
                // shows its status, closes the prompt and stops discovery.
                StatusContent = SolteZo.Language.LanguageService.GetString("Can't find Laser");
                PromptAbout(true, "");
                CloseUdpServer();
            }
            else if (obj.value.Contains("Timeout"))
            {
                StatusContent = SolteZo.Language.LanguageService.GetString("Laser connect timeout");
                PromptAbout(true, "");
                CloseUdpServer();
            }
            else if (obj.value.Contains("Busy"))
            {
                StatusContent = SolteZo.Language.LanguageService.GetString("Laser busy");
                PromptAbout(true, "");
                CloseUdpServer();
            }
        }

        /// <summary>
        /// Connects the laser chosen in SNList ("ip sn"): the TCP server accepts only that address,
        /// and once the laser has connected the identity queries and polling start.
        /// </summary>
        public async void ConnectSelectedLaser()
        {
            // Nothing is done while a link is open (or the server waits for the laser).
            if (selectedClientIndex < 0 || selectedClientIndex >= SNList.Count || (comm != null && comm.IsOpened()))
            {
                return;
            }
            // The address is the first field of the selected "address serial" entry.
            // IPAddress.Parse throws FormatException if that field is not an address. The address
            // is stored before the TCP server opens.
            App.gConnecttedIp = IPAddress.Parse(SNList[selectedClientIndex].Split(' ')[0]);
            CloseUdpServer();
            InitialTCPServerComm(AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "TCPServer").GetAttribute("Description"));
            if (!comm.IsOpened())
            {
                return;
            }
            bool isConnected = false;
            // WaitOne runs on a pool thread, so the UI thread stays free. It returns true when
            // MainViewModel_ClientConnected sets LaserConnectEvent within BOARDCAST_INTERNAL
            // milliseconds.
            await TaskEx.Run(() => isConnected = LaserConnectEvent.WaitOne(BOARDCAST_INTERNAL));
            if (isConnected)
            {
                IsTCPConected = true;
                IsLaserConnected = true;
                PromptAbout(true, "");
                StatusContent = LanguageService.GetString("Connect Laser");
                // GetStyle also runs off the UI thread, and it starts polling when it ends.
                await TaskEx.Run(() => GetStyle());
            }
            else
            {
                // On timeout, CloseComm shuts the TCP server and resets the connection flags and
                // buttons.
                CloseComm();
                StatusContent = LanguageService.GetString("Laser connect timeout");
            }
        }

        public void InitialTCPServerComm(string description)
        {
            // The server counts as connected only later, through ClientConnected, which releases
            // the wait in ConnectSelectedLaser.
            comm = CommFactory.Create(description);
            mProtocolManager = new ProtocolManager(ProtocolStyle.TCPPro);

            mProtocolManager.SetAdapter(comm);
            comm.CommAdapterError += new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);

            if (!comm.Open())
            {
                comm.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
                StatusContent = string.Format(LanguageService.GetString("Open failed"), SolteZo.Language.LanguageService.GetString("TCP Server"));
            }
            else
            {
                StatusContent = string.Format(LanguageService.GetString("Open successfully"), SolteZo.Language.LanguageService.GetString("TCP Server"));

                // The as-cast needs the description to create a TcpAdapter; with any other adapter
                // type it yields null, and attaching ClientConnected throws.
                mProtocolManager.mProtocol.ProtocolGetEvent += new Action<ProtocolItem>(MProtocol_ProtocolGetEvent);
                (comm as TcpAdapter).ClientConnected += new TcpAdapter.ClientConnectedEventHandler(MainViewModel_ClientConnected);
            }
        }

        public void InitialTCPClientComm(string description)
        {
            // Resets the address that ConnectSelectedLaser stores for the server path.
            App.gConnecttedIp = IPAddress.None;
            comm = CommFactory.Create(description);
            mProtocolManager = new ProtocolManager(ProtocolStyle.TCPPro);

            mProtocolManager.SetAdapter(comm);
            comm.CommAdapterError += new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);

            if (!comm.Open())
            {
                comm.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
                StatusContent = string.Format(LanguageService.GetString("Open failed"), SolteZo.Language.LanguageService.GetString("TCP Server"));
            }
            else
            {
                StatusContent = string.Format(LanguageService.GetString("Open successfully"), SolteZo.Language.LanguageService.GetString("TCP Server"));

                mProtocolManager.mProtocol.ProtocolGetEvent += new Action<ProtocolItem>(MProtocol_ProtocolGetEvent);
                // Unlike the server path, the client marks the laser connected as soon as Open
                // succeeds.
                IsTCPConected = true;
                IsLaserConnected = true;
            }
        }

        void MainViewModel_ClientConnected(CommAdapter sender, string connectData)
        {
            // Only the exact text "Connected" releases the wait in ConnectSelectedLaser; any other
            // notice is ignored.
            if (connectData.Equals("Connected"))
            {
                LaserConnectEvent.Set();
            }
        }

        /// <summary>
        /// 打开关闭激光控制
        /// </summary>
        public void OpenCloseLaser()
        {
            // The authority dialog opens on every call, for stopping as well as emitting. Its
            // result is checked only for Emit.
            View.CheckAuthorityWindow chekAuthority = new View.CheckAuthorityWindow(mProtocolManager, SequenceNum,absoluteTimeStr,RemainDays, 
                SoftVersion,IsSubSecret,IsMainRemainDaysForever);
            bool? isAuthorized = chekAuthority.ShowDialog();

            if (LightCommand == "Emit")
            {
                // Emission starts only when the licence check passed.
                if (isAuthorized != true)
                {
                    return;
                }
                // GetStyle sets isFirstLogin. When it is false, the identity queries and polling
                // start first, and the UI thread then sleeps one second before the emission
                // commands.
                if (!isFirstLogin)
                {
                    GetStyle();
                    System.Threading.Thread.Sleep(1000);
                }
                // Debug.WriteLine is compiled only into debug builds, so this timestamp is absent
                // from release builds.
                System.Diagnostics.Debug.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ffff"));
                //激活分站配置
                if (comm != null && comm.IsOpened() && IsValid)
                {
                    // The sub-station setting goes out before the scheme index, and both need an
                    // open link and IsValid.
                    mProtocolManager.SendCommand("SBWT " + IsEnableSub.ToString() + "\r\n");
                }
                //激活当前配置
                if (comm != null && comm.IsOpened() && IsValid)
                {
                    mProtocolManager.SendCommand("WBWT " + schemeIndex.ToString() + "\r\n");
                }

                {
                    // EXTPW is sent without the open-link check. IsUDPDriver selects the
                    // two-argument form.
                    if (IsUDPDriver)
                    {
                        mProtocolManager.SendCommand("EXTPW 2 123\r\n");
                    }
                    else
                    {
                        mProtocolManager.SendCommand("EXTPW 1\r\n");
                    }
                }
            }
            // Runs for every LightCommand value. IsLaserOpen becomes true only for Emit, so any
            // other command marks the laser as not emitting.
            if (comm != null && comm.IsOpened() && IsValid)
            {
                mProtocolManager.SendCommand("WE " + LightCommand + "\r\n");
                IsLaserOpen = LightCommand == "Emit";
            }
        }
        public void ChangeLanguage()
        {
            // Index 0 selects Chinese; any other index selects English.
            if (languageIndex == 0)
            {
                LanguageService.ChangeLanuageType("Chinese");
            }
            else
            {
                LanguageService.ChangeLanuageType("English");
            }
            // The notice shows only when bTip is already true. Every call sets it, so every call
            // after the first shows the notice.
            if (bTip)
            {
                MessageBox.Show(SolteZo.Language.LanguageService.GetString("Please restart the client after changing the language"));
            }
            bTip = true;
        }

        public void SetRedLight_Checked(string index, bool? isCheck)
        {
            // Convert.ToInt32 turns index into an IsMod_Visibility position, and hidden modules
            // are not written. The {0:D} specifier is ignored for a string argument, so index is
            // sent as given. The RRAL read-back follows each write so the displayed state comes
            // from the device.
            if (comm != null && comm.IsOpened() && IsValid && IsMod_Visibility[Convert.ToInt32(index)])
            {
                mProtocolManager.SendCommand(string.Format("WRAL {0:D} {1}\r\n", index, isCheck == true?"1":"0")); 
                mProtocolManager.SendCommand(string.Format("RRAL {0:D}\r\n", index));
            }
        }
        /// <summary>
        /// 阵元红光全选
        /// </summary>
        /// <param name="isCheck"></param>
        public void SetRedLight_AllChecked(bool? isCheck)
        {
            if (comm != null && comm.IsOpened() && IsValid)
            {
                // Modules 1 to 40 are covered, and index 0 is left out. Only visible modules whose
                // box differs from isCheck are written, each followed by a read-back.
                for (int i = 1; i < 41; i++)
                {
                    if (IsMod_Visibility[i] && IsRedLight_Checked[i] != isCheck)
                    {
                        mProtocolManager.SendCommand(string.Format("WRAL {0:D} {1}\r\n", i, isCheck == true ? "1" : "0"));
                        mProtocolManager.SendCommand(string.Format("RRAL {0:D}\r\n", i));
                    }
                }
            }
        }
        /// <summary>
        /// 分段控制
        /// </summary>
        /// <param name="window"></param>
        /// <param name="isFix">是否外参考的分段控制</param>
        public void Segmentcontrol(MainWindow window, bool isFix)
        {
            // Any curve window from an earlier run is closed first.
            if (SynShowCurveWin != null)
            {
                SynShowCurveWin.Close();
            }
            // Polling halts two ways: gIsSendCommand false makes a running pass skip its sends,
            // and Stop ends further ticks. mPollTimer must exist, so PollCommand has to have run.
            gIsSendCommand = false;
            mPollTimer.Stop();
            // A rated power not read yet (empty after a reset) is passed as 0, so the window still
            // opens and polling restarts after it.
            SegmentControlViewModel vm = new SegmentControlViewModel(mProtocolManager, int.TryParse(ratedPower, out int ratePower) ? ratePower : 0,
                SequenceNum, isFix, SoftVersion.Equals("V8.0.0") ? "100A" : "100B");
            Window win ;
            // isFix selects the reference window over the plain one; both share this view model.
            // ShowDialog blocks until the window closes.
            if (isFix)
            {
                win = new SegmentControlReferenceWindow(vm);
            }
            else
            {
                win = new SegmentControlWindow(vm);
            }
            win.Owner = window;
            win.ShowDialog();
            // A curve run in the window keeps showing after it closes.
            SegmentHaveRunCurveSource = vm.HaveRunCurveSource;
            if (SegmentHaveRunCurveSource != null)
            {
                // The curve window shows ‰ when SelectWaveType is 0 and W otherwise. Its title
                // carries the running curve index.
                SynShowCurveWin = new SynShowCurveWindow(SegmentHaveRunCurveSource,
                    LanguageService.GetString("curve") + SegmentControlViewModel.RuningCurveIndex, vm.SelectWaveType == 0 ? "‰" : "W");
                SynShowCurveWin.Show();
            }
            // Polling resumes only after the dialog and any curve window have been dealt with.
            gIsSendCommand = true;
            mPollTimer.Start();
        }
        /// <summary>
        /// 功率设置
        /// </summary>
        public void SetPower()
        {
            if (comm != null && comm.IsOpened() && IsValid)
            {
                // Zero is sent with plain ToString because the "#.#" format prints nothing for 0.
                // Other values get at most one decimal, so 12.34 becomes "12.3" and 0.5 becomes
                // ".5".
                if (powerSet == 0)
                {
                    mProtocolManager.SendCommand("WCPR " + powerSet.ToString() + "\r\n");
                }
                else
                {
                    mProtocolManager.SendCommand("WCPR " + powerSet.ToString("#.#") + "\r\n");
                }
            }
        }
        /// <summary>
        /// 频率设置
        /// </summary>
        public void SetFrequency()
        {
            if (comm != null && comm.IsOpened() && IsValid)
            {
                // Sent only with an open link and IsValid true, like SetPower, using the value's
                // default ToString.
                mProtocolManager.SendCommand("WCMF " + frequencySet.ToString() + "\r\n");
            }
        }
        /// <summary>
        /// 脉宽设置
        /// </summary>
        public void SetDutyCycle()
        {
            if (comm != null && comm.IsOpened() && IsValid)
            {
                mProtocolManager.SendCommand("WCDC " + dutyCycleSet.ToString() + "\r\n");
            }
        }

        /*冷却水故障报警*/
        public void WaterColdFault()
        {
            // Same alarm pattern as SystemFault, here with the cooling-water fault text.
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = SolteZo.Language.LanguageService.GetString("Water getCold Fault");
                await dlg.ShowDialog();
            }));

        }

        /*---------QBH指示发生故障报警-----------*/
        public void QBHFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = LanguageService.GetString("QBH-Indicate Fault");
                await dlg.ShowDialog();
            }));
        }
        /*---------急停指示发生故障报警----------*/
        public void StopFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = LanguageService.GetString("Stop State-Indicate Fault");
                await dlg.ShowDialog();
            }));

        }

        /*----------电流电压故障报警-------*/
        public void CurrentAndVoltageFault()
        {
            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = LanguageService.GetString("Module Current Or Voltage Fault");
                await dlg.ShowDialog();
            }));

        }

        /*-----模块温度过高故障报警----*/
        public void TemperatureFault()
        {

            Application.Current.Dispatcher.Invoke(new Action(async () => {
                FaultAlarmViewModel dlg = new FaultAlarmViewModel();
                dlg.IsWarning = false;
                dlg.FaultInfomation = LanguageService.GetString("Temprature OverLoad Fault");
                await dlg.ShowDialog();
            }));
        }
        /// <summary>
        /// 控制
        /// </summary>
        /// <param name="isinter"></param>
        public void ModuleControlChange(bool isinter)
        {
            // Sends 1 for true and 0 for false, with no link check. The next three methods do the
            // same with WENMODE, WPIMODE and WBIMODE.
            mProtocolManager.SendCommand("WMMODE " + (isinter ? "1" : "0") + "\r\n");
        }
        public void EnableControlChange(bool isinter)
        {
            mProtocolManager.SendCommand("WENMODE " + (isinter ? "1" : "0") + "\r\n");
        }
        public void PowerControlChange(bool isinter)
        {
            mProtocolManager.SendCommand("WPIMODE " + (isinter ? "1" : "0") + "\r\n");
        }
        public void OffsetControlChange(bool isinter)
        {
            mProtocolManager.SendCommand("WBIMODE " + (isinter ? "1" : "0") + "\r\n");
        }
        /// <summary>
        /// internal red 控制
        /// </summary>
        public void RedLightChange(bool isredlighthigh)
        {
            // RedlightEnable is set before sending. The command reuses WBIMODE with H or L instead
            // of 1 or 0.
            RedlightEnable = isredlighthigh;

            mProtocolManager.SendCommand("WBIMODE " + (isredlighthigh ? "H" : "L") + "\r\n");
        }
        /// <summary>
        /// 读绝对时间
        /// </summary>
        public void ReadAbsoluteTime()
        {
            // RATIME is also in the poll list; this sends one extra read with no link check.
            mProtocolManager.SendCommand("RATIME\r\n");
        }
        /// <summary>
        /// 读取用户发光总时间
        /// </summary>
        public void ReadUserTotalOutlightTime()
        {
            mProtocolManager.SendCommand("RULONT\r\n");
        }
        /// <summary>
        /// 设置管电流
        /// </summary>
        public void SetBiaCurrent()
        {
            if (comm != null && comm.IsOpened() && IsValid)
            {
                // Sent only with an open link and IsValid true.
                mProtocolManager.SendCommand("WCBI " + biasCurrentSet.ToString() + "\r\n");
            }
        }
        /// <summary>
        /// 关闭串口main
        /// </summary>
        public void Close()
        {
            // CloseComm runs first and shuts the link and UDP server, then the UI timer stops.
            // Environment.Exit(0) ends the process, so no code after it runs.
            CloseComm();
            UITimer.Stop();
            UITimer.Tick -= new EventHandler(UITimer_Tick);
            System.Environment.Exit(0);//关闭所有线程
        }

        public void SetSecretWindowShow()
        {
            // Does nothing until a link has created mProtocolManager.
            if (mProtocolManager != null)
            {
                SetSecretWindowViewModel vm = new SetSecretWindowViewModel(mProtocolManager, sequenceNum,
                    absoluteTimeStr, remainDays, softVersion,IsSubSecret)
                    { isMainSecretForever = RemainDaysVisible == Visibility.Collapsed ? true : false };
                // Removing before adding leaves one subscription; on this new view model the
                // removal finds nothing.
                vm.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Vm_PropertyChanged);
                vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Vm_PropertyChanged);
                SetSecretWindow setSecretWindow = new SetSecretWindow(vm);
                // The blur stays until Vm_PropertyChanged receives CloseWindow. Show returns at
                // once because the window is modeless.
                WindowsEffect = new BlurEffect();
                setSecretWindow.Show();
            }
        }

        /// <summary>
        /// The licence window's view model says "CloseWindow" when the window has gone: the blur
        /// ends and the window may be opened again.
        /// </summary>
        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CloseWindow")
            {
                WindowsEffect = null;
                isSecretShow = false;
            }
        }
    }
}
