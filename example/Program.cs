/*
 * Builds and fills an example_order table, then registers the Total method of OrderBusiness under
 * the API code example.order.total in plat_api. It looks that code up again through ApiHelper and
 * calls it through DllHelper, printing the result as JSON. Total reads the code from Params and
 * queries through the SqlConnection property.
 */
using System;
using System.Data.SqlClient;

namespace Cloud.Public.Example
{
    /// <summary>
    /// 调用方的业务类: 按商品编码汇总订单数量
    /// </summary>
    public class OrderBusiness : IBaseBusiness
    {
        public CloudParamEntity Params { get; set; }
        public SqlConnection SqlConnection { get; set; }

        public CloudDataEntity Total()
        {
            using (DbBase db = new DbBase(SqlConnection))
            {
                // With the sample rows and code A100, count gives 2 and sum gives 3 + 4 = 7; the
                // B200 row is left out by the WHERE filter.
                DbObject sum = db.QueryItem("SELECT count(*) AS n, sum(qty) AS total FROM example_order WHERE code=@code", new { code = Params["code"].AsString });
                return new CloudDataEntity { RecordCount = sum.GetInt32("n"), Data = sum.GetString("total"), MessageInfo = "商品 " + Params["code"].AsString + " 的订单数量" };
            }
        }
    }

    /// <summary>
    /// 示例: 登记接口编码,写入订单,再经 ApiHelper 与 DllHelper 调用业务类
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            CloudParamEntity p = new CloudParamEntity { ApiCode = "example.order.total", UserId = "example" };
            p.Set("code", "A100");
            using (DbBase db = new DbBase(p))
            {
                db.Execute("if object_id('example_order')<>0 drop table example_order;\r\nCREATE TABLE example_order (id int, code nvarchar(20), qty int)");
                db.Insert("example_order", new { id = 1, code = "A100", qty = 3 });
                db.Insert("example_order", new { id = 2, code = "A100", qty = 4 });
                db.Insert("example_order", new { id = 3, code = "B200", qty = 9 });
                // Deleting any row for this API code first means a re-run does not register the
                // same code a second time.
                db.Delete("plat_api", new { api_code = p.ApiCode });
                db.Insert("plat_api", new { api_code = p.ApiCode, api_dllname = typeof(Program).Assembly.Location, api_classname = typeof(OrderBusiness).FullName, api_methodname = "Total", no_log = 0, states = 1 });
            }
            CloudAssemblyEntity api = ApiHelper.GetApi(p.ApiCode);
            CloudDataEntity result = DllHelper.InvokeMethod(api, p);
            Console.WriteLine(result.ModelToJson());
        }
    }
}
