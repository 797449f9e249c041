/*
 * Saves each transformed product kit and then brings its kit links in line with the transformed
 * result. Write is lazy: a kit is written only when the caller pulls it from the returned
 * sequence, and it is yielded after its write finishes. For each kit the entity is saved first so
 * it has an id, then links without an id are added, links with one are passed to UpdateLinks, and
 * earlier kit links no longer in the kit's link list are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Link = inRiver.Remoting.Objects.Link;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
   public class ProductKitWriter<TProductKitDto, TProductKit> : IWriter<TProductKitDto, TProductKit>
   where TProductKitDto : IProductKitDto
   where TProductKit : BaseProductKitEntity
   {
       private readonly IEntityWriter _entityWriter;
       private readonly IPmcConfiguration _pmcConfiguration;
       private readonly IinRiverManager _inRiverManager;

       public ProductKitWriter(IEntityWriter entityWriter, IPmcConfiguration pmcConfiguration, IinRiverManager inRiverManager)
       {
           _entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
           _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
           _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
       }

       public IEnumerable<TransformedItem<TProductKitDto, TProductKit>> Write(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, TProductKit>> transformedItems, IRuntimeProfilingItem profilingItem)
       {
           foreach (var transformedItem in transformedItems)
           {
               profilingItem.MonitorStep(() => WriteProductKit(transformedItem));

               yield return transformedItem;
           }
       }

       private void WriteProductKit(TransformedItem<TProductKitDto, TProductKit> transformedItem)
       {
           // Deferred query over the kit's outbound links of the two kit link types; it is
           // evaluated only when linksToRemove is built, after the kit has been saved.
           var originalKitLinks = transformedItem.Target.GetEntity().OutboundLinks
                .Where(link => link.LinkType.Id.Equals(_pmcConfiguration.ProductKitProductLinkType.Id) ||
                               link.LinkType.Id.Equals(_pmcConfiguration.ProductKitItemLinkType.Id));

           // Copies the saved id back so that links built on this entity point to the stored kit.
           transformedItem.Target.GetEntity().Id = _entityWriter.AddOrUpdate(transformedItem.Target).Id;

           // Links with id 0 have never been stored and are added; the rest already exist.
           var linkLookup = transformedItem.Target.Links.ToLookup(link => link.Id == default(int));
           var linksToAdd = linkLookup[true].ToList();
           var linksToUpdate = linkLookup[false].ToList();
           // An original link survives only if the kit's link list still contains it, so links the
           // transformer reused are kept and all others are deleted.
           var linksToRemove = originalKitLinks.Where(link => !transformedItem.Target.Links.Contains(link)).ToList();

           if (linksToAdd.Any())
           {
               AddLinks(linksToAdd, transformedItem.Target);
           }

           if (linksToUpdate.Any())
           {
               UpdateLinks(linksToUpdate, transformedItem.Target);
           }

           if (linksToRemove.Any())
           {
               RemoveLinks(linksToRemove, transformedItem.Target);
           }
       }

       protected virtual void RemoveLinks(List<Link> linksToRemove, TProductKit productKit)
       {
           var linkIdsToRemove = linksToRemove.Select(link => link.Id).ToList();

           _inRiverManager.DataService.DeleteLinks(linkIdsToRemove);
       }

       protected virtual void AddLinks(List<Link> linksToAdd, BaseProductKitEntity productKit)
       {
           PrepareLinks(linksToAdd, productKit);

           _inRiverManager.DataService.AddLinks(linksToAdd);
       }

       /// <summary>
       /// Left empty here, so links that already exist are not changed.
       /// </summary>
       protected virtual void UpdateLinks(List<Link> linksToUpdate, BaseProductKitEntity productKit)
       {
       }

       /// <summary>
       /// Points each new link at the saved kit and saves its group entity first, replacing it with
       /// the stored result so the link refers to a persisted entity.
       /// </summary>
       protected virtual void PrepareLinks(IEnumerable<Link> links, BaseProductKitEntity productKit)
       {
           foreach (var link in links)
           {
               link.Source = productKit.GetEntity();
               link.LinkEntity = _entityWriter.AddOrUpdate(link.LinkEntity);
           }
       }
   }
}
