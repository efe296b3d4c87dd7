/*
 * Converts arrays or lists element by element into a new List<OUT>. The conversion uses either a
 * function the caller supplies or, without one, a fixed switch on the target type name. The list
 * overloads copy to an array and hand off to the array versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Web.Utility
{
    public static class List
    {
        public static List<OUT> ToList<IN, OUT>(IN[] array) where OUT : class
        {
            List<OUT> result = new List<OUT>();
            // The target type is matched by its full type name; a name with no case throws
            // TypeAccessException, with that name in the message.
            switch (typeof(OUT).ToString())
            {
                case "System.String":
                    foreach (var item in array)
                    {
                        result.Add(item.ToString() as OUT);
                    }
                    break;
                case "System.Int":
                    foreach (var item in array)
                    {
                        result.Add(Convert.ToInt32(item) as OUT);
                    }
                    break;
                default:
                    throw new TypeAccessException("未能处理类型＂" + typeof(OUT).ToString() + "＂的转换");
            }
            return result;
        }
        public static List<OUT> ToList<IN, OUT>(this IN[] array, Func<IN, OUT> action)
        {
            List<OUT> result = new List<OUT>();
            foreach (var item in array)
            {
                result.Add(action(item));
            }
            return result;
        }
        public static List<OUT> ToList<IN, OUT>(List<IN> list) where OUT : class
        {
            return ToList<IN, OUT>(list.ToArray());
        }


        public static List<OUT> ToList<IN, OUT>(List<IN> list, Func<IN, OUT> action)
        {
            return ToList<IN, OUT>(list.ToArray(), action);
        }

    }
}
