/*
 * Covers the dynamic row types and the helpers built on them: typed, case-insensitive reads from
 * DbObject, DataTables from DbArray, lenient JSON parsing and null-free serialization, enum
 * attributes, and mapping DataTable columns onto properties. Each test builds its input inline.
 */
using Cloud.Public.Entity;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 1: 动态行与 JSON; 任务 8: 枚举; 任务 9: 表转对象
    public class DataTests
    {
        [Fact]
        public void DbObjectReadsTypedValuesFromJson()
        {
            DbObject o = JsonHelper.JsonToDbObject("{\"s\":\"1700000000\",\"Id\":\"12\",\"ok\":true,\"price\":1.5,\"day\":\"2024-03-05\",\"ts\":\"0\",\"empty\":null,\"sub\":{\"a\":1},\"rows\":[{\"b\":2},{\"b\":3}]}");
            // Keys match regardless of case: the JSON has Id, while id and ID both read it, and
            // the string 12 converts to a number.
            Assert.Equal(12, o.GetInt32("id"));
            Assert.Equal(12L, o.GetInt64("ID"));
            Assert.True(o.GetBoolean("ok"));
            Assert.Equal(1.5m, o.GetDecimal("price"));
            Assert.Equal(new DateTime(2024, 3, 5), o.GetDateTime("day"));
            // A numeric string is read as a Unix timestamp in seconds and shifted to local time,
            // so 0 gives the local epoch.
            Assert.Equal(TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)), o.GetDateTime("ts"));
            // A missing key gives a fixed default date and a null value gives 0, rather than
            // throwing.
            Assert.Equal(new DateTime(1900, 1, 1), o.GetDateTime("missing"));
            Assert.Equal(0, o.GetInt32("empty"));
            Assert.Equal(1, o.GetObject("sub").GetInt32("a"));
            // GetObject gives null for a value that is not an object, and GetArray gives null for
            // an absent key.
            Assert.Null(o.GetObject("day"));
            Assert.Equal(new[] { 2, 3 }, o.GetArray("rows").AsArray<int>("b"));
            Assert.Null(o.GetArray("missing"));
            // 毫秒时间戳 (13 位) 与秒时间戳是同一时刻
            Assert.Equal(o.GetDateTime("s"), JsonHelper.JsonToDbObject("{\"ms\":\"1700000000000\"}").GetDateTime("ms"));
            // 可空、枚举与 Guid 类型
            o.Set("n", 7);
            o.Set("g", "0f8fad5b-d9cb-469f-a165-70867728950e");
            o.Set("d", "Friday");
            Assert.Equal(7, o.GetValue<int?>("n"));
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), o.GetValue<Guid>("g"));
            Assert.Equal(DayOfWeek.Friday, o.GetValue<DayOfWeek>("d"));
            // 直接保存的 DbObject,以及用键/值构造的对象同样不区分大小写
            o.Set("inner", new DbObject("Code", "x"));
            Assert.Equal("x", o.GetObject("INNER").GetString("code"));
            // Text that is not valid JSON gives an empty object or array instead of an exception.
            Assert.True(JsonHelper.JsonToDbObject("not json").IsEmpty());
            Assert.True(JsonHelper.JsonToDbArray("{").IsEmpty());
        }

        [Fact]
        public void CheckIsNullThrowsResultExceptionForMissingValue()
        {
            DbObject o = DbObject.ParseObject(new { name = "x", none = (string)null });
            o.CheckIsNull("name", "name 不能为空");
            // CheckIsNull throws when the value is null and uses the given text as the message.
            var ex = Assert.Throws<ResultException>(() => o.CheckIsNull("none", "none 不能为空"));
            Assert.Equal("none 不能为空", ex.Message);
        }

        [Fact]
        public void DbArrayBuildsTables()
        {
            DbArray rows = JsonHelper.JsonToDbArray("[{\"code\":\"A\",\"qty\":1.5},{\"code\":\"B\",\"qty\":2}]");
            // The second argument names the single key column, and the codes become its rows in
            // order.
            DataTable keys = rows.AsTableForKey("code", "id");
            Assert.Equal("id", keys.Columns[0].ColumnName);
            Assert.Equal(new[] { "A", "B" }, keys.Rows.Cast<DataRow>().Select(r => (string)r["id"]));
            DataTable all = rows.AsDataTable();
            // With 1.5 and 2 in qty the column is inferred as decimal, so the 2 reads back as 2m.
            Assert.Equal(typeof(decimal), all.Columns["qty"].DataType);
            Assert.Equal(2m, all.Rows[1]["qty"]);
            Assert.Empty(new DbArray().AsDataTable().Columns);
            // 首行或其他行中的空值
            DataTable nulls = JsonHelper.JsonToDbArray("[{\"code\":null,\"qty\":1},{\"code\":\"B\",\"qty\":null}]").AsDataTable();
            // A null in the first row still creates the code column, and a later null is stored as
            // DBNull.
            Assert.Equal("B", nulls.Rows[1]["code"]);
            Assert.Equal(DBNull.Value, nulls.Rows[1]["qty"]);
        }

        [Fact]
        public void DbObjectSurvivesBinarySerialization()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var ms = new System.IO.MemoryStream())
            {
                // A round trip through BinaryFormatter keeps the case-insensitive lookup: Code is
                // written and code is read.
                formatter.Serialize(ms, new DbObject { { "Code", "A" } });
                ms.Position = 0;
                Assert.Equal("A", ((DbObject)formatter.Deserialize(ms)).GetString("code"));
            }
        }

        [Fact]
        public void JsonHelperSkipsNullsAndLimitsProperties()
        {
            var model = new CloudAssemblyEntity { DllName = "a.dll", ClassName = null, Success = true };
            string json = model.ModelToJson();
            Assert.DoesNotContain("ClassName", json);
            Assert.Equal("a.dll", json.JsonToModel<CloudAssemblyEntity>().DllName);
            var keep = new JsonSerializerSettings { ContractResolver = new LimitPropsContractResolver(new[] { "DllName" }) };
            // With the default flag the resolver keeps only the listed properties. With false it
            // keeps all the others, leaving Success and No_Log.
            Assert.Equal("{\"DllName\":\"a.dll\"}", JsonConvert.SerializeObject(model, keep));
            var drop = new JsonSerializerSettings { ContractResolver = new LimitPropsContractResolver(new[] { "DllName", "ClassName", "MethodName", "MessageInfo" }, false) };
            Assert.Equal("{\"Success\":true,\"No_Log\":false}", JsonConvert.SerializeObject(model, drop));
        }

        public enum Colour
        {
            [Description("红色")]
            [Field("col_red", 2)]
            Red = 1,
            Blue = 5
        }

        [Fact]
        public void EnumHelperReadsDescriptionsAndFields()
        {
            var items = EnumHelper.QueryEnumItemList<Colour>();
            // Blue has no Description, so its name is also its text.
            Assert.Equal(new[] { "Red:红色:1", "Blue:Blue:5" }, items.Select(i => i.name + ":" + i.text + ":" + i.value));
            int? sub;
            // Field gives the column name and its number. Blue has no Field attribute, so it falls
            // back to its name and a null number.
            Assert.Equal("col_red", EnumHelper.GetField(Colour.Red, out sub));
            Assert.Equal(2, sub);
            Assert.Equal("Blue", EnumHelper.GetField(Colour.Blue, out sub));
            Assert.Null(sub);
        }

        public class Row
        {
            public string Name { get; set; }
            public int? Qty { get; set; }
            public DateTime Day { get; set; }
            public double Rate { get; set; }
            public decimal Price { get; set; }
        }

        [Fact]
        public void ToListConvertsColumnsByPropertyName()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Qty", typeof(string));
            dt.Columns.Add("Day", typeof(string));
            dt.Columns.Add("Rate", typeof(string));
            dt.Columns.Add("Price", typeof(decimal));
            dt.Rows.Add("a", "7", "2024-01-02", "0.5", 3.25m);
            dt.Rows.Add("b", DBNull.Value, "2024-01-03", "1", 1m);
            // Columns map to properties by name: strings convert to int?, DateTime and double, and
            // DBNull becomes null.
            var list = dt.ToList<Row>();
            Assert.Equal(7, list[0].Qty);
            Assert.Equal(new DateTime(2024, 1, 2), list[0].Day);
            Assert.Equal(0.5, list[0].Rate);
            Assert.Equal(3.25m, list[0].Price);
            Assert.Null(list[1].Qty);
        }
    }
}
