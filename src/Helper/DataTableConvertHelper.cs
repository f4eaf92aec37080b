/*
 * Maps each DataRow of a DataTable to a new T by matching column names to T's public property
 * names, converting values for a few common property types. Properties without a matching column
 * or a setter, or whose cell is DBNull, keep the values T's constructor gave them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

namespace Cloud.Public
{
    public static class DataTableConvertHelper
    {
        public static List<T> ToList<T>(this DataTable dt) where T : class,new()
        {
            // Property metadata is read once and reused for every row.
            PropertyInfo[] propertyInfo = typeof(T).GetProperties();
            List<T> list = new List<T>();
            string tempName = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                T t = new T();
                foreach (PropertyInfo pi in propertyInfo)
                {
                    tempName = pi.Name;
                    if (dt.Columns.Contains(tempName))
                    {
                        if (pi.CanWrite)
                        {
                            object value = row[tempName];
                            if (value != DBNull.Value)
                            {
                                // The int, DateTime, float and double branches convert through the
                                // value's string form. For example, a decimal 12 becomes "12" and
                                // parses, but "12.5" makes int.Parse throw and aborts the whole
                                // conversion; DateTime and floating-point parsing follow the
                                // current culture.
                                if (pi.PropertyType == typeof(string))
                                {
                                    pi.SetValue(t, value.ToString(), null);
                                }
                                else if (pi.PropertyType == typeof(int) ||
                                    pi.PropertyType == typeof(int?))
                                {
                                    pi.SetValue(t, int.Parse(value.ToString()), null);
                                }
                                else if (pi.PropertyType == typeof(DateTime?) ||
                                    pi.PropertyType == typeof(DateTime))
                                {
                                    pi.SetValue(t, DateTime.Parse(value.ToString()), null);
                                }
                                else if (pi.PropertyType == typeof(float))
                                {
                                    pi.SetValue(t, float.Parse(value.ToString()), null);
                                }
                                else if (pi.PropertyType == typeof(double))
                                {
                                    pi.SetValue(t, double.Parse(value.ToString()), null);
                                }
                                else
                                {
                                    // Other types, such as long, decimal, bool or float?, are
                                    // assigned unchanged, so the column's type must already fit
                                    // the property or SetValue throws.
                                    pi.SetValue(t, value,  null);
                                }
                            }
                        }
                    }
                }
                list.Add(t);
            }
            return list;
        }
    }
}
