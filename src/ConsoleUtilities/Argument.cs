using System;

namespace ConsoleUtilities
{
    /// <summary>
    /// A single command line argument.
    /// </summary>
    public class Argument
    {
        string _name;
        string _value;

        /// <summary>
        /// Construct an argument.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public Argument(string name, string value)
        {
            _name = name;
            _value = value;
        }

        /// <summary>
        /// The name of the argument.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The value of the argument as a string.
        /// </summary>
        public string StringValue
        {
            get { return _value; }
        }

        /// <summary>
        /// Try and convert the value to an integer.
        /// </summary>
        /// <param name="value">The integer value.</param>
        /// <param name="throwIfFailed">Should an exception be thrown on a non-integer value?</param>
        /// <returns></returns>
        public bool TryGetIntValue(out int value, bool throwIfFailed)
        {
            // value is set to 0 first, so a failed parse still leaves 0 when the exception is
            // swallowed.
            value = 0;

            try
            {
                // A null value (a bare /name) makes int.Parse throw ArgumentNullException, which
                // is handled like bad input.
                value = int.Parse(_value);

                return true;
            }
            catch (Exception)
            {
                if (throwIfFailed)
                {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Try and convert the value to an double.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="throwIfFailed">Should an exception be thrown on a non-double value?</param>
        /// <returns></returns>
        public bool TryGetDoubleValue(out double value, bool throwIfFailed)
        {
            value = 0.0;

            try
            {
                // Parsing uses the current culture's decimal separator.
                value = double.Parse(_value);

                return true;
            }
            catch (Exception)
            {
                if (throwIfFailed)
                {
                    throw;
                }
            }

            return false;
        }
    }
}
