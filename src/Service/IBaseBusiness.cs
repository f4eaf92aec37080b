/*
 * Lets an invoker hand a business object its request parameters and database connection.
 */
using System.Data.SqlClient;

namespace Cloud.Public
{
    /// <summary>
    /// 业务类接口,由调用方的业务dll实现
    /// </summary>
    public interface IBaseBusiness
    {
        CloudParamEntity Params { get; set; }
        SqlConnection SqlConnection { get; set; }
    }
}
