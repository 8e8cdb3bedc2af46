/*
 * Publishes numeric readings as a multi-instance Windows performance counter category. Callers
 * register counter names first. Install then recreates the category from that list, Start opens
 * one writable counter per registered name for the configured instance, and UpdateCounter sets a
 * counter's raw value by name. The registered list drives installing and opening, and the table
 * built by Start is what UpdateCounter and Dispose use, so the calls must come in the order
 * RegisterCounter, Install, Start, then updates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Welsatia.WattsUpPro
{
    class PerfCounters : IDisposable
    {
        string _instance;
        string _categoryName;
        string _categoryDescription;

        List<string> _counterList;
        Dictionary<string, PerformanceCounter> _counterTable;
        PerformanceCounter _instanceCounter;

        internal PerfCounters(string categoryName, string categoryDescription, string instanceName)
        {
            _categoryName = categoryName;
            _categoryDescription = categoryDescription;
            _instance = instanceName;

            _counterList = new List<string>();
            _counterTable = new Dictionary<string, PerformanceCounter>();
        }

        ~PerfCounters()
        {
            Dispose();
        }

        internal void RegisterCounter(string name)
        {
            _counterList.Add(name);
        }

        /// <summary>
        /// An existing category with this name is deleted first because a category's counter set is
        /// fixed when it is created. Recreating it from the current list also drops any counters
        /// that are no longer registered.
        /// </summary>
        internal void Install()
        {
            // Delete if it's already there
            if (PerformanceCounterCategory.Exists(_categoryName))
            {
                PerformanceCounterCategory.Delete(_categoryName);
            }

            // Install it
            CounterCreationDataCollection counterData = new CounterCreationDataCollection();

            foreach (string counterName in _counterList)
            {
                InstallCounter(counterData, counterName, counterName);
            }

            PerformanceCounterCategory.Create(
                _categoryName,
                _categoryDescription,
                PerformanceCounterCategoryType.MultiInstance,
                counterData);
        }

        internal void Uninstall()
        {
            // Delete if it's already there
            if (PerformanceCounterCategory.Exists(_categoryName))
            {
                PerformanceCounterCategory.Delete(_categoryName);
            }
        }

        /// <summary>
        /// Counters are opened writable, since the false argument is readOnly, under the instance
        /// name, so the category must already exist from Install. Registering the same name twice
        /// makes the table's Add throw.
        /// </summary>
        internal void Start()
        {
            foreach (string name in _counterList)
            {
                PerformanceCounter counter = null;

                _counterTable.Add(name, new PerformanceCounter(_categoryName, name, _instance, false));

                if (_instanceCounter != null)
                {
                    _instanceCounter = counter;
                }
            }
        }

        /// <summary>
        /// Values are written as raw values of NumberOfItems32 counters, so monitoring tools show
        /// them as given rather than as a rate.
        /// </summary>
        internal void UpdateCounter(string name, long value)
        {
            PerformanceCounter counter = _counterTable[name];

            if (counter == null)
            {
                throw new Exception(string.Format("Unknown counter: {0}", name));
            }

            counter.RawValue = value;
        }

        private void InstallCounter(CounterCreationDataCollection counterData, string name, string description)
        {
            counterData.Add(new CounterCreationData(name, description, PerformanceCounterType.NumberOfItems32));
        }

        /// <summary>
        /// Each counter is reset to zero before it is released, so monitoring tools do not keep
        /// showing the last reading. The table is then cleared, so a second call finds nothing left
        /// to dispose.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                foreach (PerformanceCounter counter in _counterTable.Values)
                {
                    counter.RawValue = 0;

                    if (counter == _instanceCounter)
                    {
                        continue;
                    }

                    counter.Dispose();
                }

                _counterTable.Clear();

                if (_instanceCounter != null)
                {
                    _instanceCounter.RemoveInstance();
                    _instanceCounter.Dispose();
                    _instanceCounter = null;
                }

                GC.SuppressFinalize(this);
            }
        }
    }
}
