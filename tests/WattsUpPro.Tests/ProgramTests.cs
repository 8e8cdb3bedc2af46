using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// Job 5: the program, started through its entry point in this process, where Mono lets the
    /// counters be read.
    /// </summary>
    public class ProgramTests
    {
        static readonly MethodInfo EntryPoint = typeof(DataRecord).Assembly.EntryPoint;

        [Fact]
        public void PublishesTheMeterReadingsAsCounters()
        {
            using (PtyLink link = new PtyLink())
            {
                link.StartMeter(DataRecordTests.Fields);

                // Runs on a background thread so the test can poll the counters meanwhile, and so
                // the thread cannot keep the test host alive.
                Thread program = new Thread(() => EntryPoint.Invoke(null, new object[] { new string[] { "/port:" + link.Port, "/instance:lab", "/period:1" } }));
                program.IsBackground = true;
                program.Start();

                long watts = -1;

                // Polls every 100 ms for about ten seconds at most, as the category exists only
                // once the program has installed it and the first record may not have arrived yet.
                for (int i = 0; i < 100 && watts != 123; i++)
                {
                    Thread.Sleep(100);

                    if (PerformanceCounterCategory.Exists("WattsUpPro"))
                    {
                        watts = new PerformanceCounter("WattsUpPro", "W", "lab", true).RawValue;
                    }
                }

                Assert.Equal(123, watts);
                // Counters hold whole numbers: 1.206 A reads as 1 and 123.2 W as 123; the WHPerMo
                // counter is named in upper case.
                Assert.Equal(1, new PerformanceCounter("WattsUpPro", "A", "lab", true).RawValue);
                Assert.Equal(6601, new PerformanceCounter("WattsUpPro", "WHPERMO", "lab", true).RawValue);
            }
        }

        [Fact]
        public void ReportsWhenNoPortAnswers()
        {
            TextWriter output = Console.Out;
            TextWriter error = Console.Error;
            StringWriter capturedOutput = new StringWriter();
            StringWriter capturedError = new StringWriter();

            using (PtyLink link = new PtyLink())
            {
                try
                {
                    // Output is captured so the messages can be checked, and restored in finally
                    // so later tests write to the real console even if the entry point throws.
                    Console.SetOut(capturedOutput);
                    Console.SetError(capturedError);

                    EntryPoint.Invoke(null, new object[] { new string[] { "/port:" + link.Port } });
                }
                finally
                {
                    Console.SetOut(output);
                    Console.SetError(error);
                }

                // The port attempt and the final error go to standard error, while the failure
                // reason goes to standard output.
                Assert.Contains("Trying port: " + link.Port + " ... ", capturedError.ToString());
                Assert.Contains("failed: No data received", capturedOutput.ToString());
                Assert.Contains("Error: Failed to locate/connect to port", capturedError.ToString());
            }
        }
    }
}
