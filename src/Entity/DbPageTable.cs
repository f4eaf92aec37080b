namespace Cloud.Public.Entity
{
    /// <summary>
    /// 分页查询的参数和结果
    /// </summary>
    public class DbPageTable
    {
        /// <summary>
        /// 页码,从1开始
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 每页记录数量
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 排序字段
        /// </summary>
        public string PrimaryKey { get; set; }
        /// <summary>
        /// 查询前执行的语句
        /// </summary>
        public string HeaderSql { get; set; }
        /// <summary>
        /// 查询语句
        /// </summary>
        public string Sql { get; set; }
        /// <summary>
        /// 当前页的数据
        /// </summary>
        public DbArray Data { get; set; }
        /// <summary>
        /// 记录总数
        /// </summary>
        public int RecordCount { get; set; }
        /// <summary>
        /// 存放当前页的临时表
        /// </summary>
        public string MainTempTable { get; set; }
        /// <summary>
        /// 内联接语句
        /// </summary>
        public string InnerSql { get; set; }
        /// <summary>
        /// 内联接字段
        /// </summary>
        public string InnerFields { get; set; }
        /// <summary>
        /// Delphi客户端查询
        /// </summary>
        public bool IsDelphiQuery { get; set; }
        /// <summary>
        /// 生成给Delphi客户端的语句
        /// </summary>
        public string DelphiSql { get; set; }
        /// <summary>
        /// 内联接查询
        /// </summary>
        public bool IsInnerQuery { get; set; }
        /// <summary>
        /// 临时表查询
        /// </summary>
        public bool IsTempQuery { get; set; }
        /// <summary>
        /// 查询前的权限语句,没有权限规则时为空
        /// </summary>
        public string GetPowerSql()
        {
            // This always returns an empty string, so every paged query runs with no permission
            // statement in front of it.
            return "";
        }
    }
}
