/*
 * Drives the meter link directly, with the test reading commands and writing "d" records on the
 * meter end of the pty pair: Connect, the commands it sends, which record GetLastRecord returns,
 * and the stop command on Close.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// Job 3: the meter link, with the test playing the meter on the other end of the pty pair.
    /// </summary>
    public class WattsUpProMonitorTests
    {
        [Fact]
        public void StartsLoggingKeepsTheNewestRecordAndStopsLogging()
        {
            using (PtyLink link = new PtyLink())
            using (SerialPort meter = new SerialPort(link.MeterEnd, 115200, Parity.None, 8, StopBits.One))
            {
                meter.ReadTimeout = 5000;
                meter.Open();

                WattsUpProMonitor monitor = new WattsUpProMonitor(link.Port, 3);
                monitor.Connect();

                Assert.Equal("#O,W,1,1", meter.ReadTo(";"));
                Assert.Equal("#L,W,3,E,0,3", meter.ReadTo(";"));
                Assert.Null(monitor.GetLastRecord());

                // Two records, W 100.0 from raw 1000 and then 123.2; waiting until W reaches at
                // least 101 shows the later record replaces the earlier.
                meter.Write("#d,-,18,1000," + DataRecordTests.Fields.Substring(5) + ";");
                meter.Write("#d,-,18," + DataRecordTests.Fields + ";");

                DataRecord record = null;

                for (int i = 0; i < 100 && (record == null || record[DataRecord.DataField.W] < 101); i++)
                {
                    Thread.Sleep(50);
                    record = monitor.GetLastRecord();
                }

                Assert.Equal(123.2, record[DataRecord.DataField.W], 6);
                Assert.Equal(1.206, record[DataRecord.DataField.A], 6);
                // A second Connect on an open monitor is refused.
                Assert.Throws<InvalidOperationException>(() => monitor.Connect());

                monitor.Close();

                Assert.Equal("#L,W,3,I,0,1", meter.ReadTo(";"));
            }
        }

        [Fact]
        public void ConnectToAMissingPortThrows()
        {
            Assert.ThrowsAny<IOException>(() => new WattsUpProMonitor("/dev/nonexistent", 1).Connect());
        }
    }
}
