/*
 * Base class for MySQL data access over one connection that a subclass assigns. It builds
 * parameterized INSERT, UPDATE, DELETE and existence statements from dictionaries or object
 * properties, and runs raw SQL that returns a DataTable, DbArray or DbObject rows. Each command
 * calls Open, so the connection opens lazily, and most commands attach the transaction set by
 * BeginTransaction until Commit or Rollback clears it. Parameters registered with AddParameter are
 * shared and are added to each command built through AddDbParameter, that is QueryTable, Query and
 * Execute. Dispose and Close roll back any open transaction and close the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data;
using System.Text;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections;
using System.Linq;
using Cloud.Public.Entity;
using MySql.Data.MySqlClient;

namespace Cloud.Public
{
    public abstract class DbFactoryMySql : IDisposable
    {
        /// <summary>
        /// Left null by the parameterless constructor, so a subclass such as DbBaseMySql must
        /// assign it before any call; Open skips a null connection, and CreateCommand on it throws
        /// NullReferenceException.
        /// </summary>
        protected MySqlConnection con;
        /// <summary>
        /// Current transaction, null outside a BeginTransaction/Commit-or-Rollback span; it is
        /// assigned to commands so that their statements join it.
        /// </summary>
        private MySqlTransaction tran = null;

        /// <summary>
        /// Clears the command, adds the shared parameters first, then maps each argument in turn. A
        /// null is skipped, a DbParameter is added as is, an IDictionary adds one parameter per
        /// entry named by its key, an anonymous object adds one per property, and any other value
        /// becomes a positional parameter named p plus its index.
        /// </summary>
        void AddDbParameter(DbCommand cmd, object[] args)
        {
            // 取消流程的共全局参数
            cmd.Parameters.Clear();
            foreach (var item in parameters)
            {
                cmd.Parameters.Add(item);
            }
            // With no arguments, only the shared parameters stay on the command.
            if (args == null || args.Length == 0) return;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    continue;
                }

                if (args[i] is System.Data.Common.DbParameter)
                {
                    cmd.Parameters.Add(args[i]);
                    continue;
                }

                if (args[i] is System.Collections.IDictionary)
                {
                    var k = (System.Collections.IDictionary)args[i];
                    var de = k.GetEnumerator();
                    while (de.MoveNext())
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = Convert.ToString(de.Key);
                        p.Value = de.Value == null ? DBNull.Value : de.Value;
                        cmd.Parameters.Add(p);
                    }
                    continue;

                }

                //自定义参数直接使用此参数
                if (args[i].GetType().Name.StartsWith("<>f__AnonymousType"))
                {
                    var properties = args[i].GetType().GetProperties();
                    foreach (var p in properties)
                    {
                        var para = cmd.CreateParameter();
                        para.ParameterName = p.Name;

                        para.Value = p.GetValue(args[i], null) ?? DBNull.Value;
                        cmd.Parameters.Add(para);
                    }
                    continue;
                }
                var para2 = cmd.CreateParameter();
                // The index also counts skipped nulls, so args ("a", null, 3) yield @p0 and @p2
                // with no @p1.
                para2.ParameterName = "p" + i;
                para2.Value = args[i] ?? DBNull.Value;
                cmd.Parameters.Add(para2);
            }
        }


        /// <summary>
        /// Shared parameters from AddParameter; they stay in effect across commands until
        /// ClearParameters replaces the list.
        /// </summary>
        private List<MySqlParameter> parameters = new List<MySqlParameter>();

        public DbFactoryMySql(MySqlConnection _con)
        {
            con = _con;
        }

        public DbFactoryMySql()
        {

        }
        /// <summary>
        /// Turns a dictionary into string-keyed entries through each key's ToString, and any other
        /// object into its public property names and values. Two dictionary keys with the same text
        /// make Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, object> ConvertToDictionary(object obj)
        {
            if (obj is IDictionary)
            {
                var iter = ((IDictionary)obj).GetEnumerator();
                Dictionary<string, object> dic = new Dictionary<string, object>();
                while (iter.MoveNext())
                {

                    dic.Add(iter.Key.ToString(), iter.Value);
                }
                return dic;
            }
            else
            {
                return obj.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(obj, null));
            }
        }
        /// <summary>
        /// 当前连接的数据源服务名
        /// </summary>
        public string ServerName
        {
            get
            {
                return con.DataSource;
            }
        }
        /// <summary>
        /// 当前连接的数据库名
        /// </summary>
        public string Database
        {
            get
            {
                return con.Database;
            }
        }

        /// <summary>
        /// 获取默认连接构建器
        /// </summary>
        /// <returns></returns>
        public MySqlConnectionStringBuilder GetDefaultBuilder()
        {
            // Only pool and security options are set, so the caller must still supply the server,
            // database and credentials.
            return new MySqlConnectionStringBuilder()
            {
                PersistSecurityInfo = true,
                MaximumPoolSize = 9999,
                MinimumPoolSize = 0
            };
        }



        /// <summary>
        /// 插入一行
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="obj">插入的数据</param>
        /// <returns></returns>
        public int Insert(string tableName, object obj)
        {
            string sp = "@";
            // The keys serve as both column names and parameter names, so they must be valid MySQL
            // identifiers.
            var values = ConvertToDictionary(obj);
            // E.g. Insert("t", new { Name = "a", Age = 3 }) gives INSERT INTO t(Name,Age) VALUES
            // (@Name,@Age): {3} joins the keys with ",@", and {1} puts @ before the first one.
            string sql = string.Format("INSERT INTO {0}({2}) VALUES ({1}{3})", tableName, sp, string.Join(",", values.Keys), string.Join("," + sp, values.Keys));

            using (var com = con.CreateCommand())
            {
                // CommandTimeout is in seconds, so a statement may run for up to ten minutes.
                com.CommandTimeout = 600;
                Open();
                com.CommandText = sql;
                com.Transaction = tran;
                foreach (var str in values.Keys)
                {
                    var p = com.CreateParameter();
                    p.ParameterName = str;
                    p.Value = values[str] ?? DBNull.Value;
                    com.Parameters.Add(p);
                }
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="values"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Update(string tableName, object values, object where)
        {
            string sp = "@";
            var dicValues = ConvertToDictionary(values);

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("UPDATE {0} ", tableName);

            // Each column becomes col=@col; e.g. values new { Status = 1 } gives SET
            // Status=@Status.
            builder.AppendFormat("SET {0} ", string.Join(", ", dicValues.Keys.ToList().ConvertAll(key => key + "=" + sp + key).ToArray()));

            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                foreach (var str in dicValues.Keys)
                {
                    var p = com.CreateParameter();
                    p.ParameterName = str;
                    p.Value = dicValues[str] ?? DBNull.Value;
                    com.Parameters.Add(p);
                }

                if (where != null)
                {
                    builder.Append("WHERE ");
                    // A string condition is appended verbatim and adds no parameters. A null
                    // condition adds no WHERE clause, so every row of the table is updated.
                    if (where is string)
                    {
                        builder.Append(where.ToString());
                    }
                    else
                    {
                        var dicWhere = ConvertToDictionary(where);
                        // Condition parameters carry an _ prefix so that one column can appear in
                        // both SET and WHERE: Update("t", new { Status = 1 }, new { Status = 0 })
                        // yields UPDATE t SET Status=@Status WHERE Status=@_Status.
                        builder.Append(string.Join(" and ", dicWhere.Keys.ToList().ConvertAll(key => key + "=" + sp + "_" + key).ToArray()));

                        foreach (var str in dicWhere.Keys)
                        {
                            var p = com.CreateParameter();
                            p.ParameterName = "_" + str;
                            p.Value = dicWhere[str] ?? DBNull.Value;
                            com.Parameters.Add(p);
                        }
                    }
                }

                com.CommandText = builder.ToString();
                com.Transaction = tran;
                Open();
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// 删除行
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Delete(string tableName, object where)
        {
            // Null or blank conditions are refused with ResultException, so DELETE is never built
            // without the WHERE keyword.
            if (where == null)
            {
                throw new ResultException("无条件判断，不允许执行此操作！");
            }

            if (where is string && string.IsNullOrWhiteSpace((string)where))
            {
                throw new ResultException("无条件判断，不允许执行此操作！");
            }

            string sp = "@";
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("DELETE FROM {0} ", tableName);

            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                if (where != null)
                {
                    builder.Append("WHERE ");
                    if (where is string)
                    {
                        builder.Append(where.ToString());
                    }
                    else
                    {
                        // Object conditions become col=@_col pairs joined with and, as in Update.
                        var dicWhere = ConvertToDictionary(where);
                        builder.Append(string.Join(" and ", dicWhere.Keys.ToList().ConvertAll(key => key + "=" + sp + "_" + key).ToArray()));

                        foreach (var str in dicWhere.Keys)
                        {
                            var p = com.CreateParameter();
                            p.ParameterName = "_" + str;
                            p.Value = dicWhere[str] ?? DBNull.Value;
                            com.Parameters.Add(p);
                        }
                    }
                }

                com.CommandText = builder.ToString();
                com.Transaction = tran;
                Open();
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// 查询行
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args">参数如果为DbParameter那么就直接添加到sql语句中作为参数执行</param>
        /// <returns></returns>
        public DbObject Single(string sql, params object[] args)
        {
            // Returns null when the query yields no rows, whereas QueryItem returns an empty
            // DbObject.
            var ret = Query(sql, args);
            if (ret == null || ret.Count <= 0)
            {
                return null;
            }
            return ret[0];

        }


        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public bool Exists(string tableName, object where)
        {
            string sp = "@";
            StringBuilder builder = new StringBuilder();
            // Builds SELECT 1 AS VALUE FROM t [WHERE ...] LIMIT 1. ExecuteScalar returns null when
            // no row matches, and that maps to false.
            builder.AppendFormat("SELECT 1 AS VALUE FROM {0} ", tableName);

            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                if (where != null)
                {
                    builder.Append("WHERE ");
                    if (where is string)
                    {
                        builder.Append(where.ToString());
                    }
                    else
                    {
                        var dicWhere = ConvertToDictionary(where);
                        builder.Append(string.Join(" and ", dicWhere.Keys.ToList().ConvertAll(key => key + "=" + sp + "_" + key).ToArray()));

                        foreach (var str in dicWhere.Keys)
                        {
                            var p = com.CreateParameter();
                            p.ParameterName = "_" + str;
                            p.Value = dicWhere[str] ?? DBNull.Value;
                            com.Parameters.Add(p);
                        }
                    }
                }
                builder.Append(" LIMIT 1");

                com.CommandText = builder.ToString();
                com.Transaction = tran;
                Open();
                return com.ExecuteScalar() != null;
            }
        }
        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool ExistsSql(string sql, params object[] args)
        {
            // Loads the whole result into a DataTable only to count its rows, and shares
            // QueryTable's parameter handling.
            return QueryTable(sql, args).Rows.Count > 0;
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataTable QueryTable(string sql, params object[] args)
        {
            DataTable dt = new DataTable();
            // Blank SQL returns an empty table without opening the connection.
            if (String.IsNullOrWhiteSpace(sql)) return dt;
            Open();
            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                com.CommandText = sql;
                com.Transaction = tran;
                AddDbParameter(com, args);
                using (var reader = com.ExecuteReader())
                {

                    // DataTable.Load reads every result row and builds the columns from the
                    // reader's schema.
                    dt.Load(reader);

                }
                return dt;
            }
        }

        /// <summary>
        /// 返回SqlQuery
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DbArray Query(string sql, params object[] args)
        {
            // Blank SQL returns an empty DbArray; otherwise each result row becomes one DbObject
            // keyed by column name.
            if (String.IsNullOrWhiteSpace(sql)) return new DbArray();
            DbArray ret = new DbArray();
            Open();
            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                com.CommandText = sql;
                com.Transaction = tran;
                AddDbParameter(com, args);
                using (var reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var dic = new DbObject();
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            // DbObject keys ignore case, so when two result columns share a name
                            // in any casing, only the first column's value is kept. Values are
                            // stored raw, DBNull included.
                            if (!dic.ContainsKey(reader.GetName(i)))
                            {
                                dic.Add(reader.GetName(i), reader.GetValue(i));
                            }

                        }
                        ret.Add(dic);
                    }

                    com.Parameters.Clear();
                    reader.Close();
                }
                return ret;
            }
        }
        /// <summary>
        /// 返回对象类型
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DbObject QueryItem(string sql, params object[] args)
        {
            // Never returns null: blank SQL and an empty result both give an empty DbObject.
            if (String.IsNullOrWhiteSpace(sql)) return new DbObject();
            var list = Query(sql, args);
            if (list.Count > 0)
            {
                return list[0];
            }
            return new DbObject();
        }


        /// <summary>
        /// 复杂的查询返回内存表
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="group"></param>
        /// <param name="order"></param>
        /// <param name="where">条件支持string表达式类型，可为null,DbObject 对象</param>
        /// <returns></returns>
        public DataTable QueryWhere(string sql, string group, string order, object where)
        {
            DataTable dt = new DataTable();
            if (String.IsNullOrWhiteSpace(sql)) return dt;
            string sp = "@";
            StringBuilder builder = new StringBuilder();
            builder.Append(sql);

            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                // The condition is appended after the given SQL with a leading WHERE, so sql must
                // not already contain one. Group and order text are appended as given after a
                // space, so each must include its own GROUP BY or ORDER BY keyword.
                if (where != null)
                {
                    builder.Append(" WHERE ");
                    if (where is string)
                    {
                        builder.Append(where.ToString());
                    }
                    else
                    {
                        // Object conditions reuse the _-prefixed equality scheme joined with and;
                        // e.g. new { Id = 5, Type = 2 } gives WHERE Id=@_Id and Type=@_Type.
                        var dicWhere = ConvertToDictionary(where);
                        builder.Append(string.Join(" and ", dicWhere.Keys.ToList().ConvertAll(key => key + "=" + sp + "_" + key).ToArray()));

                        foreach (var str in dicWhere.Keys)
                        {
                            var p = com.CreateParameter();
                            p.ParameterName = "_" + str;
                            p.Value = dicWhere[str] ?? DBNull.Value;
                            com.Parameters.Add(p);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(group))
                {
                    builder.Append(" " + group);
                }
                if (!string.IsNullOrEmpty(order))
                {
                    builder.Append(" " + order);
                }

                com.CommandText = builder.ToString();
                Open();
                using (var reader = com.ExecuteReader())
                {
                    dt.Load(reader);
                }
                com.Parameters.Clear();
                return dt;
            }
        }
        /// <summary>
        /// 执行没有返回结果的SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Execute(string sql, params object[] args)
        {
            // Blank SQL returns 0 without touching the connection; otherwise it returns the
            // affected-row count from ExecuteNonQuery.
            if (String.IsNullOrWhiteSpace(sql)) return 0;
            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                Open();
                com.CommandText = sql;
                com.Transaction = tran;
                AddDbParameter(com, args);
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// 执行没有返回结果的SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Execute2(string sql, List<MySqlParameter> args)
        {
            if (String.IsNullOrWhiteSpace(sql)) return 0;
            using (var com = con.CreateCommand())
            {
                com.CommandTimeout = 600;
                Open();
                com.CommandText = sql;
                com.Transaction = tran;
                // Only the caller's list is used here; the shared AddParameter list is not added.
                foreach (var p in args)
                {
                    com.Parameters.Add(p);
                }
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// 执行没有返回结果的存储过程
        /// </summary>
        /// <param name="proc_name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int ExecuteProc(string proc_name, List<MySqlParameter> args)
        {
            if (String.IsNullOrWhiteSpace(proc_name)) return 0;
            using (var com = con.CreateCommand())
            {
                Open();
                com.CommandTimeout = 600;
                // Runs proc_name as a stored procedure with only the caller's parameters, and
                // returns whatever count ExecuteNonQuery reports for the call.
                com.CommandType = CommandType.StoredProcedure;
                com.CommandText = proc_name;
                com.Transaction = tran;
                foreach (var p in args)
                {
                    com.Parameters.Add(p);
                }
                var i = com.ExecuteNonQuery();
                com.Parameters.Clear();
                return i;
            }
        }

        /// <summary>
        /// Registers a parameter that AddDbParameter adds to every later Query, QueryTable and
        /// Execute call until ClearParameters runs.
        /// </summary>
        public MySqlParameter AddParameter(string name, object value)
        {
            MySqlParameter p = new MySqlParameter(name, value);
            parameters.Add(p);
            return p;
        }

        public void ClearParameters()
        {
            parameters = new List<MySqlParameter>();
        }


        protected void Open()
        {
            // Opens only a closed connection: an open one is reused and a broken one is left as it
            // is.
            if (con != null && con.State == ConnectionState.Closed)
            {
                con.Open();
            }
        }

        /// <summary>
        /// Opens the connection first, because a transaction needs an open connection; later
        /// commands pick up tran until Commit or Rollback resets it to null.
        /// </summary>
        public void BeginTransaction()
        {
            Open();
            tran = con.BeginTransaction();
        }


        /// <summary>
        /// Does nothing when no transaction is active; resetting tran afterwards lets a new
        /// BeginTransaction start cleanly.
        /// </summary>
        public void Commit()
        {
            if (tran != null)
            {
                tran.Commit();
                tran = null;
            }
        }


        /// <summary>
        /// Does nothing when no transaction is active; resetting tran lets later commands run
        /// outside any transaction.
        /// </summary>
        public void Rollback()
        {
            if (tran != null)
            {
                tran.Rollback();
                tran = null;
            }
        }

        #region  IDisposable Members

        public void Dispose()
        {
            // Only an open or broken connection is closed, and Close also rolls back any open
            // transaction.
            if (con.State == ConnectionState.Open || con.State == ConnectionState.Broken)
            {
                Close();
            }
        }

        #endregion

        public void Close()
        {
            // Rollback is tried first so that uncommitted work is discarded. Every exception is
            // swallowed, including the one raised when tran is null, so the connection close is
            // still reached.
            try
            {
                tran.Rollback();
            }
            catch
            { }

            try
            {
                con.Close();
            }
            catch
            { }
        }
    }

}
