/*
 * Builds a fresh SQLite database from the SQL script, runs the built tool on it through a
 * terminal, and checks which cmn_users rows changed. Every child process goes through run, which
 * sets DOMAIN_USERS so the stubbed domain lookup reads the project's domain file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FixLdapUsers.Tests
{
    public class ProgramTests
    {
        // The project's root, where the README's commands run.
        private static readonly string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        [Fact]
        public void FixesTheUsersFoundInTheDomainAndLeavesTheOthersAsTheyWere()
        {
            // A GUID name keeps each run's database apart from any other.
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            run("sqlite3", db + " \".read stubs/cyvinix.sql\"", "");

            // ReadKey needs a terminal, so script gives the tool one: a key other than Enter, Enter,
            // the instance, Enter, and Enter to close.
            string dll = Path.Combine(AppContext.BaseDirectory, "FixLdapUsers.dll");
            string output = run("script", "-qec \"dotnet " + dll + "\" /dev/null", "x\r" + db + "\r\r");

            Assert.Contains("Press ENTER to close.", output);
            // Rows 1 and 2 end with an empty password, a 1 and a SID, while rows 3 and 4 keep
            // their values; FindByIdentity ignores case, so corp\BOB's casing doesn't affect its
            // lookup.
            Assert.Equal(
                "1|CORP\\alice||1|S-1-5-21-3623811015-3361044348-30300820-1104\n" +
                "2|corp\\BOB||1|S-1-5-21-3623811015-3361044348-30300820-1105\n" +
                "3|CORP\\carol|carol-pw|0|\n" +
                "4|admin|admin-pw|0|\n",
                run("sqlite3", db + " \"select * from cmn_users order by userid\"", ""));
            File.Delete(db);
        }

        private static string run(string fileName, string arguments, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.WorkingDirectory = root;
            info.Environment["DOMAIN_USERS"] = Path.Combine(root, "stubs/domain.txt");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;

            using (Process process = Process.Start(info))
            {
                // Closing stdin after writing lets the child see end of input, and reading output
                // before WaitForExit keeps a full pipe from stalling it.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
