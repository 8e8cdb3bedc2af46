// Stand-in for the watts up pro power meter (a device), for runs and tests without one. It
// answers on its end of a socat pseudo-terminal pair and sends the raw fields it is given.
using System;
using System.IO.Ports;
using System.Threading;
using ConsoleUtilities;

namespace Welsatia.WattsUpPro.Stubs
{
    /// <summary>
    /// Usage: meter.exe /port:device /fields:f1,...,f18. After "#L,W,3,E,x,n;" the meter sends
    /// "#d,-,18,f1,...,f18;" every n seconds; "#L,W,3,I,...;" stops the sending.
    /// </summary>
    class Meter
    {
        static void Main(string[] args)
        {
            ArgumentCollection arguments = new ArgumentCollection(args);
            string portName = arguments.GetRequiredArgument("port").StringValue;
            string record = "#d,-,18," + arguments.GetRequiredArgument("fields").StringValue + ";";

            using (SerialPort port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One))
            {
                port.Open();
                Console.WriteLine("Meter ready on {0}", portName);

                using (Timer timer = new Timer(state => port.Write(record)))
                {
                    while (true)
                    {
                        string command = port.ReadTo(";");

                        if (command.StartsWith("#L,W,3,E,"))
                        {
                            int interval = int.Parse(command.Split(',')[5]);
                            timer.Change(0, interval * 1000);
                        }
                        else if (command.StartsWith("#L,W,3,I,"))
                        {
                            timer.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                    }
                }
            }
        }
    }
}
