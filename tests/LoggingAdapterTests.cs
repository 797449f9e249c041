/*
 * Checks that the extension log resolved from the example's container passes each PMC log level on
 * to log4net's Progress logger, in call order, with its message and any exception.
 */
using System;
using System.Linq;
using inRiver.Remoting.Extension;
using inRiver.Remoting.Log;
using log4net.Core;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class LoggingAdapterTests
    {
        [Fact]
        public void ExtensionLogWritesEachLevelToTheProgressLog()
        {
            var log = Pmc.NewContainer().GetInstance<IExtensionLog>();
            var error = new InvalidOperationException("failed");

            log.Log(LogLevel.Error, "error", error);
            log.Log(LogLevel.Warning, "warning", error);
            log.Log(LogLevel.Information, "information");
            log.Log(LogLevel.Debug, "debug");
            log.Log(LogLevel.Verbose, "verbose", error);

            var events = Pmc.LogEvents();
            Assert.Equal(new[] { "error", "warning", "information", "debug", "verbose" }, events.Select(x => x.RenderedMessage));
            // Verbose has no level of its own here: it is expected as Debug, just like Debug
            // itself.
            Assert.Equal(new[] { Level.Error, Level.Warn, Level.Info, Level.Debug, Level.Debug }, events.Select(x => x.Level));
            // Calls made without an exception give null.
            Assert.Equal(new[] { error, error, null, null, error }, events.Select(x => x.ExceptionObject));
            Assert.All(events, x => Assert.Equal("Progress", x.LoggerName));
        }
    }
}
