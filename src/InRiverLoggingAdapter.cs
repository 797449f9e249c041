/*
 * Lets extension-side logging calls write to the storefront's progress log, turning each remote
 * log level into the matching logger call. The message-only overload forwards to the full one.
 */
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting.Extension;
using inRiver.Remoting.Log;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    internal class InRiverLoggingAdapter : IExtensionLog
    {
        private readonly IStorefrontLoggerFactory _loggerFactory;

        public InRiverLoggingAdapter(IStorefrontLoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public void Log(LogLevel level, string message)
        {
            // Passes a null exception so both overloads share one level mapping.
            Log(level, message, null);
        }

        public void Log(LogLevel level, string message, Exception ex)
        {
            // Debug and Verbose both go to Debug; a level not listed here writes nothing.
            switch (level)
            {
                case LogLevel.Error:
                    _loggerFactory.ProgressLog.Error(message, ex);
                    break;
                case LogLevel.Warning:
                    _loggerFactory.ProgressLog.Warn(message, ex);
                    break;
                case LogLevel.Information:
                    _loggerFactory.ProgressLog.Info(message, ex);
                    break;
                case LogLevel.Debug:
                case LogLevel.Verbose:
                    _loggerFactory.ProgressLog.Debug(message, ex);
                    break;
            }
        }
    }
}
