/*
 * Describes a wanted link between two entity wrappers and its link type id. Instances are made
 * only through Create, since the constructor is private.
 */
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class EntityLink
    {
        EntityLink(BaseEntity source, BaseEntity target, string linkTypeId)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            Target = target ?? throw new ArgumentNullException(nameof(target));
            LinkTypeId = linkTypeId ?? throw new ArgumentNullException(nameof(linkTypeId));
        }

        public BaseEntity Source { get; }

        public BaseEntity Target { get; }

        public string LinkTypeId { get; }

        /// <summary>
        /// The default link type id joins the two entity type ids; for example, source type Product
        /// and target type Item give ProductItem.
        /// </summary>
        public static EntityLink Create(BaseEntity source, BaseEntity target) => new EntityLink(source, target, source.GetEntity().EntityType.Id + target.GetEntity().EntityType.Id);

        public static EntityLink Create(BaseEntity source, BaseEntity target, string linkTypeId) => new EntityLink(source, target, linkTypeId);
    }
}
