/*
 * Generic create, read, update, delete and count for any entity type, building SQL text through
 * reflection and handing it to DBHelper. Table and Columns are computed once per T and shared by
 * every call. Filter objects or dictionaries become a WHERE clause through Where and Condition,
 * which append bound values to a shared args list. A value's position in that list sets its @p
 * number, so each condition and its value must be added together and in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BELDARIO.Exam.DAL
{
    /// <summary>
    /// 通用数据访问：表名为实体类名，列名为属性名。
    /// 过滤对象的属性名带运算符后缀：无后缀为等于，_NE 不等于，_MM 包含，_IsNull 为空(true)/非空(false)，
    /// _GT/_GE/_LT/_LE 比较，_IN 属于集合；值为 null 的属性不参与过滤。
    /// </summary>
    public class EntityDAL<T> where T : class, new()
    {
        private static readonly string Table = "\"" + typeof(T).Name + "\"";
        private static readonly List<PropertyInfo> Columns = DBHelper.ColumnProperties(typeof(T));

        private static string Col(string name)
        {
            var p = Columns.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            // Unknown names fail here, before reaching the database; the returned name uses the
            // property's own casing, quoted.
            if (p == null) throw new ArgumentException(typeof(T).Name + " 没有字段 " + name);
            return "\"" + p.Name + "\"";
        }

        private static List<KeyValuePair<PropertyInfo, object>> Values(T entity)
        {
            // Id and null properties are left out; non-nullable value types are never null, so an
            // int of 0 or false is always written.
            return Columns.Where(p => p.Name != "Id")
                .Select(p => new KeyValuePair<PropertyInfo, object>(p, p.GetValue(entity, null)))
                .Where(x => x.Value != null).ToList();
        }

        /// <summary>插入非空属性，返回新Id</summary>
        public int Create(T entity)
        {
            var vals = Values(entity);
            // With nothing to insert, DEFAULT VALUES still creates a row. Example: Name = "a" and
            // Age = 0 give INSERT ("Name", "Age") VALUES (@p0, @p1) RETURNING "Id".
            var sql = vals.Count == 0
                ? "INSERT INTO " + Table + " DEFAULT VALUES RETURNING \"Id\""
                : "INSERT INTO " + Table + " (" + string.Join(", ", vals.Select(x => "\"" + x.Key.Name + "\"")) + ") VALUES ("
                  + string.Join(", ", vals.Select((x, i) => "@p" + i)) + ") RETURNING \"Id\"";
            var id = Convert.ToInt32(DBHelper.Scalar(sql, vals.Select(x => x.Value).ToArray()));
            var idProp = typeof(T).GetProperty("Id");
            if (idProp != null && idProp.CanWrite) idProp.SetValue(entity, id, null);
            return id;
        }

        /// <summary>插入与另一张表的行同一个Id的行（详细信息表）</summary>
        public void Create(T entity, int id)
        {
            // T must have a public Id property. Values skips Id, so Id is bound separately as @p0
            // and the other values shift to @p1 onward.
            typeof(T).GetProperty("Id").SetValue(entity, id, null);
            var vals = Values(entity);
            DBHelper.Execute("INSERT INTO " + Table + " (\"Id\"" + string.Concat(vals.Select(x => ", \"" + x.Key.Name + "\"")) + ") VALUES (@p0"
                + string.Concat(vals.Select((x, i) => ", @p" + (i + 1))) + ")", new object[] { id }.Concat(vals.Select(x => x.Value)).ToArray());
        }

        /// <summary>按Id更新非空属性，返回受影响行数</summary>
        public int Update(T entity)
        {
            var id = typeof(T).GetProperty("Id").GetValue(entity, null);
            var vals = Values(entity);
            // With nothing to set, no UPDATE runs, and the count of rows with that Id (0 or 1) is
            // returned instead. Because null properties are skipped, Update never writes NULL into
            // a column.
            if (vals.Count == 0) return Count(new Dictionary<string, object> { { "Id", id } });
            // Id goes last: with two values the SQL is SET "A" = @p0, "B" = @p1 WHERE "Id" = @p2.
            var args = vals.Select(x => x.Value).Concat(new[] { id }).ToArray();
            return DBHelper.Execute("UPDATE " + Table + " SET " + string.Join(", ", vals.Select((x, i) => "\"" + x.Key.Name + "\" = @p" + i))
                + " WHERE \"Id\" = @p" + vals.Count, args);
        }

        public int Delete(params int[] ids)
        {
            // The int array reaches DBHelper as a single argument and becomes @p0; an empty array
            // deletes nothing.
            return DBHelper.Execute("DELETE FROM " + Table + " WHERE \"Id\" = ANY(@p0)", ids);
        }

        public int Delete(object filter)
        {
            var args = new List<object>();
            // A null or all-null filter produces no WHERE clause, so every row is deleted.
            return DBHelper.Execute("DELETE FROM " + Table + Where(filter, null, args), args.ToArray());
        }

        public T Retrieve(int id)
        {
            return DBHelper.Query<T>("SELECT * FROM " + Table + " WHERE \"Id\" = @p0", id).FirstOrDefault();
        }

        public List<T> Retrieve(object filter, object fuzzy = null, string orderBy = "\"Id\"")
        {
            int count;
            return Retrieve(filter, fuzzy, 0, 1, out count, orderBy);
        }

        /// <summary>分页查询：limit 为 0 时取全部，page 从 1 开始；count 为满足条件的总行数</summary>
        public List<T> Retrieve(object filter, object fuzzy, int limit, int page, out int count, string orderBy = "\"Id\"")
        {
            var args = new List<object>();
            var where = Where(filter, fuzzy, args);
            count = Convert.ToInt32(DBHelper.Scalar("SELECT COUNT(*) FROM " + Table + where, args.ToArray()));
            // orderBy is inserted into the SQL as given, so it must be valid SQL with quoted
            // column names.
            var sql = "SELECT * FROM " + Table + where + " ORDER BY " + orderBy;
            // Pages below 1 count as 1. Example: limit 20 and page 3 give OFFSET 40, which is rows
            // 41 to 60.
            if (limit > 0) sql += " LIMIT " + limit + " OFFSET " + (Math.Max(page, 1) - 1) * limit;
            return DBHelper.Query<T>(sql, args.ToArray());
        }

        public int Count(object filter)
        {
            var args = new List<object>();
            return Convert.ToInt32(DBHelper.Scalar("SELECT COUNT(*) FROM " + Table + Where(filter, null, args), args.ToArray()));
        }

        private static IEnumerable<KeyValuePair<string, object>> Pairs(object filter)
        {
            if (filter == null) return Enumerable.Empty<KeyValuePair<string, object>>();
            var dic = filter as IDictionary<string, object>;
            if (dic != null) return dic;
            return Framework.EntityProperties.GetPropertiesFromType(filter.GetType())
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(filter, null)));
        }

        /// <summary>精确条件以 AND 连接，模糊条件（_MM）以 OR 连接后再与之 AND</summary>
        public static string Where(object filter, object fuzzy, List<object> args)
        {
            var exact = Pairs(filter).Where(x => x.Value != null).Select(x => Condition(x.Key, x.Value, args)).ToList();
            // Fuzzy values also drop empty strings, so a blank search box adds no condition.
            var like = Pairs(fuzzy).Where(x => x.Value != null && x.Value.ToString() != "").Select(x => Condition(x.Key, x.Value, args)).ToList();
            // Example: filter {State} with fuzzy {RealName_MM, UserName_MM} gives WHERE "State" =
            // @p0 AND ("RealName"::text LIKE @p1 OR "UserName"::text LIKE @p2).
            if (like.Count > 0) exact.Add("(" + string.Join(" OR ", like) + ")");
            return exact.Count == 0 ? "" : " WHERE " + string.Join(" AND ", exact);
        }

        private static readonly string[][] Operators =
        {
            new[] { "_NE", "<>" }, new[] { "_MM", "LIKE" }, new[] { "_GT", ">" }, new[] { "_GE", ">=" },
            new[] { "_LT", "<" }, new[] { "_LE", "<=" }, new[] { "_IN", "IN" }, new[] { "_IsNull", "NULL" }
        };

        private static string Condition(string name, object value, List<object> args)
        {
            var op = Operators.FirstOrDefault(o => name.EndsWith(o[0], StringComparison.Ordinal));
            var col = Col(op == null ? name : name.Substring(0, name.Length - op[0].Length));
            var p = "@p" + args.Count;
            // A collection value with no suffix is treated as _IN.
            if (op == null && value is IEnumerable && !(value is string)) op = Operators[6];
            switch (op == null ? "=" : op[1])
            {
                case "NULL":
                    // No parameter is bound, so args.Count and the next @p number stay unchanged.
                    return col + (Convert.ToBoolean(value) ? " IS NULL" : " IS NOT NULL");
                case "LIKE":
                    args.Add("%" + value + "%");
                    return col + "::text LIKE " + p;
                case "IN":
                    args.Add(value);
                    return col + " = ANY(" + p + ")";
                case "<>":
                    args.Add(value);
                    // Unlike <>, IS DISTINCT FROM also keeps rows where the column is NULL.
                    return col + " IS DISTINCT FROM " + p;
                default:
                    args.Add(value);
                    return col + " " + (op == null ? "=" : op[1]) + " " + p;
            }
        }
    }
}
