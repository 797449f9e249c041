/*
 * Test helpers: a container wired as the example wires it, over a server store of its own, and
 * the progress log's events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using inRiver.Remoting.Query;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Setting;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    internal static class Pmc
    {
        private static readonly MemoryAppender Log = new MemoryAppender();

        static Pmc()
        {
            BasicConfigurator.Configure(Log);
        }

        /// <summary>
        /// The example's container, its PMC url pointed at a fresh copy of the example model so
        /// that the test has a store of its own; the log is emptied.
        /// </summary>
        public static IContainer NewContainer()
        {
            var container = Program.BuildContainer();
            var model = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "model.json"), model);
            container.Configure(x => x.For<IPmcOutboundSettings>().Use(new PmcOutboundSettings { Url = model }));
            Log.Clear();
            return container;
        }

        public static LoggingEvent[] LogEvents() => Log.GetEvents();

        public static void ClearLog() => Log.Clear();

        public static List<string> LogMessages() => Log.GetEvents().Select(x => x.RenderedMessage).ToList();

        public static IinRiverManager Manager(this IContainer container) => container.GetInstance<IinRiverManager>();

        /// <summary>
        /// The stored entity whose field holds the value, with its outbound links; null if none.
        /// </summary>
        public static Entity Find(this IContainer container, string fieldTypeId, string value)
        {
            var query = new Query { Criteria = { new Criteria { FieldTypeId = fieldTypeId, Operator = Operator.Equal, Value = value } }, Join = Join.Or };
            return container.Manager().DataService.Search(query, LoadLevel.DataAndOutboundLinks).SingleOrDefault();
        }

        public static List<Entity> All(this IContainer container, params int[] ids) =>
            container.Manager().DataService.GetEntities(ids.ToList(), LoadLevel.DataAndOutboundLinks);

        /// <summary>
        /// A product record with its name in English and a variation, named after it, for each
        /// variation record id.
        /// </summary>
        public static ProductDto Product(string recordId, string name, params string[] variationIds) => new ProductDto
        {
            RecordId = recordId,
            ExternalId = recordId,
            Properties = { Property("Name", PropertyType.String, name) },
            Variations = variationIds.Select(id => new VariationDto { RecordId = id, Properties = { Property("Name", PropertyType.String, name + " " + id) } }).ToList<IVariationDto>()
        };

        public static PropertyDto Property(string keyName, PropertyType type, string value, string language = "en") =>
            new PropertyDto { KeyName = keyName, PropertyType = type, Value = new LanguageValues { [language] = value } };

        public static string Text(this Entity entity, string fieldTypeId, string language = "en") =>
            ((LocaleString)entity.GetField(fieldTypeId).Data)[CultureInfo.GetCultureInfo(language)];
    }
}
