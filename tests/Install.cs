/*
 * Gives the tests the install folder that the registry points to, plus a helper that runs SQL
 * through the bundled mysql client with MysqlDB's credentials. Tests run one at a time because
 * they all share this registry key, these files and the database.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eHPanel.Core.Tests
{
	// The install folder that stubs/setup registers, and the database through its mysql stand-in.
	static class Install
	{
		public const string Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\enHORAWeb";

		/// <summary>
		/// Read once, when the type is first used; this fails if the key is absent.
		/// </summary>
		public static string Folder = (string)Registry.LocalMachine.OpenSubKey(Key).GetValue("");

		public static string Sql(string sql)
		{
			// -N leaves out column headers, so a single value comes back bare, for example "7".
			Process process = Process.Start(new ProcessStartInfo(Path.Combine(Folder, "MySQL/bin/mysql"),
				string.Format("-u{0} -p{1} -N {2} -e \"{3}\"", MysqlDB.uid, MysqlDB.password, MysqlDB.database, sql))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// Standard output is read to the end before WaitForExit, so a full pipe cannot block
			// the client.
			string output = process.StandardOutput.ReadToEnd().Trim();
			process.WaitForExit();
			Assert.Equal(0, process.ExitCode);
			return output;
		}
	}
}
