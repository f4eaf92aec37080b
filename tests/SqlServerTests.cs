/*
 * Drives the DbBase data layer and its sibling database classes against a server. It covers row
 * inserts, updates, deletes and queries, explicit and committable transactions, a stored
 * procedure, each configured connection, and the merge helpers that insert or update depending on
 * a match. The tests share one parameter entity and fixed table names, and NewTable drops and
 * recreates a table before it returns an open DbBase that the test must dispose.
 */
using Cloud.Public.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cloud.Public.Tests
{
    // 任务 12、13: 通过 SQL Server 替身访问数据
    public class SqlServerTests
    {
        /// <summary>
        /// This entity is shared by every test here and in SqlHelperTests; only UserId is set.
        /// </summary>
        internal static readonly CloudParamEntity P = new CloudParamEntity { UserId = "tester" };

        internal static DbBase NewTable(string table, string columns)
        {
            var db = new DbBase(P);
            // Dropping the table first makes each run start empty, whatever an earlier run left
            // behind.
            db.Execute("if object_id('" + table + "')<>0 drop table " + table + ";\r\nCREATE TABLE " + table + " (" + columns + ")");
            return db;
        }

        [Fact]
        public void RowsAreWrittenAndRead()
        {
            using (DbBase db = NewTable("t_ss_rows", "id int, name nvarchar(50), qty int"))
            {
                Assert.Equal(1, db.Insert("t_ss_rows", new { id = 1, name = "a", qty = 5 }));
                db.Insert("t_ss_rows", new DbObject { { "id", 2 }, { "name", "b" }, { "qty", null } });
                // Rows may leave out columns: id 3 has no qty and id 4 has no name, so those
                // columns stay NULL.
                db.InsertDbArry("t_ss_rows", new DbArray { new DbObject { { "id", 3 }, { "name", "c" } }, new DbObject { { "id", 4 }, { "qty", 1 } } });
                Assert.Equal(1, db.Update("t_ss_rows", new { qty = 7 }, new { id = 2 }));
                // At this point id 2 has qty 7, so the condition matches id 3 (qty NULL) and id 4,
                // giving 2.
                Assert.Equal(2, db.Update("t_ss_rows", new DbObject { { "name", "z" } }, "qty is null or id=4"));
                Assert.Equal(7, db.QueryItem("SELECT qty FROM t_ss_rows WHERE id=@id", new { id = 2 }).GetInt32("qty"));
                // @p0 binds to the first extra argument, 1.
                Assert.Equal("a", db.Single("SELECT name FROM t_ss_rows WHERE id=@p0", 1).GetString("name"));
                // Single returns null when there is no row, whereas QueryItem below returns an
                // empty object.
                Assert.Null(db.Single("SELECT name FROM t_ss_rows WHERE id=9"));
                Assert.True(db.QueryItem("SELECT name FROM t_ss_rows WHERE id=9").IsEmpty());
                Assert.True(db.Exists("t_ss_rows", new { name = "b" }));
                Assert.False(db.Exists("t_ss_rows", "name='q'"));
                Assert.True(db.ExistsSql("SELECT 1 FROM t_ss_rows WHERE qty>@q", new Dictionary<string, object> { { "q", 6 } }));
                Assert.Equal(4, db.GetRowsCount("t_ss_rows"));
                Assert.Equal(4, db.QueryTable("SELECT * FROM t_ss_rows").Rows.Count);
                DataSet ds = db.QueryDataSet("SELECT id FROM t_ss_rows; SELECT name FROM t_ss_rows WHERE id=@id", new { id = 1 });
                Assert.Equal(2, ds.Tables.Count);
                Assert.Equal("a", ds.Tables[1].Rows[0]["name"]);
                // The anonymous object becomes the filter ahead of the GROUP BY and ORDER BY
                // clauses; only id 2 has qty 7, so its name b forms the single group.
                Assert.Equal("b", db.QueryWhere("SELECT name, count(*) AS c FROM t_ss_rows", "GROUP BY name", "ORDER BY name", new { qty = 7 }).Rows[0]["name"]);
                Assert.Equal(new[] { 1, 2, 3, 4 }, db.Query("SELECT id FROM t_ss_rows ORDER BY id").AsArray<int>("id"));
                Assert.Equal(1, db.Execute2("UPDATE t_ss_rows SET qty=@q WHERE id=@id", new List<SqlParameter> { db.AddParameter("@q", 9), db.AddParameter("@id", 1) }));
                // Delete refuses an empty or null condition instead of clearing the table.
                Assert.Throws<ResultException>(() => db.Delete("t_ss_rows", ""));
                Assert.Throws<ResultException>(() => db.Delete("t_ss_rows", null));
                Assert.Equal(1, db.Delete("t_ss_rows", new { id = 1 }));
                // Ids 2, 3 and 4 remain after the first delete, so id>1 removes 3 rows.
                Assert.Equal(3, db.Delete("t_ss_rows", "id>1"));
                Assert.Throws<SqlException>(() => db.Query("SELECT no_such_column FROM t_ss_rows"));
            }
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            using (DbBase db = NewTable("t_ss_tran", "id int, name nvarchar(50)"))
            {
                db.BeginTransaction();
                db.Insert("t_ss_tran", new { id = 1, name = "rolled" });
                // Inside the open transaction, the uncommitted row is already visible to the same
                // DbBase.
                Assert.Equal(1, db.QueryWhere("SELECT id FROM t_ss_tran", null, null, new { name = "rolled" }).Rows.Count);
                db.Rollback();
                db.BeginTransaction();
                db.Insert("t_ss_tran", new { id = 2, name = "kept" });
                db.Commit();
                using (var db2 = new DbBase(P))
                {
                    // A separate DbBase uses the committable form of the transaction calls; id 3
                    // is committed here and id 5 below is rolled back.
                    db2.BeginCommittableTransaction();
                    db2.Insert("t_ss_tran", new { id = 3, name = "committable" });
                    db2.CommitTransaction();
                }
                using (var db2 = new DbBase(P))
                {
                    db2.BeginCommittableTransaction();
                    db2.Insert("t_ss_tran", new { id = 5, name = "rolled" });
                    db2.Rollback();
                }
                db.Execute("CREATE PROCEDURE p_ss_add(pid int, pname varchar) LANGUAGE sql AS 'INSERT INTO t_ss_tran VALUES (pid, pname)'");
                db.ExecuteProc("p_ss_add", new List<SqlParameter> { db.AddParameter("@pid", 4), db.AddParameter("@pname", "proc") });
                // Ids 1 and 5 were rolled back, which leaves 2, 3 and the procedure's 4 in id
                // order.
                Assert.Equal(new[] { "kept", "committable", "proc" }, db.Query("SELECT name FROM t_ss_tran ORDER BY id").AsArray<string>("name"));
            }
        }

        [Fact]
        public void EveryDbClassOpensItsSetting()
        {
            var dbs = new DbFactory[] { new DbAny("DbReport"), new DbMaster(), new DbMaster(P), new DbStock(P), new DbReport(P), new DbReportStock(P), new DbPower(P),
                new DbTemp(P), new DbLog(P), new DbVip(P), new DbFollow(P), new DbAirbase(P), new DbLabel(), new DbLabel(P), new DbBase("Data Source=127.0.0.1,14330;Initial Catalog=cloud_x;User ID=sa;Password=sa"),
                new DbBase(P, "127.0.0.1,14330", "cloud_y", "sa", "sa"), new DbStock(P, "127.0.0.1,14330", "cloud_z", "sa", "sa") };
            foreach (DbFactory db in dbs)
            {
                // Each instance is disposed inside the loop, and Database is read afterwards, so
                // it must stay readable after disposal.
                using (db)
                {
                    Assert.Equal(1, db.QueryItem("SELECT 1 AS one").GetInt32("one"));
                }
            }
            // DbAny takes a class name, and "DbReport" resolves to the cloud_report database.
            Assert.Equal("cloud_report", dbs[0].Database);
            Assert.Equal("cloud_master", dbs[1].Database);
            Assert.Equal("cloud_y", dbs[15].Database);
        }

        [Fact]
        public void MergeInsertsOnceAndUpdatesMatches()
        {
            using (DbBase db = NewTable("t_ss_merge", "id int, code nvarchar(20), qty int"))
            {
                // InsertMerge returns 1 when it inserts, 0 when a row already matches the
                // condition, and -1 when the condition is null.
                Assert.Equal(1, db.InsertMerge("t_ss_merge", new { id = 1, code = "A", qty = 1 }, new { code = "A" }));
                Assert.Equal(0, db.InsertMerge("t_ss_merge", new { id = 2, code = "A", qty = 2 }, new { code = "A" }));
                Assert.Equal(-1, db.InsertMerge("t_ss_merge", new { id = 2 }, null));
                // A code A row exists, so it is updated; the final A:1:5 shows that qty changed
                // but id stayed 1.
                Assert.Equal(1, db.UpdateMerge("t_ss_merge", new { id = 9, qty = 5 }, new { code = "A" }));
                // No code B row exists, so UpdateMerge inserts one with id 3, qty 6 and code B
                // taken from the condition.
                Assert.Equal(1, db.UpdateMerge("t_ss_merge", new { id = 3, qty = 6 }, new { code = "B" }));
                Assert.Equal(1, db.InsertMerge("t_ss_merge", new { id = 4, code = (string)null, qty = (int?)null }, new { id = 4 }));
                Assert.True(db.Exists("t_ss_merge", "id=4 and code is null and qty is null"));
                // Null values are written as NULL, which is why qty prints empty in C:4: below.
                Assert.Equal(1, db.UpdateMerge("t_ss_merge", new { qty = (int?)null, code = "C" }, new { id = 4 }));
                Assert.Equal(new[] { "A:1:5", "B:3:6", "C:4:" }, db.Query("SELECT code, id, qty FROM t_ss_merge ORDER BY code").ConvertAll(r => r.GetString("code") + ":" + r.GetInt32("id") + ":" + r.GetString("qty")));
                // 条件中的键列同时出现在 values 中
                Assert.Equal(1, db.UpdateMerge("t_ss_merge", new { id = 4, qty = 8 }, new { id = 4 }));
                // No id 6 row exists, so this inserts D with qty NULL.
                Assert.Equal(1, db.UpdateMerge("t_ss_merge", new { id = 6, code = "D" }, new { id = 6 }));
                Assert.Equal(new[] { "C:4:8", "D:6:" }, db.Query("SELECT code, id, qty FROM t_ss_merge WHERE id >= 4 ORDER BY code").ConvertAll(r => r.GetString("code") + ":" + r.GetInt32("id") + ":" + r.GetString("qty")));
            }
        }
    }
}
