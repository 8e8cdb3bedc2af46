/*
 * Finds a serial port that is delivering meter readings, then copies the latest reading into
 * performance counters at a fixed period until an error stops it. Main probes each candidate port
 * with a WattsUpProMonitor and keeps the first one that yields a record. It then registers one
 * counter per DataRecord.DataField, installs and starts them, and loops. UpdatePerformanceCounters
 * maps fields to counters through GetCounterName, the same mapping used at registration, so the
 * names match.
 */
using System;
using ConsoleUtilities;
using System.IO.Ports;

namespace Welsatia.WattsUpPro
{
    class Program
    {
		static void DisplayUsage()
		{
		}

        static void Main(string[] args)
        {
            Console.Error.WriteLine("WattsUp Pro Power Monitor");
            Console.Error.WriteLine("Copyright (c) 2009 Example Tools, LLC");
            Console.Error.WriteLine("http://www.example-tools.example");
            Console.Error.WriteLine();
            Console.Error.WriteLine("Usage: wattsupmon.exe [/port:comport] [/instance:name] [/period:seconds]");
            Console.Error.WriteLine();

            // An argument that does not start with / throws here, before the try block, so it ends
            // the program with an unhandled exception rather than the error message below.
            ArgumentCollection arguments = new ArgumentCollection(args);

            // Get arguments
            string portName = null;
            string instanceName = null;
            int period = 0;

            arguments.TryGetString("port", out portName);
            arguments.TryGetString("instance", out instanceName);
            arguments.TryGetInt("period", out period);

            // TryGetInt leaves 0 when /period is missing or not an integer, so the period falls
            // back to one second. /period:5 gives five one-second sleeps between counter updates.
            if (period <= 0)
            {
                period = 1;
            }

            // Scan ports
            string[] ports = null;
            if (!string.IsNullOrEmpty(portName))
            {
                ports = new string[] { portName };
            }
            else
            {
                ports = SerialPort.GetPortNames();
            }

            // Try to auto-locate the watts up pro meter
            WattsUpProMonitor monitor = null;
            PerfCounters counters = null;
            string lastCheckedPort = null;
            Exception ex = null;

            try
            {
                // Each probe waits two seconds and requires a record. On success the monitor is
                // moved to monitor and localMonitor is cleared, so the finally block disposes only
                // failed probes. If no port works, ex holds the last failure and becomes the inner
                // exception.
                foreach (string port in ports)
                {
                    WattsUpProMonitor localMonitor = null;
                    try
                    {
                        Console.Error.Write("Trying port: {0} ... ", port);

                        localMonitor = new WattsUpProMonitor(port, 1 /* interval = 1 sec */);
                        localMonitor.Connect();

                        // wait for data
                        System.Threading.Thread.Sleep(2000); // 2 sec

                        DataRecord test = localMonitor.GetLastRecord();

                        if (test == null)
                        {
                            throw new ApplicationException("No data received");
                        }

                        Console.Error.WriteLine("connected!");
                        monitor = localMonitor;
                        localMonitor = null;

                        lastCheckedPort = port;

                        break;
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        Console.WriteLine("failed: {0}", e.Message);
                    }
                    finally
                    {
                        if (localMonitor != null)
                        {
                            localMonitor.Dispose();
                            localMonitor = null;
                        }
                    }
                }

                // Check if we connected or not
                if (monitor == null)
                {
                    throw new ApplicationException("Failed to locate/connect to port", ex);
                }

                // Setup the instance name to be the port name if we did not get one
                if (string.IsNullOrEmpty(instanceName))
                {
                    // Without /instance, the counter instance is named after the port that
                    // answered, for example COM3.
                    instanceName = lastCheckedPort;
                }

                counters = new PerfCounters("WattsUpPro", "WattsUpPro power information", instanceName);
                string[] fieldNames = Enum.GetNames(typeof(DataRecord.DataField));
                foreach (string fieldName in fieldNames)
                {
                    counters.RegisterCounter(GetCounterName(fieldName));
                }

                counters.Install();
                counters.Start();

                Console.WriteLine("Monitoring started.");

                // The loop has no exit. It ends only through an exception, and the catch below
                // then disposes the monitor and the counters, which zeroes the counters.
                while (true)
                {
                    DataRecord lastRecord = monitor.GetLastRecord();

                    UpdatePerformanceCounters(counters, lastRecord);

                    for (int i = 0; i < period; i++)
                        System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                if (monitor != null)
                {
                    monitor.Dispose();
                    monitor = null;
                }

                if (counters != null)
                {
                    counters.Dispose();
                    counters = null;
                }

                Console.Error.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// A null record, which the monitor holds before the first reading and after a read error,
        /// sets every counter to zero. Readings are truncated to whole numbers by the cast, so 39.9
        /// watts is published as 39.
        /// </summary>
        static void UpdatePerformanceCounters(PerfCounters counters, DataRecord record)
        {
            if (record != null)
            {
                foreach (DataRecord.DataField field in Enum.GetValues(typeof(DataRecord.DataField)))
                {
                    counters.UpdateCounter(GetCounterName(field.ToString()), (long)record[field]);
                }
            }
            else
            {
                foreach (DataRecord.DataField field in Enum.GetValues(typeof(DataRecord.DataField)))
                {
                    counters.UpdateCounter(GetCounterName(field.ToString()), 0);
                }
            }
        }

        /// <summary>
        /// Upper-casing the enum name gives the counter name, so WHPerMo becomes WHPERMO.
        /// </summary>
        static string GetCounterName(string fieldName)
        {
            return fieldName.ToUpper();
        }
    }
}
