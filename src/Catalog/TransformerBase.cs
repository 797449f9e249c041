/*
 * Shared driver for chunked transformers. Transform stores the language, import context and
 * profiling item, calls the Initialize hook, then splits the input by the configured paging size.
 * It flattens the results of TransformChunk across all chunks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public abstract class TransformerBase<TSource, TTarget> : ITransformer<TSource, TTarget>
        where TSource : class
        where TTarget : class
    {
        private readonly TransformerBaseOptions _options;

        protected CultureInfo CurrentLanguage { get; private set; }

        protected ImportContext ImportContext { get; private set; }

        protected IRuntimeProfilingItem ProfilingItem { get; private set; }

        protected abstract IEnumerable<TransformedItem<TSource, TTarget>> TransformChunk(IReadOnlyCollection<TSource> chunk);

        protected TransformerBase(TransformerBaseOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public IEnumerable<TransformedItem<TSource, TTarget>> Transform(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem)
        {
            int pagingSize = _options.PipelineSettings.PagingSize;

            // GetCultureInfo throws CultureNotFoundException for an unknown name, so a bad context
            // language fails before any item is touched.
            CurrentLanguage = CultureInfo.GetCultureInfo(context.Language);
            ImportContext = context;
            ProfilingItem = profilingItem;

            // Runs after the properties are set, so an override can read them. No chunk is
            // transformed until the returned sequence is enumerated.
            Initialize();

            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        protected virtual void Initialize()
        {
        }
    }
}
