/*
 * Builds the connection kept in the inherited con from the "DbMaster" configuration value. The
 * parameterless constructor leaves that value untouched, while the other constructor adds an
 * application name made from the user id, or "System", and the database.
 */
using System.Data;
using System.Data.SqlClient;

using ServiceStack;

namespace Cloud.Public {
    public class DbMaster : DbFactory {
        public DbMaster() {
            con = new SqlConnection(ConfigHelper.GetValue("DbMaster"));
        }
        public DbMaster(CloudParamEntity p) {
            SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(ConfigHelper.GetValue("DbMaster"));
            conStr.ApplicationName = string.Format("[AppStore][DbMaster][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }
    }
}
