/*
 * Shows laser fault alerts and opens or closes the device through the shared protocol manager.
 * Most fault handlers run only when their fault flag is set and the laser is connected. They send
 * a query command, block on faultOccurEvent for the serial or TCP/IP command period, then show the
 * matching localized fault content through AsyncAction.ShowMessageAsync. The QBH, stop and
 * water-cooling handlers and every Prompt variant only show the alert. The device toggle sends an
 * enable command, waits, and judges success by whether OpenBtnContent changed meanwhile. Every
 * method is async void, so callers cannot await it or catch its exceptions.
 */
using SolteZo.Language;
using SolteZo.Model;
using SolteZo.View;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Threading.Tasks;

namespace SolteZo.ViewModel
{
    internal partial class MainViewModel : INotifyPropertyChanged, IValidationExceptionHandler
    {
        /// <summary>
        /// WaitOne runs before the first await, so the caller's thread is blocked for up to the
        /// command period. Its result is not checked, so the alert appears whether the reply
        /// arrived or the wait timed out.
        /// </summary>
        internal async void AsyncShowVoltageFaultMessage()
        {
            if (isVoltage && isLaserConnected)
            {
                // Command sending is switched off while the fault-code reply is awaited and switched
                // back on only after the wait, before the alert is shown.
                gIsSendCommand = false;
                mProtocolManager.SendCommand("RFC 5\r\n", null, false);
                // The timeout follows the active transport: a SerialProtocol uses
                // UartCommandMaxPeriod, and any other protocol uses TCPIPCommandMaxPeriod.
                if (mProtocolManager.mProtocol is SerialProtocol)
                {
                    faultOccurEvent.WaitOne(ProtocolManager.UartCommandMaxPeriod);
                }
                else
                {
                    faultOccurEvent.WaitOne(ProtocolManager.TCPIPCommandMaxPeriod);
                }
                gIsSendCommand = true;
                await AsyncAction.ShowMessageAsync(voltageFaultContent);
            }
        }

        /// <summary>
        /// Same sequence as the voltage handler, but for the communication fault: it queries with
        /// RFC 6 and shows communicationFaultContent.
        /// </summary>
        internal async void AsyncShowCommunicationFaultMessage()
        {
            if (isCommunication && isLaserConnected)
            {
                gIsSendCommand = false;
                mProtocolManager.SendCommand("RFC 6\r\n", null, false);
                if (mProtocolManager.mProtocol is SerialProtocol)
                {
                    faultOccurEvent.WaitOne(ProtocolManager.UartCommandMaxPeriod);
                }
                else
                {
                    faultOccurEvent.WaitOne(ProtocolManager.TCPIPCommandMaxPeriod);
                }
                gIsSendCommand = true;
                await AsyncAction.ShowMessageAsync(communicationFaultContent);
            }
        }

        /// <summary>
        /// Same sequence again for the use fault: it queries with RFC 7 and shows useFaultContent.
        /// </summary>
        internal async void AsyncShowUseFaultMessage()
        {
            if (isUse && isLaserConnected)
            {
                gIsSendCommand = false;
                mProtocolManager.SendCommand("RFC 7\r\n", null, false);
                if (mProtocolManager.mProtocol is SerialProtocol)
                {
                    faultOccurEvent.WaitOne(ProtocolManager.UartCommandMaxPeriod);
                }
                else
                {
                    faultOccurEvent.WaitOne(ProtocolManager.TCPIPCommandMaxPeriod);
                }
                gIsSendCommand = true;
                await AsyncAction.ShowMessageAsync(useFaultContent);
            }
        }

