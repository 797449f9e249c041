/*
 * Stand-in for the storefront connector framework (see README.md): a downloaded media file, the
 * downloaders that fetch one by its url, and the storefront's media storage.
 */
using System;
using System.IO;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaFile : IDisposable
    {
        private byte[] _data;

        public MediaFile(string filenameWithExtension, byte[] data)
        {
            FilenameWithExtension = filenameWithExtension;
            _data = data;
        }

        public string FilenameWithExtension { get; }

        /// <summary>
        /// A new stream over the content at each call.
        /// </summary>
        public Stream GetStream()
        {
            return new MemoryStream(_data, false);
        }

        public void Dispose()
        {
            _data = null;
        }
    }

    public interface IMediaDownloader
    {
        bool CanDownload(string url);

        /// <summary>
        /// Null when the file can't be had.
        /// </summary>
        MediaFile TryDownload(string url);
    }

    /// <summary>
    /// Takes local paths and file URIs.
    /// </summary>
    public class LocalFileMediaDownloader : IMediaDownloader
    {
        public bool CanDownload(string url)
        {
            return url != null && (Path.IsPathRooted(url) || Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile);
        }

        public MediaFile TryDownload(string url)
        {
            var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : url;
            return File.Exists(path) ? new MediaFile(Path.GetFileName(path), File.ReadAllBytes(path)) : null;
        }
    }

    public interface IMediaStorage
    {
    }

    public class MediaStorage : IMediaStorage
    {
    }
}
