// Stand-in for the maker's MySqlClient library: MySqlClientProxy keeps one open connection to the xLab database
// (App.config connection string "xLab", DbServer rule applied) and a set of named parameters that every command uses.
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using MySql.Conn;
using MySqlConnector;

namespace MySqlClient
{
    public class MySqlClientProxy : IDisposable
    {
        private readonly MySqlConnection m_Con;
        private readonly MySqlCommand m_Cmd;

        public MySqlClientProxy()
        {
            m_Con = new MySqlConnection(MySqlCon.XLabConnectionString());
            m_Con.Open();
            m_Cmd = m_Con.CreateCommand();
        }

        private MySqlCommand Command(string sql)
        {
            m_Cmd.CommandText = sql;
            return m_Cmd;
        }

        public DataTable DtQuery(string sql)
        {
            using var rd = Command(sql).ExecuteReader();
            return MySqlCon.ToDataTable(rd);
        }

        /// <summary>First column of the first row as text; null when there is no row or the value is NULL.</summary>
        public string GetScalarString(string sql)
        {
            var v = Command(sql).ExecuteScalar();
            return v == null || v is DBNull ? null : Convert.ToString(v);
        }

        /// <summary>First column of the first row as a number; 0 when there is no row or the value is NULL.</summary>
        public int GetScalarInt(string sql)
        {
            var v = Command(sql).ExecuteScalar();
            return v == null || v is DBNull ? 0 : Convert.ToInt32(v);
        }

        public void ClearParameters() => m_Cmd.Parameters.Clear();

        /// <summary>Adds (or replaces) the parameter on <paramref name="self"/> and returns its name, to be written into the SQL.</summary>
        public string SetAndAdd(string name, object value, MySqlClientProxy self)
        {
            var ps = (self ?? this).m_Cmd.Parameters;
            if (ps.Contains(name)) ps.RemoveAt(name);
            ps.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }

        /// <summary>Runs an UPDATE; true when at least one row matched.</summary>
        public bool Update(string sql) => Command(sql).ExecuteNonQuery() > 0;

        /// <summary>Runs an INSERT; returns the new auto-increment id (0 when the table has none).</summary>
        public int Insert(string sql)
        {
            Command(sql).ExecuteNonQuery();
            return (int)m_Cmd.LastInsertedId;
        }

        /// <summary>Runs a DELETE; returns the number of rows deleted.</summary>
        public int Delete(string sql) => Command(sql).ExecuteNonQuery();

        public int NonQuery(string sql) => Command(sql).ExecuteNonQuery();

        /// <summary>Writes the stream, from its position, to the file <paramref name="path"/>, creating its folder.</summary>
        public void PushAttachment(string path, Stream s)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            using var f = File.Create(path);
            s.CopyTo(f);
        }

        /// <summary>Writes the last command text and the current parameters to the console and the trace listeners.</summary>
        public void DmpCmds()
        {
            var sb = new StringBuilder("MySqlClientProxy command:").AppendLine().AppendLine(m_Cmd.CommandText);
            foreach (MySqlParameter p in m_Cmd.Parameters)
                sb.AppendLine($"  {p.ParameterName} = {(p.Value is DBNull ? "NULL" : p.Value)}");
            Console.Write(sb);
            Trace.Write(sb);
        }

        public void Dispose()
        {
            m_Cmd.Dispose();
            m_Con.Dispose();
        }
    }
}
