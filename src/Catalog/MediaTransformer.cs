/*
 * Turns incoming media records into a save plan for each product or item. The records are split
 * into chunks. For each chunk, the target entities and the resources they already link to are
 * loaded and mapped once, and every record is then processed against those two dictionaries.
 * TryTransformResource downloads and fingerprints a single media file. It returns either an
 * existing resource with no file attached, or a resource that carries a freshly downloaded file to
 * upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
	public abstract class MediaTransformer<TEntryMediaDto, TEntity, TResource> : ITransformer<TEntryMediaDto, ResourceEntryToSave<TEntity,TResource>>
where TEntryMediaDto : IEntryMediaDto
where TEntity : BaseEntity, new()
where TResource : BaseResource, new()
	{
		private readonly IPmcConfiguration _pmcConfiguration;
		private readonly IFieldNameResolver _fieldNameResolver;
		private readonly IPipelineSettings _pipelineSettings;
		private readonly IEntityMapper _entityMapper;
		private readonly IContentIdentifierHasher _contentIdentifierHasher;
		private readonly IEnumerable<IMediaDownloader> _mediaDownloaders;
		private readonly IMediaStorage _mediaStorage;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly IEntityLoader _entityLoader;
		private readonly ILog _log;

		/// <summary>
		/// Set by Transform and read only while its returned sequence is enumerated, so these
		/// fields hold whatever the latest Transform call stored.
		/// </summary>
		private IRuntimeProfilingItem _profilingItem;
		private System.Globalization.CultureInfo _currentLanguage;

		protected abstract EntityType EntityType { get; }
		protected abstract LinkType EntityToResourceLinkType { get; }

		/// <summary>
		/// Maps a media record to the code that is looked up in the entity type's unique field;
		/// each derived class supplies its own resolver.
		/// </summary>
		protected abstract string ResolveCode(TEntryMediaDto entryMediaDto);

		protected MediaTransformer(
			IPmcConfiguration pmcConfiguration,
			IFieldNameResolver fieldNameResolver,
			IPipelineSettings pipelineSettings,
			IEntityMapper entityMapper,
			IContentIdentifierHasher contentIdentifierHasher,
			IEnumerable<IMediaDownloader> mediaDownloaders,
			IMediaStorage mediaStorage,
			IStorefrontLoggerFactory storefrontLoggerFactory,
			ILogMessageBuilder logMessageBuilder,
			IEntityLoader entityLoader)
		{
			_pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
			_fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
			_pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
			_entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
			_contentIdentifierHasher = contentIdentifierHasher ?? throw new ArgumentNullException(nameof(contentIdentifierHasher));
			_mediaDownloaders = mediaDownloaders ?? throw new ArgumentNullException(nameof(mediaDownloaders));
			_mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
			_logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
			_entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
			if (storefrontLoggerFactory == null)
			{
				throw new ArgumentNullException(nameof(storefrontLoggerFactory));
			}
			_log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException("storefrontLoggerFactory.ProgressLog");
		}

		/// <summary>
		/// Zero or less means the pipeline setting is used instead.
		/// </summary>
		protected virtual int PagingSize { get; set; }

		public IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> Transform(ImportContext context, IEnumerable<TEntryMediaDto> items, IRuntimeProfilingItem profilingItem)
		{
			_profilingItem = profilingItem;
			// context.Language must be a culture name GetCultureInfo knows, otherwise this throws
			// before any record is read.
			_currentLanguage = System.Globalization.CultureInfo.GetCultureInfo(context.Language);

			var pagingSize = this.PagingSize > 0 ? this.PagingSize : _pipelineSettings.PagingSize;

			// Lazy: a chunk is loaded and transformed only when the caller enumerates that far.
			return items.ToChunks(pagingSize).SelectMany(TransformChunk);
		}

		private IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> TransformChunk(IReadOnlyCollection<TEntryMediaDto> chunk)
		{
			// Entities are loaded with their outbound links because the next step reads those
			// links to find the resources already attached.
			var entityUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(EntityType);
			var existingEntities = _profilingItem.Monitor(() => _entityLoader
				.LoadEntities(chunk.Select(ResolveCode), entityUniqueFieldName, LoadLevel.DataAndOutboundLinks)
				.ToDictionary(x => x.Key, x => _entityMapper.Map<TEntity>(x.Value, _currentLanguage)));

			// Only links of the configured entity-to-resource type count, so media linked through
			// any other link type is never loaded here.
			var existingResourceIds = existingEntities
				.SelectMany(x => x.Value.GetEntity().OutboundLinks)
				.Where(x => x.LinkType.Id == EntityToResourceLinkType.Id)
				.Select(x => x.Target.Id);
			var existingResources = _profilingItem.Monitor(() => _entityLoader
				.LoadEntities(existingResourceIds, LoadLevel.DataAndOutboundLinks)
				.ToDictionary(x => x.Key, x => _entityMapper.Map<TResource>(x.Value, _currentLanguage)));

			// Records for which TransformResource returns null are dropped, so the writer receives
			// no entry for them.
			return chunk
				.Select(entryMediaDto => _profilingItem.MonitorStep(() => TransformResource(entryMediaDto, existingResources, existingEntities)))
				.Where(x => x != null);
		}

		/// <summary>
		/// Plans the entry's media against the resources its entity already links to, matched by
		/// file name: a listed file updates the linked resource or adds a new one, and a linked
		/// resource whose file is no longer listed is removed with its link. Null when no entity
		/// has the entry's code.
		/// </summary>
		private TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>> TransformResource(TEntryMediaDto entryMediaDto, IDictionary<int, TResource> existingResources, IDictionary<string, TEntity> existingEntities)
		{
			var code = ResolveCode(entryMediaDto);
			var entity = existingEntities.GetValueOrDefault(code);
			if (entity == null)
			{
				_log.Warn($"No {EntityType.Id} with code {code} was found, its media are skipped");
				return null;
			}

			var linkedResources = entity.GetEntity().OutboundLinks
				.Where(x => x.LinkType.Id == EntityToResourceLinkType.Id)
				.Select(x => new ResourceAndLink<TResource>(existingResources[x.Target.Id], x))
				.ToList();

			var mediaToAdd = new List<ResourceAndFile<TResource>>();
			var mediaToUpdate = new List<ResourceAndFile<TResource>>();
			foreach (var mediaDto in entryMediaDto.Media)
			{
				var fileName = Path.GetFileName(mediaDto.Url);
				var linkedResource = linkedResources.FirstOrDefault(x => x.Resource.Filename == fileName)?.Resource;
				var resourceAndFile = TryTransformResource(mediaDto, linkedResource);
				if (resourceAndFile == null)
				{
					continue;
				}

				(linkedResource != null ? mediaToUpdate : mediaToAdd).Add(resourceAndFile);
			}

			var fileNames = entryMediaDto.Media.Select(x => Path.GetFileName(x.Url)).ToList();
			var mediaToRemove = linkedResources.Where(x => !fileNames.Contains(x.Resource.Filename)).ToList();

			_log.Info(_logMessageBuilder.Transform(entity, code));

			return TransformedItem.Create(entryMediaDto, new ResourceEntryToSave<TEntity, TResource>(entity, mediaToAdd, mediaToUpdate, mediaToRemove));
		}

		private ResourceAndFile<TResource> TryTransformResource(IMediaDto mediaDto, TResource existingResource)
		{
			// Path.GetFileName yields null only for a null URL, which ends processing of this
			// media file.
			var fileName = Path.GetFileName(mediaDto.Url);
			if (fileName == null)
			{
				return null;
			}

			// The first downloader that accepts the URL is used; a missing downloader and a failed
			// download both return null.
			var downloader = _mediaDownloaders.FirstOrDefault(x => x.CanDownload(mediaDto.Url));
			var downloadedFile = downloader?.TryDownload(mediaDto.Url);
			if (downloadedFile == null)
			{
				return null;
			}

			var contentIdentifier = GetContentIdentifier(mediaDto, downloadedFile);

			if (existingResource != null)
			{
				// Reuse needs an equal fingerprint and a FileId other than null or 0. The unneeded
				// download is disposed, and the null file tells the writer to skip the upload.
				if (existingResource.ContentIdentifier == contentIdentifier && existingResource.FileId != null && existingResource.FileId != 0)
				{
					downloadedFile.Dispose();
					return new ResourceAndFile<TResource>(existingResource, null);
				}
			}
			else
			{
				// With no existing resource, a new entity of the configured resource type is
				// created and mapped, so the writer adds and links it.
				existingResource = _entityMapper.Map<TResource>(Entity.CreateEntity(_pmcConfiguration.ResourceEntityType), _currentLanguage);
			}

			existingResource.ContentIdentifier = contentIdentifier;
			existingResource.Filename = fileName;
			existingResource.MimeType = MimeMapping.GetMimeMapping(fileName);
			return new ResourceAndFile<TResource>(existingResource, downloadedFile);
		}

		private string GetContentIdentifier(IMediaDto mediaDto, MediaFile downloadedFile)
		{
			// A fingerprint supplied with the record takes precedence; the downloaded content is
			// hashed only when that fingerprint is empty.
			if (!string.IsNullOrEmpty(mediaDto.ContentIdentifier))
			{
				return mediaDto.ContentIdentifier;
			}

			using (var stream = downloadedFile.GetStream())
			{
				return _contentIdentifierHasher.GenerateHash(stream);
			}
		}
	}
}
