/*
 * Holds the pipeline settings given to a transformer, rejecting null at construction so the
 * property is always set.
 */
using Prinerio.Storefront.Connector.Settings;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class TransformerBaseOptions
    {
        public TransformerBaseOptions(IPipelineSettings pipelineSettings)
        {
            PipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
        }

        public IPipelineSettings PipelineSettings { get; }
    }
}
