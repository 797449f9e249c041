/*
 * Saves each transformed product with its items and brings the product's item links into line with
 * the current item set. The product is saved first so it has an id, then links to items no longer
 * present are deleted, the items are saved, and links are added only for items not yet linked.
 * Each record is saved only when enumeration reaches it.
 */
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductWriter<TProductDto, TProduct, TItem> : IWriter<TProductDto, ProductWithItems<TProduct, TItem>>
        where TProductDto : IProductDto
        where TProduct : BaseEntity
        where TItem : BaseEntity
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly IEntityWriter _entityWriter;
        private readonly IPmcConfiguration _pmcConfiguration;

        public ProductWriter(IinRiverManager inRiverManager, IEntityWriter entityWriter, IPmcConfiguration pmcConfiguration)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        public IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> Write(
            ImportContext context, 
            IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() =>
                {
                    WriteProduct(transformedItem);
                }, 1);

                yield return transformedItem;
            }
        }

        private void WriteProduct(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
        {
            // Existing links from product to items, before the save
            var existingLinks = transformedItem.Target.Product.GetEntity().OutboundLinks
                .Where(x => x.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id))
                .ToList();
            
            // A link is stale when its target id matches no current item. Example: links to items
            // 10 and 11, with current items of ids 11 and 0, give one deletion, the link to 10.
            var linkIdsForDeletion = existingLinks.Where(x => transformedItem.Target.Items.All(y => y.GetEntity().Id != x.Target.Id))
                .Select(x => x.Id)
                .ToList();

            // The saved id is copied back onto the product's entity so the links built below
            // reference the stored product, including a product that was just created.
            transformedItem.Target.Product.GetEntity().Id = _entityWriter.AddOrUpdate(transformedItem.Target.Product).Id;

            if (linkIdsForDeletion.Any())
            {
                _inRiverManager.DataService.DeleteLinks(linkIdsForDeletion);
            }

            // SaveItems is lazy, so each item is saved only as the loop below reaches it, and the
            // sequence is enumerated once.
            var items = SaveItems(transformedItem);

            // Create new links from product to item
            List<Link> productItemLinks = new List<Link>();
            foreach (var item in items)
            {
                // An item gets a new link only when no existing link with a non-zero id already
                // targets it. In the example, item 11 keeps its link and the newly saved item gets
                // one.
                if (existingLinks.Any(x => x.Id != 0 && x.Target.Id == item.Id) == false)
                {
                    productItemLinks.Add(
                        new Link()
                        {
                            LinkType = _pmcConfiguration.ProductItemLinkType,
                            Source = transformedItem.Target.Product.GetEntity(),
                            Target = item,
                            LinkEntity = _pmcConfiguration.ProductItemLinkEntityType != null 
                                ? _entityWriter.AddOrUpdate(Entity.CreateEntity(_pmcConfiguration.ProductItemLinkEntityType))
                                : null
                        });
                }
            }

            if (productItemLinks.Any())
            {
                _inRiverManager.DataService.AddLinks(productItemLinks);
            }
        }

        private IEnumerable<Entity> SaveItems(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
        {
            foreach (var item in transformedItem.Target.Items)
            {
                yield return _entityWriter.AddOrUpdate(item);
            }
        }
    }
}
