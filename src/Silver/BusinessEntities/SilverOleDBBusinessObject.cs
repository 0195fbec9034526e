using System.Data;
using System.Data.OleDb;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The business object of an OleDB database: a base entity's record is a row of the table its
    /// configuration names (BaseEntity.Name), its fields are columns, names are bracketed and every
    /// value is a ? parameter. The connection is the base entity's own (Domains.OleDB.Connection,
    /// set for the repository domains), else the one ConnectionString chooses: the base entity
    /// configuration's connection string when set, else that of the solution's OleDB domain that
    /// BaseEntity.DomainIdentifier names (the solution of the business entity the record belongs to).
    /// </summary>
    public class SilverOleDBBusinessObject : SilverBusinessObjectBase
    {
        private static readonly Dictionary<string, string> Comparisons = new Dictionary<string, string>
        {
            { "EQ", " = ?" }, { "NE", " <> ?" }, { "GT", " > ?" }, { "GE", " >= ?" }, { "LT", " < ?" }, { "LE", " <= ?" }, { "LIKE", " LIKE ?" }, { "NOTLIKE", " NOT LIKE ?" }
        };

        public SilverOleDBBusinessObject(BusinessObjectConfiguration configuration, SilverDataObjectCacheController dataObjectCacheController, IUserAccessTokenProvider userAccessTokenProvider)
            : base(configuration)
        {
            UserAccessTokenProvider = userAccessTokenProvider;
        }

        public override IBaseEntity Retrieve(IBaseEntity baseEntity, IBusinessEntity businessEntity, BaseEntityProperties keyProperties)
        {
            List<BaseEntityProperty> keys = keyProperties != null ? keyProperties : KeyFields(baseEntity, "Retrieve");
            if (keys == null) return null;
            List<object> values = new List<object>();
            List<string> columns = baseEntity.Properties.Select(p => p.Name).ToList();
            string sql = "SELECT " + Names(columns) + " FROM " + Table(baseEntity) + Where(keys, values);
            if (!Run(baseEntity, businessEntity, "Retrieve", false, c => Read(c.Own, sql, values, columns, () => baseEntity, true) > 0)) return null;
            if (baseEntity.Properties.Exists(p => LookUpOf(p) != null)) Run(baseEntity, businessEntity, "RetrieveLookUps", false, c => LookUps(baseEntity, c));
            return baseEntity;
        }

        public override int Count(IBaseEntity baseEntity)
        {
            List<object> values = new List<object>();
            string sql = "SELECT COUNT(*) FROM " + Table(baseEntity) + Where(baseEntity.Properties.Where(p => p.Value != null), values);
            return Run(baseEntity, null, "Count", 0, c => Scalar(c.Own, sql, values));
        }

        /// <summary>
        /// Fields without a value take no part: they cannot collide.
        /// </summary>
        public override bool Validate(IBaseEntity baseEntity, BaseEntityProperties uniqueProperties, string crudMethod)
        {
            List<BaseEntityProperty> unique = uniqueProperties == null ? new List<BaseEntityProperty>() : uniqueProperties.FindAll(p => p.Value != null);
            if (unique.Count == 0) return true;
            List<object> values = new List<object>();
            string sql = "SELECT COUNT(*) FROM " + Table(baseEntity) + Where(unique, values);
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            if (string.Equals(crudMethod, "update", StringComparison.OrdinalIgnoreCase) && key != null && key.Value != null)
            {
                sql += " AND " + Name(key.Name) + " <> ?";
                values.Add(key.Value);
            }
            int others = Run(baseEntity, null, "Validate", -1, c => Scalar(c.Own, sql, values));
            if (others > 0) Errors.Add(new Error("Validate [" + TableName(baseEntity) + "]: duplicate record, " + string.Join(", ", unique.Select(p => "[" + p.Name + "] = " + p.ValueToString)) + " exists"));
            return others == 0;
        }

        public override bool RetrieveList(BusinessEntityListQuery query)
        {
            IBaseEntity baseEntity = query.BaseEntity;
            List<string> columns = baseEntity.Properties.Where(p => p.Mapping.PrimaryKey || query.ExcludeProperties == null || !query.ExcludeProperties.Contains(p.Name)).Select(p => p.Name).ToList();
            BaseEntityProperty order = query.OrderField ?? baseEntity.Properties.KeyProperty;
            return Run(baseEntity, query.SearchEntity, "RetrieveList", false, c =>
            {
                List<object> values = new List<object>();
                List<string> terms = query.Conditions.Select(condition => Term(condition, values, query, c)).ToList();
                string from = " FROM " + Table(baseEntity) + (terms.Count > 0 ? " WHERE " + string.Join(" AND ", terms) : "");
                query.SelectCount = Scalar(c.Own, "SELECT COUNT(*)" + from, values);

                query.SqlStatement = "SELECT " + Names(columns) + from + (order != null ? " ORDER BY " + Name(order.Name) + (query.OrderDescending ? " DESC" : "") : "");
                List<object> paged = new List<object>(values);
                if (query.PageSize > 0 || query.StartRowIndex > 0)
                {
                    query.SqlStatement += " LIMIT ? OFFSET ?";
                    paged.Add(query.PageSize > 0 ? query.PageSize : -1);
                    paged.Add(query.StartRowIndex);
                }
                List<IBaseEntity> rows = new List<IBaseEntity>();
                Read(c.Own, query.SqlStatement, paged, columns, () => NewRow(baseEntity, rows), false);
                foreach (IBaseEntity row in rows) LookUps(row, c);
                query.Rows.AddRange(rows);
                return true;
            });
        }

        public override void RetrieveLookUps(IBaseEntity baseEntity)
        {
            if (baseEntity.Properties.Exists(p => LookUpOf(p) != null)) Run(baseEntity, null, "RetrieveLookUps", false, c => LookUps(baseEntity, c));
        }

        /// <summary>
        /// Inserts the fields that have a value. A guid key without one gets a new Guid; an int key
        /// without one is left to the table's identity and read back with last_insert_rowid().
        /// </summary>
        protected override bool CreateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            if (key != null && key.Value == null && BaseEntityProperty.Token(key.Mapping.DataType) == "guid") key.Value = Guid.NewGuid();
            bool identity = key != null && key.Value == null && BaseEntityProperty.Token(key.Mapping.DataType) == "int";
            List<BaseEntityProperty> fields = baseEntity.Properties.FindAll(p => p.Value != null);
            string sql = "INSERT INTO " + Table(baseEntity) + (fields.Count == 0 ? " DEFAULT VALUES"
                : " (" + Names(fields.Select(f => f.Name)) + ") VALUES (" + string.Join(", ", fields.Select(f => "?")) + ")");
            return Run(baseEntity, businessEntity, "Create", false, c =>
            {
                Execute(c.Own, sql, fields.Select(f => f.Value));
                if (identity) key.Value = Scalar(c.Own, "SELECT last_insert_rowid()", new List<object>());
                return true;
            });
        }

        /// <summary>
        /// Writes every field but the key, empty ones as NULL.
        /// </summary>
        protected override bool UpdateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod)
        {
            List<BaseEntityProperty> keys = KeyFields(baseEntity, "Update");
            if (keys == null) return false;
            List<BaseEntityProperty> fields = baseEntity.Properties.FindAll(p => !keys.Contains(p));
            List<object> values = fields.Select(f => f.Value).ToList();
            string set = fields.Count > 0 ? string.Join(", ", fields.Select(f => Name(f.Name) + " = ?")) : Name(keys[0].Name) + " = " + Name(keys[0].Name);
            string sql = "UPDATE " + Table(baseEntity) + " SET " + set + Where(keys, values);
            return Run(baseEntity, businessEntity, "Update", false, c => Execute(c.Own, sql, values) > 0 || NotFound(baseEntity, "Update"));
        }

        protected override bool DeleteBaseEntity(IBaseEntity baseEntity)
        {
            List<BaseEntityProperty> keys = KeyFields(baseEntity, "Delete");
            if (keys == null) return false;
            List<object> values = new List<object>();
            string sql = "DELETE FROM " + Table(baseEntity) + Where(keys, values);
            return Run(baseEntity, null, "Delete", false, c => Execute(c.Own, sql, values) > 0 || NotFound(baseEntity, "Delete"));
        }

        /// <summary>
        /// The connection string of a base entity that brings no connection of its own; "" when
        /// there is none.
        /// </summary>
        protected virtual string ConnectionString(IBaseEntity baseEntity, SilverSolutionConfiguration solution)
        {
            BaseEntityConfiguration stored = baseEntity.Configuration.BaseEntity;
            if (stored.Domains.OleDB != null && !string.IsNullOrEmpty(stored.Domains.OleDB.ConnectionString)) return stored.Domains.OleDB.ConnectionString;
            return SilverOleDBConnections.ConnectionString(solution, stored.DomainIdentifier);
        }

        /// <summary>
        /// Runs work on the base entity's connection, opened for it and closed after (one the base
        /// entity holds open stays open). A failure goes to Errors ("{what} [table]: ...", a unique
        /// constraint as a duplicate record) and gives failed.
        /// </summary>
        private SilverSolutionConfiguration lastSolution;

        private T Run<T>(IBaseEntity baseEntity, IBusinessEntity businessEntity, string what, T failed, Func<Connections, T> work)
        {
            SilverSolutionConfiguration solution = businessEntity != null ? businessEntity.SolutionConfiguration : null;
            BaseEntity owned = baseEntity as BaseEntity;
            if (solution == null && owned != null && owned.BusinessEntity != null) solution = owned.BusinessEntity.SolutionConfiguration;
            // A base entity of no business entity (the fresh copy a LinkedEntity create deletes
            // again) takes the solution of the last one this object served.
            if (solution == null) solution = lastSolution; else lastSolution = solution;
            OleDbConnection given = baseEntity.Domains.OleDB != null ? baseEntity.Domains.OleDB.Connection : null;
            OleDbConnection connection = given;
            bool close = false;
            Connections connections = null;
            try
            {
                if (connection == null)
                {
                    string connectionString = ConnectionString(baseEntity, solution);
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        Errors.Add(new Error(what + " [" + TableName(baseEntity) + "]: no OleDB connection (domain identifier [" + baseEntity.Configuration.BaseEntity.DomainIdentifier + "])"));
                        return failed;
                    }
                    connection = new OleDbConnection(connectionString);
                }
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                    close = true;
                }
                connections = new Connections(connection, solution);
                return work(connections);
            }
            catch (Exception e)
            {
                bool duplicate = e.Message.IndexOf("UNIQUE constraint", StringComparison.OrdinalIgnoreCase) >= 0 || e.Message.IndexOf("duplicate key", StringComparison.OrdinalIgnoreCase) >= 0;
                Errors.Add(new Error(what + " [" + TableName(baseEntity) + "]: " + (duplicate ? "duplicate record, " : "") + e.Message));
                return failed;
            }
            finally
            {
                if (connections != null) connections.Dispose();
                if (connection != null && connection != given) connection.Dispose();
                else if (close) connection.Close();
            }
        }

        /// <summary>
        /// One condition as SQL, its values added to values. IN and NOTIN without values compare
        /// with the value field of the look-up InLookUp names.
        /// </summary>
        private string Term(BusinessEntitySearchCondition condition, List<object> values, BusinessEntityListQuery query, Connections connections)
        {
            string field = Name(condition.Field.Name);
            if (condition.Operator == "BETWEEN")
            {
                values.Add(condition.Value);
                values.Add(condition.RangeEndValue);
                return field + " BETWEEN ? AND ?";
            }
            return Comparison(field, condition.Operator, () => condition.Value,
                              () => condition.InValues.Count > 0 || string.IsNullOrEmpty(condition.InLookUp) ? condition.InValues : LookUpValues(condition, query, connections), values);
        }

        /// <summary>
        /// The field compared by a named operator other than BETWEEN (see
        /// BusinessEntitySearchCondition) with the value, or with the list for IN and NOTIN, as
        /// SQL, the values added; each is asked for only when the operator takes it. Null for an
        /// unknown operator.
        /// </summary>
        internal static string Comparison(string field, string op, Func<object> value, Func<List<object>> list, List<object> values)
        {
            switch (op)
            {
                case "ISNULL": return field + " IS NULL";
                case "ISNOTNULL": return field + " IS NOT NULL";
                case "IN":
                case "NOTIN":
                    List<object> items = list();
                    if (items.Count == 0) return op == "IN" ? "1 = 0" : "1 = 1";
                    values.AddRange(items);
                    return field + (op == "IN" ? " IN (" : " NOT IN (") + string.Join(", ", items.Select(v => "?")) + ")";
            }
            if (!Comparisons.ContainsKey(op)) return null;
            values.Add(value());
            return field + Comparisons[op];
        }

        /// <summary>
        /// The value-field values of the look-up named by condition.InLookUp, typed as the
        /// condition's field; the look-up is one that a field of the base entity or a property of
        /// the search entity shows.
        /// </summary>
        private static List<object> LookUpValues(BusinessEntitySearchCondition condition, BusinessEntityListQuery query, Connections connections)
        {
            IEnumerable<LookUpConfiguration> known = query.BaseEntity.Properties.SelectMany(p => new[]
            {
                p.InputLookUp != null ? p.InputLookUp.Configuration : null, p.LabelLookUp != null ? p.LabelLookUp.Configuration : null,
                p.Mapping != null ? p.Mapping.InputControl.LookUp : null
            });
            if (query.SearchEntity != null) known = known.Concat(query.SearchEntity.Properties.Where(p => p.Mapping != null).SelectMany(p => new[] { p.Mapping.Input.LookUp, p.Mapping.Label.LookUp }));
            LookUpConfiguration lookUp = known.FirstOrDefault(l => l != null && l.Name == condition.InLookUp);
            if (lookUp == null) throw new InvalidOperationException("LookUp [" + condition.InLookUp + "] not found for [" + condition.Field.Name + "]");
            List<object> result = new List<object>();
            string sql = "SELECT " + Name(lookUp.Domains.OleDB.ValueField) + " FROM " + Name(lookUp.Domains.OleDB.Table);
            using (OleDbCommand command = Command(connections.For(lookUp), sql, new object[0]))
            using (OleDbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object value = BaseEntityProperty.ConvertValue(reader.GetValue(0), condition.Field.Mapping.DataType);
                    if (value != null) result.Add(value);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the look-up texts of the fields with an OleDB look-up; a look-up that fails is
        /// reported once and leaves them empty.
        /// </summary>
        private bool LookUps(IBaseEntity baseEntity, Connections connections)
        {
            foreach (BaseEntityProperty property in baseEntity.Properties)
            {
                LookUpConfiguration lookUp = LookUpOf(property);
                if (lookUp == null) continue;
                property.LookUpValue = property.LookUpCodeValue = null;
                if (property.Value == null) continue;
                LookUpDomainOleDB domain = lookUp.Domains.OleDB;
                string sql = "SELECT " + Name(domain.TextField) + ", " + Name(domain.ValueField) + " FROM " + Name(domain.Table) + " WHERE " + Name(domain.ValueField) + " = ?";
                try
                {
                    using (OleDbCommand command = Command(connections.For(lookUp), sql, new[] { property.Value }))
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read()) continue;
                        property.LookUpValue = reader.IsDBNull(0) ? null : reader.GetValue(0);
                        property.LookUpCodeValue = reader.IsDBNull(1) ? null : reader.GetValue(1);
                    }
                }
                catch (Exception e)
                {
                    string message = "LookUp [" + lookUp.Name + "] of [" + property.Name + "]: " + e.Message;
                    if (!Errors.Exists(x => x.Message == message)) Errors.Add(new Error(message));
                }
            }
            return true;
        }

        private static LookUpConfiguration LookUpOf(BaseEntityProperty property)
        {
            LookUpConfiguration lookUp = property.InputLookUp != null ? property.InputLookUp.Configuration : null;
            if (lookUp == null && property.LabelLookUp != null) lookUp = property.LabelLookUp.Configuration;
            return lookUp != null && lookUp.Domain == "OleDB" && !string.IsNullOrEmpty(lookUp.Domains.OleDB.Table) ? lookUp : null;
        }

        /// <summary>
        /// A new record of the base entity's configuration, with its look-ups, added to rows.
        /// </summary>
        private static IBaseEntity NewRow(IBaseEntity baseEntity, List<IBaseEntity> rows)
        {
            BaseEntity row = new BaseEntity(baseEntity.Configuration);
            row.Domains.OleDB = baseEntity.Domains.OleDB;
            foreach (BaseEntityProperty property in row.Properties)
            {
                BaseEntityProperty source = baseEntity.Properties.Find(p => p.Name == property.Name);
                property.InputLookUp = source.InputLookUp;
                property.LabelLookUp = source.LabelLookUp;
            }
            rows.Add(row);
            return row;
        }

        /// <summary>
        /// The key field with its value, or null with an error.
        /// </summary>
        private List<BaseEntityProperty> KeyFields(IBaseEntity baseEntity, string what)
        {
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            if (key != null && key.Value != null) return new List<BaseEntityProperty> { key };
            Errors.Add(new Error(what + " [" + TableName(baseEntity) + "]: " + (key == null ? "no primary key configured" : "missing key value [" + key.Name + "]")));
            return null;
        }

        private bool NotFound(IBaseEntity baseEntity, string what)
        {
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            Errors.Add(new Error(what + " [" + TableName(baseEntity) + "]: no record with key [" + key.Name + "] = " + key.ValueToString));
            return false;
        }

        private static string TableName(IBaseEntity baseEntity)
        {
            return baseEntity.Configuration.BaseEntity.Name;
        }

        private static string Table(IBaseEntity baseEntity)
        {
            return Name(TableName(baseEntity));
        }

        private static string Name(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        private static string Names(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(Name));
        }

        /// <summary>
        /// " WHERE" each field equal to its value (IS NULL without one); "" for no fields.
        /// </summary>
        private static string Where(IEnumerable<BaseEntityProperty> fields, List<object> values)
        {
            List<string> terms = new List<string>();
            foreach (BaseEntityProperty field in fields)
            {
                terms.Add(Name(field.Name) + (field.Value == null ? " IS NULL" : " = ?"));
                if (field.Value != null) values.Add(field.Value);
            }
            return terms.Count == 0 ? "" : " WHERE " + string.Join(" AND ", terms);
        }

        /// <summary>
        /// The statement with its ? markers bound to the values in order, null as DBNull.
        /// </summary>
        internal static OleDbCommand Command(OleDbConnection connection, string sql, IEnumerable<object> values)
        {
            OleDbCommand command = new OleDbCommand(sql, connection);
            foreach (object value in values) command.Parameters.AddWithValue("?", value ?? DBNull.Value);
            return command;
        }

        private static int Execute(OleDbConnection connection, string sql, IEnumerable<object> values)
        {
            using (OleDbCommand command = Command(connection, sql, values)) return command.ExecuteNonQuery();
        }

        private static int Scalar(OleDbConnection connection, string sql, List<object> values)
        {
            using (OleDbCommand command = Command(connection, sql, values)) return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the rows (only the first when single) into the record row() gives for each, the
        /// columns in order; the number read.
        /// </summary>
        private static int Read(OleDbConnection connection, string sql, List<object> values, List<string> columns, Func<IBaseEntity> row, bool single)
        {
            int count = 0;
            using (OleDbCommand command = Command(connection, sql, values))
            using (OleDbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    IBaseEntity target = row();
                    for (int i = 0; i < columns.Count; i++) target.Properties.Find(p => p.Name == columns[i]).Value = reader.GetValue(i);
                    if (++count == 1 && single) break;
                }
            }
            return count;
        }

        /// <summary>
        /// The base entity's connection, and those its look-ups name (their own connection string,
        /// else their solution domain's; else the base entity's), opened once and disposed together.
        /// </summary>
        private sealed class Connections : IDisposable
        {
            private readonly Dictionary<string, OleDbConnection> opened = new Dictionary<string, OleDbConnection>();
            private readonly SilverSolutionConfiguration solution;

            public Connections(OleDbConnection own, SilverSolutionConfiguration solution)
            {
                Own = own;
                this.solution = solution;
            }

            public OleDbConnection Own { get; }

            public OleDbConnection For(LookUpConfiguration lookUp)
            {
                string connectionString = lookUp.Domains.OleDB.ConnectionString;
                if (string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(lookUp.DomainIdentifier)) connectionString = SilverOleDBConnections.ConnectionString(solution, lookUp.DomainIdentifier);
                if (string.IsNullOrEmpty(connectionString)) return Own;
                if (!opened.ContainsKey(connectionString))
                {
                    OleDbConnection connection = new OleDbConnection(connectionString);
                    opened[connectionString] = connection;
                    connection.Open();
                }
                return opened[connectionString];
            }

            public void Dispose()
            {
                foreach (OleDbConnection connection in opened.Values) connection.Dispose();
            }
        }
    }
}
