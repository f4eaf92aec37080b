/*
 * Business error carrying a message and an optional numeric code. The message-only constructor
 * leaves Code at 0, so an uncoded failure reads as 0.
 */
using System;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// 接口执行的业务异常
    /// </summary>
    public class ResultException : Exception
    {
        /// <summary>
        /// 错误编码
        /// </summary>
        public int Code { get; private set; }
        public ResultException(string message) : base(message)
        {
        }
        public ResultException(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
