/*
 * Backs up and restores one MySQL database with the mysqldump and mysql client tools from the
 * installation's MySQL\bin folder. Backup writes a dated .bak file into the Backup folder and
 * treats any text in the dump's error log as failure. After a successful dump it prunes old
 * backups. Restore feeds a dump file to the mysql client over stdin and treats any stderr output
 * as failure. Both trace their outcome and rethrow failures wrapped.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace eHPanel.Core
{
	public class MysqlDB
	{
		private TraceSource tracer = new TraceSource("eHPanel.Core.MysqlDB");

		public const string prefix = "eHBackup";
		public const string extension = ".bak";

		public const string uid = "enhoraweb";
		public const string password = "<database-password>";
		public const string server = "localhost";
		public const string database = "enhoraweb";

		/// <summary>
		/// With -B, --add-drop-database puts DROP DATABASE and CREATE DATABASE statements into the
		/// dump, so a restore replaces the whole database.
		/// </summary>
		public string options = "--add-drop-database -B";
		
		public string mysqlPath = RegKeys.EnhoraPath(@"MySQL\bin\mysql");
		public string mysqldumpPath = RegKeys.EnhoraPath(@"MySQL\bin\mysqldump");
		public string backupPath = RegKeys.EnhoraPath(@"Backup");

		public MysqlDB()
		{
		}

		public void Backup()
		{
			try
			{
				DateTime today = DateTime.Now;
				string current = string.Format("{0:yyyy-MM-dd}", today);

				// The name only carries the date, in the form prefix_yyyy-MM-dd.bak, so a second
				// backup on the same day writes to the same file.
				string name = prefix + "_" + current + extension;
				string backup = Path.Combine(backupPath, name);

				string errors = Path.Combine(backupPath, "dump_error.log");
				// This appends to the instance field rather than a local copy, so the option stays
				// in options for later calls on this instance.
				options += string.Format(" --log-error=\"{0}\"", errors);

				// Removing the previous log makes its length reflect only this run.
				File.Delete(errors);

				var pi = new ProcessStartInfo();
				pi.FileName = mysqldumpPath;
				pi.Arguments = string.Format(
					"-u{0} -h{1} {2} {3} -r \"{4}\"",
					uid, server, options, database, backup
				);
				// The password goes in the environment, not on a command line that others can read.
				pi.EnvironmentVariables["MYSQL_PWD"] = password;
				pi.UseShellExecute = false;
				pi.CreateNoWindow = true;

				Process process = Process.Start(pi);
				process.WaitForExit();
				process.Close();

				FileInfo file = new FileInfo(errors);
				// A non-empty log means mysqldump reported errors. The partial backup and the log
				// are then deleted, and the log text becomes the exception message.
				if (file.Length > 0)
				{
					string error = File.ReadAllText(errors);
					File.Delete(errors);
					File.Delete(backup);
					throw new Exception("\r\n\r\n" + error);
				}

				File.Delete(errors);
				
				// Pruning happens only after a dump that produced no errors.
				DeleteOlder();
				
				tracer.TraceInformation("MySQL Backup executed perfectly");
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Error, 10, "eHPanel.Core.MysqlDB.Backup: Error, unable to backup! " + ex.Message);
				throw new Exception("Error, unable to backup! " + ex.Message, ex);
			}
		}
		/// <summary>
		/// Removes at most one file per call: the .bak file with the earliest creation time, and
		/// only when more than seven exist. With eight files present, one is deleted and seven
		/// remain.
		/// </summary>
		private void DeleteOlder()
		{
			string[] files = Directory.GetFiles(backupPath, "*.bak");
			if (files.Length > 7)
			{
				string delete = files.OrderBy(fn => new FileInfo(fn).CreationTime).ToArray()[0];
				File.Delete(delete);
			}
		}
		
		public void Restore(string backPath)
		{
			try
			{
				var sqlProc = new ProcessStartInfo();
				sqlProc.FileName = mysqlPath;
				sqlProc.RedirectStandardInput = true;
				sqlProc.RedirectStandardOutput = false;
				sqlProc.RedirectStandardError = true;
				sqlProc.Arguments = string.Format(
					"-u{0} -h{1}",
					uid, server
				);
				sqlProc.EnvironmentVariables["MYSQL_PWD"] = password;
				sqlProc.UseShellExecute = false;
				sqlProc.CreateNoWindow = true;
				
				Process process = Process.Start(sqlProc);
				// The mysql client's source command reads and runs the statements in the file
				// named by backPath.
				process.StandardInput.WriteLine("source " + backPath);
				
				StreamReader sr = process.StandardError;
				// Closing stdin ends mysql's input, so the client exits once the sourced script
				// finishes.
				process.StandardInput.Close();
				// Read before waiting, so that a full stderr pipe cannot block mysql.
				string error = sr.ReadToEnd();
				process.WaitForExit();
				process.Close();

				// Any stderr text at all, including warnings, counts as a failed restore.
				if (error != "")
				{
					throw new Exception("\r\n\r\n" + error);
				}
				
				tracer.TraceInformation("MySQL Restore executed perfectly");
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Error, 15, "eHPanel.Core.MysqlDB.Restore: Error, unable to backup! " + ex.Message);
				throw new Exception("Error, unable to Restore! " + ex.Message, ex);
			}
		}
	}
}
