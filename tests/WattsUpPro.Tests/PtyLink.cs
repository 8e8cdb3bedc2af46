using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair, with the meter stand-in on its meter end when asked. Dispose
    /// ends both, so that no serial read keeps the test host alive.
    /// </summary>
    sealed class PtyLink : IDisposable
    {
        string _directory;
        Process _socat;
        Process _meter;

        public PtyLink()
        {
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);

            Port = Path.Combine(_directory, "port");
            MeterEnd = Path.Combine(_directory, "meter");

            _socat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Port, MeterEnd));

            for (int i = 0; i < 100 && !File.Exists(MeterEnd); i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The end that the program opens.
        /// </summary>
        public string Port { get; private set; }

        /// <summary>
        /// The end that the meter opens.
        /// </summary>
        public string MeterEnd { get; private set; }

        /// <summary>
        /// Starts the meter stand-in with the given raw fields and waits until it has opened its end.
        /// </summary>
        public void StartMeter(string fields)
        {
            string meter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meter.exe");

            _meter = Start("mono", string.Format("\"{0}\" /port:{1} /fields:{2}", meter, MeterEnd, fields));
            _meter.StandardOutput.ReadLine();
        }

        static Process Start(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;

            return Process.Start(startInfo);
        }

        public void Dispose()
        {
            foreach (Process process in new Process[] { _meter, _socat })
            {
                if (process != null)
                {
                    process.Kill();
                    process.WaitForExit();
                    process.Dispose();
                }
            }

            Directory.Delete(_directory, true);
        }
    }
}
