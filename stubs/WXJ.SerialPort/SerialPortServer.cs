// Stands in for the WXJ.SerialPort library's serial server, which no registry serves. The port
// work is handed to System.IO.Ports.
using System;
using System.IO.Ports;

namespace WXJ.SerialPort
{
    /// <summary>
    /// One serial port, opened by Run and closed by Dispose. The text it receives is raised as
    /// OnRevData on the port's own thread.
    /// </summary>
    public class SerialPortServer
    {
        private System.IO.Ports.SerialPort _Port;

        /// <summary>
        /// Raised by Run once the port is open, before Run returns.
        /// </summary>
        public event Action OnRunning;

        /// <summary>
        /// Raised with each piece of text that the port receives.
        /// </summary>
        public event Action<string> OnRevData;

        /// <summary>
        /// Raised with the reason when the port could not be opened, and with Dispose's message
        /// when it is closed.
        /// </summary>
        public event Action<string> OnClosed;

        public SerialPortServer(string portName, int baudRate)
        {
            _Port = new System.IO.Ports.SerialPort(portName, baudRate);
            _Port.DataReceived += Port_DataReceived;
        }

        /// <summary>
        /// Opens the port. A failure throws nothing; it is told through OnClosed.
        /// </summary>
        public void Run()
        {
            try
            {
                _Port.Open();
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, typeof(SerialPortServer), exp.Message);
                OnClosed?.Invoke(exp.Message);
                return;
            }
            OnRunning?.Invoke();
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string data = _Port.ReadExisting();
                if (data.Length > 0)
                {
                    OnRevData?.Invoke(data);
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, typeof(SerialPortServer), exp.Message);
            }
        }

        /// <summary>
        /// Writes the text to the port: false when the port is not open or the write fails.
        /// </summary>
        public bool Write(string data)
        {
            try
            {
                if (!_Port.IsOpen)
                    return false;
                _Port.Write(data);
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, typeof(SerialPortServer), exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the port, then raises OnClosed with the message.
        /// </summary>
        public void Dispose(string message)
        {
            try
            {
                _Port.Close();
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(LogFile.SERIAL, typeof(SerialPortServer), exp.Message);
            }
            OnClosed?.Invoke(message);
        }
    }
}
