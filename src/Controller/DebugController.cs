/*
 * Logging helpers: Log goes to debug listeners and is dropped unless the build defines DEBUG, and
 * LogConsole writes to standard output.
 */
using System;

namespace WebScriptMacro.Controller
{
    public static class DebugController
    {
        public static void Log(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        public static void LogConsole(string message)
        {
            Console.WriteLine(message);
        }
    }
}
