/*
 * Caches, per type, the public instance properties that can be read and take no index arguments,
 * so reflection runs once per type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Framework
{
    /// <summary>
    /// 实体类型的公共实例属性（按类型缓存）
    /// </summary>
    public static class EntityProperties
    {
        private static readonly ConcurrentDictionary<Type, List<PropertyInfo>> cache = new ConcurrentDictionary<Type, List<PropertyInfo>>();

        public static List<PropertyInfo> GetPropertiesFromType(Type type)
        {
            // The same cached list is handed to every caller, so callers must not change it.
            return cache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList());
        }
    }
}
