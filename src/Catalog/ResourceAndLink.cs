/*
 * Pairs a resource with the link that attaches it, rejecting null for either so callers can rely
 * on both being set.
 */
using Prinerio.Storefront.Connector.Catalog;
using System;
using Link = inRiver.Remoting.Objects.Link;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ResourceAndLink<TResource>
    where TResource : BaseResource
    {
        public ResourceAndLink(TResource resource, Link resourceLink)
        {
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
            ResourceLink = resourceLink ?? throw new ArgumentNullException(nameof(resourceLink));
        }

        public TResource Resource { get; }

        public Link ResourceLink { get; }
    }
    }
