/*
 * Tests how imported products map onto the model: colour texts become keys of the Color list,
 * found again by key or by text, with one text per language, and names become locale strings per
 * culture. Each test has its own copy of the model, so values added in one test are absent from
 * the next. A culture outside the model's languages is expected to fail the whole import.
 */
using System.Globalization;
using System.Linq;
using Example;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class MappingTests
    {
        private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en");
        private static readonly CultureInfo Sv = CultureInfo.GetCultureInfo("sv");
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// container and store.
        /// </summary>
        private readonly IContainer _container = Pmc.NewContainer();

        [Fact]
        public void ColoursBecomeListValuesAddedOnceAndTranslated()
        {
            // Spaces, punctuation and the accent differ, yet the expected keys are DarkBlue for
            // the first three and Bla for Blå, so only two list values exist.
            Program.ImportProducts(_container, "en", new[] { Colored("P1", "Dark Blue", "en"), Colored("P2", "Dark  Blue!", "en"), Colored("P3", "DarkBlue", "en"), Colored("P4", "Blå", "en") });
            // The Swedish import of P1 finds the existing value and adds its Swedish text rather
            // than a third value.
            Program.ImportProducts(_container, "sv", new[] { Colored("P1", "Mörkblå", "sv") });

            Assert.Equal(new[] { "DarkBlue", "DarkBlue", "DarkBlue", "Bla" }, new[] { "P1", "P2", "P3", "P4" }.Select(code => _container.Find("ProductUniqueId", code).GetField("ProductColor").Data));
            var values = _container.Manager().ModelService.GetCVLValuesForCVL("Color", false);
            Assert.Equal(new[] { "DarkBlue", "Bla" }, values.Select(value => value.Key));
            // The English text stays that of P1, the first import; later spellings of the same key
            // don't replace it.
            Assert.Equal(("Dark Blue", "Mörkblå"), (((LocaleString)values[0].Value)[En], ((LocaleString)values[0].Value)[Sv]));
            var product = _container.Find("ProductUniqueId", "P1");
            Assert.Equal(("P1", "P1 sv"), (product.Text("ProductName"), product.Text("ProductName", "sv")));
        }

        [Fact]
        public void AKeyMatchWinsOverATextMatch()
        {
            var cvlManager = _container.GetInstance<ICvlManager>();
            // Blue's text is Navy and Navy's text is Blue, so each call below could match either
            // entry.
            cvlManager.Add("Color", "Blue", "Navy", En);
            cvlManager.Add("Color", "Navy", "Blue", En);

            // Key Navy is found although Blue's text is also Navy; Sky is no key, so the text
            // navy, matched regardless of case, yields Blue.
            Assert.Equal(("Navy", "Blue"), (cvlManager.Add("Color", "Navy", "Navy", En), cvlManager.Add("Color", "Sky", "navy", En)));
            Assert.Equal(2, _container.Manager().ModelService.GetCVLValuesForCVL("Color", false).Count);
        }

        [Fact]
        public void AMissingTranslationIsFilledAndAnExistingOneKept()
        {
            _container.GetInstance<ICvlManager>().Add("Color", "Red", "Red", En);
            var cvlManager = _container.GetInstance<ICvlManager>();

            cvlManager.Add("Color", "Red", "Röd", Sv);
            // A second Swedish text for a key that already has one is dropped, and Röd stays.
            cvlManager.Add("Color", "Red", "Rödaktig", Sv);

            var text = (LocaleString)_container.Manager().ModelService.GetCVLValuesForCVL("Color", false).Single().Value;
            Assert.Equal(("Red", "Röd"), (text[En], text[Sv]));
        }

        [Fact]
        public void ACultureOutsideTheModelIsRejectedAndNothingAdded()
        {
            // de is not among the model's languages.
            Assert.Throws<InvalidCultureException>(() => Program.ImportProducts(_container, "de", new[] { Colored("P1", "Rot", "de") }));

            Assert.Empty(_container.Manager().ModelService.GetCVLValuesForCVL("Color", false));
            Assert.Null(_container.Find("ProductUniqueId", "P1"));
        }

        [Fact]
        public void MapperKeepsLocaleStringsPerCultureAndANullLeavesAListKey()
        {
            var mapper = _container.GetInstance<IEntityMapper>();
            var entity = Entity.CreateEntity(_container.GetInstance<IPmcConfiguration>().ProductEntityType);
            entity.GetField("ProductColor").Data = "DarkBlue";

            var english = mapper.Map<PlainProduct>(entity, En);
            english.Name = "Shirt";
            english.Flush();
            var swedish = mapper.Map<PlainProduct>(entity, Sv);
            // The name has no Swedish text yet, but the colour, a plain list key, reads the same
            // in every culture.
            Assert.Equal((null, "DarkBlue"), (swedish.Name, swedish.Color));
            swedish.Name = "Skjorta";
            // A null colour is not written: the field keeps DarkBlue, as the last assertion shows.
            swedish.Color = null;
            swedish.Flush();

            Assert.Equal(("Shirt", "Skjorta", "DarkBlue"), (mapper.Map<PlainProduct>(entity, En).Name, mapper.Map<PlainProduct>(entity, Sv).Name, entity.GetField("ProductColor").Data));
        }

        private static ProductDto Colored(string code, string color, string language)
        {
            var product = Pmc.Product(code, code);
            product.Properties = new[] { Pmc.Property("Name", PropertyType.String, language == "en" ? code : code + " " + language, language), Pmc.Property("Color", PropertyType.String, color, language) }.ToList<IPropertyDto>();
            return product;
        }

        /// <summary>
        /// A product whose colour is a plain list key, without [AddCvlValue].
        /// </summary>
        public class PlainProduct : BaseEntity
        {
            public string Name { get; set; }

            public string Color { get; set; }
        }
    }
}
