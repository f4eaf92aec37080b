/*
 * Wraps Newtonsoft.Json with shared settings that drop null members and write dates as "yyyy-MM-dd
 * HH:mm:ss". ModelTofastJSON, ModelToJson and AsJson produce identical indented output,
 * fastJSONToModel and JsonToModel read the same way, and SerializeObject differs only by writing
 * compact text. The DbObject and DbArray readers turn any parse error into an empty instance. The
 * plain DeserializeObject overloads use Newtonsoft defaults and let errors propagate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Public
{
    public static class JsonHelper
    {
        static JsonSerializerSettings getJsonSerializerSettings()
        {
            // A new settings object is built on every call, so no instance is shared. The date
            // format carries no fraction or offset, so DateTime values lose their milliseconds and
            // time zone when written.
            return new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };
        }
        /// <summary>
        /// 将实体对象转换为json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ModelTofastJSON<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented, getJsonSerializerSettings());
        }
        /// <summary>
        /// 将json转换为实体对象
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T fastJSONToModel<T>(this string json)
        {
            // A JSON literal null deserializes to null, and the cast then throws when T is a value
            // type.
            return (T)JsonConvert.DeserializeObject(json, typeof(T), getJsonSerializerSettings());
        }
        /// <summary>
        /// 将实体对象转换为json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ModelToJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented, getJsonSerializerSettings());
        }
        /// <summary>  
        /// 将实体对象转换为json  
        /// </summary>  
        public static string AsJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj,
                Formatting.Indented, getJsonSerializerSettings());
        }
        /// <summary>
        /// 将json格式转换为实体对象
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T JsonToModel<T>(this string json)
        {
            return (T)JsonConvert.DeserializeObject(json, typeof(T), getJsonSerializerSettings());
        }
        /// <summary>
        /// 将json转换为DbObject对象
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DbObject JsonToDbObject(this string json)
        {
            try
            {
                // Unlike JsonToModel, this uses Newtonsoft defaults. Null or malformed input
                // yields an empty DbObject, while the literal "null" still returns null because
                // that case does not throw.
                return (DbObject)JsonConvert.DeserializeObject(json, typeof(DbObject));
            }
            catch (Exception)
            {
                return new DbObject();
            }
        }
        /// <summary>
        /// 将json转换为对象实体
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DbArray JsonToDbArray(this string json)
        {
            try
            {
                // Same handling as JsonToDbObject: parse failures give an empty DbArray, and the
                // literal "null" gives null.
                return (DbArray)JsonConvert.DeserializeObject(json, typeof(DbArray));
            }
            catch (Exception)
            {
                return new DbArray();
            }

        }


        /// <summary>
        /// Model转json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeObject(Object obj)
        {
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
            jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;

            // Uses the same options as getJsonSerializerSettings but without Formatting.Indented,
            // so the output is a single line.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, jsonSerializerSettings);
        }

        /// <summary> 
        /// 反序列化JSON到给定的匿名对象. 
        /// </summary> 
        /// <typeparam name="T">匿名对象类型</typeparam> 
        /// <param name="jsonString">JSON字符串</param> 
        /// <returns>匿名对象</returns> 
        public static T DeserializeObject<T>(string jsonString)
        {
            // Uses Newtonsoft defaults, not the shared date format or null handling.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonString);
        }
        public static object DeserializeObject(String jsonString, Type type)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(jsonString, type);
        }
        public static IList<string> JArrayToList<T>(object arr)
        {
            // arr must be a JArray, or the cast throws InvalidCastException. Each element must be
            // a JSON value (string, number, boolean or null); an object or array element makes the
            // string cast throw.
            return ((JArray)arr).Select(x => (string)x).ToList();
        }

    }
}
