// Stand-in for the maker's BackUpMySqlDb library: BackUp dumps a database to a gzip file and runs a .sql script
// against a database, with MySqlBackup.NET on MySqlConnector, over the App.config connection "xLab".
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using MySql.Conn;
using MySqlConnector;

namespace BackUpMySqlDb
{
    /// <summary>Implemented by the caller of BackUp (the wizard's form); BackUp needs nothing from it.</summary>
    public interface IBackupCallBack { }

    public class BackUp
    {
        private readonly bool m_Verbose;

        /// <param name="verbose">true: write each step (and the error of a failure) to the console and the trace listeners.</param>
        public BackUp(IBackupCallBack callBack, bool verbose)
        {
            m_Verbose = verbose;
        }

        private MySqlConnection Open(string db)
        {
            var b = new MySqlConnectionStringBuilder(MySqlCon.XLabConnectionString(db))
            {
                AllowUserVariables = true,     // scripts may use @variables
                ConvertZeroDateTime = true,
            };
            var con = new MySqlConnection(b.ConnectionString);
            con.Open();
            return con;
        }

        private void Log(string text)
        {
            if (!m_Verbose) return;
            Console.WriteLine("BackUp: " + text);
            Trace.WriteLine("BackUp: " + text);
        }

        private Task<bool> Run(string what, Action work) => Task.Run(() =>
        {
            try
            {
                Log(what);
                work();
                Log(what + ": done");
                return true;
            }
            catch (Exception e)
            {
                Log(what + ": FAILED: " + e.Message);
                return false;
            }
        });

        /// <summary>Writes <paramref name="folder"/>/&lt;db&gt;_&lt;yyyyMMddHHmmss&gt;.sql.gz; false on failure.</summary>
        public Task<bool> DumpDbCompressed(string db, string folder) => Run($"dump {db} to {folder}", () =>
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, $"{db}_{DateTime.Now:yyyyMMddHHmmss}.sql.gz");
            using var con = Open(db);
            using var cmd = con.CreateCommand();
            using var mb = new MySqlBackup(cmd);
            using var gz = new GZipStream(File.Create(file), CompressionLevel.Optimal);
            mb.ExportToStream(gz);
        });

        /// <summary>Runs the statements of the .sql file <paramref name="scriptPath"/> on database <paramref name="db"/>; false on failure.</summary>
        public Task<bool> RunScriptDb(string db, string scriptPath) => Run($"run {scriptPath} on {db}", () =>
        {
            if (!File.Exists(scriptPath)) throw new FileNotFoundException("No such script", scriptPath);
            using var con = Open(db);
            using var cmd = con.CreateCommand();
            using var mb = new MySqlBackup(cmd);
            mb.ImportFromFile(scriptPath);
            if (mb.LastError != null) throw mb.LastError;
        });
    }
}
