/*
 * Static helpers that derive database names, keys, ids and paths from configuration. Most database
 * names are the Initial Catalog parsed from a connection string read through ConfigHelper. TempDB
 * and an explicitly set PowerDB are instead used as plain names. The class also produces
 * time-prefixed ids and temp table names. It checks request credentials against the AppKey
 * setting, an MD5 signature and a Redis entry.
 */
using Cloud.Public.Helper;
using System;
using System.Data.SqlClient;
using System.Web;
using System.IO;
using System.Web.Hosting;

namespace Cloud.Public
{
    public static class CloudHelper
    {
        /// <summary>
        /// 获取类库所在的目录
        /// </summary>
        public static string LibraryDirectory()
        {
            return AppPath()+ "\\bin";
        }
        public static string TempName()
        {
            // Produces TEMP, then the current date as eight digits, then a NewId2 number, so each
            // call gives a new name.
            return "TEMP" + DateTime.Now.ToString("yyyyMMdd") + NewId2().ToString() ;
        }

        /// <summary>
        /// 根据数据库名称获取key
        /// </summary>
        public static string DbKey()
        {
            SqlConnectionStringBuilder constr = new SqlConnectionStringBuilder(GetConString());
            // Hashes the catalog of the ConnectionString setting, whereas BaseDBKey hashes the
            // catalog of the DbBase setting; the two agree only when both settings name the same
            // database.
            return Cloud.Public.Helper.MD5Helper.Encrypt32(constr.InitialCatalog);
        }
        public static bool FileExists(string str)
        {
            return System.IO.File.Exists(str);
        }
        /// <summary>
        /// 应用程序所在目录
        /// </summary>
        public static string AppPath()
        {
            return HostingEnvironment.MapPath("~");
        }
        public static string GetConString()
        {
            return ConfigHelper.GetValue("ConnectionString");
        }
        public static string GetAppConfig(string name)
        {
            return ConfigHelper.GetValue(name);
        }

        /// <summary>
        /// 当前默认数据库
        /// </summary>
        public static string GetDataBase()
        {
            return BaseDB();
        }

        /// <summary>
        /// 获取当前连接字符串
        /// </summary>
        public static string GetConnDbName(string constr)
        {
            SqlConnectionStringBuilder consqlstrd = new SqlConnectionStringBuilder(constr);
            return consqlstrd.InitialCatalog;
        }

        public static string NewId()
        {
            // The GUID's first eight bytes are read as a long and formatted to 19 digits, with a
            // leading minus when negative. Skipping two characters and keeping 17, then prefixing
            // the two-digit year, yields a 19-character id.
            string key = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0).ToString("D19");
            return DateTime.Now.ToString("yy")+key.Substring(2, 17);
        }
        public static string DateTimestamp2()
        {
            return System.DateTime.Now.ToString("yyyyMMddHHmmssFFFFFFF");
        }
        public static long NewId2()
        {
            string key = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0).ToString("D19");
            // Builds the same digits as NewId, parsed into a long.
            return Convert.ToInt64(DateTime.Now.ToString("yy") + key.Substring(2, 17));
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }
        /// <summary>
        /// 当前默认权限数据库
        /// </summary>
        public static string PowerDB()
        {
            string power = ConfigHelper.GetValue("PowerDB");
            if (string.IsNullOrWhiteSpace(power))
            {
                // When PowerDB is not configured, the name is the base database name plus _Power,
                // for example Shop becomes Shop_Power.
                power = BaseDB() + "_Power";
            }
            return power;
        }
        public static string PowerDB_Name
        {
            get { return PowerDB(); }
        }
        public static string BaseDB()
        {
            string conname = ConfigHelper.GetValue("DbBase");
            return GetConnDbName(conname);
        }
        public static string BaseDB_Name
        {
            get { return BaseDB(); }
        }
        /// <summary>
        /// 当前数据库key
        /// </summary>
        public static string BaseDBKey()
        {
            string conname = ConfigHelper.GetValue("DbBase");
            return Cloud.Public.Helper.MD5Helper.Encrypt32(GetConnDbName(conname));
        }

        public static string MasterDB()
        {

            string conname = ConfigHelper.GetValue("DbMaster");
            return GetConnDbName(conname);
        }
        public static string MasterDB_Name
        {
            get { return MasterDB(); }
        }
        public static string TempDB()
        {

            // Returned as the raw setting, not parsed as a connection string.
            return ConfigHelper.GetValue("TempDB");
        }
        public static string TempDB_Name
        {
            get { return TempDB(); }
        }
        /// <summary>
        /// 获取当前服务量的数据库名称
        /// </summary>
        public static string StockDB()
        {
            string conname = ConfigHelper.GetValue("DbStock");
            return GetConnDbName(conname);
        }
        public static string StockDB_Name
        {
            get { return StockDB(); }
        }
        /// <summary>
        /// 获取当前服务量的数据库名称
        /// </summary>
        public static string ReportDB()
        {
            string conname = ConfigHelper.GetValue("DbReport");
            return GetConnDbName(conname);
        }
        public static string ReportDB_Name
        {
            get { return ReportDB(); }
        }
        public static string TempTable()
        {
            // Joins the temp database name with .dbo. and a fresh TempName, giving a new
            // three-part name on each call.
            return TempDB() + ".dbo." + TempName();
        }

        /// <summary>
        /// 验证signkey是否有效
        /// </summary>
        public static bool CheckSign(string signkey, string key)
        {
            // The expected signature is the MD5 of a fixed prefix joined to key with a |
            // separator. The match is exact and case-sensitive, so the caller must send the hash
            // in the letter case Encrypt32 produces.
            if (signkey == Cloud.Public.Helper.MD5Helper.Encrypt32(_signkey(key)))
            {
                return true;
            }
            return false;
        }

        private static string _signkey(string _key)
        {
            return "SIGN_SALT_PLACEHOLDER|" + _key;
        }
        /// <summary>
        /// key是否有效
        /// </summary>
        public static bool CheckKey(string key)
        {
            // An empty or null key is rejected even when the AppKey setting is itself empty.
            if (!string.IsNullOrEmpty(key) && _key() == key)
            {
                return true;
            }
            return false;
        }
        public static string GetKeyMsg()
        {
            return "用户身份标识校验失败，请重试！";
        }
        private static string _key()
        {
            return ConfigHelper.GetValue("AppKey");
        }
        /// <summary>
        /// 验证userkey是否有效
        /// </summary>
        public static bool CheckUserSign(string usersign)
        {
            using (RedisHelper RedisHelper = new RedisHelper())
            {
                // A sign is valid only while Redis holds a non-blank string under it.
                // RedisHelper.GetString returns null for an empty sign or a failed read, so both
                // count as invalid.
                if (string.IsNullOrWhiteSpace(RedisHelper.GetString(usersign)))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
