/*
 * Base wrapper that pairs a live inRiver entity with a snapshot taken at initialization, its
 * culture, and the mapper that Flush hands the wrapper to.
 */
using System;
using System.Globalization;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public abstract class BaseEntity
    {
        IEntityMapper _entityMapper;
        Entity _entity;
        Entity _clonedEntity;
        CultureInfo _culture;

        /// <summary>
        /// Must run before any other member. The snapshot is taken here, so changes are later
        /// measured against the entity as it was at this point.
        /// </summary>
        public void Initialize(IEntityMapper entityMapper, Entity entity, CultureInfo culture)
        {
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _entity = entity ?? throw new ArgumentNullException(nameof(entity));
            _culture = culture ?? throw new ArgumentNullException(nameof(culture));
            _clonedEntity = entity.CloneEntity();
        }

        public Entity GetOriginalEntity()
        {
            return _clonedEntity;
        }

        public Entity GetEntity()
        {
            return _entity;
        }

        public CultureInfo GetCulture()
        {
            return _culture;
        }

        public void Flush()
        {
            _entityMapper.Flush(this);
        }
    }
}
