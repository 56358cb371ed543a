/*
 * Maps the rows returned by an SQL command or stored procedure onto new instances of TMappedType
 * by matching column names to the type's public writable fields and properties. The constructor
 * reflects over the type once and fills two dictionaries keyed by name. The first execution of a
 * given command loads its results into a DataTable, builds a list of ColumnMap entries from the
 * table's columns, caches that list under the command text or procedure name, and builds objects
 * from the table. Later executions with the same key skip the schema work and stream rows through
 * a SqlDataReader, copying each mapped column by position. Cache lookups, and the whole first-run
 * build, happen under one lock shared by every instance method.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace Pegasus.Data.SqlClient
{
    /// <summary>
    /// Represents an object that can map the return results of a SQL query or
    /// stored procedure to an instance of the <typeparamref name="TMappedType"/>
    /// type.
    /// </summary>
    public class SqlObjectMapper<TMappedType> where TMappedType : new()
    {
        /// <summary>
        /// Constructs a new <see cref="SqlObjectMapper{TMappedType}"/> with the
        /// given <see cref="SqlDatabaseConnection"/>.
        /// </summary>
        /// <param name="databaseConnection"></param>
        public SqlObjectMapper(SqlDatabaseConnection databaseConnection)
        {
            // The connection is stored before reflection runs. BuildObjectMap throws if
            // TMappedType has no parameterless constructor, or if two fields (or two properties)
            // end up with the same lowercase name, so a failed construction yields no mapper.
            m_databaseConnection = databaseConnection;
            BuildObjectMap();
        }

        /// <summary>
        /// Gets the connection to the database on which the object 
        /// mapper will perform its work.
        /// </summary>
        public SqlDatabaseConnection SqlDatabaseConnection
        {
            get { return m_databaseConnection; }
        }

        /// <summary>
        /// Returns objects that are created from the results of executing the
        /// specified <paramref name="sqlFormat"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results.
        /// </summary>
        /// <param name="sqlFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<TMappedType> ExecuteSql(
            string sqlFormat, params object[] args)
        {
            // A new SqlDatabaseAccess is created for this one call and disposed by the using block
            // once the results list has been built.
            using (SqlDatabaseAccess access = m_databaseConnection.CreateDatabaseAccess())
            {
                return ExecuteSql(access, sqlFormat, args);
            }
        }

        /// <summary>
        /// Returns an object that is created from the results of executing the
        /// specified <paramref name="sqlFormat"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results.
        /// </summary>
        /// <param name="sqlFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public TMappedType ExecuteSqlEx(
            string sqlFormat, params object[] args)
        {
            // Exactly one row yields that object. Zero rows and two or more rows both yield
            // default(TMappedType), which is null for a class, so the return value cannot tell "no
            // match" from "several matches".
            System.Collections.Generic.List<TMappedType> results =
                ExecuteSql(sqlFormat, args);
            
            if (results.Count == 1)
                return results[0];

            return default(TMappedType);
        }

        /// <summary>
        /// Returns objects that are created from the results of executing the
        /// specified <paramref name="sqlFormat"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results
        /// using the given <see cref="SqlDatabaseAccess"/>.
        /// </summary>
        /// <param name="sqlFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<TMappedType> ExecuteSql(
            SqlDatabaseAccess access, string sqlFormat, params object[] args)
        {
            // Each argument goes to the server as the parameter @p0, @p1, ... written in its place.
            object[] names = new object[args.Length];
            // Example: sqlFormat "SELECT * FROM t WHERE a = {0} AND b = {1}" with two args fills
            // names with "@p0" and "@p1", and sql becomes "SELECT * FROM t WHERE a = @p0 AND b =
            // @p1"; the argument values themselves never appear in the text.
            for (int i = 0; i < args.Length; i++)
                names[i] = "@p" + i;
            // Because the formatted text contains only placeholder names, calls that use the same
            // format with different argument values produce the same sql string and so share one
            // cached column map. A format item numbered at or above args.Length makes
            // string.Format throw a FormatException.
            string sql = string.Format(sqlFormat, names);

            System.Collections.Generic.List<ColumnMap> columnMapList;
            // The lookup runs while m_lock is held. On a miss, the first execution, its DataTable
            // load and the map construction also run under the lock, so two threads cannot both
            // build and Add a map for the same key, and other callers wait until that query
            // finishes.
            lock (m_lock)
            {
                if (!m_mappingTable.TryGetValue(sql, out columnMapList))
                {
                    // If we don't already have a column map for the given lookup key, build one.
                    return BuildColumnMapForSql(access, sql, args);
                }
            }

            // On a cache hit the lock is released before this call, so the reader-based execution
            // runs outside it.
            return ExecuteSql(access, columnMapList, sql, args);
        }

        /// <summary>
        /// Returns an object that is created from the results of executing the
        /// specified <paramref name="sqlFormat"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results
        /// using the given <see cref="SqlDatabaseAccess"/>.
        /// </summary>
        /// <param name="sqlFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public TMappedType ExecuteSqlEx(
            SqlDatabaseAccess access, string sqlFormat, params object[] args)
        {
            System.Collections.Generic.List<TMappedType> results =
                ExecuteSql(access, sqlFormat, args);

            // Same single-result rule as the overload without an access object: any row count
            // other than one returns default(TMappedType).
            if (results.Count == 1)
                return results[0];

            return default(TMappedType);
        }

        /// <summary>
        /// Returns objects that are created from the results of executing the
        /// specified stored procedure <paramref name="storedProc"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results.
        /// </summary>
        /// <param name="storedProc"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<TMappedType> ExecuteStoredProc(
            string storedProc, params object[] args)
        {
            // As with ExecuteSql, a fresh SqlDatabaseAccess lives only for this call.
            using (SqlDatabaseAccess access = m_databaseConnection.CreateDatabaseAccess())
            {
                return ExecuteStoredProc(access, storedProc, args);
            }
        }

        /// <summary>
        /// Returns an object that is created from the results of executing the
        /// specified stored procedure <paramref name="storedProc"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results.
        /// </summary>
        /// <param name="storedProc"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public TMappedType ExecuteStoredProcEx(
            string storedProc, params object[] args)
        {
            System.Collections.Generic.List<TMappedType> results =
                ExecuteStoredProc(storedProc, args);

            // Zero or several rows both come back as default(TMappedType).
            if (results.Count == 1)
                return results[0];

            return default(TMappedType);
        }

        /// <summary>
        /// Returns objects that are created from the results of executing the
        /// specified stored procedure <paramref name="storedProc"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results
        /// using the given <see cref="SqlDatabaseAccess"/>.
        /// </summary>
        /// <param name="storedProc"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<TMappedType> ExecuteStoredProc(
            SqlDatabaseAccess access, string storedProc, params object[] args)
        {
            System.Collections.Generic.List<ColumnMap> columnMapList;
            lock (m_lock)
            {
                // Procedure names are keyed in the same m_mappingTable as formatted SQL text, so a
                // procedure name identical to some SQL text would share that entry.
                if (!m_mappingTable.TryGetValue(storedProc, out columnMapList))
                {
                    // If we don't already have a column map for the given lookup key, build one.
                    return BuildColumnMapForStoredProc(access, storedProc, args);
                }
            }

            // The cached map is used with a streaming reader outside the lock, exactly as in the
            // SQL path.
            return ExecuteStoredProc(access, columnMapList, storedProc, args);
        }

        /// <summary>
        /// Returns an object that is created from the results of executing the
        /// specified stored procedure <paramref name="storedProc"/> with the specified arguments
        /// and invoking a <see cref="SqlDataReader"/> to extract the results
        /// using the given <see cref="SqlDatabaseAccess"/>.
        /// </summary>
        /// <param name="storedProc"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public TMappedType ExecuteStoredProcEx(
            SqlDatabaseAccess access, string storedProc, params object[] args)
        {
            System.Collections.Generic.List<TMappedType> results =
                ExecuteStoredProc(access, storedProc, args);

            // Only a single returned row produces an object here; every other count gives
            // default(TMappedType).
            if (results.Count == 1)
                return results[0];

            return default(TMappedType);
        }

        /// <summary>
        /// Builds the object mapping table for the given <typeparamref name="TMappedType"/>.
        /// </summary>
        private void BuildObjectMap()
        {
            // By convention, a column of a result set corresponds to the public field or
            // property of the type with the same name, compared in lowercase, unless a
            // SqlObjectMapAttribute on the field or property names the column.

            Type objectClass = typeof(TMappedType);

            // Try to get TMappedType's default constructor.
            ConstructorInfo defaultConstructor = objectClass.GetConstructor(new Type[0]);
            // A missing parameterless constructor is reported with the type's name.
            // BuildTypedObjects relies on new TMappedType() for every row.
            if (defaultConstructor == null)
                throw new Exception(string.Format(
                    "Class {0} must have a default constructor defined to work with the object mapping component.",
                    objectClass.Name));

            // Work out what fields are available.
            FieldInfo[] fields = objectClass.GetFields(
                BindingFlags.Public | BindingFlags.Instance);
            // Each public instance field that can be assigned is registered under its lowercase
            // name, or under the lowercase ColumnName of the first SqlObjectMapAttribute found on
            // it.
            foreach (FieldInfo field in fields)
            {
                // Do not track const fields or read-only fields.
                if (field.IsInitOnly || field.IsLiteral)
                    continue;

                string name = field.Name.ToLower();
                object[] attribute = field.GetCustomAttributes(typeof(SqlObjectMapAttribute), false);
                if (attribute.Length > 0)
                {
                    SqlObjectMapAttribute columnAttribute = (SqlObjectMapAttribute)attribute[0];
                    name = columnAttribute.ColumnName.ToLower();
                }

                // Dictionary.Add throws ArgumentException on a duplicate key. Two fields named Id
                // and ID both lower to "id", as does an attribute naming a column another field
                // already claims, and either case makes the constructor fail.
                m_objectFields.Add(name, field);
            }

            // Work out what properties are available.
            PropertyInfo[] properties = objectClass.GetProperties(
                BindingFlags.Public | BindingFlags.Instance);
            // Properties without a setter are skipped, so a get-only property never receives a
            // column even when its name matches.
            foreach (PropertyInfo property in properties)
            {
                // Only track properties that are writeable.
                if (!property.CanWrite)
                    continue;

                string name = property.Name.ToLower();
                object[] attribute = property.GetCustomAttributes(typeof(SqlObjectMapAttribute), false);
                if (attribute.Length > 0)
                {
                    SqlObjectMapAttribute columnAttribute = (SqlObjectMapAttribute)attribute[0];
                    name = columnAttribute.ColumnName.ToLower();
                }

                // Properties live in their own dictionary, so a property may share a lowercase
                // name with a field without throwing here; BuildColumnMap then prefers the field.
                m_objectProperties.Add(name, property);
            }
        }

        /// <summary>
        /// Executes the given SQL query and builds a new object instance for each row,
        /// using the given column map to delegate each column to one of the fields or
        /// properties in the object.
        /// </summary>
        /// <param name="columnMapList"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<TMappedType> ExecuteSql(
            SqlDatabaseAccess access, 
            System.Collections.Generic.List<ColumnMap> columnMapList, 
            string sql,
            params object[] args)
        {
            using (SqlDataReader reader = access.SqlReader(sql, args))
            {
                return BuildTypedObjects(columnMapList, reader);
            }
        }

        /// <summary>
        /// Executes the given stored procedure and builds a new object instance for each row,
        /// using the given column map to delegate each column to one of the fields or
        /// properties in the object.
        /// </summary>
        /// <param name="columnMapList"></param>
        /// <param name="storedProc"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<TMappedType> ExecuteStoredProc(
            SqlDatabaseAccess access, 
            System.Collections.Generic.List<ColumnMap> columnMapList, 
            string storedProc,
            params object[] args)
        {
            using (SqlDataReader reader = access.StoredProcReader(storedProc, args))
            {
                return BuildTypedObjects(columnMapList, reader);
            }
        }

        /// <summary>
        /// Executes the given SQL query and builds a new column map for the results.
        /// </summary>
        /// <param name="sql"></param>
        private System.Collections.Generic.List<TMappedType> BuildColumnMapForSql(
            SqlDatabaseAccess access, string sql, params object[] args)
        {
            DataTable dataTable = access.SqlDataTable(sql, args);
            System.Collections.Generic.List<ColumnMap> columnMapList = BuildColumnMap(sql, dataTable);
            return BuildTypedObjects(columnMapList, dataTable);
        }

        /// <summary>
        /// Executes the given stored procedure and builds a new column map for the results.
        /// </summary>
        /// <param name="storedProc"></param>
        private System.Collections.Generic.List<TMappedType> BuildColumnMapForStoredProc(
            SqlDatabaseAccess access, string storedProc, params object[] args)
        {
            DataTable dataTable = access.StoredProcDataTable(storedProc, args);
            System.Collections.Generic.List<ColumnMap> columnMapList = BuildColumnMap(storedProc, dataTable);
            return BuildTypedObjects(columnMapList, dataTable);
        }

        /// <summary>
        /// Builds a column map for the results from executing the given query and
        /// save it in the mapping table along with the corresponding lookup key.
        /// </summary>
        /// <param name="sqlName"></param>
        /// <param name="dataTable"></param>
        private System.Collections.Generic.List<ColumnMap> BuildColumnMap(
            string sqlName, DataTable dataTable)
        {
            // Columns are matched in ordinal order, and each ColumnMap records the ordinal i. The
            // reader path later reads by that ordinal with GetValue, so every later execution
            // under the same key must return the mapped columns at the same positions.
            int columnCount = dataTable.Columns.Count;
            System.Collections.Generic.List<ColumnMap> columnMapList = new System.Collections.Generic.List<ColumnMap>();

            for (int i = 0; i < columnCount; i++)
            {
                DataColumn dataColumn = dataTable.Columns[i];
                
                Type dataType = dataColumn.DataType;
                // The converter belongs to the column's type, not the member's type, and is only
                // kept when the member's type is not directly assignable from the column type.
                TypeConverter converter = TypeDescriptor.GetConverter(dataType);
                string columnName = dataColumn.ColumnName.ToLower();

                // A field match is tried first. Because of the else, a column whose name matches
                // both a field and a property only ever fills the field.
                if (m_objectFields.ContainsKey(columnName))
                {
                    // Fields and properties are tracked by their lowercase names.
                    FieldInfo field = m_objectFields[columnName];
                    Type fieldType = field.FieldType;

                    // Check that if this is a good match - if we can't do the assignment from one
                    // type to another and we can't convert between the two types, then this is
                    // definitely not a matching column.

                    bool typesMatch = fieldType.IsAssignableFrom(dataType);
                    // Example: a string column into a string field is assignable, so no converter
                    // is kept. An int column into a string property is not assignable, but
                    // TypeConverter.CanConvertTo(string) is true, so the column is mapped with a
                    // converter. A column that passes neither test is left out, and its member
                    // keeps the value set by the constructor.
                    if (typesMatch || converter.CanConvertTo(fieldType))
                    {
                        ColumnMap columnMap = new ColumnMap();
                        columnMap.ColumnNumber = i;
                        columnMap.MapType = ColumnMapType.ToField;
                        // Storing null when the types are assignable lets SetObjectValue skip
                        // conversion and assign the raw value.
                        columnMap.Converter = typesMatch ? null : converter;
                        columnMap.ToType = fieldType;
                        columnMap.Field = field;

                        columnMapList.Add(columnMap);
                    }
                }
                else if (m_objectProperties.ContainsKey(columnName))
                {
                    // Fields and properties are tracked by their lowercase names.
                    PropertyInfo property = m_objectProperties[columnName];
                    Type propertyType = property.PropertyType;

                    // Check that if this is a good match - if we can't do the assignment from one
                    // type to another and we can't convert between the two types, then this is
                    // definitely not a matching column.

                    bool typesMatch = propertyType.IsAssignableFrom(dataType);
                    // Same assignability-or-converter test as for fields, against the property's
                    // declared type.
                    if (typesMatch || converter.CanConvertTo(propertyType))
                    {
                        ColumnMap columnMap = new ColumnMap();
                        columnMap.ColumnNumber = i;
                        columnMap.MapType = ColumnMapType.ToProperty;
                        columnMap.Converter = typesMatch ? null : converter;
                        columnMap.ToType = propertyType;
                        columnMap.Property = property;

                        columnMapList.Add(columnMap);
                    }
                }
            }

            // The caller still holds m_lock here, and this point is only reached after a
            // TryGetValue miss under that same lock, so each key is added once. The list is cached
            // even when empty, so a command whose columns match nothing keeps producing objects
            // with constructor defaults only.
            m_mappingTable.Add(sqlName, columnMapList);

            return columnMapList;
        }

        /// <summary>
        /// Builds a new list of <typeparamref name="TMappedType"/> objects from the given
        /// column map using the given data values from the supplied <see cref="DataTable"/>.
        /// </summary>
        /// <param name="columnMapList"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<TMappedType> BuildTypedObjects(
            System.Collections.Generic.List<ColumnMap> columnMapList,
            DataTable dataTable)
        {
            System.Collections.Generic.List<TMappedType> mappedObjectList = new System.Collections.Generic.List<TMappedType>();
            
            // The first-run path reads rows from the DataTable that was already filled to discover
            // the schema, so the command is not executed a second time. Every row gets a fresh
            // instance, even when the map is empty.
            foreach (DataRow row in dataTable.Rows)
            {
                TMappedType mappedObject = new TMappedType();

                foreach (ColumnMap columnMap in columnMapList)
                {
                    // The DataRow indexer takes the column ordinal saved in the map.
                    object value = row[columnMap.ColumnNumber];

                    // Set the value on the new instance of TMappedType.
                    SetObjectValue(mappedObject, columnMap, value);
                }

                mappedObjectList.Add(mappedObject);
            }

            return mappedObjectList;
        }

        /// <summary>
        /// Builds a new list of <typeparamref name="TMappedType"/> objects from the given
        /// column map using the rows available on the supplied <see cref="SqlDataReader"/>.
        /// </summary>
        /// <param name="columnMapList"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<TMappedType> BuildTypedObjects(
            System.Collections.Generic.List<ColumnMap> columnMapList,
            SqlDataReader reader)
        {
            System.Collections.Generic.List<TMappedType> mappedObjectList = new System.Collections.Generic.List<TMappedType>();

            // Only the first result set is read. The reader is disposed by the calling method's
            // using block after this returns.
            while (reader.Read())
            {
                TMappedType mappedObject = new TMappedType();

                foreach (ColumnMap columnMap in columnMapList)
                {
                    object value = reader.GetValue(columnMap.ColumnNumber);

                    // Set the value on the new instance of TMappedType.
                    SetObjectValue(mappedObject, columnMap, value);
                }

                mappedObjectList.Add(mappedObject);
            }

            return mappedObjectList;
        }

        /// <summary>
        /// Sets the value from the given column map onto the specified 
        /// <typeparamref name="TMappedType"/> object.
        /// </summary>
        /// <param name="mappedObject"></param>
        /// <param name="columnMap"></param>
        /// <param name="value"></param>
        private void SetObjectValue(TMappedType mappedObject, ColumnMap columnMap, object value)
        {
            // A DBNull value is neither converted nor assigned, so the member keeps whatever the
            // parameterless constructor left there, such as 0 for an int or null for a string.
            if (value is DBNull) // DB null is listed as an IConvertible, so check it first.
                return;

            // The converter turns the column value into ToType. For an int column mapped to a
            // string property, 42 becomes "42" before SetValue.
            if (columnMap.Converter != null)
                value = columnMap.Converter.ConvertTo(value, columnMap.ToType);

            // MapType says which of Field or Property BuildColumnMap filled in; the other one
            // stays null.
            if (columnMap.MapType == ColumnMapType.ToField)
                columnMap.Field.SetValue(mappedObject, value);
            else if (columnMap.MapType == ColumnMapType.ToProperty)
                columnMap.Property.SetValue(mappedObject, value, null);
        }

        #region Helper Class ColumnMap

        /// <summary>
        /// Tells SetObjectValue whether a ColumnMap targets its Field or its Property member.
        /// </summary>
        private enum ColumnMapType
        {
            ToField,
            ToProperty,
        }

        /// <summary>
        /// One entry per matched column: the ordinal to read, the target member and its type, and a
        /// converter that is null when the column type assigns directly.
        /// </summary>
        private class ColumnMap
        {
            public int ColumnNumber;
            public ColumnMapType MapType;
            public TypeConverter Converter;
            public Type ToType;

            public FieldInfo Field;
            public PropertyInfo Property;
        }

        #endregion

        #region Private Class Fields

        /// <summary>
        /// Set once in the constructor and used by every call that does not pass its own
        /// SqlDatabaseAccess.
        /// </summary>
        private SqlDatabaseConnection m_databaseConnection;
        /// <summary>
        /// Guards m_mappingTable. The two member dictionaries are filled only in the constructor
        /// and are only read afterwards.
        /// </summary>
        private object m_lock = new object();

        // Map of available fields on the mapped type, keyed by lowercase column name.
        private System.Collections.Generic.Dictionary<string, FieldInfo> m_objectFields =
            new System.Collections.Generic.Dictionary<string, FieldInfo>();

        // Map of available properties on the mapped type, keyed by lowercase column name.
        private System.Collections.Generic.Dictionary<string, PropertyInfo> m_objectProperties =
            new System.Collections.Generic.Dictionary<string, PropertyInfo>();

        // Retrieved SQL queries and stored procedures are maintained in a mapping table so we 
        // don't have to create a new mapping each time we work on the same query.
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ColumnMap>> m_mappingTable =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ColumnMap>>();

        #endregion
    }
}
