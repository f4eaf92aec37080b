/*
 * Supplies DbFactoryMySql with a MySQL connection built from the MySqlConnection configuration
 * setting.
 */
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Cloud.Public
{
    /// <summary>
    /// 主数据中心数据库连接 优先连接此
    /// </summary>
    public class DbBaseMySql : DbFactoryMySql
    {
        public DbBaseMySql()
        {
            con = new MySqlConnection(ConfigHelper.GetValue("MySqlConnection"));
        }
    }
}
