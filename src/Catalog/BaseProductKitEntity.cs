/*
 * Entity wrapper that also carries a list of links, started empty so callers can add to it
 * directly.
 */
using System.Collections.Generic;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public abstract class BaseProductKitEntity : BaseEntity
    {
        public IList<Link> Links { get; set; }

        protected BaseProductKitEntity()
        {
            Links = new List<Link>();
        }
    }
}
