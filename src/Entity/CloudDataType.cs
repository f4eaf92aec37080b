namespace Cloud.Public
{
    /// <summary>
    /// 参数数据类型
    /// </summary>
    public enum CloudDataType
    {
        /// <summary>
        /// The only member, and the default type for every parameter.
        /// </summary>
        Varchar
    }
}
