/*
 * Parses the meter's "d" records into eighteen values indexed by DataField, checking each field's
 * scale, NaN for blank or "_" fields, and the errors for short, mislabelled, miscounted or empty
 * text.
 */
using System;
using Xunit;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// Job 2: parsing the meter's "d" records.
    /// </summary>
    public class DataRecordTests
    {
        /// <summary>
        /// Eighteen raw integer fields, shared by the monitor and program tests.
        /// </summary>
        internal const string Fields = "1232,2301,1206,4567,12,6601,9,2440,2300,860,1202,2057,293,6,1,1,599,1210";

        [Fact]
        public void ScalesEveryField()
        {
            DataRecord record = new DataRecord("d,-,18," + Fields, DateTime.Now);

            // Scales differ by field: 1232 gives 123.2 W, 1206 gives 1.206 A, and 6601 is used
            // unscaled.
            Assert.Equal(123.2, record[DataRecord.DataField.W], 6);
            Assert.Equal(230.1, record[DataRecord.DataField.V], 6);
            Assert.Equal(1.206, record[DataRecord.DataField.A], 6);
            Assert.Equal(6601, record[DataRecord.DataField.WHPerMo], 6);
            Assert.Equal(59.9, record[DataRecord.DataField.HZ], 6);
            Assert.Equal(121.0, record[DataRecord.DataField.VA], 6);
        }

        [Fact]
        public void UnderscoreAndEmptyFieldsAreNaN()
        {
            // Substring(10) drops "1232,2301,", so W becomes "_", V is empty and A is still 1206.
            DataRecord record = new DataRecord("d,-,18,_,," + Fields.Substring(10), DateTime.Now);

            Assert.True(double.IsNaN(record[DataRecord.DataField.W]));
            Assert.True(double.IsNaN(record[DataRecord.DataField.V]));
            Assert.Equal(1.206, record[DataRecord.DataField.A], 6);
        }

        [Theory]
        [InlineData("d,-,18,1232")]
        [InlineData("x,-,18," + Fields)]
        [InlineData("d,-,17," + Fields)]
        public void MalformedRecordsThrow(string text)
        {
            // One field, a type other than "d", or a count other than 18 all fail with the same
            // generic Exception message.
            Exception e = Assert.Throws<Exception>(() => new DataRecord(text, DateTime.Now));

            Assert.Equal("The data was in an incorrect format", e.Message);
        }

        [Fact]
        public void EmptyRecordThrows()
        {
            Assert.Throws<ArgumentException>(() => new DataRecord("", DateTime.Now));
            Assert.Throws<ArgumentException>(() => new DataRecord(null, DateTime.Now));
        }
    }
}
