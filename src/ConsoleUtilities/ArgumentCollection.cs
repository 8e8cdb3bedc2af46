using System;
using System.Collections.Generic;

namespace ConsoleUtilities
{
    /// <summary>
    /// A collection of command line arguments of the form /name:value.
    /// </summary>
    public class ArgumentCollection : Dictionary<string, Argument>
    {
        public ArgumentCollection(string[] args) 
            :this(args, 0)
        {
        }

        /// <summary>
        /// Construct an instance of ArgumentCollection
        /// </summary>
        /// <param name="args"></param>
        /// <param name="startIndex"></param>
        public ArgumentCollection(string[] args, int startIndex) 
            : base (args.Length - startIndex)
        {
            Load(args, startIndex);
        }

        /// <summary>
        /// Construct an instance of ArgumentCollection
        /// </summary>
        public ArgumentCollection()
        {
        }

        /// <summary>
        /// Load the Argument collection.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="startIndex"></param>
        protected virtual void Load(string[] args, int startIndex)
        {
            // startIndex may equal args.Length, which gives an empty collection.
            if (startIndex < 0 || startIndex > args.Length)
            {
                throw new IndexOutOfRangeException();
            }

            string arg = null;

            // Setup the argument collection by iterating through all of the indices.
            for (int i = startIndex; i < args.Length; i++)
            {
                arg = args[i];

                if (!arg.StartsWith("/"))
                {
                    throw new ArgumentException("The argument did not follow the required format of /name:value", arg);
                }

                string argName = null;
                string argValue = null;

                // Only the first colon splits, so "/port:COM3:x" gives the value "COM3:x".
                int colon = arg.IndexOf(":");

                // this is a name:value argument.
                if (colon > 0)
                {
                    argName = arg.Substring(1, colon - 1);
                    argValue = arg.Substring(colon + 1);
                }
                else
                {
                    argName = arg.Substring(1);
                }

                // add to inner collection.
                this.Add(argName, new Argument(argName, argValue));
            }
        }

        /// <summary>
        /// Returns false without throwing when the argument is missing or its value is not an
        /// integer; value is then 0.
        /// </summary>
        public bool TryGetInt(string argumentName, out int value)
        {
            value = 0;

            Argument argument = null;

            if (this.TryGetValue(argumentName, out argument))
            {
                return argument.TryGetIntValue(out value, false);
            }

            return false;
        }

        /// <summary>
        /// Returns true with a null value for a flag given as "/name" without a colon.
        /// </summary>
        public bool TryGetString(string argumentName, out string value)
        {
            value = null;

            Argument argument = null;

            if (this.TryGetValue(argumentName, out argument))
            {
                value = argument.StringValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get an existing argument
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <returns>The argument.</returns>
        public Argument GetRequiredArgument(string name)
        {
            Argument arg = null;

            if (this.TryGetValue(name, out arg))
            {
                return arg;
            }
            else
            {
                throw new ArgumentException(
                    string.Format("The {0} argument is required.", name));
            }
        }
    }
}
