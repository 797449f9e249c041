/*
 * Helpers that add catalog entities and links to an EntitiesAndLinks instance, appending to its
 * Entities or Links collection and returning the added object. Each helper checks every reference
 * argument first and throws ArgumentNullException before touching a collection, so a rejected call
 * adds nothing. The two-entity overloads build the link through EntityLink.Create and then append
 * it.
 */
using System;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Extensions
{
    public static class EntitiesAndLinksExtensions
    {
        /// <summary>
        /// Returns the same instance it was given, still typed as T, so callers keep the concrete
        /// entity type for further setup.
        /// </summary>
        public static T AddEntity<T>(this EntitiesAndLinks source, T entity) where T : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            source.Entities.Add(entity);

            return entity;
        }

        /// <summary>
        /// Appends a link the caller already built; the generic T lets a derived link type come
        /// back unchanged.
        /// </summary>
        public static T AddLink<T>(this EntitiesAndLinks source, T link) where T : EntityLink
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (link == null)
            {
                throw new ArgumentNullException("link");
            }

            source.Links.Add(link);

            return link;
        }

        /// <summary>
        /// Both endpoints must be non-null; the link gets no type id here.
        /// </summary>
        public static EntityLink AddLink<TSource, TTarget>(this EntitiesAndLinks source, TSource linkSource, TTarget linkTarget) where TSource : BaseEntity where TTarget : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (linkSource == null)
            {
                throw new ArgumentNullException("linkSource");
            }

            if (linkTarget == null)
            {
                throw new ArgumentNullException("linkTarget");
            }

            // The link is only added after Create returns, so an exception from Create leaves
            // Links unchanged.
            EntityLink newLink = EntityLink.Create(linkSource, linkTarget);
            source.Links.Add(newLink);

            return newLink;
        }

        /// <summary>
        /// Like the overload above but forwards linkTypeId to EntityLink.Create.
        /// </summary>
        public static EntityLink AddLink<TSource, TTarget>(this EntitiesAndLinks source, TSource linkSource, TTarget linkTarget, string linkTypeId)
            where TSource : BaseEntity
            where TTarget : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (linkSource == null)
            {
                throw new ArgumentNullException("linkSource");
            }

            if (linkTarget == null)
            {
                throw new ArgumentNullException("linkTarget");
            }

            if (linkTypeId == null)
            {
                throw new ArgumentNullException("linkTypeId");
            }

            EntityLink newLink = EntityLink.Create(linkSource, linkTarget, linkTypeId);
            source.Links.Add(newLink);

            return newLink;
        }
    }
}
