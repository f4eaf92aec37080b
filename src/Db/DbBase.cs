/*
 * Builds the SqlConnection kept in the inherited con from one of four sources: an existing
 * connection, a connection string, the "DbBase" configuration value, or an explicit server and
 * login. Only the last two sources tag the application name with the user id, or "System", and the
 * database.
 */
using System.Data;
using System.Data.SqlClient;

using ServiceStack;

namespace Cloud.Public {
    public class DbBase : DbFactory {
        public DbBase(SqlConnection _con) {
            con = _con;
        }
        public DbBase(CloudParamEntity p) {
            SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(ConfigHelper.GetValue("DbBase"));
            conStr.ApplicationName = string.Format("[AppStore][DbBase][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }
        public DbBase(string conStr) {
            // Going through the builder parses the string first, so a malformed string throws here
            // rather than later.
            SqlConnectionStringBuilder conStrB = new SqlConnectionStringBuilder(conStr);
            con = new SqlConnection(conStrB.ToString());
        }

        public DbBase(CloudParamEntity p, string server, string database, string username, string password) {
            SqlConnectionStringBuilder conStr = GetDefaultBuilder();
            conStr.DataSource = server;
            conStr.InitialCatalog = database;
            conStr.UserID = username;
            conStr.Password = password;
            conStr.ApplicationName = string.Format("[AppStore][DbBase][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }

    }
}
