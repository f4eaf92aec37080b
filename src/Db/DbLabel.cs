/*
 * Builds the connection kept in the inherited con from the "DbLabel" configuration value. The
 * parameterless constructor uses that value as it is, while the other constructor adds an
 * application name made from the user id and database.
 */
using System.Data;
using System.Data.SqlClient;

using ServiceStack;

namespace Cloud.Public {
    public class DbLabel : DbFactory {
        public DbLabel() {
            con = new SqlConnection(ConfigHelper.GetValue("DbLabel"));
        }
        public DbLabel(CloudParamEntity p) {
            SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(ConfigHelper.GetValue("DbLabel"));
            conStr.ApplicationName = string.Format("[AppStore][DbLabel][{0}][{1}]", p.UserId.IsNullOrEmpty() ? "System" : p.UserId, conStr.InitialCatalog);
            con = new SqlConnection(conStr.ToString());
        }
    }
}
