/*
 * Carries one API request: the caller identity (UserSign, UserId, UserName), the API code, paging
 * values and a list of named CloudParameter items. Many read-only properties are computed on every
 * access. Reading UserInfo fetches the user record from Redis under UserSign each time, and
 * database names come from configuration through CloudHelper. Lookups through the indexer, Get and
 * Set ignore key case, and a missing key yields a blank Varchar parameter instead of null. The
 * filter checks only test whether a named item exists, and the Power*Table and Get* members build
 * SQL text against per-user tables in the power database.
 */
using Cloud.Public;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cloud.Public
{
    /// <summary>
    /// 接口请求参数
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudParamEntity
    {
        /// <summary>
        /// Backing field for PageSize. A value of 0 makes the getter load the configured default.
        /// </summary>
        [JsonIgnore]
        private int fpagesize;
        /// <summary>
        /// 登录用户信息
        /// </summary>
        [JsonIgnore]
        public DbObject UserInfo
        {
            get
            {
                // Starts as an empty record, so callers get an empty DbObject rather than null
                // when Redis holds nothing under UserSign.
                DbObject ret = new DbObject();
                // A new Redis lookup runs on every read, so User_ID, User_Id, Depot_Id,
                // Merchant_Id, Parent_Id and UserType each trigger their own lookup.
                using (RedisHelper RedisHelper = new RedisHelper())
                {
                    if (RedisHelper.ExistsKey(UserSign))
                    {
                        // The cached CloudParameter keeps the user record as JSON in its Value,
                        // and that JSON is parsed into a DbObject here.
                        ret = JsonHelper.JsonToDbObject(RedisHelper.GetObject<CloudParameter>(UserSign).Value);
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// 登录用户类型
        /// </summary>
        [JsonIgnore]
        public EnumUserType UserType
        {
            get { return (EnumUserType)UserInfo.GetInt32("utype"); }
        }
        /// <summary>
        /// 当前默认数据库用户查询数据key
        /// </summary>
        [JsonIgnore]
        public string UserKey
        {
            get
            {
                // Concatenates the base database name, the literal user_sign, UserSign, User_Id
                // and UserId, then hashes the result. Because User_Id is read from the cached user
                // record, the key changes whenever that record's id changes.
                return Cloud.Public.Helper.MD5Helper.Encrypt32(CloudHelper.BaseDB() + "user_sign" + UserSign + User_Id + UserId);
            }
        }
        /// <summary>
        /// 当前默认数据库key
        /// </summary>
        [JsonIgnore]
        public string DbKey
        {
            get { return CloudHelper.DbKey(); }
        }
        /// <summary>
        /// 用户Token值
        /// </summary>
        public string UserSign { get; set; }
        /// <summary>
        /// 客户端AppKey,可采用MD5加密传输
        /// </summary>
        public string auth_key
        {
            get
            {
                // This property is not marked JsonIgnore, so serializing the entity evaluates it,
                // and through User_Id that causes a Redis lookup.
                return DESHelper.EncryptToMD5("normerio_" + User_Id).ToUpper();
            }
        }
        /// <summary>
        /// 登录用户UserId
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 登录用户user_id
        /// </summary>
        [JsonIgnore]
        public long User_ID
        {
            // Reads the same "id" field as User_Id, but as a long instead of a string.
            get { return UserInfo.GetInt64("id"); }
        }
        /// <summary>
        /// 登录UserName
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 客户端传入参数
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// 当前接口编码
        /// </summary>
        public string ApiCode { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }
        public int Tag { get; set; }
        /// <summary>
        /// 异步打开状态
        /// </summary>
        public bool AsyncEnabled { get; set; }
        /// <summary>
        /// 当前右侧窗口的菜单
        /// </summary>
        public int MenuId {
            get
            {
                // Prefers the MenuId item and falls back to system_menu_id when MenuId is absent,
                // blank, non-numeric or zero, because AsInt32 turns all of those into 0. For
                // example, MenuId "0" with system_menu_id "15" gives 15.
                if (this["MenuId"].AsInt32 != 0)
                {
                    return this["MenuId"].AsInt32;

                }
                else {
                    return this["system_menu_id"].AsInt32;
                }
            }
        }
        /// <summary>
        /// 当前默认权限数据库
        /// </summary>
        [JsonIgnore]
        public string PowerDb_name
        {
            get { return CloudHelper.PowerDB(); }
        }
        /// <summary>
        /// 当前基础资料数据库
        /// </summary>
        [JsonIgnore]
        public string MasterDb_name
        {
            get { return CloudHelper.MasterDB(); }
        }
        [JsonIgnore]
        public string TempDb_name
        {
            get { return CloudHelper.TempDB(); }
        }
        [JsonIgnore]
        public string StockDb_name
        {
            // Takes the Initial Catalog from the DbStock connection string, just as
            // CloudHelper.StockDB does.
            get { return CloudHelper.GetConnDbName(ConfigHelper.GetValue("DbStock")); }
        }
        [JsonIgnore]
        public string BaseDb_name
        {
            get { return CloudHelper.GetConnDbName(ConfigHelper.GetValue("DbBase")); }
        }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string Depot_Id
        {
            get { return UserInfo.GetString("depot_id"); }
        }
        public string User_Id
        {
            get { return UserInfo.GetString("id"); }
        }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string Merchant_Id
        {
            get { return UserInfo.GetString("merchant_id"); }
        }
        /// <summary>
        /// 上级用户编码
        /// </summary>
        public string Parent_Id
        {
            get { return UserInfo.GetString("parentid"); }
        }
        /// <summary>
        /// 每次请求记录数量
        /// </summary>
        public int PageSize
        {
            get {
                // A stored 0 makes the getter read the PageSize setting, where a missing or
                // non-numeric value gives 20, and the result is cached in the field. If the
                // setting itself parses to 0, the getter returns 0 and reads the setting again on
                // every access.
                if (fpagesize == 0)
                {
                    int val = 20;
                    if (!int.TryParse(ConfigHelper.GetValue("PageSize"), out val)) val = 20;
                    fpagesize = val;
                }  
                return fpagesize;
            }
            set { fpagesize = value; }
        }
        /// <summary>
        /// 请求参数
        /// </summary>
        public List<CloudParameter> Items { get; set; }
        /// <summary>
        /// 获取指定的参数
        /// </summary>
        public CloudParameter this[string key]
        {
            get
            {
                CloudParameter ret;
                    // Find returns the first match, so if Items holds keys that differ only in
                    // case, the earliest one wins.
                    ret = Items.Find(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));
                if (ret == null)
                {
                    // The blank parameter is not added to Items, so assigning to its Value does
                    // not change the request; Set does that.
                    ret = new CloudParameter()
                    {
                        Key = key,
                        Value = "",
                        Tag = "",
                        DataType = CloudDataType.Varchar
                    };
                }
                return ret;
            }
        }

        /// <summary>
        /// 获取指定的参数
        /// </summary>
        public CloudParameter Get(string key)
        {
            CloudParameter ret;
                // Uses the same case-insensitive lookup and blank fallback as the indexer.
                ret = Items.Find(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));
            if (ret == null)
            {
                ret = new CloudParameter()
                {
                    Key = key,
                    Value = "",
                    Tag = "",
                    DataType = CloudDataType.Varchar
                };
            }
            return ret;
        }
        public void Set(string key, string value, CloudDataType datatype = CloudDataType.Varchar)
        {
            // Updates the first case-insensitive match in place, keeping its original key spelling
            // and Tag. Otherwise it appends a new item whose Tag is empty.
            int index = Items.FindIndex((m) => { return string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase); });
            if (index > -1)
            {
                Items[index].Value = value;
                Items[index].DataType = datatype;
            }
            else
            {
                Items.Add(new CloudParameter(key,value,datatype));
            }
        }
        public bool CheckParameter(string name)
        {
            // Compares keys with ==, so unlike the indexer, Get and Set, this check is
            // case-sensitive: "Filter_Depot" does not match "filter_depot".
            if (Items.Exists(m => m.Key == name))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public CloudParamEntity()
        {
            Data = "";
            Status = 0;
            UserId = "";
            UserName = "";
            Items = new List<CloudParameter>();
            ApiCode = "";
            PageIndex = 0;
            // Presetting 20 means the PageSize setting is only read after PageSize is set to 0.
            fpagesize = 20;
            AsyncEnabled = false;
        }
        /// <summary>
        /// 当前用户是否参与仓库权限设置
        /// </summary>
        [JsonIgnore]
        public bool byCheckDepot
        {
            get {
                // Each byCheck property only asks whether the request carries an item with the
                // matching filter_ name; the item's value is never looked at.
                return CheckDepot("filter_depot"); }
        }

        /// <summary>
        /// 当前用户是否参与权限设置
        /// </summary>
        [JsonIgnore]
        public bool byCheckStyle
        {
            get { return CheckStyle("filter_style"); }
        }

        /// <summary>
        /// 当前用户是否参与提入仓库数据过滤
        /// </summary>
        [JsonIgnore]
        public bool byCheckGetdpt
        {
            get { return CheckGetdpt("filter_getdpt"); }
        }
        /// <summary>
        /// 当前用户是否参与提入仓库数据过滤
        /// </summary>
        [JsonIgnore]
        public bool byCheckSetdpt
        {
            get { return CheckSetdpt("filter_setdpt"); }
        }
        /// <summary>
        /// 当前用户是否参与提出仓库数据过滤
        /// </summary>
        [JsonIgnore]
        public bool byCheckOutdpt
        {
            get { return CheckOutdpt("filter_outdpt"); }
        }
        [JsonIgnore]
        public bool byCheckMerchant
        {
            get { return CheckMerchant("filter_merchant"); }
        }
        [JsonIgnore]
        public bool byCheckSupplier
        {
            get { return CheckSupplier("filter_supplier"); }
        }
        /// <summary>
        /// 当前用户是否参与仓库权限设置
        /// </summary>

        public bool CheckDepot(string value = "filter_depot")
        {
            // The optional name lets a caller test another filter item with the same existence
            // rule.
            return CheckParameter(value);
        }
        /// <summary>
        /// 当前用户是否参与权限设置
        /// </summary>

        public bool CheckStyle(string value = "filter_style")
        {
            return CheckParameter(value);
        }

        /// <summary>
        /// 当前用户是否参与供应商权限设置
        /// </summary>

        public bool CheckSupplier(string value = "filter_supplier")
        {
            return CheckParameter(value);
        }

        /// <summary>
        /// 当前用户是否参与客户权限设置
        /// </summary>

        public bool CheckMerchant(string value = "filter_merchant")
        {
            return CheckParameter(value);
        }

        /// <summary>
        /// 当前用户是否参与提入仓库数据过滤
        /// </summary>

        public bool CheckSetdpt(string value = "filter_setdpt")
        {
            return CheckParameter(value);
        }
        [JsonIgnore]
        public DbObject SystemParams
        {
            get
            {
                // The cache key includes the base database name, so each database has its own
                // entry. When the key is missing, an empty DbObject is returned.
                string key = "cloudstore.system.params:database." + CloudHelper.BaseDB();
                using (RedisHelper RedisHelper = new RedisHelper())
                {
                    if (RedisHelper.ExistsKey(key))
                    {
                        return JsonHelper.JsonToDbObject(RedisHelper.GetString(key));
                    }
                    else
                    {
                        return new DbObject();
                    }
                }
            }
        }
        public string GetMd5KeyDb(string str)
        {
            // Prefixes str with the MD5 of the base database name, hashes the combination again
            // and upper-cases the result, so the key depends on both the database and str.
            return Cloud.Public.Helper.MD5Helper.Encrypt32(CloudHelper.BaseDBKey() + str).ToUpper();
        }
        /// <summary>
        /// 当前用户的权限表名: 用户编号放在 [] 内,只作为表名的一部分
        /// </summary>
        private string PowerTable(string name)
        {
            // A null UserId becomes empty through + "", and any ] is doubled so that it stays
            // inside the brackets. For example, PowerDB "Shop_Power", name power_dpt and UserId
            // "7" give Shop_Power.dbo.[power_dpt7].
            return CloudHelper.PowerDB() + ".dbo.[" + name + (UserId + "").Replace("]", "]]") + "]";
        }
        [JsonIgnore]
        public string PowerStyleTable
        {
            get { return PowerTable("power_sty"); }
        }

        [JsonIgnore]
        public string PowerDepotTable
        {
            get { return PowerTable("power_dpt"); }
        }
        [JsonIgnore]
        public string PowerSetdptTable
        {
            get { return PowerTable("power_setdpt"); }
        }

        [JsonIgnore]
        public string PowerGetdptTable
        {
            get { return PowerTable("power_getdpt"); }
        }

        [JsonIgnore]
        public string PowerJmsTable
        {
            get
            {
                return PowerTable("power_jms");
            }
        }
        [JsonIgnore]
        public string PowerSuppTable
        {
            get
            {
                return PowerTable("power_supp");
            }
        }
        /// <summary>
        /// 当前用户是否参与提入仓库数据过滤
        /// </summary>

        public bool CheckGetdpt(string value = "filter_getdpt")
        {
            return CheckParameter(value);
        }
        /// <summary>
        /// 当前用户是否参与提出仓库数据过滤
        /// </summary>
        public bool CheckOutdpt(string value = "filter_outdpt")
        {
            return CheckParameter(value);
        }
        /// <summary>
        /// 获取可用的出库方式
        /// </summary>
        /// <param name="selection">1可选择项目</param>
        public string GetDepot(int selection, string wherefield)
        {
            // Returns query text without running it. The query selects ids with access = 1 from
            // the user's power_dpt table. A selection other than 0 adds selection=1, and a
            // non-empty wherefield is appended as SQL text compared with power.id. For example,
            // GetDepot(1, "d.depot_id") ends in "where access = 1 and selection=1 and
            // power.id=d.depot_id".
            string sql = "select power.id from " + PowerTable("power_dpt") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }

        /// <summary>
        /// 获取可用的出库方式
        /// </summary>
        /// <param name="selection">1可选择项目</param>
        public string GetOutdpt(int selection, string wherefield)
        {
            // Follows the same pattern over power_outdpt, a table that has no matching Power*Table
            // property.
            string sql = "select power.id from " + PowerTable("power_outdpt") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }
        public string GetSetdpt(int selection, string wherefield)
        {
            // Follows the same pattern as GetDepot, over the power_setdpt table.
            string sql = "select power.id from " + PowerTable("power_setdpt") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }
        public string GetMerchant(int selection, string wherefield)
        {
            // Merchant ids come from the power_jms table, the same table PowerJmsTable names.
            string sql = "select power.id from " + PowerTable("power_jms") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }
        public string GetStyle(int selection, string wherefield)
        {
            // Follows the same pattern as GetDepot, over the power_sty table.
            string sql = "select power.id from " + PowerTable("power_sty") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }

        public string GetSupplier(int selection, string wherefield)
        {
            // Follows the same pattern as GetDepot, over the power_supp table.
            string sql = "select power.id from " + PowerTable("power_supp") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }

        /// <summary>
        /// 获取可用的出库方式
        /// </summary>
        /// <param name="selection">1可选择项目</param>
        public string GetGetdpt(int selection, string wherefield)
        {
            // Follows the same pattern as GetDepot, over the power_getdpt table.
            string sql = "select power.id from " + PowerTable("power_getdpt") + " as power where access = 1";
            if (selection != 0)
            {
                sql += " and selection=1";
            }
            if (!string.IsNullOrEmpty(wherefield))
            {
                sql += " and power.id=" + wherefield;
            }
            return sql;
        }
    }
}
