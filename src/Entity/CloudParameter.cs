/*
 * Holds one named request value as a string, with a declared CloudDataType and a free Tag string;
 * the As* properties and To* methods convert Value on each read. Conversions use TryParse and
 * return the type's default (0, false, DateTime.MinValue) when Value is null, empty or
 * unparseable. Because every As* property is JsonIgnore'd, only Key, Value, DataType and Tag are
 * serialized.
 */
using Newtonsoft.Json;
using System;

namespace Cloud.Public
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudParameter
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 字段内容
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        public CloudDataType DataType { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Leaves Key, Value and Tag null. The CloudParamEntity indexer builds its blank parameters
        /// through this constructor with an initializer.
        /// </summary>
        public CloudParameter() { }
        public CloudParameter(string key, string value, CloudDataType dbtype, string Tag = "")
        {
            Key = key;
            Value = value;
            DataType = dbtype;
            this.Tag = Tag;
        }
        /// <summary>
        /// 转换为Int32
        /// </summary>
        public int ToInt32()
        {
            int result = 0;
            // TryParse sets result to 0 on failure, so "12a", "" and null all give 0.
            int.TryParse(Value, out result);
            return result;
        }
        [JsonIgnore]
        public string AsString
        {
            get { return Value; }
        }
        [JsonIgnore]
        public int AsInt32
        {
            get { return ToInt32(); }
        }
        [JsonIgnore]
        public DbObject AsDbObject
        {
            get
            {
                // Blank or whitespace text gives an empty DbObject without calling the JSON
                // parser; AsDbArray does the same with an empty DbArray.
                if (string.IsNullOrWhiteSpace(Value))
                {
                    return new DbObject();
                }
                return JsonHelper.JsonToDbObject(Value);
            }
        }
        [JsonIgnore]
        public DbArray AsDbArray
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Value))
                {
                    return new DbArray();
                }
                return JsonHelper.JsonToDbArray(Value);
            }
        }
        [JsonIgnore]
        public bool AsBoolean
        {
            get { return ToBool(); }
        }

        [JsonIgnore]
        public DateTime AsDateTime
        {
            get { return ToDateTime(); }
        }
        /// <summary>
        /// AsLong and AsInt64 both read through this method, and non-numeric text gives 0.
        /// </summary>
        public long ToIn64()
        {
            long result = 0;
            long.TryParse(Value, out result);
            return result;
        }
        [JsonIgnore]
        public long AsLong
        {
            get { return ToIn64(); }
        }

        [JsonIgnore]
        public long AsInt64
        {
            get { return ToIn64(); }
        }
        /// <summary>
        /// 转换为DateTime
        /// </summary>
        public DateTime ToDateTime()
        {
            DateTime date;
            // On failure, TryParse leaves date at DateTime.MinValue, and parsing follows the
            // current culture.
            DateTime.TryParse(Value, out date);
            return date;
        }

        /// <summary>
        /// 转换为Boolean
        /// </summary>
        public bool ToBool()
        {
            // "1" counts as true. Otherwise only "true" or "false" in any letter case parse, so
            // "0", "yes" and "" give false.
            if (Value == "1")
            {
                return true;
            }
            bool result = false;
            bool.TryParse(Value, out result);
            return result;
        }

        public decimal ToDecimal()
        {
            decimal result = 0;
            decimal.TryParse(Value, out result);
            return result;
        }
        [JsonIgnore]
        public decimal AsDecimal
        {
            get { return ToDecimal(); }
        }
        public float ToFloat()
        {
            float result = 0;
            float.TryParse(Value, out result);
            return result;
        }
        [JsonIgnore]
        public float AsFloat
        {
            get { return ToFloat(); }
        }
    }
}
