// Stand-in for System.Data.SqlClient off Windows, where SQL Server and its SSPI login can't be had:
// it hands on to Microsoft.Data.Sqlite, with the connection string's Data Source as the SQLite file.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        // Initial Catalog and Integrated Security are left aside: the file is the whole database.
        public SqlConnection(string connectionString)
            : base(new SqliteConnectionStringBuilder { DataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"] }.ConnectionString)
        {
        }

        public new SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }
    }

    public class SqlCommand : SqliteCommand
    {
        // A SQLite file is one database with one schema, so database.schema.table names the table alone.
        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = Regex.Replace(value, @"\b\w+\.\w+\.(\w+)\b", "$1"); }
        }
    }

    public class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand { CommandText = selectCommandText, Connection = selectConnection };
        }
    }
}
