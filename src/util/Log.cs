namespace Util.Log
{
    /// <summary>
    /// Writes level, tag and message through System.Diagnostics.Trace, so the library's caller
    /// decides where they go by its trace listeners.
    /// </summary>
    public class Log
    {
        public static void d(string tag, string message)
        {
            write("D", tag, message);
        }

        public static void i(string tag, string message)
        {
            write("I", tag, message);
        }

        public static void e(string tag, string message)
        {
            write("E", tag, message);
        }

        private static void write(string level, string tag, string message)
        {
            System.Diagnostics.Trace.WriteLine(level + "/" + tag + ": " + message);
        }
    }
}
