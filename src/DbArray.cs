/*
 * A list of DbObject rows with helpers that project one key into a typed array or a one-column
 * DataTable, or turn all rows into a DataTable. Values are read through DbObject's
 * case-insensitive lookup and its GetValue<T> conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Cloud.Public
{
    /// <summary>
    /// 表示内存中的数组集合对象简名dbArray，提供一系列常用方法，及对array扩展
    /// </summary>
    [Serializable]
    public class DbArray : List<DbObject>
    {

        public DbArray() : base() { }

        public DbArray(IEnumerable<DbObject> items) : base(items) { }
        /// <summary>
        /// 获取一个数组，包含子元素信息。
        /// </summary>
        /// <param name="key">子元素的值</param>
        public T[] AsArray<T>(string key)
        {
            // Rows that are null or lack the key are skipped, and a DBNull value becomes
            // default(T); e.g. rows {id:1}, {name:x}, {id:"2"} give AsArray<int>("id") = [1, 2].
            var list = new ArrayList();
            foreach (var a in this)
            {
                if (a != null && a.ContainsKey(key))
                {
                    list.Add(a.GetValue<T>(key));
                }
            }
            return (T[])list.ToArray(typeof(T));
        }
        /// <summary>
        /// 判断当前DbArray对象是否为空，既len==0
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            return Count == 0;
        }

        public DataTable AsTableForKey(string key, string aliasname = "")
        {
            DataTable dt = new DataTable();
            if (this.Count == 0)
            {
                return dt;
            }
            string columnName = key;
            if (!string.IsNullOrWhiteSpace(aliasname)) columnName = aliasname;
            // The single column is string-typed and takes aliasname when one is given; rows that
            // lack the key add no row.
            dt.Columns.Add(columnName, typeof(string));
            foreach (var item in this)
            {
                if (item.ContainsKey(key))
                {
                    DataRow dr = dt.NewRow();
                    dr[columnName] = item[key];
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }


        /// <summary>
        /// 获取当前数组对象的datatable表
        /// </summary>
        /// <returns></returns>
        public DataTable AsDataTable()
        {
            DataTable dt = new DataTable();
            if (this.Count == 0)
            {
                return dt;
            }
            var first = this[0];
            foreach (var key in first.Keys)
            {
                // Column types come from the first row only: a null or DBNull value gives an
                // object column, and double is widened to decimal. Later rows must therefore carry
                // only keys the first row has, or the row indexer throws.
                Type type = first[key] == null || first[key] == DBNull.Value ? typeof(object) : first[key].GetType();
                if (type == typeof(double))
                {
                    type = typeof(decimal);
                }
                dt.Columns.Add(key, type);
            }

            foreach (var obj in this)
            {
                var dr = dt.NewRow();
                foreach (var key in obj.Keys)
                {
                    dr[key] = obj[key] ?? DBNull.Value;
                }
                dt.Rows.Add(dr);
            }

            return dt;
        }



    }
}
