/*
 * Reads settings through an AppSettingsReader created on first use, and reads or writes
 * appSettings entries of the executable's configuration file through ConfigurationManager.
 * GetValue returns an empty string for any missing or unreadable key instead of throwing, so
 * callers such as PageSize and PowerDB can fall back to defaults.
 */
using System;
using System.Configuration;

namespace Cloud.Public
{
    /// <summary>
    /// 配置文件操作
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetConfigName()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "site.settings";
        }

        /// <summary>
        /// 获取Web.Config文件配置值
        /// </summary>
        public static string GetValue(string name)
        {
            // GetValue goes through AppSettingsReader, while SetAppValue, GetAppValue and SetValue
            // open the executable configuration with OpenExeConfiguration, so a value written by
            // the setters is not necessarily what GetValue reads.
            return GetConfigValue(name);
        }
        /// <summary>
        /// 设置配置文件的值
        /// </summary>
        /// <param name="key">节点名称</param>
        /// <param name="value">节点值</param>
        public static void SetAppValue(string key, string value)
        {
            try
            {
                //配置文件
                Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                //添加或者修改文件的节点
                KeyValueConfigurationCollection Sets = cf.AppSettings.Settings;
                // Adds the key when it is absent, otherwise overwrites its value.
                if (Sets[key] == null)
                {
                    Sets.Add(key, value);
                }
                else
                {
                    Sets[key].Value = value;
                }

                //更新配置文件
                cf.Save(ConfigurationSaveMode.Modified);
                // RefreshSection makes the next ConfigurationManager read of appSettings reload
                // from disk instead of using the cached section.
                ConfigurationManager.RefreshSection(cf.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("没有权限更新配置文件！");
                // The message goes to the console and the exception is rethrown, so callers still
                // see the failure.
                throw;
            }
        }
        /// <summary>
        /// 获取APP配置项
        /// </summary>
        /// <param name="key">键值</param>
        public static string GetAppValue(string key)
        {
            string value = "";
            try
            {
                //配置文件
                Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                KeyValueConfigurationCollection Sets = cf.AppSettings.Settings;
                if (Sets[key] == null)
                {
                    value = "";
                }
                else
                {
                    value = Sets[key].Value;
                }
                
            }
            catch (ConfigurationErrorsException)
            {
                // Unlike the setters, GetAppValue does not rethrow, so a configuration error
                // returns an empty string.
                Console.WriteLine("没有权限更新配置文件！");
            }
            return value;
        }
        /// <summary>
        /// 设置配置文件的值
        /// </summary>
        public static void SetValue(string name, string value)
        {
            try
            {
                //配置文件
                Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                //添加或者修改的方法
                KeyValueConfigurationCollection Sets = cf.AppSettings.Settings;
                // SetValue behaves exactly like SetAppValue: it adds or overwrites the entry,
                // saves, refreshes and rethrows configuration errors.
                if (Sets[name] == null)
                {
                    Sets.Add(name, value);
                }
                else
                {
                    Sets[name].Value = value;
                }

                //更新配置文件
                cf.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(cf.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("没有权限更新配置文件！");
                throw;
            }
        }



        private static AppSettingsReader settingsReader;
        private static AppSettingsReader SettingsReader
        {
            get
            {
                // Created on first use and reused by every later GetConfigValue call.
                if (settingsReader == null)
                {
                    settingsReader = new AppSettingsReader();
                }
                return settingsReader;
            }
        }
        /// <summary>
        /// 获取配置文件值
        /// </summary>
        private static string GetConfigValue(string key)
        {
            try
            {
                // AppSettingsReader.GetValue throws for a missing key; the catch turns that, and
                // any other failure, into an empty string.
                return SettingsReader.GetValue(key, typeof(string)) as string;
            }
            catch
            {
                return "";
            }
        }  
    }
}
