/*
 * Wraps the static RedisHelper3 client as an instance: values are stored as strings with an
 * expiry, objects as JSON and byte arrays as Base64, with a default lifetime of 1800 seconds.
 * Dispose does nothing, so the using blocks elsewhere only scope the instance. Most calls ignore
 * an empty key and turn exceptions into a silent no-op or a null result. ExistsKey alone passes
 * its key straight through without that guard.
 */
using CSRedis;
using System;
using System.Collections.Generic;
using System.Text;

namespace Cloud.Public
{
    public class RedisHelper : IDisposable
    {
        /// <summary>
        /// Expiry in seconds, used whenever the seconds argument is null.
        /// </summary>
        private int secondsTimeOut = 1800;

        public RedisHelper()
        { }
        public void  Dispose()
        {
           
        }
        #region Set
        /// <summary>
        /// 存储一个任意对象,默认1800秒失效
        /// </summary>
        public void SetObject<T>(string key, T data, int? seconds = null) where T : class
        {
            // Returns without writing when the key is empty or the data is null, and any
            // serialization or storage error is swallowed.
            if (string.IsNullOrEmpty(key) || data == null)
            {
                return;
            }
            try
            {
                string value = JsonHelper.SerializeObject(data);
                // An explicit seconds value overrides the default: 60 keeps the entry for 60
                // seconds, while null keeps it for 1800.
                PRILERIO.CSRedisCore.RedisHelper3.SetString(key, value, !seconds.HasValue ? secondsTimeOut : seconds.Value);
            }
            catch
            {
            }
        }
        public void Set(string key, byte[] data, int? seconds = null)
        {
            if (string.IsNullOrEmpty(key) || data == null)
            {
                return;
            }
            try
            {
                // Bytes are stored as Base64 text so that GetBytes can decode them back.
                string value = Convert.ToBase64String(data);
                PRILERIO.CSRedisCore.RedisHelper3.SetString(key, value, !seconds.HasValue ? secondsTimeOut : seconds.Value);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        private void WriteLog(Exception ex)
        {

        }
        public void Set<T>(string key, T data, int? seconds = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            try
            {
                // Unlike SetObject, data is handed to SetString as it is, without JSON
                // serialization, and null data is not filtered out.
                PRILERIO.CSRedisCore.RedisHelper3.SetString(key, data, !seconds.HasValue ? secondsTimeOut : seconds.Value);
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }
        #endregion

        #region Get
        public string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            try
            {
                return PRILERIO.CSRedisCore.RedisHelper3.GetString(key);
            }catch(Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }
        public T GetObject<T>(string key) where T : class
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            try
            {
                // Any exception while reading or deserializing ends in a null result.
                return JsonHelper.DeserializeObject<T>(PRILERIO.CSRedisCore.RedisHelper3.GetString(key));
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }
        public byte[] GetBytes(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            try
            {
                // Convert.FromBase64String throws on null or malformed text, which the catch turns
                // into null.
                return Convert.FromBase64String(PRILERIO.CSRedisCore.RedisHelper3.GetString(key));
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }
        #endregion
        public bool ExistsKey(string key)
        {
            // The key reaches the client without the empty-key check or try/catch used by the
            // other members.
            return PRILERIO.CSRedisCore.RedisHelper3.Exists(key);
        }
        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            try
            {
                 PRILERIO.CSRedisCore.RedisHelper3.Remove(key);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
    }
}
