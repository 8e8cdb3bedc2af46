using System;
using System.Globalization;

namespace Welsatia.WattsUpPro
{
    /// <summary>
    /// Represents a data record for the watts up pro power meter.
    /// </summary>
    ///             External     Time Since
    ///      Watts  Power Source    last PC    Billable Duration (kWh)... 
    /// ------------------------------------------------------------------
    /// #d,-,18,  3,   0, 39.9, 1232, 201.4, 1206, 125.9, 6601, 0.09,  300; 
    /// 
    ///  since last PC  Cost since    Billable Duration    Cost projected
    /// power cycle    last PC (USD)  (kWh projected)     over 30 days (USD)
    ///                     7.816    141337  18.397        13.248
    /// 
    ///  Max Volts  Max Amps  Min Watts  Min Volts  Min Amps  Power Factor
    ///  244.0      8.60      120.2      205.7      2.93      %00.06
    /// 
    ///  Duty Cycle  Power Cycle  Frequency (Hz)  Volt-Amps
    /// %000.1       %000.1       59.9            1210
    ///
    /// 
    
    public class DataRecord
    {
        /// <summary>
        /// The enum values match the order of data fields in a "d" record and the row order of
        /// _conversionFactors, which must stay aligned.
        /// </summary>
        public enum DataField
        {
            W = 0,
            V = 1,
            A = 2,
            WH = 3,
            Cost = 4,
            WHPerMo = 5,
            CostPerMo = 6,
            Wmax = 7,
            Vmax = 8,
            Amax = 9,
            Wmin = 10,
            Vmin = 11,
            Amin = 12,
            PF = 13,
            DC = 14,
            PC = 15,
            HZ = 16,
            VA = 17
        };

        private double[] _record;
        private DateTime _timestamp;

        public DataRecord(string record, DateTime time)
        {
            if (string.IsNullOrEmpty(record))
            {
                throw new ArgumentException("Record cannot be null or empty");
            }

            _timestamp = time;

            Initialize(record);
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
        }

        public double this[DataField field]
        {
            get { return _record[(int)field]; }
        }

        /// <summary>
        /// Multipliers to convert each of the fields to the right value.
        /// </summary>
        static double[,] _conversionFactors = { 
            { (int)DataField.W, 0.1 }, 
            { (int)DataField.V, 0.1 }, 
            { (int)DataField.A, 0.001 }, 
            { (int)DataField.WH, 0.1 }, 
            { (int)DataField.Cost, 0.1 }, 
            { (int)DataField.WHPerMo, 1 }, 
            { (int)DataField.CostPerMo, 0.1 }, 
            { (int)DataField.Wmax, 1 }, 
            { (int)DataField.Vmax, 1 }, 
            { (int)DataField.Amax, 1 }, 
            { (int)DataField.Wmin, 1 }, 
            { (int)DataField.Vmin, 1 }, 
            { (int)DataField.Amin, 1 }, 
            { (int)DataField.PF, 1 }, 
            { (int)DataField.DC, 1 }, 
            { (int)DataField.PC, 1 }, 
            { (int)DataField.HZ, 0.1 }, 
            { (int)DataField.VA, 0.1 },
        };

        private void Initialize(string record)
        {
            // The array length comes from the factor table, 18 rows, and must equal the field
            // count the meter reports.
            _record = new double[_conversionFactors.GetLength(0)];

            string[] recordFields = record.Split(new char[] { ',' });

            // Some error checks
            if (recordFields.Length != 21 ||
                !recordFields[0].Equals("d") ||                             // "d" is the data record type
                !int.Parse(recordFields[2]).Equals(_record.Length))         // index 2 is the number of data fields
            {
                throw new Exception("The data was in an incorrect format");
            }

            // The first 18 fields are data
            int index = 3;  // skip the record type, units, and count
            double conversion;
            double value;

            for (int i = 0; i < _record.Length; i++)
            {
                // First default to NaN - undefined
                _record[i] = double.NaN;

                // Values start at part 3, so field i is read from recordFields[i + 3].
                string recordField = recordFields[i + index];

                // An empty field or "_" leaves NaN for that field.
                if (!string.IsNullOrEmpty(recordField) && !recordField.Equals("_"))
                {
                    // Parse the raw value
                    value = double.Parse(recordField, CultureInfo.InvariantCulture);
                    conversion = _conversionFactors[i, 1];

                    // The raw value is scaled, e.g. raw W 1232 × 0.1 = 123.2 and raw A 1206 ×
                    // 0.001 = 1.206.
                    value = conversion * value;

                    _record[i] = value;
                }
            }
        }
    }
}
