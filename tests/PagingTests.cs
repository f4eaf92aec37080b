using Cloud.Public.Entity;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 15: 分页; 任务 16: 表锁检查
    public class PagingTests
    {
        static void SetDatabaseVersion(string version)
        {
            // 在测试进程中改 ConfigHelper 读取的 appSettings (Mono 的 AppSettingsReader 把它存在字段 appSettings 中)
            var reader = new AppSettingsReader();
            typeof(ConfigHelper).GetField("sr", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, reader);
            var settings = (NameValueCollection)typeof(AppSettingsReader).GetField("appSettings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings["database_version"] = version;
        }

        static DbBase NewPageTable()
        {
            DbBase db = SqlServerTests.NewTable("t_ss_page", "id int, grp int");
            db.Execute("INSERT INTO t_ss_page SELECT g, g % 2 FROM generate_series(1, 25) AS g");
            db.Execute("if object_id('t_ss_grp')<>0 drop table t_ss_grp;\r\nCREATE TABLE t_ss_grp (gid int, gname nvarchar(10)); INSERT INTO t_ss_grp VALUES (0, 'even'), (1, 'odd');");
            return db;
        }

        static DbPageTable Page(int index)
        {
            return new DbPageTable { PageIndex = index, PageSize = 4, PrimaryKey = "id", Sql = "select * from t_ss_page where id <= @top" };
        }

        static int[] Ids(DbArray rows)
        {
            return rows.AsArray<int>("id");
        }

        [Theory]
        [InlineData("")]
        [InlineData("2016")]
        public void PageQueryReturnsTheRequestedPage(string version)
        {
            SetDatabaseVersion(version);
            try
            {
                using (DbBase db = NewPageTable())
                {
                    DbPageTable plain = db.PageQuery(Page(2), new { top = 10 });
                    Assert.Equal(new[] { 5, 6, 7, 8 }, Ids(plain.Data));
                    Assert.Equal(10, plain.RecordCount);
                    Assert.Equal(version == "2016" ? 0 : 5, plain.Data.Min(r => r.GetInt32("sys_row_number")));
                    Assert.Equal(new[] { 9, 10 }, Ids(db.PageQuery(Page(3), new { top = 10 }).Data));

                    DbPageTable inner = Page(1);
                    inner.IsInnerQuery = true;
                    inner.InnerFields = "g.gname";
                    inner.InnerSql = "join t_ss_grp g on g.gid = maintable.grp";
                    inner = db.PageQuery(inner, new { top = 10 });
                    Assert.Equal(new[] { "odd", "even", "odd", "even" }, inner.Data.OrderBy(r => r.GetInt32("id")).Select(r => r.GetString("gname")));
                    Assert.Equal(10, inner.RecordCount);

                    DbPageTable temp = Page(2);
                    temp.IsTempQuery = true;
                    temp.MainTempTable = CloudHelper.TempTable();
                    temp.InnerFields = "g.gname";
                    temp.InnerSql = "join t_ss_grp g on g.gid = maintable.grp";
                    temp = db.PageQuery(temp, new { top = 10 });
                    Assert.Equal(new[] { 5, 6, 7, 8 }, Ids(temp.Data).OrderBy(i => i));
                    Assert.Equal(10, temp.RecordCount);
                    Assert.Equal(4, db.QueryTable("select * from " + temp.MainTempTable).Rows.Count);

                    DbPageTable exec = Page(3);
                    exec.MainTempTable = CloudHelper.TempTable();
                    exec = db.PageExecTempTable(exec, new { top = 10 });
                    Assert.Equal(new[] { 9, 10 }, Ids(db.Query("select id from " + exec.MainTempTable + " order by id")));
                    Assert.Equal(10, exec.RecordCount);

                    DbPageTable delphi = Page(2);
                    delphi.IsDelphiQuery = true;
                    delphi = db.PageQuery(delphi, new { top = 10 });
                    Assert.Contains("id <= :top", delphi.DelphiSql);
                    Assert.Null(delphi.Data);
                }
            }
            finally
            {
                SetDatabaseVersion("");
            }
        }

        [Fact]
        public void PageQuerySqlCountsAndWritesThePageSql()
        {
            using (DbBase db = NewPageTable())
            {
                DbPageTable page = db.PageQuerySql(Page(2), new { top = 10 });
                Assert.Equal(10, page.RecordCount);
                Assert.Contains("sys_row_number between 5 and 8", page.Sql);
                Assert.Equal(new[] { 5, 6, 7, 8 }, Ids(db.Query(page.Sql, new { top = 10 })));
            }
        }

        [Fact]
        public void CheckTableLockSeesAnotherConnectionsTransaction()
        {
            using (DbBase holder = SqlServerTests.NewTable("t_ss_lock", "id int"))
            using (DbBase checker = new DbBase(SqlServerTests.P))
            {
                Assert.False(checker.CheckTableLock("t_ss_lock"));
                holder.BeginTransaction();
                holder.Insert("t_ss_lock", new { id = 1 });
                Assert.True(checker.CheckTableLock("t_ss_lock"));
                holder.Rollback();
                Assert.False(checker.CheckTableLock("t_ss_lock"));
            }
        }
    }
}