        internal async void AsyncOpenOrCloseDevice()
        {
            try
            {
                // The branch is chosen by the localized button text, so the comparison only
                // matches while OpenBtnContent was set from LanguageService in the current
                // language.
                if (OpenBtnContent == LanguageService.GetString("open device"))
                {
                    // Opening needs an open comm link and a confirmed dialog. If either is
                    // missing, nothing is sent and StatusContent keeps its old value.
                    if (comm != null && comm.IsOpened())
                    {
                        ConfirmDlg cd = new ConfirmDlg();
                        cd.ShowDialog();
                        if (cd.DialogResult == true)
                        {
                            mProtocolManager.SendCommand("WEN 1\r\n", null, false);
                            // The wait length follows IsTCPConected. If the button still reads
                            // "open device" after the delay, for example because nothing updated
                            // it, the open is reported as failed.
                            await TaskEx.Delay(IsTCPConected ? TCPIPDelayPeriod : UartDelayPeriod);
                            if (OpenBtnContent == LanguageService.GetString("open device"))//说明工作指示灯的亮灭状态没有改变，则打开或关闭设备失败
                            {
                                StatusContent = LanguageService.GetString("Failed to open device!");
                            }
                            else
                            {
                                StatusContent = LanguageService.GetString("Success to open device!");
                            }
                        }
                    }
                }
                else
                {
                    // Closing skips the connection check and the dialog, and waits a fixed 3000 ms
                    // before checking whether the text still reads "close device".
                    mProtocolManager.SendCommand("WEN 0\r\n", null, false);
                    await TaskEx.Delay(3000);
                    if (OpenBtnContent == LanguageService.GetString("close device"))//说明工作指示灯的亮灭状态没有改变，则打开或关闭设备失败
                    {
                        StatusContent = LanguageService.GetString("Failed to close device!");
                    }
                    else
                    {
                        StatusContent = LanguageService.GetString("Success to close device!");
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception in either branch, including one from the dialog or SendCommand,
                // becomes the status text instead of escaping the async void method.
                StatusContent = ex.Message;
            }
        }

        /// <summary>
        /// isCurAndVol is numeric, so any nonzero value counts as a fault. The query sent here is
        /// RIFS rather than an RFC code.
        /// </summary>
        private async void AsyncShowCurAndVolFaultMessage()
        {
            if (isCurAndVol != 0 && isLaserConnected)
            {
                // Unlike the RFC 5 to 7 handlers, this query leaves gIsSendCommand unchanged while
                // waiting for the reply.
                mProtocolManager.SendCommand("RIFS\r\n", null, false);
                if (mProtocolManager.mProtocol is SerialProtocol)
                {
                    faultOccurEvent.WaitOne(ProtocolManager.UartCommandMaxPeriod);
                }
                else
                {
                    faultOccurEvent.WaitOne(ProtocolManager.TCPIPCommandMaxPeriod);
                }
                await AsyncAction.ShowMessageAsync(curandvolFaultContent);
            }
        }

        /// <summary>
        /// The temperature handler sends RFC 3 and, like the RIFS handler, leaves gIsSendCommand
        /// unchanged during the wait.
        /// </summary>
        internal async void AsyncShowTemFaultMessage()
        {
            if (isTem && isLaserConnected)
            {
                mProtocolManager.SendCommand("RFC 3\r\n", null, false);
                if (mProtocolManager.mProtocol is SerialProtocol)
                {
                    faultOccurEvent.WaitOne(ProtocolManager.UartCommandMaxPeriod);
                }
                else
                {
                    faultOccurEvent.WaitOne(ProtocolManager.TCPIPCommandMaxPeriod);
                }
                await AsyncAction.ShowMessageAsync(temFaultContent);

            }
        }

        /// <summary>
        /// The QBH, stop and water-cooling handlers send no query and do not wait. They show the
        /// stored content as soon as the flag is nonzero and the laser is connected.
        /// </summary>
        private async void AsyncShowQBHFaultMessage()
        {
            if (isQBH != 0 && isLaserConnected)
            {
                await AsyncAction.ShowMessageAsync(qbhFaultContent);

            }
        }

        private async void AsyncShowStopFaultMessage()
        {
            if (isStop != 0 && isLaserConnected)
            {
                await AsyncAction.ShowMessageAsync(stopFaultContent);

            }
        }

        private async void AsyncShowWaterColdFaultMessage()
        {
            if (isWaterCold != 0 && isLaserConnected)
            {
                await AsyncAction.ShowMessageAsync(watercoldFaultContent);
            }
        }

        /// <summary>
        /// The Prompt variants show the same content as the matching handlers but ignore
        /// isLaserConnected, so they alert even with no laser connected.
        /// </summary>
        private async void AsyncPromptWaterColdFault()
        {
            if (isWaterCold != 0)
            {
                await AsyncAction.ShowMessageAsync(watercoldFaultContent);
            }
        }

        private async void AsyncPromptQBHFault()
        {
            if (isQBH != 0)
            {
                await AsyncAction.ShowMessageAsync(qbhFaultContent);
            }
        }

        private async void AsyncPromptStopFault()
        {
            if (isStop != 0)
            {
                await AsyncAction.ShowMessageAsync(stopFaultContent);
            }
        }

        private async void AsyncPromptCurAndVolFault()
        {
            if (isCurAndVol != 0)
            {
                await AsyncAction.ShowMessageAsync(curandvolFaultContent);
            }
        }

        /// <summary>
        /// isTem is a bool here, unlike the numeric flags above, so only true triggers the alert.
        /// </summary>
        private async void AsyncPromptTemFault()
        {
            if (isTem)
            {
                await AsyncAction.ShowMessageAsync(temFaultContent);
            }
        }
    }
}
