/*
 * Stand-in for the PMC remote API (see README.md): the log that extension-side code writes to, and
 * its levels.
 */
using System;
using inRiver.Remoting.Log;

namespace inRiver.Remoting.Extension
{
    public interface IExtensionLog
    {
        void Log(LogLevel level, string message);

        void Log(LogLevel level, string message, Exception ex);
    }
}

namespace inRiver.Remoting.Log
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error
    }
}
