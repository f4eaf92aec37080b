/*
 * Exercises SQL Server bulk insert and table-valued parameters against real tables. The first test
 * loads a DataTable with UpdateBatch and checks that nulls, decimals and times survive, and that
 * each batch follows the connection's transaction state. The second registers a table type and a
 * key list as parameters and joins them into several queries until ClearParameters removes them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 13: 批量导入; 任务 14: 表值参数
    public class BulkTests
    {
        [Fact]
        public void UpdateBatchCopiesTheRows()
        {
            using (DbBase db = SqlServerTests.NewTable("t_ss_bulk", "id int, name nvarchar(20), price decimal(10,2), day datetime"))
            {
                var dt = new DataTable();
                dt.Columns.Add("id", typeof(int));
                dt.Columns.Add("name", typeof(string));
                dt.Columns.Add("price", typeof(decimal));
                dt.Columns.Add("day", typeof(DateTime));
                dt.Rows.Add(1, "甲", 1.25m, new DateTime(2024, 1, 2));
                // Row 2 has a null name and row 3 a DBNull day, so both kinds of missing value are
                // checked on the way back.
                dt.Rows.Add(2, null, 10m, new DateTime(2024, 1, 3, 4, 5, 6));
                dt.Rows.Add(3, "丙", -0.5m, DBNull.Value);
                db.UpdateBatch("t_ss_bulk", dt);
                DbArray rows = db.Query("SELECT * FROM t_ss_bulk ORDER BY id");
                Assert.Equal(new[] { "甲", null, "丙" }, rows.AsArray<string>("name"));
                Assert.Equal(new[] { 1.25m, 10m, -0.5m }, rows.AsArray<decimal>("price"));
                Assert.Equal(new DateTime(2024, 1, 3, 4, 5, 6), rows[1].GetDateTime("day"));
                Assert.Equal(DBNull.Value, rows[2]["day"]);
                // 连接未打开时先打开; 事务中导入的行随事务回滚; 事务结束后照常导入
                using (var fresh = new DbBase(SqlServerTests.P))
                {
                    // Count trace: db's 3 rows, plus 3 here, 0 from the rolled-back batch and 3
                    // after the empty commit, gives the 9 asserted below.
                    fresh.UpdateBatch("t_ss_bulk", dt);
                    fresh.BeginTransaction();
                    fresh.UpdateBatch("t_ss_bulk", dt);
                    fresh.Rollback();
                    fresh.BeginTransaction();
                    fresh.Commit();
                    fresh.UpdateBatch("t_ss_bulk", dt);
                }
                Assert.Equal(9, db.GetRowsCount("t_ss_bulk"));
            }
        }

        [Fact]
        public void TableParametersJoinTheQuery()
        {
            using (DbBase db = SqlServerTests.NewTable("t_ss_tvp", "code nvarchar(20), qty int"))
            {
                db.Execute("INSERT INTO t_ss_tvp VALUES ('A', 1), ('B', 2), ('C', 3)");
                // Dropping and recreating the table type lets the test rerun, and
                // AddParameterTable names this type for the parameter.
                db.Execute("if object_id('type_ss_qty')<>0 drop table type_ss_qty;\r\nDROP TYPE IF EXISTS type_ss_qty; CREATE TYPE type_ss_qty AS TABLE (code nvarchar(20), add_qty int)");
                var adds = new DataTable();
                adds.Columns.Add("code", typeof(string));
                adds.Columns.Add("add_qty", typeof(int));
                adds.Rows.Add("A", 10);
                adds.Rows.Add("C", 30);
                db.AddParameterTable("@adds", "type_ss_qty", adds);
                DbArray keys = JsonHelper.JsonToDbArray("[{\"code\":\"B\"},{\"code\":\"C\"}]");
                // AsTableForKey puts the codes into a one-column table whose column is named id,
                // which the queries join on as k.id.
                db.AddParameterKeyList("@keys", keys.AsTableForKey("code"));
                // Only C is in both @adds and @keys, so one row comes back: qty 3 plus add_qty 30
                // is 33.
                Assert.Equal(new[] { 33 }, db.Query("SELECT t.qty + a.add_qty AS total FROM t_ss_tvp t JOIN @adds a ON a.code = t.code JOIN @keys k ON k.id = t.code").AsArray<int>("total"));
                Assert.Equal(new[] { "B", "C" }, db.Query("SELECT t.code FROM t_ss_tvp t WHERE t.code IN (SELECT id FROM @keys) AND t.qty > @min ORDER BY 1", new { min = 0 }).AsArray<string>("code"));
                // 表值参数在 QueryTable、QueryDataSet 之后还能用于下一条语句
                Assert.Equal(2, db.QueryTable("SELECT id FROM @keys").Rows.Count);
                Assert.Equal(2, db.QueryDataSet("SELECT id FROM @keys").Tables[0].Rows.Count);
                Assert.Equal(2, db.Query("SELECT id FROM @keys").Count);
                db.ClearParameters();
                // Once cleared, @keys is no longer declared, so the server rejects the statement.
                Assert.Throws<SqlException>(() => db.Query("SELECT * FROM @keys"));
                Assert.Equal(3, db.GetRowsCount("t_ss_tvp"));
            }
        }
    }
}
