/*
 * Checks settings read from the test configuration file and the values derived from them: app
 * settings get and set, database names parsed from connection strings, and the key and signature
 * checks. A second application domain with an empty configuration shows how the key check behaves
 * when no AppKey is set.
 */
using System;
using System.IO;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 5: 配置
    public class ConfigTests
    {
        [Fact]
        public void SettingsAreReadAndWritten()
        {
            Assert.Equal("test-app-key", ConfigHelper.GetValue("AppKey"));
            // A missing key yields an empty string rather than null or an exception.
            Assert.Equal("", ConfigHelper.GetValue("no_such_key"));
            // 每次用新的键: Mono 在同一进程里再次读取已改过的键时返回缓存的旧值
            string key = "written_" + System.Guid.NewGuid().ToString("n"), key2 = key + "_app";
            ConfigHelper.SetValue(key, "first");
            ConfigHelper.SetAppValue(key2, "second");
            Assert.Equal("first", ConfigHelper.GetAppValue(key));
            Assert.Equal("second", ConfigHelper.GetAppValue(key2));
            Assert.Equal("", ConfigHelper.GetAppValue("no_such_key"));
        }

        [Fact]
        public void DatabaseNamesComeFromConnectionSettings()
        {
            Assert.Equal("cloud_base", CloudHelper.BaseDB());
            Assert.Equal("cloud_master", CloudHelper.MasterDB());
            Assert.Equal("cloud_stock", CloudHelper.StockDB());
            Assert.Equal("cloud_report", CloudHelper.ReportDB());
            Assert.Equal("cloud_power", CloudHelper.PowerDB());
            Assert.Equal("cloud_temp", CloudHelper.TempDB());
            Assert.StartsWith("cloud_temp.dbo.TEMP", CloudHelper.TempTable());
            // GetConnDbName takes the database name out of a connection string, and the DbStock
            // setting points at cloud_stock.
            Assert.Equal("cloud_stock", CloudHelper.GetConnDbName(CloudHelper.GetAppConfig("DbStock")));
            Assert.Contains("14330", CloudHelper.GetConString());
            // DbKey is the Encrypt32 digest of the base database name, and BaseDBKey gives the
            // same value.
            Assert.Equal(Helper.MD5Helper.Encrypt32("cloud_base"), CloudHelper.DbKey());
            Assert.Equal(CloudHelper.DbKey(), CloudHelper.BaseDBKey());
        }

        /// <summary>
        /// Runs inside the other domain. DoCallBack returns nothing, so the result travels back
        /// through the domain's data slot.
        /// </summary>
        static void CheckEmptyKey()
        {
            AppDomain.CurrentDomain.SetData("empty", CloudHelper.CheckKey(""));
        }

        [Fact]
        public void KeysAndSignsAreChecked()
        {
            Assert.True(CloudHelper.CheckKey("test-app-key"));
            Assert.False(CloudHelper.CheckKey("other"));
            // 没有配置 AppKey 时,空的键也不通过
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration />");
            // Configuration is read per application domain, so a fresh domain given an empty
            // configuration file sees no AppKey at all.
            AppDomain domain = AppDomain.CreateDomain("nokey", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(CheckEmptyKey);
                Assert.False((bool)domain.GetData("empty"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
            // The sign is the MD5 of a fixed prefix, a bar and the key, so it passes only for k1.
            string sign = Helper.MD5Helper.Encrypt32("SIGN_SALT_PLACEHOLDER|k1");
            Assert.True(CloudHelper.CheckSign(sign, "k1"));
            Assert.False(CloudHelper.CheckSign(sign, "k2"));
        }
    }
}
