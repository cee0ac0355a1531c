/*
 * Reads rows whose username contains a backslash from a SQL Server table, looks each name up in
 * the current Active Directory domain to get its SID, and writes that SID back to the row. Main
 * runs the steps in order. sqlInstance must be set from console input before any database call,
 * because getConnectionString builds every connection from that shared field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace FixLdapUsers
{
    class Program
    {
        /// <summary>
        /// Set once from console input in Main, then read by getConnectionString for every
        /// connection.
        /// </summary>
        private static string sqlInstance = "";

        static void Main(string[] args)
        {
            Console.WriteLine("This will fix any Active Directory users that were imported via FTK Central prior to 7.5.2.");
            Console.WriteLine("Please ensure this application is running as the service account, and that the service account has the sysadmin role in MSSQL.");
            Console.WriteLine("Press ENTER to continue.");
            Console.WriteLine();

            while (Console.ReadKey(true).Key != ConsoleKey.Enter)
            {
            }


            Console.WriteLine("Enter you MSSQL server\\instance name:");
            sqlInstance = Console.ReadLine();

            Console.WriteLine();


            var table = getLdapUsers();

            // Adds a string column to the filled table so each row can carry its looked-up SID
            // next to userid and username.
            DataColumn dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "secureid";
            table.Columns.Add(dc);


            //Get SIDs
            foreach (DataRow row in table.Rows)
            {
                // An account not found in the domain comes back as an empty string, and the update
                // loop skips it.
                row["secureid"] = getSID(row["username"].ToString());
            }


            //Update Users
            foreach (DataRow row in table.Rows)
            {
                if (row["secureid"].ToString() != "")
                {
                    updateLdapUser(row["userid"].ToString(), row["username"].ToString(), row["secureid"].ToString());
                }
            }


            Console.WriteLine();
            Console.WriteLine("Press ENTER to close.");

            while (Console.ReadKey(true).Key != ConsoleKey.Enter)
            {
            }
        }

        static string getSID(string username)
        {
            Console.WriteLine("Getting SID for user " + username + "...");
            string sid = "";

            // A new context on the default domain is created for each lookup.
            using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain))
            {
                using (UserPrincipal u = UserPrincipal.FindByIdentity(ctx, username))
                {
                    // FindByIdentity returns null when no account matches, which leaves sid as the
                    // empty string.
                    if (u != null)
                    {
                        sid = u.Sid.ToString();
                    }
                }
            }

            Console.WriteLine("Done");
            return sid;
        }

        static DataTable getLdapUsers()
        {
            Console.WriteLine("Getting LDAP users from the cmn_Users table...");
            DataTable table = new DataTable();

            // After C# escaping, the pattern is '%\%', so only usernames containing a backslash,
            // such as DOMAIN\name, are selected.
            string sql = "select userid, username from cyvinix.cyvinix7x1.cmn_users where username like '%\\%'; ";

            using (SqlConnection con = new SqlConnection(getConnectionString()))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(sql, con))
                {
                    // Fill opens and closes the connection itself, so no explicit Open is needed
                    // here.
                    da.Fill(table);
                }
            }

            Console.WriteLine("Done");
            return table;
        }

        static void updateLdapUser(string userid, string username, string secureid)
        {
            Console.WriteLine("Updating user " + username + "...");

            using (SqlConnection con = new SqlConnection(getConnectionString()))
            {
                using (SqlCommand command = con.CreateCommand())
                {
                    // Besides storing the SID, the update blanks password and sets istrusted to 1
                    // for the row with the matching userid. The parameters keep these values out
                    // of the SQL text.
                    command.CommandText = "UPDATE cyvinix.cyvinix7x1.cmn_users SET password='', istrusted=1, secureid=@secureid WHERE userid=@userid";
                    command.Parameters.AddWithValue("@secureid", secureid);
                    command.Parameters.AddWithValue("@userid", userid);

                    con.Open();
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }

            Console.WriteLine("Done");
        }

        static void printDataTable(DataTable dataTable)
        {
            foreach (DataRow r in dataTable.Rows)
            {
                foreach (object obj in r.ItemArray)
                {
                    // Null cells print as nothing through the null-conditional. Values are
                    // space-separated, with one row per line.
                    Console.Write(obj?.ToString() + " ");
                }
                Console.WriteLine();
            }
        }

        static string getConnectionString()
        {
            // Integrated Security authenticates as the Windows account running the process, so
            // that account needs rights on the database.
            string connectionString = "Data Source=" + sqlInstance + ";Initial Catalog=CYVINIX;Integrated Security=SSPI;";

            return connectionString;
        }

    }
}
