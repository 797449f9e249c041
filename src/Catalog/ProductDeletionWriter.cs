/*
 * Deletes, for each transformed deletion record, the product entity and then each of its items
 * through the data service. Each deletion or failure is logged with the entity's unique field
 * value. Write is an iterator, so nothing is resolved or deleted until the caller enumerates it,
 * and each record is yielded only after its entities are deleted. Any failed delete is logged and
 * rethrown, which ends the enumeration.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Log;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductDeletionWriter<TProductDeletionDto, TProduct, TItem> : IWriter<TProductDeletionDto, ProductWithItems<TProduct, TItem>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly ILog _log;

        public ProductDeletionWriter(
            IinRiverManager inRiverManager,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder, 
            IFieldNameResolver fieldNameResolver, 
            IPmcConfiguration pmcConfiguration)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _log = loggerFactory.ProgressLog;
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> Write(ImportContext context,
            IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // Both unique field names are resolved once per Write call and reused for every
            // record. Because this is an iterator, that happens on the first enumeration step.
            var productUniqueFieldName = profilingItem.Monitor(
                () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            var itemUniqueFieldName = profilingItem.Monitor(
                () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() =>
                {
                    var product = transformedItem.Target.Product;

                    // Read before the delete so the log message can still name the product. The as
                    // cast gives null when the field data is not a string.
                    var productUniqueId = product.GetEntity().GetField(productUniqueFieldName).Data as string;

                    try
                    {
                        // The product goes first. If its delete throws, its items are not
                        // attempted and later records are never processed.
                        _inRiverManager.DataService.DeleteEntity(product.GetEntity().Id);

                        _log.Info(_logMessageBuilder.Delete(product, productUniqueId));
                    }
                    catch (Exception e)
                    {
                        _log.Error(_logMessageBuilder.DeleteFailed(product, productUniqueId), e);
                        throw;
                    }

                    foreach (var item in transformedItem.Target.Items)
                    {
                        // Items are deleted one by one in the order given. A failure stops the
                        // remaining items and all later records.
                        var itemUniqueId = item.GetEntity().GetField(itemUniqueFieldName).Data as string;
                        try
                        {
                            _inRiverManager.DataService.DeleteEntity(item.GetEntity().Id);

                            _log.Info(_logMessageBuilder.Delete(item, itemUniqueId));
                        }
                        catch (Exception e)
                        {
                            _log.Error(_logMessageBuilder.DeleteFailed(item, itemUniqueId), e);
                            throw;
                        }
                    }
                });

                // Yielded after the monitored step completes, so a consumer sees the record only
                // once the product and all its items were deleted.
                yield return transformedItem;
            }
        }
    }
}
