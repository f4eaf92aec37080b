/*
 * Builds and runs SQL Server commands over the SqlConnection held in con: CRUD and MERGE helpers,
 * existence checks, row queries, paging and stored procedure calls. Most helpers turn a table name
 * plus a dictionary, DbObject or anonymous object into SQL text in which each key becomes a column
 * and a matching named parameter. Every method that runs a command opens con through Open,
 * directly or through Query, QueryTable or Execute. Each then attaches the SqlTransaction from
 * BeginTransaction, except while a CommittableTransaction from BeginCommittableTransaction is
 * enlisted, and prepares the command when the _Prepare flag is set. Table-valued parameters
 * registered with AddParameterTable or AddParameterKeyList go into a shared list, which
 * AddDbParameter copies into every command it builds until ClearParameters. Close and Dispose roll
 * back pending work before closing the connection.
 */
using Cloud.Public.Entity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;

namespace Cloud.Public
{
    /// <summary>
    /// 数据接口工厂基类
    /// </summary>
    public abstract class DbFactory: IDisposable
    {
        /// <summary>
        /// sql 数据库连接
        /// </summary>
        protected SqlConnection con;

        /// <summary>
        /// Local transaction from BeginTransaction. Commands take it as cmd.Transaction only while
        /// committableTransactionEnabled is false. While it is null, commands run with no explicit
        /// transaction.
        /// </summary>
        private SqlTransaction tran;
        /// <summary>
        /// Copied into CommandTimeout of most commands built here. For SqlCommand a value of 0
        /// means the command waits with no time limit.
        /// </summary>
        private int commandTimeOut;
        /// <summary>
        /// Backs the Prepare property; when true, commands call cmd.Prepare() before executing.
        /// </summary>
        private bool _Prepare;
        /// <summary>
        /// System.Transactions transaction enlisted on con by BeginCommittableTransaction;
        /// CommitTransaction commits and disposes it, Rollback rolls it back.
        /// </summary>
        private CommittableTransaction committableTransaction = null;
        /// <summary>
        /// True between BeginCommittableTransaction and CommitTransaction. While set, commands
        /// leave cmd.Transaction unset, because the connection itself is enlisted, and UpdateBatch
        /// gives SqlBulkCopy no transaction.
        /// </summary>
        private bool committableTransactionEnabled;

        /// <summary>
        /// 参数列表
        /// </summary>
        private List<SqlParameter> parameters = new List<SqlParameter>();

        #region 构造函数

        /// <summary>
        /// 默认无参构造函数
        /// </summary>
        public DbFactory()
        {
        }
        /// <summary>
        /// 数据查询构造
        /// </summary>
        /// <param name="_con"></param>
        public DbFactory(SqlConnection _con)
        {
            // The connection is stored as given and not opened here; Open opens it on first use.
            // Dispose, ServerName and Database dereference con, so a derived class using the
            // parameterless constructor has to assign con before those members are reached.
            con = _con;
        }
        #endregion

