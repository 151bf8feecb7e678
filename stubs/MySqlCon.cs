// Stand-in for the maker's MySql.Conn library: MySqlCon runs a query or a command on the connection string it is
// given (MySqlConnector), and applies the App.config setting DbServer to every connection string the stand-ins use.
using System.Configuration;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;

namespace MySql.Conn
{
    public class MySqlCon
    {
        /// <summary>The connection string with its server replaced by the appSettings value "DbServer", when set.</summary>
        public static string ApplyServerSetting(string cn)
        {
            string server = ConfigurationManager.AppSettings["DbServer"];
            if (string.IsNullOrWhiteSpace(server)) return cn;
            return new MySqlConnectionStringBuilder(cn) { Server = server.Trim() }.ConnectionString;
        }

        /// <summary>The App.config connection string "xLab" (server rule applied), optionally on another database.</summary>
        public static string XLabConnectionString(string database = null)
        {
            var cs = ConfigurationManager.ConnectionStrings["xLab"]?.ConnectionString
                     ?? throw new ConfigurationErrorsException("App.config has no connection string named \"xLab\"");
            var b = new MySqlConnectionStringBuilder(ApplyServerSetting(cs));
            if (database != null) b.Database = database;
            return b.ConnectionString;
        }

        public static DataTable dtQuery(string cn, string sql)
        {
            using var con = new MySqlConnection(ApplyServerSetting(cn));
            using var cmd = new MySqlCommand(sql, con);
            con.Open();
            using var rd = cmd.ExecuteReader();
            return ToDataTable(rd);
        }

        public async Task<DataTable> DtQueryAsync(string cn, string sql)
        {
            using var con = new MySqlConnection(ApplyServerSetting(cn));
            using var cmd = new MySqlCommand(sql, con);
            await con.OpenAsync().ConfigureAwait(false);
            using var rd = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            return ToDataTable(rd);
        }

        /// <summary>Copies a result set into a DataTable (no keys or constraints, so joins with repeated ids load).</summary>
        internal static DataTable ToDataTable(IDataReader rd)
        {
            var dt = new DataTable();
            for (int i = 0; i < rd.FieldCount; i++)
            {
                string name = rd.GetName(i);
                while (dt.Columns.Contains(name)) name += "1";   // a join repeating a column name
                dt.Columns.Add(name, rd.GetFieldType(i));
            }
            var values = new object[rd.FieldCount];
            while (rd.Read())
            {
                rd.GetValues(values);
                dt.Rows.Add(values);
            }
            return dt;
        }

        public async Task NonQueryAsync(string cn, string sql)
        {
            using var con = new MySqlConnection(ApplyServerSetting(cn));
            using var cmd = new MySqlCommand(sql, con);
            await con.OpenAsync().ConfigureAwait(false);
            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
    }
}
