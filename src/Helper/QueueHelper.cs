/*
 * Adds a CloudParamEntity to sys_queuetask as a row storing the whole entity as indented JSON,
 * with state 1, the user name and the local time.
 */
using Cloud.Public;
using System;
using System.Data.SqlClient;

namespace Cloud.Public.Helper
{
    public static class QueueHelper
    {
        public static void Insert(CloudParamEntity p)
        {
            string sql = "INSERT INTO sys_queuetask(jsondata,states,cr_name,cr_date)values(@a,@b,@c,@d);";
            using (SqlConnection con = new SqlConnection(CloudHelper.GetConString()))
            {
                // Opened here and closed by the using block after the insert.
                con.Open();
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@a",p.ModelToJson()),
                    new SqlParameter("@b",1),
                    new SqlParameter("@c",p.UserName),
                    new SqlParameter("@d",DateTime.Now),
                };
                // AddParameters maps a null UserName to DBNull, so cr_name is stored as NULL
                // instead of the insert failing.
                con.ExecuteSql(sql, param);
            }
        }
    }
}
