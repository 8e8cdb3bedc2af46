/*
 * Exercises the counter set's lifecycle: register names, Install the category, Start, update raw
 * values, then Dispose or Uninstall, reading published values back through read-only
 * PerformanceCounter instances.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// Job 4: the counters. Each test has its own category, as Mono allows only one Install and
    /// Start of a category in a process.
    /// </summary>
    public class PerfCountersTests
    {
        [Fact]
        public void PublishesCounterValuesAndResetsThemOnDispose()
        {
            PerfCounters counters = new PerfCounters("WattsUpProCountersTest", "test", "meter");
            counters.RegisterCounter("W");
            counters.RegisterCounter("A");
            counters.Install();
            counters.Start();

            counters.UpdateCounter("W", 123);

            PerformanceCounter reader = new PerformanceCounter("WattsUpProCountersTest", "W", "meter", true);
            Assert.Equal(123, reader.RawValue);
            // Only registered names can be updated, and "VA" was never registered.
            Assert.Throws<KeyNotFoundException>(() => counters.UpdateCounter("VA", 1));

            counters.Dispose();

            // Disposing resets the published counters to zero rather than leaving the last value.
            Assert.Equal(0, reader.RawValue);
        }

        [Fact]
        public void UninstallRemovesTheCategory()
        {
            PerfCounters counters = new PerfCounters("WattsUpProUninstallTest", "test", "meter");
            counters.RegisterCounter("W");
            counters.Install();

            // Install alone creates the category; Start is not needed for it to exist.
            Assert.True(PerformanceCounterCategory.Exists("WattsUpProUninstallTest"));

            counters.Uninstall();

            Assert.False(PerformanceCounterCategory.Exists("WattsUpProUninstallTest"));
        }
    }
}
