using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace eHPanel.Core.Tests
{
	public class CronTests
	{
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
		public void WithoutTheRegistryValueCronIsNotMade()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Install.Key, true);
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
