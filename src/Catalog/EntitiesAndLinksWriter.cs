/*
 * Writes each imported unit to inRiver, saving all entities first so new ones have ids, then
 * handling links per source entity. For each source, existing outbound links of owned types whose
 * target is no longer wanted with that link type are deleted, and wanted links whose target is not
 * yet linked with that link type are added. Work happens lazily as the output is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class EntitiesAndLinksWriter<TSource> : IWriter<TSource, EntitiesAndLinks>
    {
        readonly ILog _log;
        readonly IinRiverManager _inRiverManager;
        readonly IEntityWriter _entityWriter;
        readonly Dictionary<string, LinkType> _linkTypes;

        public EntitiesAndLinksWriter(IinRiverManager inRiverManager, IEntityWriter entityWriter, IStorefrontLoggerFactory storefrontLoggerFactory)
        {
            _inRiverManager = inRiverManager;
            _entityWriter = entityWriter;
            // All link types are fetched once at construction and kept by Id for GetLinkType.
            _linkTypes = _inRiverManager.ModelService.GetAllLinkTypes().ToDictionary(x => x.Id);

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException(nameof(storefrontLoggerFactory) + ".ProgressLog");
        }

        public IEnumerable<TransformedItem<TSource, EntitiesAndLinks>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, EntitiesAndLinks>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                UpsertAllEntities(transformedItem.Target);
                UpsertAllLinks(transformedItem.Target);

                yield return transformedItem;
            }
        }

        void UpsertAllLinks(EntitiesAndLinks entitiesAndLinks)
        {
            // Groups wanted links by their source wrapper. A source with no wanted links forms no
            // group, so its existing links are left alone.
            var linksBySource = entitiesAndLinks.Links
                .GroupBy(
                    link => link.Source,
                    (source, links) => new
                    {
                        Source = source,
                        Links = links.ToArray()
                    });

            foreach (var group in linksBySource)
            {
                // Only owned link types are pruned. Example: with existing owned links to targets
                // 5 and 7 and wanted targets 7 and 9, the link to 5 is deleted and one to 9 is
                // added below.
                var linksToDelete = group.Source.GetEntity().OutboundLinks
                    .Where(x => entitiesAndLinks.OwnedLinkTypeIds.Contains(x.LinkType.Id))
                    .Where(x =>
                        group.Links.All(y =>
                            y.Target.GetEntity().Id != x.Target.Id || y.LinkTypeId != x.LinkType.Id))
                    .ToArray();

                foreach (var link in linksToDelete)
                {
                    _log.Debug($"Removing link with id {link.Id} between {link.Source.EntityType.Id}.{link.Source.Id} and {link.Target.EntityType.Id}.{link.Target.Id}");
                }

                _inRiverManager.DataService.DeleteLinks(linksToDelete.Select(x => x.Id).ToList());

                // A wanted link is skipped when an outbound link in the entity's list of the same
                // type already points at the same target id.
                var newLinks = group.Links
                    .Where(x =>
                        group.Source.GetEntity().OutboundLinks.All(y =>
                            y.Target.Id != x.Target.GetEntity().Id || y.LinkType.Id != x.LinkTypeId))
                    .Select(x => new Link
                    {
                        LinkType = GetLinkType(x.LinkTypeId),
                        Source = x.Source.GetEntity(),
                        Target = x.Target.GetEntity()
                    })
                    .ToList();

                foreach (var link in newLinks)
                {
                    _log.Debug($"Adding link between {link.Source.EntityType.Id}.{link.Source.Id} and {link.Target.EntityType.Id}.{link.Target.Id}");
                }

                _inRiverManager.DataService.AddLinks(newLinks);
            }
        }

        void UpsertAllEntities(EntitiesAndLinks entitiesAndLinks)
        {
            foreach (var entity in entitiesAndLinks.Entities)
            {
                _log.Debug($"Saving entity {entity.GetEntity().EntityType.Id}.{entity.GetEntity().Id} ({entity.GetCulture()})");

                // Outbound links are captured before saving and put back afterwards, so the link
                // comparison in UpsertAllLinks works from the same list that was present before
                // the save.
                var links = entity.GetEntity().OutboundLinks.ToArray();

                var savedEntity = _entityWriter.AddOrUpdate(entity);

                // The saved Id is copied onto the wrapped entity so that a newly added entity can
                // be used as a link source or target.
                entity.GetEntity().Id = savedEntity.Id;
                entity.GetEntity().OutboundLinks.Clear();
                entity.GetEntity().OutboundLinks.AddRange(links);
            }
        }

        LinkType GetLinkType(string linkTypeId)
        {
            if (_linkTypes.TryGetValue(linkTypeId, out var linkType))
            {
                return linkType;
            }

            // An unknown link type id stops the write with LinkTypeNotFoundException.
            throw new LinkTypeNotFoundException("LinkType '" + linkTypeId + "' was not found");
        }
    }
}
