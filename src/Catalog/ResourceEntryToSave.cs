/*
 * Holds the save plan for one product or item: the entity plus the resources to add, update and
 * remove. Each resource carries its file metadata and content fingerprint.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
	public class BaseResource : BaseEntity
	{
		public string MimeType { get; set; }

		public string Filename { get; set; }

		/// <summary>
		/// Null or 0 means no uploaded file; the transformer then uploads again even when the
		/// fingerprint is unchanged.
		/// </summary>
		public int? FileId { get; set; }

		public string ContentIdentifier { get; set; }
	}

	public class ResourceEntryToSave<TEntity, TResource>
		where TEntity : BaseEntity
		where TResource : BaseResource
	{
		public ResourceEntryToSave(TEntity entity, IList<ResourceAndFile<TResource>> mediaToAdd, IList<ResourceAndFile<TResource>> mediaToUpdate, IList<ResourceAndLink<TResource>> mediaToRemove)
		{
			Entity = entity;
			MediaToAdd = mediaToAdd;
			MediaToUpdate = mediaToUpdate;
			MediaToRemove = mediaToRemove;
		}

		public TEntity Entity { get; }
		public IList<ResourceAndFile<TResource>> MediaToAdd { get; }
		public IList<ResourceAndFile<TResource>> MediaToUpdate { get; }
		public IList<ResourceAndLink<TResource>> MediaToRemove { get; }
	}
}
