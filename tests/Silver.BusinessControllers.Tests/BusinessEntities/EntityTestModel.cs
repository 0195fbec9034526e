/*
 * Builds the Customer model that the entity and evaluator tests share. The model has one base
 * entity, Customers, with a guid key CustomerID, a Name and an int Age ordered descending, plus an
 * entity-level Remark and a list Adults. The helpers turn this XML into a configured
 * BusinessEntity whose only business object is a FakeBusinessObject. The fake keeps each row as a
 * dictionary from property name to value and counts every read, list, create, update and delete in
 * Calls, which tests use to see whether an operation reached storage. Grant makes a
 * privileged-action key for the entity, and a flag can corrupt that key.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    /// <summary>
    /// A Customer entity over one table, held by an in-memory business object.
    /// </summary>
    internal static class EntityTestModel
    {
        /// <summary>
        /// Name has no dataType and Age is 'int'. The Adults list adds an OleDB filter of Age GE
        /// 18, though FakeBusinessObject.RetrieveList never applies it.
        /// </summary>
        public const string Document =
            "<Configuration><BusinessEntities>" +
            "<BusinessEntity name='Customer' solutionName='Shop'>" +
            "<BaseEntity name='Customers' businessObject='db' domain='OleDB'>" +
            "<Property name='CustomerID' dataType='guid' primaryKey='true'/>" +
            "<Property name='Name'/>" +
            "<Property name='Age' dataType='int' orderField='true' orderDirection='Descending'/>" +
            "</BaseEntity>" +
            "<Property name='Remark'/>" +
            "</BusinessEntity></BusinessEntities>" +
            "<BusinessEntityLists><BusinessEntityList name='Adults' businessEntityName='Customer'>" +
            "<OleDB><Where propertyName='Age' propertyValue='18' operator='GE'/></OleDB>" +
            "</BusinessEntityList></BusinessEntityLists></Configuration>";

        public static XmlDocument LoadDocument()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Document);
            return document;
        }

        /// <summary>
        /// Secured, every operation has a check with nothing to evaluate, so that only a
        /// privileged action allows it.
        /// </summary>
        public static BusinessEntityConfiguration Configuration(bool secured = false)
        {
            // The document is parsed anew on every call, so appending Security below never changes
            // the Document constant or another caller's configuration.
            XmlDocument document = LoadDocument();
            XmlNode entityNode = document.SelectSingleNode("//BusinessEntity");
            if (secured) entityNode.InnerXml += "<Security><Read/><Create/><Update/><Delete/></Security>";
            return new BusinessEntityConfiguration(entityNode);
        }

        public static BusinessEntity Entity(FakeBusinessObject businessObject, bool secured = false)
        {
            BusinessEntityConfiguration configuration = Configuration(secured);
            BusinessEntity entity = new BusinessEntity();
            // Only the first base entity mapping gets a BaseEntity, so the entity-level Remark has
            // no property object of its own.
            entity.BaseEntities.Add(new BaseEntity(configuration.BaseEntityMappings[0]));
            entity.Configuration = configuration;
            entity.BusinessObjects = new SilverBusinessObjects { businessObject };
            return entity;
        }

        // The key as AccessControllerNewFacade.CreatePrivilegedSecurityAction makes it.
        public static PrivilegedActionSecurity Grant(string entityName, bool altered)
        {
            // Four characters of a new Guid go into the hash input and are then spliced into the
            // result. For a hash of n characters, the first two go in at index 5 and the last two
            // at index n-3 of the lengthened string, leaving five hash characters after them.
            string random = Guid.NewGuid().ToString().Substring(0, 4);
            string key = SecurityUtils.HashCode(random + entityName + "|Allow|Shop");
            // Insert at index 5 needs a hash of at least five characters.
            key = key.Insert(5, random.Substring(0, 2));
            key = key.Insert(key.Length - 5, random.Substring(2, 2));
            // The character at index 20 always changes: 'A' becomes 'B' and anything else becomes
            // 'A'. The key therefore no longer matches while keeping its length.
            if (altered) key = key.Substring(0, 20) + (key[20] == 'A' ? 'B' : 'A') + key.Substring(21);
            return new PrivilegedActionSecurity(entityName, "BusinessEntitySecurity:Allow", "AccessControllerFacade", key, "Shop");
        }
    }

    /// <summary>
    /// A business object over rows of field name to value; it records the list queries it gets.
    /// </summary>
    internal class FakeBusinessObject : SilverBusinessObjectBase
    {
        /// <summary>
        /// Configuration() here is this class's own private static method, which gives the business
        /// object named db that the Customers base entity names, not EntityTestModel.Configuration.
        /// </summary>
        public FakeBusinessObject() : base(Configuration())
        {
        }

        public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();

        public List<BusinessEntityListQuery> Queries { get; } = new List<BusinessEntityListQuery>();

        /// <summary>
        /// Every retrieve, list, create, update and delete adds one, whether or not it succeeds.
        /// </summary>
        public int Calls { get; private set; }

        public Dictionary<string, object> AddRow(Guid id, string name, int age)
        {
            Dictionary<string, object> row = new Dictionary<string, object> { { "CustomerID", id }, { "Name", name }, { "Age", age } };
            Rows.Add(row);
            return row;
        }

        public override IBaseEntity Retrieve(IBaseEntity baseEntity, IBusinessEntity businessEntity, BaseEntityProperties keyProperties)
        {
            Calls++;
            // With no key properties given, the primary-key properties are used, which here is
            // only CustomerID.
            List<BaseEntityProperty> keys = keyProperties ?? baseEntity.Properties.FindAll(p => p.Mapping.PrimaryKey);
            // Object Equals needs the same boxed type: a Guid key matches a stored Guid, but the
            // same id as a string would not. A key property missing from the row throws
            // KeyNotFoundException.
            Dictionary<string, object> row = Rows.Find(r => keys.TrueForAll(k => Equals(r[k.Name], k.Value)));
            // Null is the only sign of a missing record, and the entity then reports Undefined.
            if (row == null) return null;
            Fill(baseEntity, row);
            return baseEntity;
        }

        public override bool RetrieveList(BusinessEntityListQuery query)
        {
            Calls++;
            Queries.Add(query);
            // SelectCount is the total row count regardless of paging, and the query's filters are
            // not applied.
            query.SelectCount = Rows.Count;
            query.SqlStatement = "SELECT * FROM " + query.BaseEntity.Configuration.BaseEntity.Name;
            // Paging is Skip then Take, and a PageSize of zero or less takes every remaining row.
            // For example, three rows with StartRowIndex 1 and PageSize 10 give rows two and
            // three.
            foreach (Dictionary<string, object> row in Rows.Skip(query.StartRowIndex).Take(query.PageSize > 0 ? query.PageSize : Rows.Count))
            {
                BaseEntity found = new BaseEntity(query.BaseEntity.Configuration);
                Fill(found, row);
                query.Rows.Add(found);
            }
            return true;
        }

        public override int Count(IBaseEntity baseEntity) => Rows.Count;

        public override bool Validate(IBaseEntity baseEntity, BaseEntityProperties uniqueProperties, string crudMethod) => true;

        public override void RetrieveLookUps(IBaseEntity baseEntity)
        {
        }

        protected override bool CreateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            Calls++;
            // The stored row has one entry per property, keyed by name, so a later Retrieve can
            // find it.
            Rows.Add(baseEntity.Properties.ToDictionary(p => p.Name, p => p.Value));
            return true;
        }

        /// <summary>
        /// This counts the call and returns true.
        /// </summary>
        protected override bool UpdateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod) => ++Calls > 0;

        protected override bool DeleteBaseEntity(IBaseEntity baseEntity)
        {
            Calls++;
            // The first property is taken as CustomerID, which holds only because CustomerID is
            // first in the mapping. The result is true only when a row was actually removed.
            return Rows.RemoveAll(r => Equals(r["CustomerID"], baseEntity.Properties[0].Value)) > 0;
        }

        private static void Fill(IBaseEntity baseEntity, Dictionary<string, object> row)
        {
            // Every property of the base entity must exist in the row, or the dictionary throws.
            foreach (BaseEntityProperty property in baseEntity.Properties) property.Value = row[property.Name];
        }

        private static BusinessObjectConfiguration Configuration()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<BusinessObject name='db' domain='OleDB'/>");
            return new BusinessObjectConfiguration(document.DocumentElement);
        }
    }
}
