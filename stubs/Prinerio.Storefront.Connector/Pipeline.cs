/*
 * Stand-in for the storefront connector framework (see README.md): the parts of an import
 * pipeline. The host runs a transformer, then its patchers, then a writer over the same records,
 * each handing on the transformed items lazily.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
    public interface ITransformer<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Transform(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem);
    }

    public interface IPatcher<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem);
    }

    public interface IWriter<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem);
    }

    /// <summary>
    /// A record and what it was transformed into.
    /// </summary>
    public class TransformedItem<TSource, TTarget>
    {
        public TransformedItem(TSource source, TTarget target)
        {
            Source = source;
            Target = target;
        }

        public TSource Source { get; }

        public TTarget Target { get; }
    }

    public static class TransformedItem
    {
        public static TransformedItem<TSource, TTarget> Create<TSource, TTarget>(TSource source, TTarget target)
        {
            return new TransformedItem<TSource, TTarget>(source, target);
        }
    }

    public class ImportContext
    {
        /// <summary>
        /// The culture name of the import, such as en.
        /// </summary>
        public string Language { get; set; }
    }

    public interface ILanguageInformation
    {
        string DefaultLanguage { get; }
    }

    public class LanguageInformation : ILanguageInformation
    {
        public string DefaultLanguage { get; set; }
    }
}
