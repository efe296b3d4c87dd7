/*
 * Runs parameterized SQL against PostgreSQL through Npgsql and maps between CLR entity types and
 * table rows. Every call opens its own connection from ConnectionString and disposes it before
 * returning, so ConnectionString must be set first. Values pass through ToDb on the way in and
 * FromDb on the way out. ColumnProperties and SqlType decide which properties count as columns,
 * both for reads and for EnsureTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace BELDARIO.Exam.DAL
{
    /// <summary>
    /// PostgreSQL 连接与执行：实体类即表结构，每个属性一列
    /// </summary>
    public static class DBHelper
    {
        public static string ConnectionString { get; set; }

        public static NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        public static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] args)
        {
            var cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, ToDb(args[i]));
            return cmd;
        }

        /// <summary>执行SQL，参数写作 @p0, @p1 ...</summary>
        public static int Execute(string sql, params object[] args)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args))
                return cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args))
            {
                var v = cmd.ExecuteScalar();
                // DBNull becomes null, so no row or a NULL result returns null, and
                // Convert.ToInt32 on that gives 0.
                return v == DBNull.Value ? null : v;
            }
        }

        public static List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            var props = ColumnProperties(typeof(T));
            var list = new List<T>();
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns are matched to properties by name ignoring case; columns with no
                        // property are skipped, and NULLs leave the property at its default.
                        var p = props.FirstOrDefault(x => string.Equals(x.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (p != null && !reader.IsDBNull(i)) p.SetValue(item, FromDb(reader.GetValue(i), p.PropertyType));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        public static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            // Enums are stored as their integer code, which matches the integer column type that
            // SqlType gives them.
            if (value is Enum) return Convert.ToInt32(value);
            if (value is IEnumerable && !(value is string) && !(value is byte[]))
            {
                var items = ((IEnumerable)value).Cast<object>().ToArray();
                var type = value.GetType();
                // The element type comes from the array or the first generic argument, else
                // object; Nullable wrappers are removed, so a List<int?> targets an int array.
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                elementType = Nullable.GetUnderlyingType(elementType) ?? elementType;
                // Example: a List<Enum_ExamState> becomes an int[] of codes, which the ANY tests
                // in EntityDAL compare against integer columns.
                if (elementType.IsEnum) return items.Select(Convert.ToInt32).ToArray();
                var array = Array.CreateInstance(elementType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            return value;
        }

        public static object FromDb(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(value));
            if (t.IsInstanceOfType(value)) return value;
            // integer[] columns come back as int[] and are wrapped for List<int> properties. Other
            // mismatches go through Convert.ChangeType, for example an integer column into a long
            // property.
            if (t == typeof(List<int>)) return new List<int>((int[])value);
            return Convert.ChangeType(value, t);
        }

        /// <summary>可存为一列的属性：值类型、字符串、字节数组</summary>
        public static List<PropertyInfo> ColumnProperties(Type type)
        {
            // Only writable properties with a known SQL type count; all others are ignored alike
            // by reads, writes and table creation.
            return Framework.EntityProperties.GetPropertiesFromType(type)
                .Where(p => p.CanWrite && SqlType(p.PropertyType) != null).ToList();
        }

        public static string SqlType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum || t == typeof(int) || t == typeof(short) || t == typeof(byte)) return "integer";
            if (t == typeof(long)) return "bigint";
            if (t == typeof(string)) return "text";
            if (t == typeof(bool)) return "boolean";
            if (t == typeof(DateTime)) return "timestamp";
            if (t == typeof(double) || t == typeof(float)) return "double precision";
            if (t == typeof(decimal)) return "numeric";
            if (t == typeof(Guid)) return "uuid";
            if (t == typeof(byte[])) return "bytea";
            if (t == typeof(List<int>) || t == typeof(int[])) return "integer[]";
            return null;
        }

        /// <summary>按实体类建表，补上缺少的列；Id 为自增主键</summary>
        public static void EnsureTable(Type entity)
        {
            var cols = ColumnProperties(entity);
            var sql = "CREATE TABLE IF NOT EXISTS \"" + entity.Name + "\" (" + string.Join(", ", cols.Select(p =>
                "\"" + p.Name + "\" " + (p.Name == "Id" ? "serial PRIMARY KEY" : SqlType(p.PropertyType)))) + ");";
            // Columns are only ever added: none are dropped or retyped here, even if a property's
            // type changes.
            foreach (var p in cols.Where(p => p.Name != "Id"))
                sql += "ALTER TABLE \"" + entity.Name + "\" ADD COLUMN IF NOT EXISTS \"" + p.Name + "\" " + SqlType(p.PropertyType) + ";";
            Execute(sql);
        }
    }
}
