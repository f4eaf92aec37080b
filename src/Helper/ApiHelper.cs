/*
 * Resolves an API code into what is needed to invoke it. It queries plat_api for an enabled row
 * with that code and copies the DLL, class and method names and the no_log flag into a
 * CloudAssemblyEntity. An empty code, or no enabled row, yields Success false with a message
 * instead of an exception.
 */
using System;
using System.Data;
using System.Text;

namespace Cloud.Public
{
    /// <summary>
    /// 接口操作辅助类
    /// </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// 获取接口调用参数
        /// </summary>
        /// <param name="apicode">接口编码</param>
        public static CloudAssemblyEntity GetApi(string apicode)
        {
            CloudAssemblyEntity ret = new CloudAssemblyEntity();
            if (String.IsNullOrEmpty(apicode))
            {
                ret.Success = false;
                ret.MessageInfo = "接口名称不能为空！";
            }
            else
            {
                // DbBase is constructed from a request entity, so a system-level one is made here
                // with the fixed ROOT and SYSTEM identity and the lookup's own API code.
                CloudParamEntity temp = new CloudParamEntity();
                temp.UserId = "ROOT";
                temp.ApiCode = "plat.apicode.item.get";
                temp.UserName = "SYSTEM";
                using (DbBase db = new DbBase(temp))
                {
                    // The code is bound as the @apicode parameter, and states=1 limits the match
                    // to enabled rows.
                    DbObject apiinfo = db.QueryItem("SELECT id,api_code,api_dllname,api_classname,api_methodname,no_log \r\nFROM plat_api WHERE api_code=@apicode AND states=1;", new object[] { new { apicode } });
                    if (apiinfo.IsEmpty())
                    {
                        ret.Success = false;
                        ret.MessageInfo = "接口没有启用！";
                    }
                    else
                    {
                        ret.DllName = apiinfo.GetString("api_dllname");
                        ret.ClassName = apiinfo.GetString("api_classname");
                        ret.MethodName = apiinfo.GetString("api_methodname");
                        ret.No_Log = apiinfo.GetBoolean("no_log");
                        ret.Success = true;
                    }
                }
            }
            return ret;
        }
    }
}
