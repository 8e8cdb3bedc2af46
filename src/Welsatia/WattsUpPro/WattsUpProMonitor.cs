using System;
using System.IO.Ports;
using System.Threading;

namespace Welsatia.WattsUpPro
{
    /// <summary>
    /// Talks to the meter over a serial port. A thread-pool loop parses incoming records and keeps
    /// only the newest one.
    /// </summary>
    public class WattsUpProMonitor : IDisposable
    {
        SerialPort _port;
        string _portName;
        int _loggingInterval;
        DataRecord _lastRecord;
        bool _logging;

        public WattsUpProMonitor(string portName, int loggingInterval)
        {
            _portName = portName;
            _loggingInterval = loggingInterval;
        }

        /// <summary>
        /// May return null until the first valid record arrives, and after a read error. The lock
        /// pairs with the one in OnRecordReceived.
        /// </summary>
        public DataRecord GetLastRecord()
        {
            lock (this)
            {
                return _lastRecord;
            }
        }

        public virtual void Connect()
        {
            if (_port != null)
            {
                throw new InvalidOperationException("Already connected");
            }

            SerialPort port = null;

            try
            {
                // If Open or StartLogging fails, port is still set and the finally block disposes
                // it, so _port stays null.
                port = new SerialPort(_portName);

                // Set watts up pro port parameters
                port.BaudRate = 115200;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;

                // Open the port
                port.Open();

                // Setup logging
                StartLogging(port);

                // remember the port
                _port = port;
                port = null;
            }
            finally
            {
                if (port != null)
                {
                    port.Dispose();
                }
            }
        }

        public virtual void Close()
        {
            if (_port != null)
            {
                try
                {
                    StopLogging(_port);
                }
                finally
                {
                    _port.Dispose();
                    _port = null;
                }
            }
        }

        void StartLogging(SerialPort port)
        {
            if (_logging)
            {
                throw new InvalidOperationException("Already logging");
            }

            // Send command to configure 'external' logging
            port.Write("#O,W,1,1;");
            // Logging interval in seconds, e.g. 1 produces "#L,W,3,E,0,1;".
            port.Write(string.Format("#L,W,3,E,0,{0};", _loggingInterval));

            _logging = true;

            // Start a listening thread
            ThreadPool.QueueUserWorkItem(ProcessData);
        }

        void StopLogging(SerialPort port)
        {
            try
            {
                if (_port.IsOpen)
                {
                    // Switches the meter back to internal logging so it stops sending records over
                    // the port.
                    port.Write("#L,W,3,I,0,1;");
                }
            }
            finally
            {
                _logging = false;
            }
        }

        /// <summary>
        /// Exits only when _logging is cleared. Read errors, including timeouts and the closed port
        /// after Close, clear the last record, so stale readings are not published, and are
        /// otherwise swallowed with a 50 ms pause.
        /// </summary>
        void ProcessData(object state)
        {
            string rawData = null;
            DateTime captureTime = DateTime.MinValue;

            while (_logging)
            {
                try
                {
                    // Read until we get to the start of the data record
                    _port.ReadTo("#");
                    
                    // Now read until the next command delimiter
                    rawData = _port.ReadTo(";");
                    captureTime = DateTime.Now;

                    // Construct a data record
                    if (!string.IsNullOrEmpty(rawData) && rawData.StartsWith("d,-,"))
                    {
                        DataRecord record = new DataRecord(rawData, captureTime);

                        OnRecordReceived(record);
                    }
                }
                catch (Exception)
                {
                    OnRecordReceived(null);
                    Thread.Sleep(50);
                }
            }
        }

        private void OnRecordReceived(DataRecord record)
        {
            lock (this)
            {
                _lastRecord = record;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
