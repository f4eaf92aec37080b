/*
 * Holds what an API call returns: a success flag, message text, a Data code, a Value payload
 * string, a typed field list, a record count, a Tag number and a Compression flag. With the OptOut
 * attribute, Json.NET serializes every public property unless it is marked otherwise.
 */
using Cloud.Public.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Cloud.Public
{
    /// <summary>
    /// 接口响应值,压缩存储
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudDataEntity
    {
        /// <summary>
        /// 状态Success/Failure
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 返回编码信息
        /// </summary>
        public string MessageInfo { get; set; }
        /// <summary>
        /// 客户端回调编码
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 数据字段
        /// </summary>
        public List<CloudFieldEntity> Fields { get; set; }
        /// <summary>
        /// 记录数量
        /// </summary>
        public int RecordCount { get; set; }
        /// <summary>
        /// 自定义数据
        /// </summary>
        public int Tag { get; set; }
        public bool Compression { get; set; }
        /// <summary>
        /// Defaults describe an empty successful response: Success is true, the strings are empty
        /// rather than null, and Fields is an empty list, so a fresh instance serializes without
        /// nulls.
        /// </summary>
        public CloudDataEntity()
        {
            Tag = 0;
            Success = true;
            Data = "";
            MessageInfo = "";
            Value = "";
            RecordCount = 0;
            Fields = new List<CloudFieldEntity>();
            Compression = false;
        }
    }
}
