/*
 * Covers the request-parameter entity and its single-value wrapper: key lookup and replacement, a
 * menu id with a fallback key, a page size with a fallback when zeroed, SQL fragments built on
 * per-user permission tables, and text-to-type conversion. Each test builds its own entity, so the
 * tests share no state.
 */
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 2: 请求参数
    public class ParamTests
    {
        [Fact]
        public void ParametersAreReadAndSetByKey()
        {
            var p = new CloudParamEntity { UserId = "007" };
            // Setting an existing key replaces its value instead of adding a second item, so after
            // 12 and then 13 there is one "Qty" entry holding 13.
            p.Set("Qty", "12");
            p.Set("Qty", "13");
            p.Set("filter_depot", "1");
            Assert.Single(p.Items, i => i.Key == "Qty");
            // The indexer and Get match keys in any case, while CheckParameter below accepts only
            // the exact casing used in Set.
            Assert.Equal(13, p["qty"].AsInt32);
            Assert.Equal("13", p.Get("QTY").AsString);
            // A missing key yields a parameter whose Value is an empty string rather than null.
            Assert.Equal("", p["none"].Value);
            Assert.True(p.CheckParameter("Qty"));
            Assert.False(p.CheckParameter("qty"));
            // With filter_depot set, the depot check is expected to be on while the style check
            // stays off.
            Assert.True(p.byCheckDepot);
            Assert.False(p.byCheckStyle);
            Assert.True(p.CheckStyle("filter_depot"));
        }

        [Fact]
        public void MenuIdFallsBackToSystemMenuId()
        {
            var p = new CloudParamEntity();
            p.Set("system_menu_id", "9");
            // With only system_menu_id set, MenuId reads 9 from it; once MenuId itself is set to
            // 4, that key wins.
            Assert.Equal(9, p.MenuId);
            p.Set("MenuId", "4");
            Assert.Equal(4, p.MenuId);
        }

        [Fact]
        public void PageSizeReadsSettingOnlyWhenZero()
        {
            var p = new CloudParamEntity();
            Assert.Equal(20, p.PageSize);
            p.PageSize = 0;
            // The default is 20; after 0 is assigned, the getter returns the configured value, 30
            // here, instead of zero.
            Assert.Equal(30, p.PageSize);
        }

        [Fact]
        public void PowerSqlUsesPowerDbAndUserId()
        {
            var p = new CloudParamEntity { UserId = "8" };
            // 用户编号只作为 [] 内的表名
            Assert.Equal("select power.id from cloud_power.dbo.[power_dpt8] as power where access = 1", p.GetDepot(0, null));
            // Mode 1 with a column name adds selection=1 and a match of power.id to that column;
            // mode 0 with null or empty stops at the access filter.
            Assert.Equal("select power.id from cloud_power.dbo.[power_sty8] as power where access = 1 and selection=1 and power.id=t.style_id", p.GetStyle(1, "t.style_id"));
            Assert.Contains(".dbo.[power_outdpt8] ", p.GetOutdpt(0, ""));
            Assert.Contains(".dbo.[power_setdpt8] ", p.GetSetdpt(0, ""));
            Assert.Contains(".dbo.[power_getdpt8] ", p.GetGetdpt(0, ""));
            Assert.Contains(".dbo.[power_jms8] ", p.GetMerchant(0, ""));
            Assert.Contains(".dbo.[power_supp8] ", p.GetSupplier(0, ""));
            Assert.Equal("cloud_power.dbo.[power_jms8]", p.PowerJmsTable);
            Assert.Equal("cloud_power.dbo.[power_supp8]", p.PowerSuppTable);
            Assert.Equal("cloud_power.dbo.[power_sty8]", p.PowerStyleTable);
            Assert.Equal("cloud_power.dbo.[power_dpt8]", p.PowerDepotTable);
            Assert.Equal("cloud_power.dbo.[power_setdpt8]", p.PowerSetdptTable);
            Assert.Equal("cloud_power.dbo.[power_getdpt8]", p.PowerGetdptTable);
        }

        [Fact]
        public void CloudParameterConvertsValues()
        {
            // Text that is not a number converts to 0 rather than throwing; "1" and "True" both
            // count as true, but ToBool rejects "yes".
            Assert.Equal(0, new CloudParameter("a", "x1", CloudDataType.Varchar).AsInt32);
            Assert.True(new CloudParameter("a", "1", CloudDataType.Varchar).AsBoolean);
            Assert.True(new CloudParameter("a", "True", CloudDataType.Varchar).AsBoolean);
            Assert.False(new CloudParameter("a", "yes", CloudDataType.Varchar).ToBool());
            Assert.Equal(12345678901L, new CloudParameter("a", "12345678901", CloudDataType.Varchar).AsInt64);
            Assert.Equal(2.5m, new CloudParameter("a", "2.5", CloudDataType.Varchar).AsDecimal);
            Assert.Equal(2.5f, new CloudParameter("a", "2.5", CloudDataType.Varchar).AsFloat);
            Assert.Equal(new System.DateTime(2024, 5, 6), new CloudParameter("a", "2024-05-06", CloudDataType.Varchar).AsDateTime);
            Assert.Equal("v", new CloudParameter("a", "{\"k\":\"v\"}", CloudDataType.Varchar).AsDbObject.GetString("k"));
            // Whitespace-only text gives an empty object instead of a parse error.
            Assert.True(new CloudParameter("a", " ", CloudDataType.Varchar).AsDbObject.IsEmpty());
            Assert.Equal(2, new CloudParameter("a", "[{},{}]", CloudDataType.Varchar).AsDbArray.Count);
        }
    }
}
