/*
 * The start: the host's part and no more. It builds one container as the host does (host
 * services, then the module's global and module registrations), runs the pipelines named on the
 * command line, each on a JSON file of records, in one process, and prints what each wrote as read
 * back from the PMC server.
 *
 *   Example.exe [--language sv] products FILE product-links FILE product-kits FILE
 *     product-media FILE item-media FILE product-kit-media FILE product-deletions FILE
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Prinerio.Storefront.Connector;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Sends every log4net logger, including the progress log the container registers, to
            // the console as level and message only. It is set up before the container is built
            // and any pipeline runs.
            BasicConfigurator.Configure(new ConsoleAppender { Layout = new PatternLayout("%-5level %message%newline") });

            // The language applies to every step that comes after it on the command line, until
            // another --language replaces it. Steps before the first --language use en.
            var language = "en";
            // One container and one manager serve every step, in the order the steps are given. In
            // this class the manager is used only to read results back.
            var container = BuildContainer();
            var manager = container.GetInstance<IinRiverManager>();
            try
            {
                // Arguments are read in pairs, a name and then its value. For example, '--language
                // sv products a.json' is handled at i=0 and at i=2.
                for (var i = 0; i < args.Length; i += 2)
                {
                    // An odd count leaves the last name without a value. That is caught before the
                    // name is looked at, and any steps already run keep their effect.
                    if (i + 1 >= args.Length)
                    {
                        throw new ArgumentException($"'{args[i]}' needs a value");
                    }

                    // --language is not a step: it only changes the language for the pairs that
                    // follow and prints nothing itself.
                    if (args[i] == "--language")
                    {
                        language = args[i + 1];
                        continue;
                    }

                    Console.WriteLine($"== {args[i]} ({language}): {args[i + 1]}");
                    // Some of the returned lines are built lazily, so several reads from the
                    // server happen while this loop prints them, not inside RunStep.
                    foreach (var line in RunStep(container, manager, args[i], language, args[i + 1]))
                    {
                        Console.WriteLine(line);
                    }
                }

                // Any exception ends the run: a bad or unknown argument, a missing file, JSON that
                // does not parse, or a failing pipeline. The remaining pairs are skipped, the
                // exception goes to standard error and the exit code is 1.
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }

        /// <summary>
        /// The host's container: its own services, then the module's registrations.
        /// </summary>
        public static IContainer BuildContainer()
        {
            var registration = new ProjectDependencyRegistration();
            // StructureMap makes the last Use for a type its default, so the module's
            // registrations, which come after the host services, can replace any of them.
            // IMediaDownloader is registered with Add, so downloaders the module adds stand beside
            // the local one.
            return new Container(configuration =>
            {
                configuration.For<IStorefrontLoggerFactory>().Use<StorefrontLoggerFactory>().Singleton();
                // Registered as fixed objects, so every consumer gets the same settings instance.
                configuration.For<IPipelineSettings>().Use(new PipelineSettings { PagingSize = 100 });
                // The default language, en, matches the starting value of language in Main.
                // Without --language, the import language and the default language therefore
                // agree.
                configuration.For<ILanguageInformation>().Use(new LanguageInformation { DefaultLanguage = "en" });
                configuration.For<IMediaDownloader>().Add<LocalFileMediaDownloader>();
                configuration.For<IContentIdentifierHasher>().Use<ContentIdentifierHasher>();
                configuration.For<IMediaStorage>().Use<MediaStorage>();
                registration.RegisterDependenciesInGlobalContainer(configuration);
                // The module context wraps the same configuration as the global call, so both sets
                // of registrations end up in this one container.
                registration.RegisterDependenciesInModuleContainer(new RegistrationContext(configuration));
            });
        }

        /// <summary>
        /// Products go through two patchers after the transformer and before the writer. The
        /// product patcher runs first and the item patcher second, because Run applies patchers in
        /// argument order.
        /// </summary>
        public static List<TransformedItem<ProductDto, ProductWithItems<Product, Item>>> ImportProducts(IContainer container, string language, IEnumerable<ProductDto> records) =>
            Run(container, language, records, container.GetInstance<ProductTransformer<ProductDto, Product, Item>>(), container.GetInstance<ProductWriter<ProductDto, Product, Item>>(),
                container.GetInstance<ProductAutoMappingPatcher<ProductDto, Product, Item>>(), container.GetInstance<ItemAutoMappingPatcher<ProductDto, Product, Item>>());

        /// <summary>
        /// Every part is resolved from the container, so its dependencies come from the
        /// registrations above. The type arguments bind the module's generic classes to Product,
        /// Item, ProductKit and BaseResource.
        /// </summary>
        public static List<TransformedItem<ProductDto, EntitiesAndLinks>> ImportProductLinks(IContainer container, string language, IEnumerable<ProductDto> records) =>
            Run(container, language, records, container.GetInstance<ProductEntitiesAndLinksTransformer<ProductDto, Product, Item>>(), container.GetInstance<EntitiesAndLinksWriter<ProductDto>>());

        public static List<TransformedItem<ProductDeletionDto, ProductWithItems<Product, Item>>> DeleteProducts(IContainer container, string language, IEnumerable<ProductDeletionDto> records) =>
            Run(container, language, records, container.GetInstance<ProductDeletionTransformer<ProductDeletionDto, Product, Item>>(), container.GetInstance<ProductDeletionWriter<ProductDeletionDto, Product, Item>>());

        public static List<TransformedItem<ProductKitDto, ProductKit>> ImportProductKits(IContainer container, string language, IEnumerable<ProductKitDto> records) =>
            Run(container, language, records, container.GetInstance<ProductKitTransformer<ProductKitDto, ProductKit>>(), container.GetInstance<ProductKitWriter<ProductKitDto, ProductKit>>());

        public static List<TransformedItem<EntryMediaDto, ResourceEntryToSave<Product, BaseResource>>> ImportProductMedia(IContainer container, string language, IEnumerable<EntryMediaDto> records) =>
            Run(container, language, records, container.GetInstance<ProductMediaTransformer<EntryMediaDto, Product, BaseResource>>(), container.GetInstance<ProductMediaWriter<EntryMediaDto, Product, BaseResource>>());

        public static List<TransformedItem<EntryMediaDto, ResourceEntryToSave<Item, BaseResource>>> ImportItemMedia(IContainer container, string language, IEnumerable<EntryMediaDto> records) =>
            Run(container, language, records, container.GetInstance<ItemMediaTransformer<EntryMediaDto, Item, BaseResource>>(), container.GetInstance<ItemMediaWriter<EntryMediaDto, Item, BaseResource>>());

        public static List<TransformedItem<EntryMediaDto, ResourceEntryToSave<ProductKit, BaseResource>>> ImportProductKitMedia(IContainer container, string language, IEnumerable<EntryMediaDto> records) =>
            Run(container, language, records, container.GetInstance<ProductKitMediaTransformer<EntryMediaDto, ProductKit, BaseResource>>(), container.GetInstance<ProductKitMediaWriter<EntryMediaDto, ProductKit, BaseResource>>());

        /// <summary>
        /// Runs the transformer, then the patchers, then the writer, as the host does, and returns
        /// what the writer handed on.
        /// </summary>
        private static List<TransformedItem<TSource, TTarget>> Run<TSource, TTarget>(IContainer container, string language, IEnumerable<TSource> records,
            ITransformer<TSource, TTarget> transformer, IWriter<TSource, TTarget> writer, params IPatcher<TSource, TTarget>[] patchers)
        {
            // Each pipeline run gets a fresh context and profiling item, and the language is the
            // only thing the context carries.
            var context = new ImportContext { Language = language };
            var profilingItem = new RuntimeProfilingItem();
            var items = transformer.Transform(context, records, profilingItem);
            // Aggregate only chains each Patch onto the previous result, so nothing need have run
            // yet if the sequences are lazy.
            items = patchers.Aggregate(items, (current, patcher) => patcher.Patch(context, current, profilingItem));
            // ToList drains the whole chain: records are transformed, patched and written as the
            // writer's output is enumerated. Only after that does RunStep read anything back from
            // the server.
            return writer.Write(context, items, profilingItem).ToList();
        }

        /// <summary>
        /// Runs one pipeline on a record file and returns the lines that tell what it wrote.
        /// </summary>
        private static IEnumerable<string> RunStep(IContainer container, IinRiverManager manager, string step, string language, string file)
        {
            // Each case takes the entities to show from what the writer returned, not from the
            // records, so a record the writer does not hand on is not printed.
            switch (step)
            {
                case "products":
                    return Show(manager, ImportProducts(container, language, Load<ProductDto>(file)).Select(x => x.Target.Product));
                case "product-links":
                    // A target holds several entities, and only the products among them are shown,
                    // each with its outbound links.
                    return Show(manager, ImportProductLinks(container, language, Load<ProductDto>(file)).SelectMany(x => x.Target.Entities.OfType<Product>()));
                case "product-kits":
                    return Show(manager, ImportProductKits(container, language, Load<ProductKitDto>(file)).Select(x => x.Target));
                case "product-media":
                    // The shown entity is the one that owns the media, printed with its links.
                    return Show(manager, ImportProductMedia(container, language, LoadMedia(file)).Select(x => x.Target.Entity));
                case "item-media":
                    return Show(manager, ImportItemMedia(container, language, LoadMedia(file)).Select(x => x.Target.Entity));
                case "product-kit-media":
                    return Show(manager, ImportProductKitMedia(container, language, LoadMedia(file)).Select(x => x.Target.Entity));
                case "product-deletions":
                    // Each product is listed together with its items, and each is turned into the
                    // entity that GetEntity gives.
                    var deleted = DeleteProducts(container, language, Load<ProductDeletionDto>(file))
                        .SelectMany(x => new BaseEntity[] { x.Target.Product }.Concat(x.Target.Items))
                        .Select(x => x.GetEntity())
                        .ToList();
                    // The lines describe the objects held here, because a deleted entity cannot be
                    // read back. The server is asked only which ids it still has. For example, ids
                    // 5, 6 and 7 with only 7 left print gone, gone, still there.
                    var left = manager.DataService.GetEntities(deleted.Select(x => x.Id).ToList(), LoadLevel.DataOnly).Select(x => x.Id).ToList();
                    return deleted.Select(x => $"{Describe(manager, x)}: {(left.Contains(x.Id) ? "still there" : "gone")}");
                default:
                    throw new ArgumentException($"Unknown pipeline '{step}'");
            }
        }

        /// <summary>
        /// Json.NET cannot create an interface, so these converters tell it which class to build
        /// for each interface-typed member. That covers a product's properties and variations, a
        /// kit's groups and an entry's media.
        /// </summary>
        private static List<T> Load<T>(string file)
        {
            var settings = new JsonSerializerSettings
            {
                Converters =
                {
                    new Creates<IPropertyDto, PropertyDto>(),
                    new Creates<IVariationDto, VariationDto>(),
                    new Creates<IProductKitGroup, ProductKitGroup>(),
                    new Creates<IMediaDto, MediaDto>()
                }
            };
            // The file must hold a JSON array of records, and it is read into memory in one go.
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(file), settings);
        }

        /// <summary>
        /// A relative media url is taken from the record file's folder.
        /// </summary>
        private static List<EntryMediaDto> LoadMedia(string file)
        {
            var entries = Load<EntryMediaDto>(file);
            // Cast holds because Load builds every media entry as MediaDto. Only urls that are not
            // absolute URIs are changed, so a rooted Windows path such as C:\img\a.png is left as
            // it is, since it parses as a file URI.
            foreach (var media in entries.SelectMany(x => x.Media).Cast<MediaDto>().Where(x => !Uri.TryCreate(x.Url, UriKind.Absolute, out _)))
            {
                // For example, with the record file at D:\data\media.json, the url img/a.png
                // becomes D:\data\img\a.png. The inner GetFullPath lets a relative record path
                // work from the current directory.
                media.Url = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), media.Url));
            }

            return entries;
        }

        /// <summary>
        /// Each written entity as the server holds it, with the entities its links point at.
        /// </summary>
        private static IEnumerable<string> Show(IinRiverManager manager, IEnumerable<BaseEntity> written)
        {
            // Entities are read back by the ids that GetEntity gives, so the lines show the
            // server's fields and version rather than the objects the writer held.
            var entities = manager.DataService.GetEntities(written.Select(x => x.GetEntity().Id).ToList(), LoadLevel.DataAndOutboundLinks);
            foreach (var entity in entities)
            {
                yield return Describe(manager, entity);
                foreach (var link in entity.OutboundLinks)
                {
                    // A link that has a link entity prints as its target, then 'via', then that
                    // entity. The target is requested first in the id list.
                    var ids = link.LinkEntity == null ? new List<int> { link.Target.Id } : new List<int> { link.Target.Id, link.LinkEntity.Id };
                    yield return $"  {link.LinkType.Id} {link.Id} -> " + string.Join(" via ", manager.DataService.GetEntities(ids, LoadLevel.DataOnly).Select(x => Describe(manager, x)));
                }
            }
        }

        /// <summary>
        /// A list field shows its key with the key's texts.
        /// </summary>
        private static string Describe(IinRiverManager manager, Entity entity)
        {
            // Fields without data are left out. A list field's data is the key, and its texts come
            // from the list's values with that key. A key the list does not have prints as empty
            // parentheses. Each list field costs one more call to the server.
            var fields = entity.Fields.Where(x => x.Data != null).Select(x => $"{x.FieldType.Id}={x.Data}" + (x.FieldType.DataType == DataType.CVL
                ? $" ({manager.ModelService.GetCVLValuesForCVL(x.FieldType.CVLId, false).FirstOrDefault(value => value.Key == (string)x.Data)?.Value})"
                : string.Empty));
            // The line gives the type id, id, version and the fields in the order the entity holds
            // them.
            return $"{entity.EntityType.Id} {entity.Id} v{entity.Version} [{string.Join(", ", fields)}]";
        }

        /// <summary>
        /// Json.NET calls Create whenever it must build a TInterface, then fills the new TClass
        /// from the JSON. The new() constraint makes a parameterless constructor available for
        /// this.
        /// </summary>
        private class Creates<TInterface, TClass> : CustomCreationConverter<TInterface> where TClass : TInterface, new()
        {
            public override TInterface Create(Type objectType) => new TClass();
        }
    }
}
