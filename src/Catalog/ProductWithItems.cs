/*
 * Pairs a product entity with the items that belong under it; ProductWriter saves and links them.
 * Both arguments must be non-null, and an empty item list is allowed.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductWithItems<TProduct, TItem>
        where TProduct : BaseEntity
        where TItem : BaseEntity
    {
        public ProductWithItems(TProduct product, IReadOnlyCollection<TItem> items)
        {
            Product = product ?? throw new ArgumentNullException(nameof(product));
            Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public TProduct Product { get; set; }

        public IReadOnlyCollection<TItem> Items { get; }
    }
}
