/*
 * Extension methods on SqlConnection and SqlCommand for running SQL, plus builders for connection
 * strings and timeouts read from configuration. Each connection helper opens the connection on
 * demand through CheckConnection and leaves it open; closing and disposing are up to whoever
 * created it. Parameter arrays pass through AddParameters, which empties the command's list and
 * maps null values to DBNull. Both timeouts come from ConfigHelper and fall back to 9999 seconds
 * when the setting is missing, zero or not a number.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Cloud.Public
{
    /// <summary>
    /// 数据访问抽象基础类
    /// </summary>
    public static class SqlHelper
    {
        public static int GetConnectionTimeout()
        {
            // int.TryParse leaves 0 on failure, so empty, unparsable and explicit "0" settings all
            // become 9999, while negative numbers are returned unchanged.
            int outresult = 0;
            int.TryParse(ConfigHelper.GetValue("ConnectionTimeout"), out outresult);
            if (outresult == 0)
            {
                outresult = 9999;
            }
            return outresult;
        }
        public static string CreateMasterConnectionString(CloudParamEntity p)
        {
            string connectionString = CloudHelper.GetConString();
            SqlConnectionStringBuilder conString = new SqlConnectionStringBuilder(connectionString);
            conString.ConnectTimeout = GetConnectionTimeout();
            // The session is tagged as [CLOUD][ApiCode][UserId][database], where database comes
            // from the base string. For example, ApiCode "A1", UserId "u1" and catalog "Main" give
            // "[CLOUD][A1][u1][Main]".
            conString.ApplicationName = string.Format("[{0}][{1}][{2}][{3}]", "CLOUD", p.ApiCode, p.UserId, conString.InitialCatalog);
            return conString.ToString();
        }
        public static string CreateStoreConnectionString(CloudParamEntity p)
        {
            string connectionString = CloudHelper.GetConString();
            SqlConnectionStringBuilder conString = new SqlConnectionStringBuilder(connectionString);
            conString.ConnectTimeout = GetConnectionTimeout();
            // Builds the same string from the same CloudHelper.GetConString base as
            // CreateMasterConnectionString.
            conString.ApplicationName = string.Format("[{0}][{1}][{2}][{3}]", "CLOUD", p.ApiCode, p.UserId, conString.InitialCatalog);
            return conString.ToString();
        }

        /// <summary>
        /// 转换成Null值判断
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object SqlNull(object obj)
        {
            // SqlClient treats a parameter whose Value is null as not supplied, so null is mapped
            // to DBNull.Value, which sends SQL NULL.
            if (obj == null || obj == DBNull.Value)
            {
                return DBNull.Value;
            }
            return obj;
        }

        /// <summary>
        /// 获取超时时间
        /// </summary>
        public static int GetCommandTimeout()
        {
            int outresult = 0;
            int.TryParse(ConfigHelper.GetValue("CommandTimeout"), out outresult);
            if (outresult == 0)
            {
                outresult = 9999;
            }
            return outresult;
        }
        /// <summary>
        /// 添加命令的参数集合
        /// </summary>
        /// <returns></returns>
        public static void AddParameters(this SqlCommand cmd, SqlParameter[] parameters)
        {
            // The list is cleared first, so reusing a command replaces its parameters instead of
            // appending. The caller's SqlParameter objects are added and changed in place.
            // SqlClient refuses a parameter that already belongs to another command's collection,
            // so pass a fresh array on each call; a null array throws.
            cmd.Parameters.Clear();
            foreach (SqlParameter p in parameters)
            {
                p.Value = SqlNull(p.Value);
                cmd.Parameters.Add(p);
            }
        }
        #region ExecuteSql
        public static int ExecuteSql(this SqlConnection con, string sql, SqlParameter[] parameters)
        {
            int insrow = 0;
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                // Opens the connection only if it is not already open, and leaves it open after
                // the command runs.
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                cmd.AddParameters(parameters);
                // Returns the affected row count, or -1 when the batch runs with SET NOCOUNT ON.
                insrow = cmd.ExecuteNonQuery();
            }
            return insrow;
        }

        public static void CheckConnection(SqlConnection con)
        {
            if (con.State != System.Data.ConnectionState.Open)
            {
                con.Open();
            }
        }
        public static int ExecuteSql(this SqlConnection con, string sql)
        {
            int insrow = 0;
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                insrow = cmd.ExecuteNonQuery();
            }
            return insrow;
        }
        public static int ExceuteSqlTrans(this SqlConnection con, string sql)
        {

            int insrow = 0;
            CheckConnection(con);
            // The transaction covers only this one command: it commits after ExecuteNonQuery
            // succeeds, and on any error it rolls back and rethrows. BeginTransaction throws if
            // the connection already has a pending transaction.
            SqlTransaction st = con.BeginTransaction();
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Transaction = st;
                    cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                    insrow = cmd.ExecuteNonQuery();
                    st.Commit();
                }
            }
            catch (Exception)
            {
                st.Rollback();
                throw;
            }
            return insrow;
        }

        public static int ExceuteSqlTrans(this SqlConnection con, string sql, SqlParameter[] parameters)
        {

            int insrow = 0;
            CheckConnection(con);
            // Same commit and rollback rules as the overload without parameters; parameters are
            // attached inside the transaction.
            SqlTransaction st = con.BeginTransaction();
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Transaction = st;
                    cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                    cmd.AddParameters(parameters);
                    insrow = cmd.ExecuteNonQuery();
                    st.Commit();
                }
            }
            catch (Exception)
            {
                st.Rollback();
                throw;
            }
            return insrow;
        }

        #endregion

        #region 返回一个数据表
        public static DataTable QueryTable(this SqlConnection con, string sql)
        {
            DataTable dt = new DataTable();
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                using (SqlDataReader sdr = cmd.ExecuteReader())
                {
                    // DataTable.Load reads only the first result set. Use QueryDataSet for batches
                    // that return several.
                    dt.Load(sdr);
                    sdr.Close();
                }
            }
            return dt;
        }
        public static DataTable QueryTable(this SqlConnection con, string sql, SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                cmd.AddParameters(parameters);
                using (SqlDataReader sdr = cmd.ExecuteReader())
                {
                    dt.Load(sdr);
                    sdr.Close();
                }
            }
            return dt;
        }
        public static DataTable ToDataTable(this SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            // Does not open the connection, so cmd.Connection must already be open and parameters
            // already attached. Any CommandTimeout set earlier on cmd is overwritten.
            cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
            using (SqlDataReader sdr = cmd.ExecuteReader())
            {
                dt.Load(sdr);
                sdr.Close();
            }
            return dt;
        }
        #endregion

        #region 返回一个数据集
        public static DataSet QueryDataSet(this SqlConnection con, string sql)
        {
            DataSet ds = new DataSet();
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                // Fill adds one table per result set, named Table, Table1 and so on. Fill would
                // open and close a closed connection itself, but CheckConnection has already
                // opened it, so it stays open afterwards.
                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = cmd;
                sda.Fill(ds);
            }
            return ds;
        }
        public static DataSet QueryDataSet(this SqlConnection con, string sql, SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                CheckConnection(con);
                cmd.CommandTimeout = SqlHelper.GetCommandTimeout();
                cmd.AddParameters(parameters);
                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = cmd;
                sda.Fill(ds);
            }
            return ds;
        }
        #endregion
    }
}
