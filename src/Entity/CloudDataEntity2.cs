/*
 * Has the same response shape as CloudDataEntity, except that Fields is carried as raw JSON text
 * instead of a typed list and there is no Value property.
 */
using Newtonsoft.Json;


namespace Cloud.Public
{
    public class CloudDataEntity2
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
        public string Fields { get; set; }
        /// <summary>
        /// 记录数量
        /// </summary>
        public int RecordCount { get; set; }
        /// <summary>
        /// 自定义数据
        /// </summary>
        public int Tag { get; set; }
        public bool Compression { get; set; }
        public CloudDataEntity2()
        {
            Tag = 0;
            Success = true;
            Data = "";
            MessageInfo = "";
            // Fields starts as the JSON text of an empty array, so it is valid JSON from the
            // start, while the other strings start empty.
            Fields = "[]";
            RecordCount = 0;
            Compression = false;
        }
    }
}
