/*
 * Drives a serial port as a CommAdapter, configured from a six-field description separated by
 * colons. The constructor splits the description and runs one setter per field, in order. Each
 * setter sets a SerialPort property and keeps the field's text in serialParas, so ToString
 * rebuilds the description. Open opens the port, attaches the receive handler and registers with
 * CommFactory; Close reverses these steps. Received bytes are passed to NotifyDataRcv. Writes are
 * dropped while the port is closed and are serialized by a lock on the port object, which Close
 * also takes.
 */
using System;
using System.IO.Ports;
using log4net;
using log4net.Repository;
using log4net.Config;

namespace SolteZo.Model
{
    class UartAdapter : CommAdapter
    {
        private readonly SerialPort _mSerialPort = new SerialPort();
        /// <summary>
        /// Raw text of each setting, in description order: name, baud rate, parity, data bits, stop
        /// bits, flow control. A slot stays null if its setter threw.
        /// </summary>
        String[] serialParas = new String[6];
        public UartAdapter(String strDesc)
            : base()
        {
            mLog = LogManager.GetLogger("UartAdapter");

            // For example, "COM3:9600:EVEN:8:1:NONE" gives six fields, one for each setter called
            // below.
            String[] args = strDesc.Split(':');
            if (args.Length != 6)
                mLog.Error("Invalid UartAdapter Description");

            //init serialport devices
            Boolean success = SetPortName(args[0]);
            if (success)
            { success = SetPortBaudRate(args[1]); }
            if (success)
            { success = SetPortParity(args[2]); }
            if (success)
            { success = SetPortDataBits(args[3]); }
            if (success)
            { success = SetPortStopBits(args[4]); }
            if (success)
            { success = SetPortFlowCtrl(args[5]); }

            // Each setter either returns true or throws, so an invalid field leaves the
            // constructor as an exception before the timeouts and handler are set.
            if (success)
            {
                // Reads and writes give up after 100 ms.
                _mSerialPort.ReadTimeout = 100;
                _mSerialPort.WriteTimeout = 100;
                _mSerialPort.DataReceived += OnSerialPortDataReceived;
            }
           
        }

