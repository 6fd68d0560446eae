/*
 * Typed wrappers around System.Enum for parsing names and listing the values of enum type T.
 */
using System;
using System.Collections.Generic;

namespace Solution.ServiceCore.ExtensionMethods
{
    public static class Enum<T>
    {
        /// <summary>
        /// System.Enum.Parse is case-sensitive and throws for a name that is not defined in T.
        /// </summary>
        public static T Parse(string value)
        {
            return (T)System.Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Copies the values into a list in the order returned by System.Enum.GetValues.
        /// </summary>
        public static IEnumerable<T> GetValues()
        {
            IList<T> values = new List<T>();
            foreach (var item in System.Enum.GetValues(typeof(T)))
            {
                values.Add((T)item);
            }
            return values;
        }
    }
}
