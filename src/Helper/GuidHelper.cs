using System;

namespace Cloud.Public.Helper
{
    /// <summary>
    /// 生成Guid的工具类
    /// </summary>
    public static class GuidHelper
    {
        /// <summary>
        /// 返回Guid唯一标示
        /// </summary>
        /// <returns></returns>
        public static string ID()
        {
            // Default format, for example 36 lowercase hex characters with hyphens.
            return System.Guid.NewGuid().ToString();
        }
    }
}
