namespace Cloud.Public
{
    /// <summary>
    /// DllName, ClassName and MethodName name the target. Success and No_Log default to false until
    /// the caller sets them.
    /// </summary>
    public class CloudAssemblyEntity
    {
        /// <summary>
        /// dll名称
        /// </summary>
        public string DllName { get; set; }
        /// <summary>
        /// 类名
        /// </summary>
        public string ClassName { get; set; }
        /// <summary>
        /// 执行方法名称
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// 执行的结果
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 执行的消息
        /// </summary>
        public string MessageInfo { get; set; }
        /// <summary>
        /// 执行后，不保存日志
        /// </summary>
        public bool No_Log { get; set; }
    }
}