        /// <summary>
        /// 添加参数到cmd
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        private void AddDbParameter(DbCommand cmd, object[] args)
        {
            //清空参数
            cmd.Parameters.Clear();
            // The shared table-valued parameters go in first, so they ride along with every
            // command built through this method until ClearParameters swaps the list. A
            // SqlParameter can belong to only one parameter collection at a time. That is why the
            // callers clear cmd.Parameters after executing: it frees these shared objects for the
            // next command.
            foreach (SqlParameter parameter in parameters)
            {
                cmd.Parameters.Add(parameter);
            }
            // With null or empty args the command carries only the shared parameters.
            if (args == null || args.Length == 0) { return; }
            for (int i = 0; i < args.Length; i++)
            {
                // Null entries add no parameter, but later positional names still use their own
                // index. For example, Execute(sql, 5, null, "x") yields @p0=5 and @p2="x", with no
                // @p1.
                if (args[i] != null)
                {
                    // A ready-made DbParameter is added unchanged, keeping its own name, type and
                    // direction.
                    if (args[i] is System.Data.Common.DbParameter)
                    {
                        cmd.Parameters.Add(args[i]);
                    }
                    else if (args[i] is IDictionary)
                    {
                        // Each dictionary entry becomes one parameter named by its key text, with
                        // a null value sent as DBNull so the server receives SQL NULL.
                        IDictionaryEnumerator IDE = ((IDictionary)args[i]).GetEnumerator();
                        while (IDE.MoveNext())
                        {
                            DbParameter item = cmd.CreateParameter();
                            item.ParameterName = Convert.ToString(IDE.Key);
                            item.Value = IDE.Value ?? DBNull.Value;
                            cmd.Parameters.Add(item);
                        }
                    }
                    else if (args[i].GetType().Name.StartsWith("<>f__AnonymousType"))
                    {
                        foreach (PropertyInfo pro in args[i].GetType().GetProperties())
                        {
                            DbParameter item = cmd.CreateParameter();
                            item.ParameterName = pro.Name;
                            item.Value = pro.GetValue(args[i], null) ?? DBNull.Value;
                            cmd.Parameters.Add(item);
                        }
                    }
                    else
                    {
                        // Any other value is positional: the argument at index i becomes parameter
                        // p{i}. For example, Query("select * from t where a=@p0 and b=@p1", 1,
                        // "x") binds a to 1 and b to "x".
                        DbParameter item = cmd.CreateParameter();
                        item.ParameterName = "p" + i;
                        item.Value = args[i] ?? DBNull.Value;
                        cmd.Parameters.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// 类型转换到IDictionary
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Dictionary<string, object> ConvertToDictionary(object obj)
        {
            // Dictionary keys are converted with ToString. Two keys with the same text, such as 1
            // and "1", make Dictionary.Add throw ArgumentException.
            if (obj is IDictionary)
            {
                IDictionaryEnumerator IDE = ((IDictionary)obj).GetEnumerator();
                Dictionary<string, object> dic = new Dictionary<string, object>();
                while (IDE.MoveNext())
                {
                    dic.Add(IDE.Key.ToString(), IDE.Value);
                }
                return dic;
            }
            else
            {
                // Any other object is read by reflection, one entry per public property, so
                // anonymous objects and plain classes both work. A null obj throws at GetType.
                return obj.GetType().GetProperties()
                    .ToDictionary(p => p.Name, p => p.GetValue(obj, null));
            }
        }

        /// <summary>
        /// 返回连接的名称
        /// </summary>
        public string ServerName
        {
            get
            {
                // DataSource is the server part of the connection string, readable whether or not
                // the connection is open.
                return con.DataSource;
            }
        }

        /// <summary>
        /// 数据库的名称
        /// </summary>
        public string Database
        {
            get
            {
                return con.Database;
            }
        }

        /// <summary>
        /// 获取默认的数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public System.Data.SqlClient.SqlConnectionStringBuilder GetDefaultBuilder()
        {
            // The builder has no server, database or credentials yet, so the caller fills those
            // in. PersistSecurityInfo keeps the password in ConnectionString after opening,
            // MinPoolSize 0 lets the pool drain completely, and MaxPoolSize 9999 raises the pool
            // ceiling well above the library default of 100.
            SqlConnectionStringBuilder build = new SqlConnectionStringBuilder();
            build.PersistSecurityInfo = true;
            build.MinPoolSize = 0;
            build.MaxPoolSize = 9999;
            return build;
        }

        /// <summary>
        /// 预加载模式
        /// </summary>
        public bool Prepare
        {
            // Read-only view of whether commands are prepared before they run.
            get { return _Prepare; }
        }

        #region 数据库基本操作
        /// <summary>
        /// 插入到指定表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int Insert(string tableName, object obj)
        {

            // Chr is the parameter prefix used in the SQL text. A DbObject is itself a
            // string-keyed dictionary and is used directly; anything else is flattened by
            // ConvertToDictionary.
            string Chr = "@";
            Dictionary<string, object> values = null;
            if (obj is DbObject)
            {
                values = obj as DbObject;
            }
            else
            {
                values = ConvertToDictionary(obj);
            }
            // With tableName "users" and keys name and age, the text is INSERT INTO
            // users(name,age) VALUES (@name,@age). Format item {3} joins the keys with ",@", and
            // {1} supplies the first "@". An object with no keys produces an empty column list, so
            // at least one key is needed.
            string sql = string.Format("INSERT INTO {0}({2}) VALUES ({1}{3})", tableName, Chr, string.Join(",", values.Keys), string.Join("," + Chr, values.Keys));
            Open();
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                // In committable mode the enlisted connection supplies the transaction, so only
                // the local transaction is attached here.
                cmd.CommandText = sql; if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                // Parameter names are the bare keys, matching the @key placeholders built above
                // one for one. Null values become DBNull.
                foreach (string key in values.Keys)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = key;
                    parameter.Value = values[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                // The result is the number of rows affected reported by the server.
                int result = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return result;
            }

        }

        /// <summary>
        /// 插入数据集到表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        public void InsertDbArry(string tableName, DbArray array)
        {
            // One command object is reused for every row. Its SQL text is rebuilt per row, so rows
            // may carry different key sets. Each row is a separate INSERT round trip. Without an
            // active transaction, a failure part-way leaves the earlier rows inserted. An empty
            // array runs nothing and does not open the connection.
            using (SqlCommand cmd = con.CreateCommand())
            {
                foreach (DbObject obj in array)
                {
                    string Chr = "@";
                    string sql = string.Format("INSERT INTO {0}({2}) VALUES ({1}{3})", tableName, Chr, string.Join(",", obj.Keys), string.Join("," + Chr, obj.Keys));

                    cmd.CommandTimeout = commandTimeOut;
                    // Open only acts while the connection is Closed, so calling it on every
                    // iteration costs nothing after the first row.
                    Open();
                    cmd.CommandText = sql;
                    if (!committableTransactionEnabled)
                    {
                        cmd.Transaction = tran;
                    }
                    foreach (string key in obj.Keys)
                    {
                        var parameter = cmd.CreateParameter();
                        parameter.ParameterName = key;
                        parameter.Value = obj[key] ?? DBNull.Value;
                        cmd.Parameters.Add(parameter);
                    }
                    if (_Prepare)
                    {
                        cmd.Prepare();
                    }
                    cmd.ExecuteNonQuery();
                    // Clearing after each row means the next row's command carries only that row's
                    // values.
                    cmd.Parameters.Clear();
                }
            }

        }


        /// <summary>
        /// 更新的表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="values"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Update(string tableName, object values, object where)
        {
            // With values {name:"a", age:3} and where {id:7}, the text becomes UPDATE t SET
            // name=@name, age=@age WHERE id=@_id. Condition parameters get a "_" prefix so a
            // column can appear in both parts. For example, Update("t", new{status=2},
            // new{status=1}) gives SET status=@status WHERE status=@_status.
            string Chr = "@";
            Dictionary<string, object> dictionary = null;
            if (values is DbObject)
            {
                dictionary = values as DbObject;
            }
            else
            {
                dictionary = ConvertToDictionary(values);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} ", tableName);
            sb.AppendFormat("SET {0} ", string.Join(", ", dictionary.Keys.ToList().ConvertAll(key => (key + "=" + Chr + key)).ToArray()));
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                foreach (string key in dictionary.Keys)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = key;
                    parameter.Value = dictionary[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                // A null condition adds no WHERE clause, so every row of the table is updated. A
                // string condition is appended as raw SQL text. It can refer to the @key
                // parameters made for the SET list, but no others are added.
                if (where != null)
                {
                    sb.Append("WHERE ");
                    if (where is string)
                    {
                        sb.Append(where.ToString());
                    }
                    else
                    {
                        var wdic = ConvertToDictionary(where);
                        // Condition entries are combined with " and " as equality tests. A null
                        // value becomes col=NULL, which under the default ANSI_NULLS setting
                        // matches no rows.
                        sb.Append(string.Join(" and ", wdic.Keys.ToList().ConvertAll(key => key + "=" + Chr + "_" + key).ToArray()));
                        foreach (string key in wdic.Keys)
                        {
                            var wparameter = cmd.CreateParameter();
                            wparameter.ParameterName = "_" + key;
                            wparameter.Value = wdic[key] ?? DBNull.Value;
                            cmd.Parameters.Add(wparameter);
                        }
                    }
                }
                cmd.CommandText = sb.ToString();
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                // The connection is opened only after the command text and parameters are
                // complete.
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int result = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return result;
            }
        }

        /// <summary>
        /// 删除表数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Delete(string tableName, object where)
        {
            // Deletion requires a condition. A null or blank string condition throws
            // ResultException before any SQL is built, so this method cannot issue an
            // unconditional DELETE. An object with no properties still produces a bare WHERE,
            // which the server rejects.
            if (where == null)
            {
                throw new ResultException("无条件判断，不允许执行此操作！");
            }
            if (where is string && string.IsNullOrWhiteSpace(where.ToString()))
            {
                throw new ResultException("无条件判断，不允许执行此操作！");
            }
            string Chr = "@";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DELETE FROM {0} ", tableName);
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                if (where != null)
                {
                    sb.Append("WHERE ");
                    if (where is string)
                    {
                        // As in Update, a string condition is raw SQL and brings no parameters of
                        // its own.
                        sb.Append(where.ToString());
                    }
                    else
                    {
                        var wdic = ConvertToDictionary(where);
                        // With where {id:7, type:"x"}, the text becomes DELETE FROM t WHERE
                        // id=@_id and type=@_type.
                        sb.Append(string.Join(" and ", wdic.Keys.ToList().ConvertAll(key => key + "=" + Chr + "_" + key).ToArray()));
                        foreach (string key in wdic.Keys)
                        {
                            var wparameter = cmd.CreateParameter();
                            wparameter.ParameterName = "_" + key;
                            wparameter.Value = wdic[key] ?? DBNull.Value;
                            cmd.Parameters.Add(wparameter);
                        }
                    }
                }
                cmd.CommandText = sb.ToString();
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int result = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return result;
            }
        }
        #endregion

        #region 数据批量操作


        /// <summary>
        /// 将dataTable 数据批量插入指定表
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="table"></param>
        public void UpdateBatch(string tablename, DataTable table)
        {
            // Rows are appended with SqlBulkCopy; existing rows are not updated. With no
            // ColumnMappings, SqlBulkCopy matches the DataTable's columns to the destination's
            // columns by ordinal position. The command timeout field is not applied here, so
            // SqlBulkCopy keeps its own default timeout.
            Open();
            // A transaction is passed only while a live local transaction exists. Committable
            // mode, no BeginTransaction, or a transaction whose Connection is already null after
            // Commit or Rollback all pass null.
            using (SqlBulkCopy bulk = new SqlBulkCopy(con, SqlBulkCopyOptions.Default, committableTransactionEnabled || tran == null || tran.Connection == null ? null : tran))
            {
                bulk.DestinationTableName = tablename;
                // Setting BatchSize to the row count sends every row in one batch. With zero rows,
                // BatchSize 0 also means a single batch.
                bulk.BatchSize = table.Rows.Count;
                bulk.WriteToServer(table);
            }
        }
        #endregion


        #region   创建 MERGE 数据查询
        /// <summary>
        /// 当没有匹配的行时执行 INSERT 插入。
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="values"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int InsertMerge(string tablename, object values, object where)
        {
            // A null condition returns -1 without touching the database; otherwise the result is
            // rows affected, 1 when a row was inserted and 0 when a match already existed.
            if (where == null)
            {
                return -1;
            }          
            string Chr = "@";
            var _values = ConvertToDictionary(values);
            var _where = ConvertToDictionary(where);
            StringBuilder sb = new StringBuilder();
            // Only the key names of where are used: each is compared as tb1.key=tb2.key, so each
            // condition key must also be a key of values. Only values supplies parameters. With
            // values {code:"A", name:"x"} and where {code:"A"}, the source row is SELECT @code AS
            // code,@name AS name, matched ON tb1.code=tb2.code, and inserted into (code,name) when
            // unmatched.
            sb.AppendFormat(@"MERGE {0} AS tb1
USING
(
    SELECT {1}
) AS tb2 ON {2}
WHEN NOT MATCHED THEN INSERT({3})
    VALUES({4});
", tablename, string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => Chr + j + " AS " + j).ToArray()),
       string.Join(" AND ", _where.Keys.ToList().ConvertAll<string>(j => "tb1." + j + "=tb2." + j).ToArray()),
       string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => j).ToArray()),
       string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => j).ToArray()));
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;

