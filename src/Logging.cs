/*
 * Writes debug and error messages to the Trace listeners as source [id]: message, under the
 * category Debug or Error.
 */
using System.Diagnostics;

namespace Logging
{
    public class Logging
    {
        public static void Debug(string message, string source, string id)
        {
            Trace.WriteLine(source + " [" + id + "]: " + message, "Debug");
        }

        public static void Error(string message, string source, string id)
        {
            Trace.WriteLine(source + " [" + id + "]: " + message, "Error");
        }
    }
}
