/*
 * Turns incoming product kits into kit entities chunk by chunk, loading everything a chunk refers
 * to in a few batched calls before any kit in it is transformed. Transform stores the profiler,
 * language and resolved field names in instance fields, and TransformChunk then loads the linked
 * products and items, the existing kits with their links, and those links' group entities. Each
 * kit is transformed lazily: ProcessKitGroups walks its groups and record ids, and GetOrCreateLink
 * either reuses an existing link with the same target and group name or builds a new one with a
 * new group entity. Transform must run before any chunk is enumerated, because the chunk code
 * reads the fields it sets.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
public class ProductKitTransformer<TProductKitDto, TProductKit> : ITransformer<TProductKitDto, TProductKit>
    where TProductKitDto : IProductKitDto
    where TProductKit : BaseProductKitEntity, new()
    {
        /// <summary>
        /// Logical name of the group name field; GetFieldName maps it, for the kit group entity
        /// type, to the field name kept in _groupNameFieldName.
        /// </summary>
        private const string GroupNameFieldName = "GroupName";

        private readonly IPipelineSettings _pipelineSettings;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IProductKitCodeResolver _productKitCodeResolver;
        private readonly IEntityMapper _entityMapper;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IEntityLoader _entityLoader;
        /// <summary>
        /// Set by each Transform call and read by the lazily run chunk code. These fields are
        /// shared by all calls, so a later Transform on the same instance replaces the values that
        /// earlier results still waiting to be enumerated will use.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;

        /// <summary>
        /// Resolved once per Transform call; they are the keys for loading kits, products and
        /// items, and the name used to read a link's group.
        /// </summary>
        private string _productKitUniqueFieldName;
        private string _productUniqueFieldName;
        private string _itemUniqueFieldName;
        private string _groupNameFieldName;

        public ProductKitTransformer(IPipelineSettings pipelineSettings, IFieldNameResolver fieldNameResolver,
            IPmcConfiguration pmcConfiguration, IProductKitCodeResolver productKitCodeResolver,
            IEntityMapper entityMapper, IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver, IEntityLoader entityLoader)
        {
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _productKitCodeResolver = productKitCodeResolver ?? throw new ArgumentNullException(nameof(productKitCodeResolver));
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
        }

        /// <summary>
        /// A positive value overrides the pipeline's paging size; zero or less, the default, falls
        /// back to it.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        /// <summary>
        /// Only the setup below runs immediately; the returned sequence loads and transforms
        /// nothing until it is enumerated, one chunk at a time.
        /// </summary>
        public IEnumerable<TransformedItem<TProductKitDto, TProductKit>> Transform(ImportContext context, IEnumerable<TProductKitDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);

            // For example, PagingSize 0 with a pipeline paging size of 200 gives 200, while a
            // subclass returning 50 gives 50.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            _productKitUniqueFieldName =
                _profilingItem.Monitor(
                    () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductKitEntityType));
            _productUniqueFieldName =
                _profilingItem.Monitor(
                    () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));
            _itemUniqueFieldName =
                _profilingItem.Monitor(
                    () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            _groupNameFieldName = _profilingItem.Monitor(() => _fieldNameResolver.GetFieldName(_pmcConfiguration.ProductKitGroupEntityType, GroupNameFieldName));

            // Chunking limits how many codes each batched load in TransformChunk receives.
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductKitDto, TProductKit>> TransformChunk(IReadOnlyCollection<TProductKitDto> chunk)
        {
            // Every record id from every group of every kit in the chunk, duplicates included;
            // each is loaded both as a product and as an item because GetOrCreateLink tries both.
            var allLinkedEntityIds = chunk.SelectMany(item => item.ProductKitGroups.SelectMany(group => group.RecordIds)).ToArray();

            var existingProducts = _profilingItem.Monitor(() => _entityLoader.LoadEntities(allLinkedEntityIds.Select(id => _productCodeResolver.ResolveCode(id)), _productUniqueFieldName, LoadLevel.DataOnly));
            var existingItems = _profilingItem.Monitor(() => _entityLoader.LoadEntities(allLinkedEntityIds.Select(id => _variationCodeResolver.ResolveCode(id)), _itemUniqueFieldName, LoadLevel.DataOnly));
            // Kits are loaded with their links so current links can be found and reused; products
            // and items only need their data.
            var existingProductKits =
                _profilingItem.Monitor(
                    () => _entityLoader.LoadEntities(chunk.Select(_productKitCodeResolver.ResolveCode), _productKitUniqueFieldName, LoadLevel.DataAndLinks));

            // Keeps only each existing kit's outbound links of the two kit link types, so links of
            // any other type are never matched or reused here.
            var existingLinksByProductKit = _profilingItem.Monitor(() =>
            {
                var result = new Dictionary<string, IReadOnlyCollection<Link>>();
                
                foreach (var kit in existingProductKits)
                {
                    var links = kit.Value.OutboundLinks
                        .Where(link => link.LinkType.Id.Equals(_pmcConfiguration.ProductKitProductLinkType.Id) ||
                                       link.LinkType.Id.Equals(_pmcConfiguration.ProductKitItemLinkType.Id))
                        .ToArray();

                    result.Add(kit.Key, links);
                }

                return result;
            });

            IEnumerable<Link> linksToLoad = _profilingItem.Monitor(() => existingLinksByProductKit.Values.SelectMany(value => value));

            // Replaces each link's group entity with one loaded at DataOnly level so GetGroupName
            // can read the group name while matching; this has to happen before any kit is
            // transformed.
            IncreaseLoadLevel(linksToLoad.ToArray());

            // Each kit is transformed only when the caller enumerates it, using the lookups built
            // once for the whole chunk.
            return chunk.Select(productKit => _profilingItem.MonitorStep(() => TransformProductKit(productKit, existingProductKits,
                existingProducts, existingItems, existingLinksByProductKit)));
        }

        /// <summary>
        /// Loads all link entities in one call keyed by id, then swaps each link's entity for the
        /// loaded one.
        /// </summary>
        private void IncreaseLoadLevel(IReadOnlyCollection<Link> links)
        {
            var linkEntityIds = links.Select(link => link.LinkEntity.Id);
            var entities = _entityLoader.LoadEntities(linkEntityIds, LoadLevel.DataOnly);

            foreach (var link in links)
            {
                link.LinkEntity = entities.GetValueOrDefault(link.LinkEntity.Id);
            }
        }

        /// <summary>
        /// Adds one link to the kit for every record id of every group, in input order; a record id
        /// repeated within a group adds another entry, which is the same link object when an
        /// existing link matches.
        /// </summary>
        private void ProcessKitGroups(BaseProductKitEntity productKit, IReadOnlyCollection<IProductKitGroup> productKitGroups, IDictionary<string, Entity> existingProducts,
            IDictionary<string, Entity> existingItems, IReadOnlyCollection<Link> existingLinks)
        {
            foreach (var group in productKitGroups)
            {
                foreach (var recordId in group.RecordIds)
                {
                    var link = GetOrCreateLink(productKit.GetEntity(), group.GroupName, existingLinks, existingProducts, existingItems, recordId);
                    
                    productKit.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Resolves the record to a loaded entity, trying products first and items second, so a
        /// code found in both resolves to the product. When neither holds it the exception
        /// propagates out of this kit's transformation.
        /// </summary>
        private Link GetOrCreateLink(Entity productKit, string groupName, IReadOnlyCollection<Link> existingLinks, IDictionary<string, Entity> existingProducts,
            IDictionary<string, Entity> existingItems, string recordId)
        {
            var entity = existingProducts.GetValueOrDefault(_productCodeResolver.ResolveCode(recordId))
                             ?? existingItems.GetValueOrDefault(_variationCodeResolver.ResolveCode(recordId));

            if (entity == null)
            {
                throw new LinkNotCreatedException($"Product kit link could not be created. Could not find entity for record id {recordId}");
            }

            // An existing link is reused only when both its target id and its group name match,
            // with a case-sensitive ordinal string comparison. For example, an existing link to
            // entity 42 in group "A" is reused for record 42 in group "A", but record 42 in group
            // "B" gets a new link and the old one is not added to the kit's links.
            var link = existingLinks.FirstOrDefault(originalLink => originalLink.Target.Id == entity.Id
                                                                    && string.Equals(GetGroupName(originalLink.LinkEntity), groupName));

            if (link == null)
            {
                // A new link has no id, which is how the writer knows to add it; its group entity
                // is new and unsaved as well.
                link = new Link
                {
                    LinkType = GetLinkType(entity.EntityType),
                    Source = productKit,
                    Target = entity,
                    LinkEntity = CreateLinkEntity(groupName)
                };
            }

            return link;
        }

        /// <summary>
        /// Chooses the link type by the target's entity type id; any type other than the configured
        /// product or item type throws.
        /// </summary>
        private LinkType GetLinkType(EntityType entityType)
        {
            if (entityType.Id == _pmcConfiguration.ProductEntityType.Id)
            {
                return _pmcConfiguration.ProductKitProductLinkType;
            }

            if (entityType.Id == _pmcConfiguration.ItemEntityType.Id)
            {
                return _pmcConfiguration.ProductKitItemLinkType;
            }
            throw new LinkTypeNotFoundException("LinkType could not be found for EntityType " + entityType.Id);
        }

        /// <summary>
        /// Returns null when the field's data is not a string.
        /// </summary>
        private string GetGroupName(Entity entity)
        {
            return GetGroupNameField(entity).Data as string;
        }

        /// <summary>
        /// Throws when the entity lacks the configured group name field, so a model without it
        /// fails at once instead of silently matching nothing.
        /// </summary>
        private Field GetGroupNameField(Entity entity)
        {
            var groupNameField = entity.GetField(_groupNameFieldName);

            if (groupNameField == null)
            {
                throw new InvalidModelException($"Missing field {_groupNameFieldName} on type {entity.EntityType.Id}");
            }

            return groupNameField;
        }

        /// <summary>
        /// Creates an unsaved kit group entity carrying the group name; the writer saves it before
        /// the link is added.
        /// </summary>
        private Entity CreateLinkEntity(string groupName)
        {
            var linkEntity = Entity.CreateEntity(_pmcConfiguration.ProductKitGroupEntityType);

            GetGroupNameField(linkEntity).Data = groupName;
            return linkEntity;
        }

        /// <summary>
        /// Reuses the existing kit of the resolved code or creates one, and fills its links from
        /// the kit's groups, matched against that kit's existing links (none for a new kit).
        /// </summary>
        private TransformedItem<TProductKitDto, TProductKit> TransformProductKit(TProductKitDto productKit,
            IDictionary<string, Entity> existingProductKits, IDictionary<string, Entity> existingProducts,
            IDictionary<string, Entity> existingItems, IDictionary<string, IReadOnlyCollection<Link>> existingLinksByProductKit)
        {
            var code = _productKitCodeResolver.ResolveCode(productKit);
            var entity = existingProductKits.GetValueOrDefault(code) ?? CreateProductKitEntity(code);
            var mappedProductKit = _entityMapper.Map<TProductKit>(entity, _currentLanguage);

            ProcessKitGroups(mappedProductKit, productKit.ProductKitGroups, existingProducts, existingItems,
                existingLinksByProductKit.GetValueOrDefault(code) ?? Array.Empty<Link>());

            return TransformedItem.Create(productKit, mappedProductKit);
        }

        private Entity CreateProductKitEntity(string code)
        {
            var entity = Entity.CreateEntity(_pmcConfiguration.ProductKitEntityType);
            entity.GetField(_productKitUniqueFieldName).Data = code;
            return entity;
        }
    }
    }
