/*
 * Checks the SqlHelper connection-string builders and its SqlConnection extension methods against
 * a database, then the queue writer and the API lookup that are built on database rows. Connection
 * strings come from a parameter entity, and Open returns a connection that the caller disposes.
 */
using Cloud.Public.Helper;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 17: SqlHelper; 任务 18: 任务队列; 任务 19: 接口查找
    public class SqlHelperTests
    {
        static SqlConnection Open()
        {
            // The ApiCode and UserId given here end up in the connection's application name, as
            // the next test shows.
            return new SqlConnection(SqlHelper.CreateMasterConnectionString(new CloudParamEntity { ApiCode = "t.code", UserId = "u1" }));
        }

        [Fact]
        public void ConnectionStringsNameTheCaller()
        {
            var b = new SqlConnectionStringBuilder(SqlHelper.CreateStoreConnectionString(new CloudParamEntity { ApiCode = "t.code", UserId = "u1" }));
            // The application name is CLOUD, then the API code, the user id and the database, each
            // in brackets.
            Assert.Equal("[CLOUD][t.code][u1][cloud_base]", b.ApplicationName);
            Assert.Equal(30, b.ConnectTimeout);
            Assert.Equal(30, SqlHelper.GetCommandTimeout());
        }

        [Fact]
        public void StatementsAndQueriesRunOnAConnection()
        {
            using (SqlConnection con = Open())
            {
                con.ExecuteSql("if object_id('t_sh')<>0 drop table t_sh;\r\nCREATE TABLE t_sh (id int, name nvarchar(20))");
                // A parameter whose value is null is stored as DBNull, which the read of row 0
                // below confirms.
                Assert.Equal(1, con.ExecuteSql("INSERT INTO t_sh VALUES (@id, @name)", new[] { new SqlParameter("@id", 1), new SqlParameter("@name", null) }));
                Assert.Equal(1, con.ExceuteSqlTrans("INSERT INTO t_sh VALUES (2, 'b')"));
                Assert.Equal(1, con.ExceuteSqlTrans("INSERT INTO t_sh VALUES (@id, 'c')", new[] { new SqlParameter("@id", 3) }));
                // 失败的语句回滚并抛出错误
                Assert.Throws<SqlException>(() => con.ExceuteSqlTrans("INSERT INTO t_sh VALUES (4, 'd'); INSERT INTO no_such_table VALUES (1)"));
                Assert.Throws<SqlException>(() => con.ExceuteSqlTrans("INSERT INTO t_sh VALUES (@id, 'e'); INSERT INTO no_such_table VALUES (1)", new[] { new SqlParameter("@id", 5) }));
                DataTable t = con.QueryTable("SELECT * FROM t_sh ORDER BY id");
                // There are three rows, ids 1 to 3, because the inserts of 4 and 5 were undone
                // along with their failing batches.
                Assert.Equal(3, t.Rows.Count);
                Assert.Equal(System.DBNull.Value, t.Rows[0]["name"]);
                Assert.Equal("c", con.QueryTable("SELECT name FROM t_sh WHERE id=@id", new[] { new SqlParameter("@id", 3) }).Rows[0]["name"]);
                // A batch of two SELECT statements comes back as two tables.
                Assert.Equal(2, con.QueryDataSet("SELECT 1 AS a; SELECT 2 AS b").Tables.Count);
                Assert.Equal("b", con.QueryDataSet("SELECT name FROM t_sh WHERE id=@id", new[] { new SqlParameter("@id", 2) }).Tables[0].Rows[0]["name"]);
                // ToDataTable runs an already built command and returns its rows.
                Assert.Equal(3, new SqlCommand("SELECT id FROM t_sh", con).ToDataTable().Rows.Count);
            }
        }

        [Fact]
        public void QueueTaskIsStoredAsJson()
        {
            var p = new CloudParamEntity { ApiCode = "queue.test", UserName = "小王" };
            p.Set("bill", "B-1");
            // Insert writes one sys_queuetask row with states 1, the entity serialized into
            // jsondata, the user name in cr_name and today's date in cr_date.
            QueueHelper.Insert(p);
            using (var db = new DbBase(p))
            {
                // Taking the newest row for this user name picks the one just written, even if
                // earlier runs left others.
                DbObject row = db.QueryItem("SELECT TOP 1 * FROM sys_queuetask WHERE cr_name=@n ORDER BY id DESC", new { n = "小王" });
                Assert.Equal(1, row.GetInt32("states"));
                Assert.Equal("B-1", JsonHelper.DeserializeObject<CloudParamEntity>(row.GetString("jsondata"))["bill"].AsString);
                Assert.Equal(System.DateTime.Today, row.GetDateTime("cr_date").Date);
            }
        }

        [Fact]
        public void GetApiReadsEnabledApis()
        {
            using (var db = new DbBase(SqlServerTests.P))
            {
                // states marks an API as enabled and no_log maps to No_Log; the second row is
                // disabled.
                db.Insert("plat_api", new { api_code = "t.on", api_dllname = "Biz.dll", api_classname = "Biz.Orders", api_methodname = "List", no_log = 1, states = 1 });
                db.Insert("plat_api", new { api_code = "t.off", api_dllname = "Biz.dll", api_classname = "Biz.Orders", api_methodname = "List", no_log = 0, states = 0 });
            }
            CloudAssemblyEntity on = ApiHelper.GetApi("t.on");
            Assert.True(on.Success);
            Assert.Equal("Biz.dll|Biz.Orders|List", on.DllName + "|" + on.ClassName + "|" + on.MethodName);
            Assert.True(on.No_Log);
            CloudAssemblyEntity off = ApiHelper.GetApi("t.off");
            // A disabled API fails with a message instead of returning its target.
            Assert.False(off.Success);
            Assert.Equal("接口没有启用！", off.MessageInfo);
            CloudAssemblyEntity none = ApiHelper.GetApi("");
            // An empty code fails with a message of its own.
            Assert.False(none.Success);
            Assert.Equal("接口名称不能为空！", none.MessageInfo);
        }
    }
}
