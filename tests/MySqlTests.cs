/*
 * Runs DbBaseMySql against a MariaDB server. One test inserts, updates, looks up, counts and
 * deletes rows in a single table. The other covers a stored procedure, rollback and commit, and
 * parameters registered for later statements. Each test starts from a table that NewTable drops
 * and recreates.
 */
using Cloud.Public.Entity;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 11: MySQL 数据访问(MariaDB)
    public class MySqlTests
    {
        static DbBaseMySql NewTable(string table)
        {
            var db = new DbBaseMySql();
            db.Execute("DROP TABLE IF EXISTS " + table);
            // Dropping first lets each run start from an empty table with the same schema.
            db.Execute("CREATE TABLE " + table + " (id INT PRIMARY KEY, name VARCHAR(50), qty INT)");
            return db;
        }

        [Fact]
        public void RowsAreWrittenAndRead()
        {
            using (DbBaseMySql db = NewTable("t_my_rows"))
            {
                Assert.Equal(1, db.Insert("t_my_rows", new { id = 1, name = "a", qty = 5 }));
                // A dictionary works like an anonymous object here, and its null qty is the value
                // the Update below changes to 7.
                db.Insert("t_my_rows", new Dictionary<string, object> { { "id", 2 }, { "name", "b" }, { "qty", null } });
                Assert.Equal(1, db.Update("t_my_rows", new { qty = 7 }, new { id = 2 }));
                Assert.Equal(7, db.QueryItem("SELECT qty FROM t_my_rows WHERE id=@id", new { id = 2 }).GetInt32("qty"));
                // The extra argument binds to @p0.
                Assert.Equal("a", db.Single("SELECT name FROM t_my_rows WHERE id=@p0", 1).GetString("name"));
                Assert.Null(db.Single("SELECT name FROM t_my_rows WHERE id=9"));
                Assert.True(db.Exists("t_my_rows", new { name = "b" }));
                Assert.False(db.Exists("t_my_rows", "name='z'"));
                Assert.True(db.ExistsSql("SELECT 1 FROM t_my_rows WHERE qty>@q", new { q = 6 }));
                Assert.Equal(2, db.QueryTable("SELECT * FROM t_my_rows").Rows.Count);
                // Grouping by qty gives two groups, one for 5 and one for 7.
                Assert.Equal(2, db.QueryWhere("SELECT qty, count(*) c FROM t_my_rows", "GROUP BY qty", "ORDER BY qty", null).Rows.Count);
                // The anonymous object filters on qty 7, which matches only b.
                Assert.Equal("b", db.QueryWhere("SELECT name FROM t_my_rows", null, null, new { qty = 7 }).Rows[0]["name"]);
                Assert.Equal(new[] { 1, 2 }, db.Query("SELECT id FROM t_my_rows ORDER BY id").AsArray<int>("id"));
                // Execute2 takes its own parameter list and returns the number of affected rows.
                Assert.Equal(1, db.Execute2("UPDATE t_my_rows SET qty=@q WHERE id=@id", new List<MySqlParameter> { db.AddParameter("@q", 9), db.AddParameter("@id", 1) }));
                Assert.Equal(9, db.QueryItem("SELECT qty FROM t_my_rows WHERE id=1").GetInt32("qty"));
                // A blank or null condition is refused with ResultException rather than running a
                // delete without a condition.
                Assert.Throws<ResultException>(() => db.Delete("t_my_rows", " "));
                Assert.Throws<ResultException>(() => db.Delete("t_my_rows", null));
                Assert.Equal(1, db.Delete("t_my_rows", new { id = 1 }));
                Assert.Equal(1, db.Delete("t_my_rows", "id=2"));
            }
        }

        [Fact]
        public void ProceduresAndTransactions()
        {
            using (DbBaseMySql db = NewTable("t_my_tran"))
            {
                db.Execute("DROP PROCEDURE IF EXISTS p_my_add");
                db.Execute("CREATE PROCEDURE p_my_add(IN pid INT, IN pname VARCHAR(50)) INSERT INTO t_my_tran(id, name, qty) VALUES (pid, pname, 0)");
                // ExecuteProc reports one affected row for the procedure's single insert.
                Assert.Equal(1, db.ExecuteProc("p_my_add", new List<MySqlParameter> { db.AddParameter("pid", 1), db.AddParameter("pname", "proc") }));
                db.BeginTransaction();
                db.Insert("t_my_tran", new { id = 2, name = "rolled", qty = 1 });
                db.Rollback();
                db.BeginTransaction();
                db.Insert("t_my_tran", new { id = 3, name = "kept", qty = 1 });
                db.Commit();
                // Row 2 was rolled back, so only the procedure's row and the committed row remain.
                Assert.Equal(new[] { "proc", "kept" }, db.Query("SELECT name FROM t_my_tran ORDER BY id").AsArray<string>("name"));
                // AddParameter 登记的全局参数用于之后的每条语句
                db.ClearParameters();
                db.AddParameter("@g", 5);
                Assert.Equal(5, db.QueryItem("SELECT @g AS g").GetInt32("g"));
            }
        }
    }
}
