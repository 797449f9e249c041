/*
 * Stand-in for the storefront connector framework (see README.md): the storefront's logs, kept in
 * log4net.
 */
using log4net;

namespace Prinerio.Storefront.Connector.Logging
{
    public interface IStorefrontLoggerFactory
    {
        ILog ProgressLog { get; }
    }

    public class StorefrontLoggerFactory : IStorefrontLoggerFactory
    {
        public ILog ProgressLog { get; } = LogManager.GetLogger(typeof(StorefrontLoggerFactory).Assembly, "Progress");
    }
}