                // Parameters come from values alone; the values held in where are not sent.
                foreach (string key in _values.Keys)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = key;
                    parameter.Value = _values[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                cmd.CommandText = sb.ToString();

                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int result = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return result;
            }
        }

        /// <summary>
        ///  当存在匹配的行时执行 UPDATE，不存在时执行 INSERT： 
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="values"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int UpdateMerge(string tablename, object values, object where)
        {
            // A null condition returns -1 without touching the database.
            if (where == null)
            {
                return -1;
            }
            string Chr = "@";
            var _where = ConvertToDictionary(where);
            //条件中的键列只取条件的值
            var _values = ConvertToDictionary(values).Where(v => !_where.Keys.Contains(v.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(v => v.Key, v => v.Value);
            StringBuilder sb = new StringBuilder();
            // Trace with values {id:5, name:"x", qty:2} and where {id:5}: the source row is SELECT
            // @name AS name,@qty AS qty ,@_id AS id, matched ON tb1.id=tb2.id. A match runs UPDATE
            // SET tb1.name=tb2.name,tb1.qty=tb2.qty; no match runs INSERT(name,qty,id)
            // VALUES(tb2.name,tb2.qty,tb2.id). Values needs at least one column outside the
            // condition, or the SELECT and SET lists are empty.
            sb.AppendFormat(@"MERGE {0} AS tb1
USING
(
    SELECT {1} ,{2}
) AS tb2 ON {3}
WHEN MATCHED THEN UPDATE SET {4}
WHEN NOT MATCHED THEN INSERT({5},{6})
    VALUES({7},{8});
", tablename, string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => Chr + j + " AS " + j).ToArray()),
 string.Join(",", _where.Keys.ToList().ConvertAll<string>(j => Chr + "_" + j + " AS " + j).ToArray()),
       string.Join(" AND ", _where.Keys.ToList().ConvertAll<string>(j => "tb1." + j + "=tb2." + j).ToArray()),
       string.Join(",", _values.Keys.ToList().FindAll(j => j.ToUpper() != "ID").ConvertAll<string>(j => "tb1." + j + "=tb2." + j).ToArray()),
       string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => j).ToArray()),
        string.Join(",", _where.Keys.ToList().ConvertAll<string>(j => j).ToArray()),
       string.Join(",", _values.Keys.ToList().ConvertAll<string>(j => "tb2." + j).ToArray()),
       string.Join(",", _where.Keys.ToList().ConvertAll<string>(j => "tb2." + j).ToArray()));
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                foreach (string key in _values.Keys)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = key;
                    parameter.Value = _values[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                // Condition values are bound under "_"-prefixed names to match the @_key aliases
                // in the source SELECT.
                foreach (string key in _where.Keys)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = "_" + key;
                    parameter.Value = _where[key] ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                cmd.CommandText = sb.ToString();

                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                // The result is 1 when a row was either updated or inserted.
                int result = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return result;
            }
        }
        #endregion

