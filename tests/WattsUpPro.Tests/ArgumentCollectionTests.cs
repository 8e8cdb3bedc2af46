/*
 * Checks the command-line argument collection: how "/name:value" and bare "/name" forms parse,
 * which inputs and start indices are refused, and how the typed getters and Argument's rethrow
 * flag report values that are missing or fail to parse.
 */
using System;
using ConsoleUtilities;
using Xunit;

namespace Welsatia.WattsUpPro.Tests
{
    /// <summary>
    /// Job 1: the argument library.
    /// </summary>
    public class ArgumentCollectionTests
    {
        [Fact]
        public void ParsesNameValueArgumentsAndBareFlags()
        {
            // Only the first colon separates name from value, so "/port:COM3:x" keeps "COM3:x" as
            // its value.
            ArgumentCollection arguments = new ArgumentCollection(new string[] { "/port:COM3:x", "/verbose", "/period:5" });

            string port;
            string verbose;
            int period;

            Assert.True(arguments.TryGetString("port", out port));
            Assert.Equal("COM3:x", port);
            Assert.True(arguments.TryGetString("verbose", out verbose));
            // A bare flag counts as present, so the lookup succeeds, but its value is null.
            Assert.Null(verbose);
            Assert.True(arguments.TryGetInt("period", out period));
            Assert.Equal(5, period);
        }

        [Fact]
        public void RejectsBadArgumentsAndStartIndices()
        {
            string[] args = new string[] { "/port:COM3" };

            // Without the leading slash the argument is refused.
            Assert.Throws<ArgumentException>(() => new ArgumentCollection(new string[] { "port:COM3" }));
            Assert.Throws<IndexOutOfRangeException>(() => new ArgumentCollection(args, -1));
            Assert.ThrowsAny<Exception>(() => new ArgumentCollection(args, 2));
            // A start index equal to the array length (1 here) skips every argument and gives an
            // empty collection, while 2 runs past the end.
            Assert.Empty(new ArgumentCollection(args, 1));
        }

        [Fact]
        public void TryGetIntFailsOnMissingAndNonIntegerValues()
        {
            ArgumentCollection arguments = new ArgumentCollection(new string[] { "/period:soon" });

            int value;

            Assert.False(arguments.TryGetInt("missing", out value));
            Assert.False(arguments.TryGetInt("period", out value));
            // The failed parse of "soon" leaves the out value at 0.
            Assert.Equal(0, value);
        }

        [Fact]
        public void GetRequiredArgumentNamesTheMissingArgument()
        {
            ArgumentException e = Assert.Throws<ArgumentException>(() => new ArgumentCollection().GetRequiredArgument("port"));

            Assert.Equal("The port argument is required.", e.Message);
        }

        [Fact]
        public void ArgumentRethrowsOnlyWhenAsked()
        {
            Argument argument = new Argument("period", "soon");

            int intValue;
            double doubleValue;

            // With the flag false a parse error becomes a false result; with it true the
            // FormatException reaches the caller, and a null value, as a bare flag has, surfaces
            // as ArgumentNullException.
            Assert.False(argument.TryGetIntValue(out intValue, false));
            Assert.False(argument.TryGetDoubleValue(out doubleValue, false));
            Assert.Throws<FormatException>(() => argument.TryGetIntValue(out intValue, true));
            Assert.Throws<FormatException>(() => argument.TryGetDoubleValue(out doubleValue, true));
            Assert.Throws<ArgumentNullException>(() => new Argument("flag", null).TryGetIntValue(out intValue, true));
        }
    }
}
