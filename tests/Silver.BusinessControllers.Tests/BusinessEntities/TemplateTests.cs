/*
 * Fills one template through both TemplateGenerator kinds, XmlExport and HtmlGenerator, and
 * requires the same text from each. Prepare sets the initial data source and the session
 * properties, and it adds an OnGetDataSource handler. That handler answers each repeater from a
 * fixed dictionary and logs the request together with the repeater on top of SilverRepeaterStack.
 * The template lives in a temporary file that the constructor writes and Dispose deletes; xUnit
 * calls Dispose after every test.
 */
using System.Text;
using System.Xml;
using HtmlAgilityPack;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    public class TemplateTests : IDisposable
    {
        // Valid XML and HTML alike, so that both generators must give the same text.
        private const string Template =
            "<div title=\"{Name}\">{Name} {Age} {SilverSession.Email}" +
            "<SilverRepeater dataSourceName=\"Friends\" dataSourceType=\"LinkedList\"><p>{Name}" +
            "<SilverRepeater dataSourceName=\"Pets\" dataSourceType=\"LinkedList\"><i>{Name}</i></SilverRepeater>" +
            "</p></SilverRepeater>{Unknown}</div>";

        private readonly string templatePath = Path.GetTempFileName();
        /// <summary>
        /// One entry per OnGetDataSource call, in call order, written as name/type on the enclosing
        /// repeater.
        /// </summary>
        private readonly List<string> requests = new List<string>();

        public TemplateTests()
        {
            File.WriteAllText(templatePath, Template);
        }

        public void Dispose()
        {
            File.Delete(templatePath);
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("html")]
        public void TemplatesAreFilledFromTheEntityAndTheRowsOfItsRepeaters(string kind)
        {
            string result;
            if (kind == "xml")
            {
                XmlExport export = new XmlExport(null);
                Prepare(export);
                result = export.Export(templatePath).OuterXml;
            }
            else
            {
                HtmlGenerator generator = new HtmlGenerator();
                Prepare(generator);
                // Generate reports failure as false rather than throwing; SaveHtml then writes the
                // filled document, which is read back here as UTF-8.
                Assert.True(generator.Generate(templatePath));
                MemoryStream stream = new MemoryStream();
                generator.SaveHtml(stream);
                result = Encoding.UTF8.GetString(stream.ToArray());
            }

            // Placeholders are XML-escaped in attributes and text alike, and the session
            // placeholder is filled from SessionSecurityProperties. Each repeater element is
            // replaced by one copy of its content per row, and an unknown placeholder is left
            // untouched.
            Assert.Equal("<div title=\"Ann &amp; &lt;Bo&gt;\">Ann &amp; &lt;Bo&gt; 40 ann@shop.test<p>Cid<i>Rex</i></p><p>Dee<i>Rex</i></p>{Unknown}</div>", result);
            // The initial source is requested first, with an empty stack, and then encloses
            // Friends; the nested Pets repeater is requested again for each of the two Friends
            // rows.
            Assert.Equal(new[] { "Customer/SilverBusinessEntity on ", "Friends/LinkedList on Customer", "Pets/LinkedList on Friends", "Pets/LinkedList on Friends" }, requests);
        }

        [Fact]
        public void AMissingTemplateIsAnError()
        {
            string missing = templatePath + ".missing";
            HtmlGenerator generator = new HtmlGenerator();

            // A missing file surfaces differently in the two generators: XmlExport throws, while
            // HtmlGenerator returns false and records exactly one error naming the path.
            Assert.Throws<FileNotFoundException>(() => new XmlExport(null).Export(missing));
            Assert.False(generator.Generate(missing));
            Assert.Contains(missing, Assert.Single(generator.Errors).Message);
        }

        // Answers the repeaters as SilverBusinessController.xmlExport_OnGetDataSource does, and
        // records each request with the repeater enclosing it.
        private void Prepare<TNode>(TemplateGenerator<TNode> generator) where TNode : class
        {
            generator.InitialDataSourceName = "Customer";
            generator.InitialDataSourceType = "SilverBusinessEntity";
            generator.SessionSecurityProperties = new BusinessEntityProperties { new BusinessEntityProperty { Name = "Email", Value = "ann@shop.test" } };
            Dictionary<string, List<IBusinessEntity>> sources = new Dictionary<string, List<IBusinessEntity>>
            {
                { "Customer", new List<IBusinessEntity> { Entity("Ann & <Bo>", 40) } },
                { "Friends", new List<IBusinessEntity> { Entity("Cid", 30), Entity("Dee", 20) } },
                { "Pets", new List<IBusinessEntity> { Entity("Rex", null) } }
            };
            generator.OnGetDataSource += (sender, e) =>
            {
                // The handler receives the generator as sender; casting it back exposes the
                // repeater stack as it stands at the moment of the request.
                Stack<SilverRepeater> stack = ((TemplateGenerator<TNode>)sender).SilverRepeaterStack;
                requests.Add(e.SilverRepeater.DataSourceName + "/" + e.SilverRepeater.DataSourceType + " on " + (stack.Count > 0 ? stack.Peek().DataSourceName : ""));
                // An unknown data source name would throw KeyNotFoundException here; the template
                // names only the three keys present.
                e.SilverRepeater.DataSource = sources[e.SilverRepeater.DataSourceName];
            };
        }

        private static IBusinessEntity Entity(string name, int? age)
        {
            BusinessEntity entity = BusinessEntity.Create(EntityTestModel.Configuration());
            entity.Property("Name").Value = name;
            entity.Property("Age").Value = age;
            return entity;
        }
    }
}