        #region 数据库常用操作
        /// <summary>
        /// 获取数据行
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DbObject Single(string sql, params object[] args)
        {           
            // The whole result is read, then only the first row is returned. With no rows the
            // result is null, whereas QueryItem returns an empty DbObject.
            var rows= Query(sql, args);
            if (rows == null || rows.Count <= 0)
            {
                return null;
            }
            return rows[0];
        }

        /// <summary>
        /// 通过sql是否存在数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool ExistsSql(string sql, params object[] args)
        {
            // The full result set is loaded into a DataTable just to test for a row, so the cost
            // grows with the rows the sql returns.
            var rows = QueryTable(sql, args);           
            return rows.Rows.Count > 0;
        }

        /// <summary>
        /// 判断表是否存在数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public bool Exists(string tableName, object where)
        {
            string Chr = "@";
            StringBuilder sb = new StringBuilder();
            // TOP 1 stops at the first match. With a null condition the check is simply whether
            // the table has any row.
            sb.AppendFormat("SELECT TOP 1 1 AS VALUE FROM {0} ", tableName);
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                if (where != null)
                {
                    sb.Append("WHERE ");
                    if (where is string)
                    {
                        sb.Append(where.ToString());
                    }
                    else
                    {
                        var wdic = ConvertToDictionary(where);
                        sb.Append(string.Join(" and ", wdic.Keys.ToList().ConvertAll(key => key + "=" + Chr + "_" + key).ToArray()));
                        foreach (string key in wdic.Keys)
                        {
                            var wparameter = cmd.CreateParameter();
                            wparameter.ParameterName = "_" + key;
                            wparameter.Value = wdic[key] ?? DBNull.Value;
                            cmd.Parameters.Add(wparameter);
                        }
                    }
                }
                cmd.CommandText = sb.ToString();
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                // ExecuteScalar gives null when no row comes back and 1 otherwise, hence the null
                // test.
                return cmd.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// 获取表的所有行数数量
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public int GetRowsCount(string tablename)
        {
            // The nolock hint reads without taking shared locks, so the count can include
            // uncommitted rows. The table name is concatenated into the text as given.
            var q= QueryItem("select count(*) as rowscount from " + tablename + " (nolock)");
            return q.GetInt32("rowscount");
        }

        /// <summary>
        /// 对一个数据表或视图执行的语句  
        /// 并且将查询返回的结果填充到DataSet datatable 返回数据集
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataSet QueryDataSet(string sql, params object[] args)
        {
            // A blank sql returns an empty DataSet without opening the connection.
            DataSet table = new DataSet();
            if (string.IsNullOrWhiteSpace(sql))
            {
                return table;
            }
            Open();
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                cmd.CommandText = sql;
                AddDbParameter(cmd, args);
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd as SqlCommand;
                // Fill adds one DataTable per result set. Because Open already ran, Fill leaves
                // the connection open afterwards instead of closing it.
                da.Fill(table);
                cmd.Parameters.Clear();
            }
            return table;
        }
        /// <summary>
        /// 对一个数据表或视图执行的语句 
        /// 查询返回table类型数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataTable QueryTable(string sql, params object[] args)
        {
            // A blank sql returns an empty table without opening the connection.
            DataTable table = new DataTable();
            if (string.IsNullOrWhiteSpace(sql))
            {
                return table;
            }
            Open();
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                cmd.CommandText = sql;
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                AddDbParameter(cmd, args);
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                // DataTable.Load takes the first result set from the reader.
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    //使用DataTable 的Load方法，把DataReader对象里所有的记录加载到这个DataTable对象中  
                    table.Load(reader);
                    cmd.Parameters.Clear();
                    reader.Close();
                }
            }
            return table;

        }

        /// <summary>
        /// 通过传递sql数据分页
        /// </summary>
        /// <param name="ptable"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public DbPageTable PageQuerySql(Entity.DbPageTable ptable, params object[] where)
        {
            // PageIndex is 1-based: page 3 of size 20 gives pageStart 41 and pageEnd 60, the
            // inclusive row_number range.
            int pageStart = (ptable.PageIndex - 1) * ptable.PageSize + 1;
            int pageEnd = pageStart + ptable.PageSize - 1;
            var key = ptable.PrimaryKey;
            // Without a primary key, rows are numbered by getdate(), which gives them no defined
            // order across pages.
            if (string.IsNullOrEmpty(ptable.PrimaryKey))
            {
                key = "getdate()";
            }
            //生成查询数据集sql
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(ptable.HeaderSql))
            {
                sb.AppendLine(ptable.HeaderSql);
            }
            sb.AppendLine(ptable.GetPowerSql());
            sb.AppendLine("with page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (" + ptable.Sql + ") as tb \r\n)\r\nselect *\r\nfrom page_table \r\nwhere sys_row_number between " + pageStart.ToString() + " and " + pageEnd.ToString() + ";"
);

            StringBuilder countSql = new StringBuilder();
            countSql.AppendLine(ptable.GetPowerSql());
            countSql.AppendLine("select count(1) as sys_record_count from (" + ptable.Sql + ") as tb;");
            // Only the count query runs here, with where bound as parameters of ptable.Sql. The
            // count text carries the GetPowerSql prefix but not HeaderSql.
            var countTable = QueryTable(countSql.ToString(), where);
            ptable.RecordCount = Convert.ToInt32(countTable.Rows[0]["sys_record_count"].ToString());
            // The page query is not executed: it replaces ptable.Sql and is returned for the
            // caller to run.
            ptable.Sql = sb.ToString();
            return ptable;
        }

        /// <summary>
        /// 查询数据分页
        /// </summary>
        /// <param name="ptable"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public DbPageTable PageQuery(DbPageTable ptable, params object[] where)
        {
            int pageStart = (ptable.PageIndex - 1) * ptable.PageSize + 1;
            int pageEnd = pageStart + ptable.PageSize - 1;
            // A database_version setting of exactly "2016" switches page queries to OFFSET/FETCH;
            // any other value uses a row_number window filtered by range.
            string ver = ConfigHelper.GetValue("database_version");
            //是否 2016 版本
            bool isOffsetQuery = false;
            if (ver == "2016")
            {
                isOffsetQuery = true;
            }             
            var key = ptable.PrimaryKey;
            if (string.IsNullOrEmpty(ptable.PrimaryKey))
            {
                key = "getdate()";
            }
            //生成查询数据集sql
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(ptable.HeaderSql))
            {
                sb.AppendLine(ptable.HeaderSql);
            }
            sb.AppendLine(ptable.GetPowerSql());

            //临时表查询
            if (ptable.IsDelphiQuery)
            {
                if (isOffsetQuery)
                {
                    // The offset is computed by the server. Page 3 of size 20 gives OFFSET
                    // (3-1)*20 ROWS FETCH NEXT 20 ROWS ONLY, which is rows 41 to 60 in key order.
                    sb.AppendLine($"select row_number()over(order by {key}) as sys_row_number,*\r\n    from (\r\n\t{ptable.Sql}\r\n\t\t) as tb\r\norder by {key}\r\nOFFSET ({ptable.PageIndex}-1) * {ptable.PageSize} ROWS\r\nFETCH NEXT {ptable.PageSize} ROWS ONLY;");
                }
                else
                {
                    // Only {1} and {2} of the format arguments, pageStart and pageEnd, are
                    // referenced. Because key and ptable.Sql are joined into the format string
                    // itself, a brace in either makes AppendFormat throw FormatException.
                    sb.AppendFormat("with page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (\r\n\t" + ptable.Sql + "\r\n\t\t) as tb \r\n)\r\nselect * \r\nfrom page_table \r\nwhere sys_row_number between {1} and {2};"
, ptable.MainTempTable, pageStart, pageEnd, ptable.InnerSql);
                }

                // This branch runs nothing. It rewrites each @name placeholder for the keys of
                // where[0] into :name form in DelphiSql. where therefore needs at least one
                // element. Matching is case-insensitive and by prefix, so with key id, the text
                // @idx also becomes :idx.
                var wdic = ConvertToDictionary(where[0]);
                ptable.DelphiSql = sb.ToString();
                foreach (string key2 in wdic.Keys)
                {
                    ptable.DelphiSql = System.Text.RegularExpressions.Regex.Replace(ptable.DelphiSql, "@" + System.Text.RegularExpressions.Regex.Escape(key2), ":" + key2, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                return ptable;
            }
            //内联接查询
            else if (ptable.IsInnerQuery)
            {
                // The inner branch clears IsTempQuery. It has no OFFSET form and uses the
                // row_number range whatever the database version.
                ptable.IsTempQuery = false;
                // Format items: {0} and {1} are the page range, {2} adds InnerFields after
                // maintable.*, and {3} places InnerSql, the join clauses that refer to alias
                // maintable, between FROM and WHERE.
                sb.AppendFormat("with page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (\r\n" + ptable.Sql + "\r\n        ) as tb \r\n)\r\nselect maintable.* {2} \r\nfrom page_table maintable\r\n{3}\r\nwhere sys_row_number between {0} and {1};"
, pageStart, pageEnd, string.IsNullOrWhiteSpace(ptable.InnerFields) ? "" : "," + ptable.InnerFields, ptable.InnerSql);
                ptable.Data = Query(sb.ToString(), where);
                {
                    sb.Clear();
                    sb.AppendLine(ptable.GetPowerSql());
                    sb.AppendLine("select count(1) as sys_record_count from (" + ptable.Sql + ") as tb;");
                    var countTable = QueryTable(sb.ToString(), where);
                    // The count runs over the unpaged ptable.Sql, so RecordCount is the total
                    // across all pages.
                    ptable.RecordCount = Convert.ToInt32(countTable.Rows[0]["sys_record_count"].ToString());
                }
            }
            //是否使用临时表
            else if (ptable.IsTempQuery)
            {
              
                if (isOffsetQuery)
                {
                    // The page is written into MainTempTable with SELECT INTO. This form has no
                    // drop step, so that table must not already exist. Here sys_row_number is the
                    // constant 0 rather than a real row number.
                    sb.AppendLine($"select cast(0 as int) as sys_row_number,*\r\n    into {ptable.MainTempTable}\r\n    from (\r\n\t{ptable.Sql}\r\n\t\t) as tb\r\norder by {key}\r\nOFFSET ({ptable.PageIndex}-1) * {ptable.PageSize} ROWS\r\nFETCH NEXT {ptable.PageSize} ROWS ONLY;");
                }
                else
                {
                    // The table is dropped only when object_id finds it. When the object is
                    // missing, object_id is NULL, the <> test is not true, and the drop is
                    // skipped.
                    sb.AppendFormat("if object_id('{0}')<>0 drop table {0};\r\nwith page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (\r\n" + ptable.Sql + "\r\n        ) as tb \r\n)\r\nselect * into {0}\r\nfrom page_table \r\nwhere sys_row_number between {1} and {2};"
, ptable.MainTempTable, pageStart, pageEnd, ptable.InnerSql);
                }
                // If MainTempTable is a local # table it exists only in this session. The
                // follow-up read works because con stays open between these calls.
                Execute(sb.ToString(), where);
                {
                    sb.Clear();
                    sb.AppendLine(ptable.GetPowerSql());
                    // The stored page is read back joined through InnerSql, with InnerFields added
                    // after the main table's columns.
                    sb.AppendFormat("select maintable.* {2} from {0} as maintable\r\n{1}"
, ptable.MainTempTable, ptable.InnerSql, string.IsNullOrWhiteSpace(ptable.InnerFields) ? "" : "," + ptable.InnerFields);
                    ptable.Data = Query(sb.ToString(), where);
                    sb.Clear();
                    sb.AppendLine(ptable.GetPowerSql());
                    sb.AppendLine("select count(1) as sys_record_count from (" + ptable.Sql + ") as tb;");
                    var countTable = QueryTable(sb.ToString(), where);
                    ptable.RecordCount = Convert.ToInt32(countTable.Rows[0]["sys_record_count"].ToString());
                }
            }
            else
            {
                if (isOffsetQuery)
                {
                    // In this form sys_row_number is the constant 0; the page is chosen by
                    // OFFSET/FETCH.
                    sb.AppendLine($"select cast(0 as int) as sys_row_number,*\r\n    from (\r\n\t{ptable.Sql}\r\n\t\t) as tb\r\norder by {key}\r\nOFFSET ({ptable.PageIndex}-1) * {ptable.PageSize} ROWS\r\nFETCH NEXT {ptable.PageSize} ROWS ONLY;");
                }
                else
                {
                    sb.AppendLine("with page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (\r\n" + ptable.Sql + "\r\n        ) as tb \r\n)\r\nselect *\r\nfrom page_table \r\nwhere sys_row_number between " + pageStart.ToString() + " and " + pageEnd.ToString() + ";");
                }
                ptable.Data = Query(sb.ToString(), where);
                {
                    sb.Clear();
                    sb.AppendLine(ptable.GetPowerSql());
                    sb.AppendLine("select count(1) as sys_record_count from (" + ptable.Sql + ") as tb;");
                    var countTable = QueryTable(sb.ToString(), where);
                    ptable.RecordCount = Convert.ToInt32(countTable.Rows[0]["sys_record_count"].ToString());
                }
            }
            return ptable;
        }

        /// <summary>
        /// 执行表查询
        /// </summary>
        /// <param name="ptable"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public DbPageTable PageExecTempTable(Entity.DbPageTable ptable, params object[] where)
        {
            // Same page range arithmetic as PageQuery: page 2 of size 50 gives rows 51 to 100.
            int pageStart = (ptable.PageIndex - 1) * ptable.PageSize + 1;
            int pageEnd = pageStart + ptable.PageSize - 1;
            string ver = ConfigHelper.GetValue("database_version");
            //是否 2016 版本
            bool isOffsetQuery = false;
            if (ver == "2016")
            {
                isOffsetQuery = true;
            }
            var key = ptable.PrimaryKey;
            if (string.IsNullOrEmpty(ptable.PrimaryKey))
            {
                key = "getdate()";
            }
            //生成查询数据集sql
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(ptable.HeaderSql))
            {
                sb.AppendLine(ptable.HeaderSql);
            }
            sb.AppendLine(ptable.GetPowerSql());

            if (isOffsetQuery)
            {
                sb.AppendLine($"select cast(0 as int) as sys_row_number,*\r\n    into {ptable.MainTempTable}\r\n    from (\r\n\t{ptable.Sql}\r\n\t\t) as tb\r\norder by {key}\r\nOFFSET ({ptable.PageIndex}-1) * {ptable.PageSize} ROWS\r\nFETCH NEXT {ptable.PageSize} ROWS ONLY;");
            }
            else
            {
                sb.AppendFormat("if object_id('{0}')<>0 drop table {0};\r\nwith page_table as \r\n(\r\n    select row_number()over(order by " + key + ") as sys_row_number,*\r\n    from (\r\n" + ptable.Sql + "\r\n        ) as tb \r\n)\r\nselect * into {0}\r\nfrom page_table \r\nwhere sys_row_number between {1} and {2};"
, ptable.MainTempTable, pageStart, pageEnd, ptable.InnerSql);
            }
            // The page is materialized into MainTempTable and no rows are read back; the caller
            // reads the table.
            Execute(sb.ToString(), where);
            {
                sb.Clear();              
                // Unlike PageQuery, this count text has no GetPowerSql prefix.
                sb.AppendLine("select count(1) as sys_record_count from (" + ptable.Sql + ") as tb;");
                var countTable = QueryTable(sb.ToString(), where);
                ptable.RecordCount = Convert.ToInt32(countTable.Rows[0]["sys_record_count"].ToString());
            }            
            return ptable;
        }



        /// <summary>
        /// 检查表是否被锁
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public bool CheckTableLock(string tablename)
        {
            // Lists lock requests from sys.dm_tran_locks whose resource maps through
            // sys.partitions to the named table. Any session's granted or waiting lock on it,
            // including this session's, makes the result true. Reading that view needs the VIEW
            // SERVER STATE permission.
            var sql = "SELECT \t\r\n\trequest_session_id\r\nFROM sys.dm_tran_locks  t\r\nLEFT JOIN sys.partitions p  on  t.resource_associated_entity_id=p.hobt_id\r\nLEFT JOIN  sys.indexes i on  i.object_id=p.object_id and p.index_id=i.index_id\r\nwhere p.object_id is not null and OBJECT_NAME(p.object_id) = @tablename;";
            // The anonymous object becomes the @tablename parameter through AddDbParameter.
            return ExistsSql(sql, new {tablename = tablename });
        }
        /// <summary>
        /// 执行查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DbArray Query(string sql, params object[] args)
        {
            // A blank sql returns an empty DbArray without opening the connection.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return new DbArray();
            }
            DbArray table = new DbArray();
            Open();
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                cmd.CommandText = sql;

                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                AddDbParameter(cmd, args);
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DbObject item = new DbObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // When two columns share a name, as in select a.id, b.id, only the
                            // first value is kept under that key. SQL NULL arrives from GetValue
                            // as DBNull.Value, not null.
                            if (!item.ContainsKey(reader.GetName(i)))
                                item.Add(reader.GetName(i), reader.GetValue(i));
                        }
                        table.Add(item);
                    }
                    cmd.Parameters.Clear();
                    reader.Close();
                }
            }
            return table;
        }

        /// <summary>
        /// 查询返回第一个数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DbObject QueryItem(string sql, params object[] args)
        {
            // An empty DbObject is returned instead of null, so callers such as GetRowsCount can
            // read from the result without a null check.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return new DbObject();
            }
            var data= Query(sql, args);
            if (data.Count > 0)
            {
                return data[0];
            }
            return new DbObject();
        }

        /// <summary>
        /// 查询生成的dataTable 数据集
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public DataTable QueryWhere(string sql,string group,string order, object where)
        {
            // The final text is sql, then the WHERE clause, then group, then order. sql must not
            // already contain a WHERE, and group and order carry their own keywords, for example
            // "GROUP BY dept" and "ORDER BY dept". This method does not use AddDbParameter, so the
            // shared table-valued parameters are not attached.
            DataTable table = new DataTable();
            if (string.IsNullOrWhiteSpace(sql))
            {
                return table;
            }
            string Chr = "@";
            StringBuilder SQLString = new StringBuilder();
            SQLString.Append(sql);
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                if (where != null)
                {
                    // A string condition is raw SQL and adds no parameters; an object condition
                    // produces key=@_key tests joined with and.
                    SQLString.Append(" WHERE ");
                    if (where is string)
                    {
                        SQLString.Append(where.ToString());
                    }
                    else
                    {
                        var wdic = ConvertToDictionary(where);
                        SQLString.Append(string.Join(" and ", wdic.Keys.ToList().ConvertAll(key => key + "=" + Chr + "_" + key).ToArray()));
                        foreach (string key in wdic.Keys)
                        {
                            var wparameter = cmd.CreateParameter();
                            wparameter.ParameterName = "_" + key;
                            wparameter.Value = wdic[key] ?? DBNull.Value;
                            cmd.Parameters.Add(wparameter);
                        }
                    }
                }
                if(!string.IsNullOrEmpty(group))
                {
                    SQLString.Append(" " + group);
                }
                if (!string.IsNullOrEmpty(order))
                {
                    SQLString.Append(" " +order);
                }
                cmd.CommandText = SQLString.ToString();         
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                Open();
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
                cmd.Parameters.Clear();
                return table;
            }

        }

        /// <summary>
        /// 执行语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Execute(string sql, params object[] args)
        {
            // A blank sql returns 0 without opening the connection. Otherwise the result is rows
            // affected, which the server reports as -1 when the batch runs with SET NOCOUNT ON.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return 0;
            }
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                Open();
                cmd.CommandText = sql;
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                AddDbParameter(cmd, args);
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int back = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return back;
            }
        }
       
        /// <summary>
        /// 执行带存储过程的SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Execute2(string sql, List<SqlParameter> args)
        {
            // The given SqlParameter objects are added as they are; the shared table-valued list
            // is not included. A null args list throws in the loop.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return 0;
            }
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandTimeout = commandTimeOut;
                Open();
                cmd.CommandText = sql;
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                foreach (SqlParameter item in args)
                {
                    cmd.Parameters.Add(item);
                }
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int back = cmd.ExecuteNonQuery();
                // Clearing releases the caller's SqlParameter objects so they can be added to
                // another command later.
                cmd.Parameters.Clear();
                return back;
            }
        }

        /// <summary>
        /// 执行过程
        /// </summary>
        /// <param name="proc_name"></param>
        /// <returns></returns>
        public int ExecuteProc(string proc_name, List<SqlParameter> args)
        {
            // A blank procedure name returns 0 without opening the connection.
            if (string.IsNullOrWhiteSpace(proc_name))
            {
                return 0;
            }
            using (DbCommand cmd = con.CreateCommand())
            {
                Open();
                cmd.CommandTimeout = commandTimeOut;
                // With StoredProcedure, CommandText is just the procedure name and the parameters
                // bind to it by name. Output parameters in args can be read after execution,
                // because the caller's own objects were used.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = proc_name;
                if (!committableTransactionEnabled)
                {
                    cmd.Transaction = tran;
                }
                foreach (SqlParameter item in args)
                {
                    cmd.Parameters.Add(item);
                }
                if (_Prepare)
                {
                    cmd.Prepare();
                }
                int back = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return back;
            }
        }
        #endregion

        #region 参数操作
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public SqlParameter AddParameter(string name, object value)
        {
            // The parameter is only created. Unlike AddParameterTable it is not stored in the
            // shared list, so it has to be passed in args to reach a command.
            return new SqlParameter(name, value);
        }

        /// <summary>
        /// 添加table参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dt"></param>
        public SqlParameter AddParameterTable(string name, string typename, DataTable dt)
        {
            // A Structured parameter sends the DataTable as a user-defined table type named
            // typename, whose columns it has to match by order. Because it is stored in the shared
            // list, every later Query, QueryTable, QueryDataSet and Execute call carries it until
            // ClearParameters.
            SqlParameter p = new SqlParameter();
            p.ParameterName = name;
            p.SqlDbType = SqlDbType.Structured;
            p.TypeName = typename;
            p.Value = dt;
            parameters.Add(p);
            return p;
        }

        /// <summary>
        /// 添加tableKey参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dt"></param>
        public SqlParameter AddParameterKeyList(string name, DataTable dt)
        {
            // Same as AddParameterTable with the table type fixed to type_data_keylist.
            SqlParameter p = new SqlParameter();
            p.ParameterName = name;
            p.SqlDbType = SqlDbType.Structured;
            p.TypeName = "type_data_keylist";
            p.Value = dt;
            parameters.Add(p);
            return p;
        }

        /// <summary>
        /// 清空参数
        /// </summary>
        public void ClearParameters()
        {
            // A fresh list replaces the old one, so commands built later get none of the earlier
            // table-valued parameters.
            parameters = new List<SqlParameter>();
        }
        #endregion

        #region 数据库操作和事务


        /// <summary>
        /// 数据库的连接
        /// </summary>
        protected void Open()
        {
            // Only a Closed connection is opened; an open connection is left alone, and a Broken
            // one is not reopened here.
            if (con != null)
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                }
            }
        }

        /// <summary>
        /// 启动数据库事务
        /// </summary>
        public void BeginTransaction()
        {
            Open();
            // SqlConnection does not support parallel transactions, so calling this while an
            // earlier local transaction is still pending throws InvalidOperationException.
            tran = con.BeginTransaction();
        }
        /// <summary>
        /// 启动数据库可提交的事务
        /// </summary>
        public void BeginCommittableTransaction()
        {
            Open();
            committableTransaction = new System.Transactions.CommittableTransaction();
            // Once enlisted, commands on con run inside this transaction with no cmd.Transaction,
            // which is why the flag is raised next.
            con.EnlistTransaction(committableTransaction);        
            committableTransactionEnabled = true;
        }

        /// <summary>
        /// 提交当前事务
        /// </summary>
        public void CommitTransaction()
        {
            // The flag is reset even when no committable transaction exists, returning commands to
            // local-transaction mode.
            if (committableTransaction != null)
            {
                committableTransaction.Commit();
                committableTransaction.Dispose();
                committableTransaction = null;
            }
            
            committableTransactionEnabled = false;
        }

        /// <summary>
        /// 提交当前事务
        /// </summary>
        public void Commit()
        {
            // The tran reference is kept after committing. SqlTransaction.Connection then becomes
            // null, which is what Rollback and UpdateBatch test to skip a finished transaction.
            if (tran != null)
            {
                tran.Commit();
            }
        }

        /// <summary>
        /// 回滚当前事务
        /// </summary>
        public void Rollback()
        {
            // The Connection test skips a local transaction that was already committed or rolled
            // back. The committable transaction stays assigned after its rollback, and
            // committableTransactionEnabled keeps its value.
            if (tran != null && tran.Connection != null)
            {
                tran.Rollback();
            }

            if (committableTransaction != null)
            {
                committableTransaction.Rollback();
            }
        }

        /// <summary>
        /// 释放与基础数据库资源相关联的资源
        /// </summary>
        public void Dispose()
        {
            // Only an Open or Broken connection is closed; in other states nothing happens.
            if (con.State == ConnectionState.Open || con.State == ConnectionState.Broken)
            {
                Close();
            }
        }

        /// <summary>
        /// 关闭数据连接
        /// </summary>
        public void Close()
        {
            // Errors from rolling back are swallowed so the close still runs; any uncommitted
            // local work is rolled back before the connection is closed and returned to the pool.
            try
            {
                //回滚挂起净事务
                Rollback();
            }
            catch { }
            try
            {
                con.Close();
            }
            catch { }
        }
        #endregion
    }
}
