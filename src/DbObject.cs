/*
 * A case-insensitive, string-keyed dictionary used as a loosely typed record, such as one database
 * row or one JSON object. Its indexer returns null for a missing key. The typed getters all go
 * through GetValue<T>, which maps null and DBNull to default(T) and converts other values through
 * ChangeType. Nested values stored as Json.NET JObject or JArray are converted on read by
 * GetObject and GetArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Cloud.Public
{

    /// <summary>
    /// 表示内存中的javascript对象简称dbObject，提供一系列常用方法
    /// </summary>
    [Serializable]
    public class DbObject : Dictionary<string, object>, ISerializable
    {
        /// <summary>
        /// Used by binary deserialization; the base restores the entries and the comparer from
        /// info.
        /// </summary>
        protected DbObject(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        /// <summary>
        /// With OrdinalIgnoreCase, "Name" and "NAME" address the same entry, so adding both with
        /// Add throws.
        /// </summary>
        public DbObject() : base(StringComparer.OrdinalIgnoreCase)
        {

        }

        public DbObject(IDictionary<string, object> dictionary) : base(dictionary, StringComparer.OrdinalIgnoreCase)
        {

        }

        /// <summary>
        /// 构建并初始化一个DbObject对象
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="value">值</param>
        public DbObject(string key, object value) : this()
        {
            Set(key, value);
        }
        /// <summary>
        /// 判断key是否存在，不区分大小写
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ExistsIgnoreCase(string key)
        {

            // Unlike ContainsKey, this also ignores leading and trailing spaces, so " Name "
            // matches a stored "name". It scans every key, so its cost grows with the count.
            foreach (var k in this.Keys)
            {
                if (k.Trim().ToLower() == key.Trim().ToLower())
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 获取或设置数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        new public object this[string key]
        {
            get
            {
                // A missing key yields null instead of the KeyNotFoundException the base indexer
                // throws; the setter adds or replaces the entry.
                if (!this.ContainsKey(key))
                {
                    return null;
                }

                return base[key];
            }

            set
            {
                base[key] = value;
            }
        }
        /// <summary>
        /// 设置键/值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, object value)
        {
            this[key] = value;
        }
        /// <summary>
        /// 获取所有的键
        /// </summary>
        /// <returns></returns>
        public string[] GetNames()
        {
            var i = this.Keys.GetEnumerator();
            List<string> list = new List<string>();
            while (i.MoveNext())
            {
                list.Add(i.Current.ToString());
            }
            return list.ToArray();
        }
        /// <summary>
        /// 获取字符类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetString(string name)
        {
            return GetValue<string>(name);
        }
        /// <summary>
        /// 获取布尔类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool GetBoolean(string name)
        {
            return GetValue<bool>(name);
        }
        /// <summary>
        /// 获取整型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Int16 GetInt16(string name)
        {
            return GetValue<Int16>(name);
        }
        /// <summary>
        /// 获取整型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Int32 GetInt32(string name)
        {
            return GetValue<Int32>(name);
        }
        /// <summary>
        /// 获取整型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public long GetInt64(string name)
        {
            return GetValue<Int64>(name);
        }
        /// <summary>
        /// 获取浮点类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double GetDouble(string name)
        {
            return GetValue<double>(name);
        }
        /// <summary>
        /// 获取浮点类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public decimal GetDecimal(string name)
        {

            return GetValue<decimal>(name);
        }

        /// <summary>
        /// 获取时间类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DateTime GetDateTime(string name)
        {
            // The value goes through GetString, so a stored DateTime is turned into text and
            // parsed back. Empty or missing values give a fixed fallback date instead of throwing.
            var tmp = GetString(name);
            if (string.IsNullOrEmpty(tmp))
                return new DateTime(1900, 1, 1);
            long r = 0;
            // Any text that parses as Int64 is treated as a Unix timestamp; other text goes to
            // Convert.ToDateTime under the current culture.
            if (Int64.TryParse(tmp, out r))
            {
                return UnixTimeToTime(tmp);
            }
            return Convert.ToDateTime(tmp);
        }

        /// <summary>  
        /// Unix时间戳转为C#时间  
        /// </summary>  
        /// <param name="timeStamp">Unix时间戳格式,例:1482115779</param>  
        /// <returns>C#时间</returns>  
        private DateTime UnixTimeToTime(string timeStamp)
        {
            // The epoch start is shifted into the local time zone, so the result is in local time.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); //当地时区
            // Appending zeros turns the timestamp into 100-nanosecond ticks: up to 10 digits count
            // as seconds and get seven zeros, longer values count as milliseconds and get four.
            // E.g. "60" becomes 600000000 ticks, which is 60 seconds after the epoch start.
            long lTime = long.Parse(timeStamp + (timeStamp.Length > 10 ? "0000" : "0000000")); //秒级时间戳补7个0、毫秒级(13位)补4个0,满足ticks的格式  
            TimeSpan toNow = new TimeSpan(lTime); //补齐0后的ticks  
            return dtStart.Add(toNow);
        }


        /// <summary>
        /// 获取任意类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetValue(string name)
        {
            return this[name];
        }
        /// <summary>
        /// 判断值是否为空
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool VarIsNull(string name)
        {
            // Only null counts as empty here; a DBNull.Value from a database row counts as a
            // value, unlike in GetValue<T>.
            var obj = GetValue(name);
            if (obj == null) return true;
            return false;
        }
        /// <summary>
        /// 检测是否
        /// </summary>
        /// <param name="key"></param>
        /// <param name="errmsg"></param>
        public void CheckIsNull(string key, string errmsg)
        {
            // Throws ResultException with the given message when the key is missing or holds null;
            // DBNull passes.
            if (VarIsNull(key))
            {
                throw new Cloud.Public.Entity.ResultException(errmsg);
            }
        }
        /// <summary>
        /// 获取对象类型的结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DbObject GetObject(string name)
        {
            // A stored DbObject is returned as the same instance. A JObject is converted to a new
            // DbObject, so edits to the result do not reach the stored JObject; any other value,
            // or a missing key, gives null.
            if (this[name] is DbObject)
            {
                return (DbObject)this[name];
            }
            var jobject = this[name] as Newtonsoft.Json.Linq.JObject;
            if (jobject == null)
            {
                return null;
            }

            return (DbObject)jobject.ToObject(typeof(DbObject));
        }
        /// <summary>
        /// 判断job值是否为空
        /// </summary>
        /// <param name="name">字段名</param>
        /// <returns></returns>
        public bool IsNullOrEmpty(string name)
        {
            // True for a missing key, null, DBNull or an empty string, because GetString maps the
            // first three to null.
            return string.IsNullOrEmpty(GetString(name));
        }
        /// <summary>
        /// 判断job值是否为空
        /// </summary>
        /// <param name="name">字段名</param>
        /// <returns></returns>
        public bool IsEmpty()
        {
            return this.Count == 0;
        }


        /// <summary>
        /// 获取数组结果
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DbArray GetArray(string name)
        {
            if (this[name] is DbArray)
            {
                return (DbArray)this[name];
            }
            // A JArray is copied element by element into a new DbArray, with each element
            // converted to a DbObject.
            var jarray = this[name] as Newtonsoft.Json.Linq.JArray;
            if (jarray == null)
            {
                return null;
            }
            var result = new DbArray();
            foreach (var item in jarray)
            {
                result.Add((DbObject)item.ToObject(typeof(DbObject)));
            }
            return result;
        }
        /// <summary>
        /// 获取指定类型的结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetValue<T>(string name)
        {
            // E.g. GetInt32 on a missing key or a DB NULL returns 0, and GetBoolean returns false,
            // so an absent value and a stored zero look the same.
            if (this[name] == DBNull.Value || this[name] == null)
            {
                return default(T);
            }
            return (T)ChangeType(this[name], typeof(T));
        }

        private object ChangeType(object value, Type type)
        {

            if (value == null && type.IsGenericType) return Activator.CreateInstance(type);
            if (value == null) return null;
            // The checks run in order. The same type returns the value untouched, and an enum
            // accepts a name string or an underlying number. A non-interface generic such as int?
            // converts the value to its first type argument and wraps the result. Strings parse to
            // Guid or Version, and non-IConvertible values fall back to ToString. Everything else
            // uses Convert.ChangeType, so a long 5 becomes an Int32 5, or the string "12" an int
            // 12.
            if (type == value.GetType()) return value;
            if (type.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(type, value as string);
                else
                    return Enum.ToObject(type, value);
            }
            if (!type.IsInterface && type.IsGenericType)
            {
                Type innerType = type.GetGenericArguments()[0];
                object innerValue = ChangeType(value, innerType);
                return Activator.CreateInstance(type, new object[] { innerValue });
            }
            if (value is string && type == typeof(Guid)) return new Guid(value as string);
            if (value is string && type == typeof(Version)) return new Version(value as string);
            if (!(value is IConvertible)) return value.ToString();
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// 创建并返回一个对象实例
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DbObject ParseObject(object obj)
        {
            if (obj is Newtonsoft.Json.Linq.JObject)
            {


                var jobject = obj as Newtonsoft.Json.Linq.JObject;
                if (jobject == null)
                {
                    return null;
                }

                return (DbObject)jobject.ToObject(typeof(DbObject));

            }

            // Any other object takes a round trip through JsonHelper's serialize and deserialize
            // calls to become a DbObject.
            return JsonHelper.DeserializeObject<DbObject>(JsonHelper.SerializeObject(obj));
        }


        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }


    }
}
