/*
 * Wraps the connection string stored under the given configuration key unchanged, with no
 * application name.
 */
using System.Data;
using System.Data.SqlClient;

using ServiceStack;

namespace Cloud.Public {
    public class DbAny : DbFactory {
        public DbAny(string conName) {
            string conStrBase = ConfigHelper.GetValue(conName);
            con = new SqlConnection(conStrBase);
        }
    }
}
