/*
 * Stand-in for the storefront connector framework (see README.md): the settings of a pipeline.
 */
namespace Prinerio.Storefront.Connector.Settings
{
    public interface IPipelineSettings
    {
        /// <summary>
        /// How many records a transformer takes at a time.
        /// </summary>
        int PagingSize { get; }
    }

    public class PipelineSettings : IPipelineSettings
    {
        public int PagingSize { get; set; }
    }
}
