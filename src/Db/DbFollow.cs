/*
 * Builds, without opening, the SqlConnection kept in the inherited con, either from the "DbFollow"
 * configuration value or from GetDefaultBuilder with an explicit server and login. The user id, or
 * "System" when it is empty, goes into the application name.
 */
using System.Data;
using System.Data.SqlClient;

using ServiceStack;

namespace Cloud.Public {
    public class DbFollow : DbFactory {
        public DbFollow(CloudParamEntity p) {
            SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(ConfigHelper.GetValue("DbFollow"));
            conStr.ApplicationName = string.Format("[AppStore][DbFollow][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }
        public DbFollow(CloudParamEntity p, string server, string database, string username, string password) {
            SqlConnectionStringBuilder conStr = GetDefaultBuilder();
            conStr.DataSource = server;
            conStr.InitialCatalog = database;
            conStr.UserID = username;
            conStr.Password = password;
            // Because the catalog is set first, user "u1" and database "Sales" give
            // [AppStore][DbFollow][u1][Sales].
            conStr.ApplicationName = string.Format("[AppStore][DbFollow][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }
    }
}
