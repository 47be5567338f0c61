using System;
using System.Globalization;

namespace Assets.Scripts.Utils.Log
{
    /// <summary>
    /// Writes one line per message to stderr: the level, the owner's type name and the text.
    /// </summary>
    public class VTLogger
    {
        private readonly string owner;

        public VTLogger(Type ownerType)
        {
            owner = ownerType.Name;
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Formats like string.Format, with the invariant culture.
        /// </summary>
        public void Error(string format, params object[] args)
        {
            Write("ERROR", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// The message is followed by the exception's type, message and stack trace.
        /// </summary>
        public void Error(Exception exception, string message)
        {
            Write("ERROR", message + ": " + exception);
        }

        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"{level} {owner}: {message}");
        }
    }
}
