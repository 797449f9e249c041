/*
 * Stand-in for the storefront connector framework (see README.md): the settings of the outbound
 * connection to the PMC server, read from the appSettings Url, Username, Password and Environment.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public interface IPmcOutboundSettings
    {
        string Url { get; }

        string Username { get; }

        string Password { get; }

        string Environment { get; }
    }

    public class PmcOutboundSettings : IPmcOutboundSettings
    {
        public string Url { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Environment { get; set; }
    }

    public class PmcConfigurationManager
    {
        public IPmcOutboundSettings GetPmcOutboundSettings()
        {
            var settings = ConfigurationManager.AppSettings;
            return new PmcOutboundSettings
            {
                Url = settings["Url"],
                Username = settings["Username"],
                Password = settings["Password"],
                Environment = settings["Environment"]
            };
        }
    }
}