        public override string ToString()
        {
            return string.Join(":", serialParas);
        }
        public Boolean SetPortName(String portName)
        {
            _mSerialPort.PortName = portName;
            serialParas[0] = portName;
            return true;
        }
        public Boolean SetPortBaudRate(String portBandRate)
        {
            try
            {
                // Any failure, whether int.Parse or the port rejecting the value, is replaced by
                // one generic exception, and the original exception is lost.
                _mSerialPort.BaudRate = int.Parse(portBandRate);
                serialParas[1] = portBandRate;
            }
            catch (Exception)
            {
                throw new Exception("Invalid Uart BandRate.");
            }
            
            return true;
        }
        public Boolean SetPortParity(String portParity)
        {
            // The input is compared with the upper-cased enum names, so only NONE, ODD, EVEN, MARK
            // or SPACE match; "MARK" selects Parity.Mark, while "Mark" throws.
            String[] parity = Parity.GetNames(typeof(Parity));
            foreach (String s in parity)
            {                                
                if (portParity.Equals(s.ToUpper()))
                {
                    _mSerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), s);
                    serialParas[2] = portParity;
                    return true;
                }
            }
            throw new Exception("Invalid Uart Parity.");
        }
        public Boolean SetPortDataBits(String portDataBits)
        {
            try
            {
                // Handles failures the same way as the baud rate: parse or range errors become one
                // generic exception.
                _mSerialPort.DataBits = int.Parse(portDataBits);
                serialParas[3] = portDataBits;
            }
            catch (Exception)
            {
                throw new Exception("Invalid Uart DataBits.");
            }
            
            return true;
        }
        public Boolean SetPortStopBits(String portStopBits)
        {
            // The match is exact on the text, so "1.0" or " 1" falls to the default and throws.
            switch (portStopBits)
            {
                case "0":
                    _mSerialPort.StopBits = StopBits.None;
                    break;
                case "1":
                    _mSerialPort.StopBits = StopBits.One;
                    break;
                case "1.5":
                    _mSerialPort.StopBits = StopBits.OnePointFive;
                    break;
                case "2":
                    _mSerialPort.StopBits = StopBits.Two;
                    break;
                default:                    
                    throw new Exception("Invalid Uart StopBits.");
            }
            serialParas[4] = portStopBits;
            return true;
        }
        public Boolean SetPortFlowCtrl(String flowCtrl)
        {
            // Unmatched text such as "none" leaves Handshake unchanged but is still recorded in
            // serialParas and still returns true.
            if (flowCtrl.Equals("NONE"))
                _mSerialPort.Handshake = System.IO.Ports.Handshake.None;
            else if (flowCtrl.Equals("SOFT"))
                _mSerialPort.Handshake = System.IO.Ports.Handshake.XOnXOff;
            else if (flowCtrl.Equals("HARD"))
                _mSerialPort.Handshake = System.IO.Ports.Handshake.RequestToSend;
            else if (flowCtrl.Equals("SOFTHARD"))
                _mSerialPort.Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
            serialParas[5] = flowCtrl;
            return true;
        }
        void OnSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this event on a secondary thread; IsReceiving is true only while
            // the handler runs.
            IsReceiving = true;
            // Takes only the bytes already buffered when the event fired. Only recv bytes are
            // passed on, which may be fewer than count.
            Int32 count = _mSerialPort.BytesToRead;
            Byte[] data = new Byte[count];
            var recv = _mSerialPort.Read(data, 0, count);
            if (recv > 0)//read until encounting time out
                NotifyDataRcv(data, recv);
            IsReceiving = false;
        }
        public override void Close()
        {
            // Closing a closed port does nothing, and CommFactory is not touched.
            if (_mSerialPort.IsOpen == false)
                return;
            //close event monitor
            _mSerialPort.DataReceived -= OnSerialPortDataReceived;
            // Taking the same lock as the writes stops the port from closing in the middle of a
            // write.
            lock (_mSerialPort)
            {
                _mSerialPort.Close();
                CommFactory.DeleteComm(this);
            }
        }
        public override Boolean IsOpened()
        {
            return _mSerialPort.IsOpen;
        }
        //The five types of parity are Odd, Even, Mark, None and Space.
        public override Boolean Open()
        {
            try
            {
                if (_mSerialPort.IsOpen == false)
                {
                    _mSerialPort.Open();
                    // Close detaches the receive handler, so it is attached again (once) here.
                    _mSerialPort.DataReceived -= OnSerialPortDataReceived;
                    _mSerialPort.DataReceived += OnSerialPortDataReceived;
                    CommFactory.AddComm(this);
                }
                // A port that is already open also returns true, without registering again with
                // CommFactory.
                return true;
            }
            catch (Exception e)
            {
                this.mLog.Error(e.Message);
                // Failures such as a missing or busy port are logged and reported as false instead
                // of thrown.
                return false;
            }
        }

        public override void WriteData(String text)
        {
            // A write to a closed port returns silently and logs nothing.
            if (IsOpened() == false)
                return;
            lock (_mSerialPort)
            {
                _mSerialPort.Write(text);
                this.mLog.Debug(string.Format("portnum = {0:s},send date = {1:s}", _mSerialPort.PortName, text));
            }
        }
        public override void WriteLine(String text)
        {
            if (IsOpened() == false)
                return;
            lock (_mSerialPort)
            {
                // SerialPort.WriteLine appends the port's NewLine string after the text.
                _mSerialPort.WriteLine(text);
                this.mLog.Debug(string.Format("portnum = {0:s},send date = {1:s}", _mSerialPort.PortName, text));
            }
        }

        public override void WriteData(Byte[] buffer, int offset, int count)
        {
            if (IsOpened() == false)
                return;
            lock (_mSerialPort)
            {
                _mSerialPort.Write(buffer, offset, count);
                // Logs the bytes sent, decoded with the system default code page.
                this.mLog.Debug(string.Format("portnum = {0:s},send date = {1:s}", _mSerialPort.PortName, new string(System.Text.Encoding.Default.GetChars(buffer, offset, count))));
            }
        }
    }
}
