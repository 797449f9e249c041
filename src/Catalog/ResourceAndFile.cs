/*
 * Pairs a resource with its media file, requiring the resource while allowing the media file to be
 * null.
 */
using Prinerio.Storefront.Connector.Catalog;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ResourceAndFile<TResource>
    where TResource : BaseResource
    {
        public ResourceAndFile(TResource resource, MediaFile mediaFile)
        {
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
            MediaFile = mediaFile;
        }

        public TResource Resource { get; }

        public MediaFile MediaFile { get; }
    }
    }
