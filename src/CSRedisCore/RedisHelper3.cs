/*
 * Wraps the static RedisHelper client in a retry loop for get, set, exists and delete. The static
 * constructor builds the client once, before any method runs, pushes two server settings to the
 * nodes and hands the client to RedisHelper.Initialization. Every public method then goes through
 * RedisHelper and shares that one client. Each method swallows failures and retries at once with
 * no delay, and throws a generic exception only when every attempt has failed.
 */
using System;

namespace PRILERIO.CSRedisCore
{
    public class RedisHelper3
    {
        /// <summary>
        /// Read from the RedisServerUrl setting on each access, with a local default when the
        /// setting is blank; database 0, a pool of 1024, no SSL and a write buffer are appended as
        /// comma options either way.
        /// </summary>
        private static string ConnectionString {
            get {
                string redisUrl= Cloud.Public.ConfigHelper.GetValue("RedisServerUrl");
                if (string.IsNullOrWhiteSpace(redisUrl))//如果Redis地址为空，默认127.0.0.1
                {
                    redisUrl = "127.0.0.1:6379" + ",defaultDatabase=" + 0 + ",poolsize=1024,ssl=false,writeBuffer=102400";
                }
                else
                {
                    redisUrl = redisUrl + ",defaultDatabase=" + 0 + ",poolsize=1024,ssl=false,writeBuffer=102400";
                }
                return redisUrl;
            } 
        }
        static RedisHelper3()
        {
            var csredis = new CSRedis.CSRedisClient(ConnectionString);
            csredis.NodesServerManager.ConfigSet("timeout", "10");//服务器端关闭客户端连接的空闲时间
            csredis.NodesServerManager.ConfigSet("tcp-keepalive", "60");//保留系统客户端连接活动检测
            RedisHelper.Initialization(csredis);
        }

        #region 获取值       
        public static String GetString(String key)
        {
            string result="";
            // Starting at 5 and dropping by one per failure, the loop allows six attempts. After
            // the sixth failure count is -1, the loop ends and the exception below is thrown; a
            // success breaks out with count still 0 or above.
            int count = 5;
            while (count >= 0)
            {
                try
                {
                    result = RedisHelper.Get(key);
                }
                catch
                {
                    count--;
                    continue;
                }
                break;
            }

            if (count < 0)
            {
                throw new Exception("REDIS服务器繁忙，请重试！");
            }

            return result;
        }
        #endregion

        #region 写入值
        public static void SetString(String key, Object value, int seconds)
        {
            int count = 5;
            while (count >= 0)
            {
                try
                {
                    // A null value is stored as an empty string, and seconds is passed through as
                    // the key's expiry.
                    RedisHelper.Set(key, value == null ? "" : value.ToString(), seconds);
                }
                catch
                {
                    count--;
                    continue;
                }
                break;
            }
            if (count < 0)
            {
                throw new Exception("REDIS服务器繁忙，请重试！");
            }

        }
        #endregion

        #region 判断是否存在
        public static Boolean Exists(String key)
        {
            bool result=false;
            int count = 5;
            while (count >= 0)
            {
                try
                {
                    result = RedisHelper.Exists(key);
                }
                catch
                {
                    count--;
                    continue;
                }
                break;
            }

            if (count < 0)
            {
                throw new Exception("REDIS服务器繁忙，请重试！");
            }

            return result;
        }
        #endregion

        #region 移除 
        public static void Remove(String key)
        {
            int count = 5;
            while (count >= 0)
            {
                try
                {
                    RedisHelper.Del(key);
                }
                catch
                {
                    count--;
                    continue;
                }
                break;
            }

            if (count < 0)
            {
                throw new Exception("REDIS服务器繁忙，请重试！");
            }
        }
        #endregion
    }
}
