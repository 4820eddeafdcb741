/*
 * Runs MysqlDB backup and restore against the real database. Backups go to the Backup folder as
 * eHBackup_yyyy-MM-dd.bak. The tests cover a round trip, rotation down to seven files, cleanup
 * after a failed dump, and a failed restore whose error output is large.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace eHPanel.Core.Tests
{
	public class MysqlDBTests
	{
		static readonly string BackupFolder = Path.Combine(Install.Folder, "Backup");
		static readonly string Today = Path.Combine(BackupFolder, string.Format("eHBackup_{0:yyyy-MM-dd}.bak", DateTime.Now));

		/// <summary>
		/// xUnit builds a new instance for each test, so the Backup folder starts empty every time.
		/// </summary>
		public MysqlDBTests()
		{
			foreach (string file in Directory.GetFiles(BackupFolder))
				File.Delete(file);
		}

		[Fact]
		public void BackupThenRestoreBringsBackADroppedTable()
		{
			Install.Sql("DROP TABLE IF EXISTS kept; CREATE TABLE kept (id INT); INSERT INTO kept VALUES (7);");
			new MysqlDB().Backup();
			Assert.Contains("CREATE TABLE `kept`", File.ReadAllText(Today));
			Assert.False(File.Exists(Path.Combine(BackupFolder, "dump_error.log")));

			Install.Sql("DROP TABLE kept;");
			new MysqlDB().Restore(Today);
			Assert.Equal("7", Install.Sql("SELECT id FROM kept;"));
		}

		[Fact]
		public void BackupRemovesTheOldestPastSeven()
		{
			// Seven old files dated 2000-01-01 to 2000-01-07, plus today's backup, make eight; the
			// oldest by write time must go, which leaves seven.
			for (int day = 1; day <= 7; day++)
			{
				string old = Path.Combine(BackupFolder, "eHBackup_2000-01-0" + day + ".bak");
				File.WriteAllText(old, "");
				File.SetLastWriteTime(old, new DateTime(2000, 1, day));
			}
			new MysqlDB().Backup();
			Assert.False(File.Exists(Path.Combine(BackupFolder, "eHBackup_2000-01-01.bak")));
			Assert.Equal(7, Directory.GetFiles(BackupFolder, "*.bak").Length);
			Assert.True(File.Exists(Today));
		}

		[Fact]
		public void FailedDumpLeavesNoFiles()
		{
			MysqlDB db = new MysqlDB();
			// Adding a database name that does not exist makes the dump fail; afterwards not even
			// an error log may be left behind.
			db.options += " nosuchdatabase";
			Exception ex = Assert.ThrowsAny<Exception>(() => db.Backup());
			Assert.StartsWith("Error, unable to backup!", ex.Message);
			Assert.Empty(Directory.GetFiles(BackupFolder));
		}

		[Fact]
		public void RestoreOfInvalidSqlFails()
		{
			string bad = Path.GetTempFileName();
			// Enough error lines to fill the stderr pipe.
			File.WriteAllText(bad, string.Concat(Enumerable.Repeat("NOT SQL AT ALL;\n", 5000)));
			Task restore = Task.Run(() => new MysqlDB().Restore(bad));
			// Wait wraps the restore's exception in an AggregateException; if it timed out it
			// would return false instead, and this assertion would fail.
			Exception ex = Assert.Throws<AggregateException>(() => restore.Wait(TimeSpan.FromSeconds(30)));
			Assert.StartsWith("Error, unable to Restore!", ex.InnerException.Message);
			File.Delete(bad);
		}
	}
}
