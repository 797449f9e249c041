/*
 * Applies the save plans built by the media transformer. For each entry it uploads and links new
 * resources, re-uploads changed ones, and unlinks and deletes stale ones, in that order. Writing
 * is lazy: nothing is saved until the caller enumerates the result of Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
	public abstract class MediaWriter<TEntryMediaDto, TEntity, TResource> : IWriter<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>
		where TEntryMediaDto : IEntryMediaDto
		where TEntity : BaseEntity
		where TResource : BaseResource, new()
	{
		private readonly IinRiverManager _inRiverManager;
		private readonly IEntityWriter _entityWriter;
		private readonly IMediaStorage _mediaStorage;
		private readonly ILog _log;

		protected abstract LinkType EntityToResourceLinkType { get; }

		protected MediaWriter(
			IinRiverManager inRiverManager,
			IEntityWriter entityWriter,
			IMediaStorage mediaStorage,
			IStorefrontLoggerFactory storefrontLoggerFactory)
		{
			_inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
			_entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
			_mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
			if (storefrontLoggerFactory == null)
			{
				throw new ArgumentNullException(nameof(storefrontLoggerFactory));
			}
			_log = storefrontLoggerFactory.ProgressLog ??
						 throw new ArgumentNullException("storefrontLoggerFactory.ProgressLog");
		}

		public IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> Write(
			ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			foreach (var transformedItem in transformedItems)
			{
				// Each item is written before it is yielded, so a consumer that stops enumerating
				// early leaves later items unwritten.
				profilingItem.MonitorStep(() => WriteItem(transformedItem.Target));
				yield return transformedItem;
			}
		}

		private void WriteItem(ResourceEntryToSave<TEntity, TResource> item)
		{
			AddMedia(item.MediaToAdd, item.Entity.GetEntity());
			UpdateMedia(item.MediaToUpdate);
			RemoveMedia(item.MediaToRemove);
		}

		protected virtual void AddMedia(IList<ResourceAndFile<TResource>> mediaToAdd, Entity entity)
		{
			if (!mediaToAdd.Any())
			{
				return;
			}

			// ToList forces every upload to finish before the links go out in one batch; the empty
			// check above avoids an empty batch call.
			var links = mediaToAdd
				.Select(UploadResourceAndFile)
				.Select(resource => CreateLink(entity, resource));
			_inRiverManager.DataService.AddLinks(links.ToList());
		}

		protected virtual void UpdateMedia(IEnumerable<ResourceAndFile<TResource>> mediaToUpdate)
		{
			// No link is created for these entries; only the file and the resource are saved.
			foreach (var resourceAndFile in mediaToUpdate)
			{
				UploadResourceAndFile(resourceAndFile);
			}
		}

		protected virtual void RemoveMedia(IList<ResourceAndLink<TResource>> mediaToRemove)
		{
			// Links are removed in one batch before the resource entities are deleted; an empty
			// list still makes the batch call.
			var linkIdsToRemove = mediaToRemove.Select(x => x.ResourceLink.Id);
			_inRiverManager.DataService.DeleteLinks(linkIdsToRemove.ToList());

			foreach (var resourceAndLink in mediaToRemove)
			{
				// A delete that returns false is logged, and the loop goes on with the next
				// resource.
				if (!_inRiverManager.DataService.DeleteEntity(resourceAndLink.Resource.GetEntity().Id))
				{
					_log.Error($"Resource with id {resourceAndLink.Resource.GetEntity().Id} could not be deleted");
				}
			}
		}

		protected virtual Link CreateLink(Entity entity, Entity resource)
		{
			return new Link
			{
				LinkType = EntityToResourceLinkType,
				Source = entity,
				Target = resource
			};
		}

		protected virtual Entity UploadResourceAndFile(ResourceAndFile<TResource> resourceAndFile)
		{
			int? existingFileId = null;
			// A null MediaFile means the fingerprint matched, so the resource is saved without an
			// upload and no file is deleted.
			if (resourceAndFile.MediaFile != null)
			{
				existingFileId = resourceAndFile.Resource.FileId;
				resourceAndFile.Resource.FileId = UploadFile(resourceAndFile.MediaFile);
			}

			var entity = _entityWriter.AddOrUpdate(resourceAndFile.Resource);

			// The old file is deleted only after the resource points to the new one. For example,
			// FileId 42 is replaced by the uploaded 57, the resource is saved, and then file 42 is
			// deleted. A new resource has FileId null, so nothing is deleted.
			if (existingFileId.HasValue)
			{
				_inRiverManager.UtilityService.DeleteFile(existingFileId.Value);
			}

			return entity;
		}

		protected virtual int UploadFile(MediaFile mediaFile)
		{
			using (mediaFile)
			{
				// GetStream must return a MemoryStream or this cast throws; the using block
				// disposes the media file either way.
				var memoryStream = (MemoryStream)mediaFile.GetStream();
				return _inRiverManager.UtilityService.AddFile(mediaFile.FilenameWithExtension, memoryStream.ToArray());
			}
		}
	}
}
