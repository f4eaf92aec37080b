/*
 * Tests how business methods are found in a dll and invoked. OrderBusiness implements
 * IBaseBusiness, so invokers set its Params and SqlConnection before the call, while PlainBusiness
 * receives the connection and request as method arguments. The tests go through a plat_api row,
 * through each Invoke variant, through the 901 errors for missing classes and methods, and through
 * path lookups inside a hosted ASP.NET domain.
 */
using Cloud.Public.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Cloud.Public.Tests
{
    /// <summary>调用方的业务类: 实现 IBaseBusiness</summary>
    public class OrderBusiness : IBaseBusiness
    {
        public CloudParamEntity Params { get; set; }
        public SqlConnection SqlConnection { get; set; }

        public CloudDataEntity Total()
        {
            using (var db = new DbBase(SqlConnection))
            {
                DbObject sum = db.QueryItem("SELECT count(*) AS n, sum(qty) AS total FROM t_dll_order WHERE code=@code", new { code = Params["code"].AsString });
                // For code A the rows with qty 2 and 5 give n = 2 and total = 7, and the total is
                // returned as text.
                return new CloudDataEntity { RecordCount = sum.GetInt32("n"), Data = sum.GetString("total") };
            }
        }

        public string Who()
        {
            // The text shows which invokers supply a connection.
            return Params.Data + "|" + (SqlConnection == null ? "no connection" : "connection");
        }
    }

    /// <summary>调用方的业务类: 普通类</summary>
    public class PlainBusiness
    {
        public object Echo(SqlConnection con, CloudParamEntity p)
        {
            // database is null when no connection is passed, and it is then left out of the JSON.
            return new { p.ApiCode, database = con == null ? null : new SqlConnectionStringBuilder(con.ConnectionString).InitialCatalog };
        }

        public object FromJson(CloudParamEntity p)
        {
            return JsonHelper.JsonToDbObject(p.Data);
        }
    }

    // 任务 19: 接口查找与调用; 任务 20: Web 应用路径
    public class DllTests
    {
        /// <summary>
        /// Path of this test assembly, which serves as the business dll for every call.
        /// </summary>
        static readonly string Dll = new System.Uri(typeof(DllTests).Assembly.CodeBase).LocalPath;

        static CloudAssemblyEntity Api(string className, string method)
        {
            return new CloudAssemblyEntity { DllName = Dll, ClassName = className, MethodName = method };
        }

        [Fact]
        public void ApiCodeRunsTheBusinessMethodItNames()
        {
            // A fresh api code on each run keeps the inserted plat_api row from colliding with one
            // from an earlier run.
            string code = "order.total." + System.Guid.NewGuid().ToString("n");
            using (DbBase db = SqlServerTests.NewTable("t_dll_order", "code nvarchar(10), qty int"))
            {
                db.Execute("INSERT INTO t_dll_order VALUES ('A', 2), ('A', 5), ('B', 7)");
                // The method is registered as total while the class declares Total, so the lookup
                // does not depend on case.
                db.Insert("plat_api", new { api_code = code, api_dllname = Dll, api_classname = typeof(OrderBusiness).FullName, api_methodname = "total", no_log = 0, states = 1 });
            }
            var p = new CloudParamEntity { ApiCode = code, UserId = "u1" };
            p.Set("code", "A");
            // GetApi reads the registration by code, and InvokeMethod then fills Params, including
            // code=A, and a connection before calling Total.
            CloudDataEntity result = DllHelper.InvokeMethod(ApiHelper.GetApi(p.ApiCode), p);
            Assert.Equal(2, result.RecordCount);
            Assert.Equal("7", result.Data);
        }

        [Fact]
        public void PlainClassesGetTheConnectionAndRequest()
        {
            var p = new CloudParamEntity { ApiCode = "plain.echo" };
            // Whitespace and line breaks are removed so the comparison ignores JSON indentation.
            Assert.Equal("{\"ApiCode\":\"plain.echo\",\"database\":\"cloud_base\"}", DllHelper.InvokePlatMethod(Api(typeof(PlainBusiness).FullName, "Echo"), p).Data.Replace(System.Environment.NewLine, "").Replace(" ", ""));
            // InvokeDefaultMethod passes no connection, so database is missing from the result.
            Assert.Equal("{\"ApiCode\":\"plain.echo\"}", DllHelper.InvokeDefaultMethod(Api(typeof(PlainBusiness).FullName, "echo"), p).Data.Replace(System.Environment.NewLine, "").Replace(" ", ""));
            Assert.Equal("{\"ApiCode\":\"plain.echo\",\"database\":\"cloud_base\"}", DllHelper.InvokeMethod(Api(typeof(PlainBusiness).FullName, "Echo"), p).Data.Replace(System.Environment.NewLine, "").Replace(" ", ""));
            // The string that Who returns is serialized as JSON, hence the quotes, and this
            // invoker sets no connection.
            Assert.Equal("\"x|no connection\"", DllHelper.InvokeLocalMethod(Api(typeof(OrderBusiness).FullName, "Who"), new CloudParamEntity { Data = "x" }).Data);
            // InvokeParamJson puts the raw JSON text into Params.Data.
            Assert.Equal("\"{\\\"k\\\":1}|no connection\"", DllHelper.InvokeParamJson(Api(typeof(OrderBusiness).FullName, "Who"), "{\"k\":1}").Data);
            Assert.Contains("\"k\": 1", DllHelper.InvokeParamJson(Api(typeof(PlainBusiness).FullName, "FromJson"), "{\"k\":1}").Data);
            Assert.Equal(typeof(PlainBusiness).FullName, DllHelper.ClassLocalInstance(Dll, typeof(PlainBusiness).FullName).GetType().FullName);
            // 同一个 dll 只加载一次: 每次得到的是同一个类型
            Assert.Same(DllHelper.ClassLocalInstance(Dll, typeof(PlainBusiness).FullName).GetType(), DllHelper.ClassLocalInstance(Dll, typeof(PlainBusiness).FullName).GetType());
            Assert.IsType<PlainBusiness>(DllHelper.ClassInstance(Dll, typeof(PlainBusiness).FullName));
        }

        [Fact]
        public void MissingClassOrMethodIsError901()
        {
            var p = new CloudParamEntity();
            // Code 901 marks a missing class or method for each invoker tried here.
            var noClass = Assert.Throws<ResultException>(() => DllHelper.InvokeDefaultMethod(Api("Cloud.Public.Tests.NoSuchClass", "Echo"), p));
            Assert.Equal(901, noClass.Code);
            var noMethod = Assert.Throws<ResultException>(() => DllHelper.InvokeLocalMethod(Api(typeof(PlainBusiness).FullName, "NoSuchMethod"), p));
            Assert.Equal(901, noMethod.Code);
            Assert.Equal(901, Assert.Throws<ResultException>(() => DllHelper.InvokeParamJson(Api(typeof(PlainBusiness).FullName, "NoSuchMethod"), "{}")).Code);
        }

        /// <summary>在 ASP.NET 宿主的应用程序域中读取路径</summary>
        public class WebProbe : System.MarshalByRefObject
        {
            public string[] Paths()
            {
                // A worker request for the site root gives CloudHelper a current HttpContext to
                // read paths from.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", "", new StringWriter()));
                return new[] { CloudHelper.AppPath(), CloudHelper.LibraryDirectory(), CloudHelper.FileExists(CloudHelper.LibraryDirectory() + "\\Cloud.Public.dll").ToString(),
                    DllHelper.GetAssembly("Cloud.Public.dll").GetName().Name, (DllHelper.GetAssembly("none.dll") == null).ToString() };
            }
        }

        [Fact]
        public void WebAppPathsComeFromTheHostingEnvironment()
        {
            string site = Path.Combine(Path.GetTempPath(), "site" + System.Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The hosted domain loads WebProbe from the site's bin folder, so every dll beside
            // this assembly is copied there.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Dll), "*.dll"))
            {
                File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
            }
            var probe = (WebProbe)ApplicationHost.CreateApplicationHost(typeof(WebProbe), "/", site);
            string[] paths = probe.Paths();
            // AppPath is the site root and LibraryDirectory is its bin folder. GetAssembly finds
            // Cloud.Public there and returns null for an unknown dll.
            Assert.Equal(site, paths[0].TrimEnd('/'));
            Assert.Equal(site + "/bin", paths[1].Replace("\\", "/").Replace("//", "/"));
            Assert.Equal(new[] { "True", "Cloud.Public", "True" }, new[] { paths[2], paths[3], paths[4] });
        }
    }
}
