/*
 * Checks Cron's two jobs by reading the single line each one writes to cron.log in the install
 * folder. It also makes sure that very large script output cannot stall either job, and that
 * constructing Cron fails when the registry value is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace eHPanel.Core.Tests
{
	public class CronTests
	{
		/// <summary>
		/// The log is deleted first, so Single only sees what this job wrote; it throws if the job
		/// wrote no line or more than one.
		/// </summary>
		static string LastLogLine(Action job)
		{
			string log = Path.Combine(Install.Folder, "cron.log");
			File.Delete(log);
			job();
			return File.ReadAllLines(log).Single();
		}

		[Fact]
		public void ContinuoRunsCronContinuo()
		{
			Assert.StartsWith("cron_continuo.php ", LastLogLine(new Cron().Continuo));
		}

		[Fact]
		public void DiarioRunsCronDiario()
		{
			Assert.StartsWith("cron_diario.php ", LastLogLine(new Cron().Diario));
		}

		[Fact]
		public void LongOutputDoesNotHangTheJobs()
		{
			Cron cron = new Cron();
			// Both scripts print a million characters, and each job must still finish within 30
			// seconds.
			cron.batchPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "loud")).FullName;
			foreach (string name in new[] { "cron_continuo.php", "cron_diario.php" })
				File.WriteAllText(Path.Combine(cron.batchPath, name), "<?php echo str_repeat('x', 1000000);");
			Assert.True(Task.Run(cron.Continuo).Wait(TimeSpan.FromSeconds(30)));
			Assert.True(Task.Run(cron.Diario).Wait(TimeSpan.FromSeconds(30)));
		}

		[Fact]
		public void WithoutTheRegistryValueCronIsNotMade()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Install.Key, true);
			// The finally block can restore the value because Install.Folder was read before the
			// deletion.
			key.DeleteValue("");
			try
			{
				Exception ex = Assert.ThrowsAny<Exception>(() => new Cron());
				Assert.Equal(@"Path to php\php not found", ex.Message);
			}
			finally
			{
				key.SetValue("", Install.Folder);
			}
		}
	}
}
