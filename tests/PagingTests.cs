/*
 * Tests paged queries over a 25-row table in several modes: plain, inner join, temporary table,
 * PageExecTempTable and Delphi SQL text. The modes run inside a second application domain whose
 * configuration differs only in database_version, so each setting gets its own configuration.
 * PageProbe returns the results as one array that the test unpacks by index. Two further tests
 * cover PageQuerySql and the table lock check.
 */
using Cloud.Public.Entity;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 15: 分页; 任务 16: 表锁检查
    public class PagingTests
    {
        static DbBase NewPageTable()
        {
            DbBase db = SqlServerTests.NewTable("t_ss_page", "id int, grp int");
            // The ids run from 1 to 25 and grp is id mod 2, so odd ids join odd and even ids join
            // even.
            db.Execute("INSERT INTO t_ss_page SELECT g, g % 2 FROM generate_series(1, 25) AS g");
            db.Execute("if object_id('t_ss_grp')<>0 drop table t_ss_grp;\r\nCREATE TABLE t_ss_grp (gid int, gname nvarchar(10)); INSERT INTO t_ss_grp VALUES (0, 'even'), (1, 'odd');");
            return db;
        }

        static DbPageTable Page(int index)
        {
            // Pages hold four rows ordered by id. With @top = 10 only 10 rows qualify, so page 2
            // is ids 5 to 8 and page 3 is ids 9 and 10.
            return new DbPageTable { PageIndex = index, PageSize = 4, PrimaryKey = "id", Sql = "select * from t_ss_page where id <= @top" };
        }

        static int[] Ids(DbArray rows)
        {
            return rows.AsArray<int>("id");
        }

        /// <summary>在宿主为它指定配置文件的应用程序域中分页,返回各次分页的结果</summary>
        public class PageProbe : MarshalByRefObject
        {
            public object[] Run()
            {
                using (DbBase db = NewPageTable())
                {
                    DbPageTable plain = db.PageQuery(Page(2), new { top = 10 });

                    DbPageTable inner = Page(1);
                    inner.IsInnerQuery = true;
                    inner.InnerFields = "g.gname";
                    // The page is aliased maintable inside the join, and InnerFields adds g.gname
                    // to its columns.
                    inner.InnerSql = "join t_ss_grp g on g.gid = maintable.grp";
                    inner = db.PageQuery(inner, new { top = 10 });

                    DbPageTable temp = Page(2);
                    temp.IsTempQuery = true;
                    // The page rows are kept in a temporary table named by TempTable, which the
                    // test reads back afterwards.
                    temp.MainTempTable = CloudHelper.TempTable();
                    temp.InnerFields = "g.gname";
                    temp.InnerSql = "join t_ss_grp g on g.gid = maintable.grp";
                    temp = db.PageQuery(temp, new { top = 10 });

                    DbPageTable exec = Page(3);
                    exec.MainTempTable = CloudHelper.TempTable();
                    // The test reads page 3 from MainTempTable rather than from Data.
                    exec = db.PageExecTempTable(exec, new { top = 10 });

                    DbPageTable delphi = Page(2);
                    delphi.IsDelphiQuery = true;
                    delphi.Sql = "select * from t_ss_page where id <= @Top and 'A' <> 'B'";
                    // For Delphi clients only the SQL text is produced: @Top becomes :Top and no
                    // data is loaded.
                    delphi = db.PageQuery(delphi, new { Top = 10 });

                    return new object[] { Ids(plain.Data), plain.RecordCount, plain.Data.Min(r => r.GetInt32("sys_row_number")), Ids(db.PageQuery(Page(3), new { top = 10 }).Data),
                        inner.Data.OrderBy(r => r.GetInt32("id")).Select(r => r.GetString("gname")).ToArray(), inner.RecordCount,
                        Ids(temp.Data).OrderBy(i => i).ToArray(), temp.RecordCount, db.QueryTable("select * from " + temp.MainTempTable).Rows.Count,
                        Ids(db.Query("select id from " + exec.MainTempTable + " order by id")), exec.RecordCount, delphi.DelphiSql, delphi.Data == null };
                }
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("2016")]
        public void PageQueryReturnsTheRequestedPage(string version)
        {
            // 测试的配置文件,只把 database_version 换成 version
            string config = Path.GetTempFileName();
            XDocument doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            doc.Descendants("add").First(e => (string)e.Attribute("key") == "database_version").SetAttributeValue("value", version);
            doc.Save(config);
            AppDomain domain = AppDomain.CreateDomain("paging" + version, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The probe is created inside the domain so that the library reads the rewritten
                // configuration.
                object[] r = ((PageProbe)domain.CreateInstanceAndUnwrap(typeof(PageProbe).Assembly.FullName, typeof(PageProbe).FullName)).Run();
                // 普通分页
                Assert.Equal(new[] { 5, 6, 7, 8 }, r[0]);
                Assert.Equal(10, r[1]);
                // With version 2016 the lowest sys_row_number on page 2 is 0. Otherwise it is 5,
                // matching id 5's position in the whole result.
                Assert.Equal(version == "2016" ? 0 : 5, r[2]);
                Assert.Equal(new[] { 9, 10 }, r[3]);
                // 内连接
                Assert.Equal(new[] { "odd", "even", "odd", "even" }, r[4]);
                Assert.Equal(10, r[5]);
                // 临时表
                Assert.Equal(new[] { 5, 6, 7, 8 }, r[6]);
                Assert.Equal(10, r[7]);
                // The temporary table holds only the 4 rows of the page, not all 10.
                Assert.Equal(4, r[8]);
                // PageExecTempTable
                Assert.Equal(new[] { 9, 10 }, r[9]);
                Assert.Equal(10, r[10]);
                // Delphi
                Assert.Contains("id <= :Top and 'A' <> 'B'", (string)r[11]);
                Assert.True((bool)r[12]);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void PageQuerySqlCountsAndWritesThePageSql()
        {
            using (DbBase db = NewPageTable())
            {
                // Page 2 with size 4 covers rows (2-1)*4+1 = 5 to 2*4 = 8, which the written SQL
                // filters on, and the same parameters are passed again to run it.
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
                // The uncommitted insert on the other connection shows up as a lock until the
                // rollback.
                Assert.True(checker.CheckTableLock("t_ss_lock"));
                holder.Rollback();
                Assert.False(checker.CheckTableLock("t_ss_lock"));
            }
        }
    }
}
