/*
 * Works against a Redis server through RedisHelper. It checks stored strings, objects and bytes,
 * the expiry of timed entries, and a login session whose user record is read back through a
 * parameter entity. Every key comes from NewKey, so repeated runs do not collide.
 */
using System;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 3: Redis 中的登录用户; 任务 4: Redis 缓存
    public class RedisTests
    {
        static string NewKey()
        {
            // A fresh GUID in compact form keeps each key unique, for example test: followed by 32
            // hex digits.
            return "test:" + Guid.NewGuid().ToString("n");
        }

        [Fact]
        public void CacheStoresStringsObjectsAndBytes()
        {
            using (RedisHelper redis = new RedisHelper())
            {
                string key = NewKey();
                Assert.False(redis.ExistsKey(key));
                // The integer is read back as its text, "42"; the same key is then overwritten
                // with an object and then with bytes.
                redis.Set(key, 42);
                Assert.True(redis.ExistsKey(key));
                Assert.Equal("42", redis.GetString(key));
                redis.SetObject(key, new CloudAssemblyEntity { DllName = "a.dll" }, 60);
                Assert.Equal("a.dll", redis.GetObject<CloudAssemblyEntity>(key).DllName);
                redis.Set(key, new byte[] { 1, 2, 255 });
                Assert.Equal(new byte[] { 1, 2, 255 }, redis.GetBytes(key));
                redis.Remove(key);
                Assert.False(redis.ExistsKey(key));
                // After Remove, object and byte reads return null rather than throwing, and so
                // does a string read of an empty key.
                Assert.Null(redis.GetObject<CloudAssemblyEntity>(key));
                Assert.Null(redis.GetBytes(key));
                Assert.Null(redis.GetString(""));
            }
        }

        [Fact]
        public void CacheEntriesExpire()
        {
            using (RedisHelper redis = new RedisHelper())
            {
                string key = NewKey();
                redis.Set(key, "short", 1);
                Assert.True(redis.ExistsKey(key));
                // Sleeping 2.1 seconds outlasts the one-second expiry given to Set.
                System.Threading.Thread.Sleep(2100);
                Assert.False(redis.ExistsKey(key));
            }
        }

        [Fact]
        public void SessionUserIsReadFromRedis()
        {
            string sign = NewKey();
            var p = new CloudParamEntity { UserSign = sign, UserId = "u15" };
            Assert.True(p.UserInfo.IsEmpty());
            Assert.False(CloudHelper.CheckUserSign(sign));
            using (RedisHelper redis = new RedisHelper())
            {
                string user = "{\"id\":\"15\",\"depot_id\":\"D01\",\"merchant_id\":\"M02\",\"parentid\":\"3\",\"utype\":2}";
                redis.SetObject(sign, new CloudParameter("user", user, CloudDataType.Varchar), 60);
                redis.Set("cloudstore.system.params:database.cloud_base", "{\"price_digits\":2}", 60);
            }
            // The entity was built before the record was written, yet its user fields resolve
            // afterwards, so an earlier empty lookup must not stick.
            Assert.True(CloudHelper.CheckUserSign(sign));
            Assert.Equal("15", p.User_Id);
            Assert.Equal(15L, p.User_ID);
            Assert.Equal("D01", p.Depot_Id);
            Assert.Equal("M02", p.Merchant_Id);
            Assert.Equal("3", p.Parent_Id);
            Assert.Equal((EnumUserType)2, p.UserType);
            Assert.Equal(DESHelper.EncryptToMD5("normerio_15").ToUpper(), p.auth_key);
            // The key hashes, in this order, the base database name, user_sign, the sign, the
            // stored id 15 and the entity's UserId u15.
            Assert.Equal(Helper.MD5Helper.Encrypt32("cloud_baseuser_sign" + sign + "15u15"), p.UserKey);
            Assert.Equal(2, p.SystemParams.GetInt32("price_digits"));
        }
    }
}
