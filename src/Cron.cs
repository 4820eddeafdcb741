/*
 * Runs one of two PHP batch scripts from the installation's app\batch folder, using the PHP
 * interpreter found under the same install root. Both paths come from RegKeys when a Cron is
 * constructed. Each public method blocks until its script exits, then traces success. On failure
 * it traces an error with its own event id and rethrows the exception wrapped.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace eHPanel.Core
{
	public class Cron
	{
		private TraceSource tracer = new TraceSource("eHPanel.Core.Cron");

		/// <summary>
		/// Field initializers run during construction, so a failed registry lookup here makes
		/// constructing a Cron throw.
		/// </summary>
		public string phpPath = RegKeys.EnhoraPath(@"php\php");
		public string batchPath = RegKeys.EnhoraPath(@"app\batch");

		public Cron()
		{
		}

		public void Continuo()
		{
			try
			{
				string file = Path.Combine(batchPath, "cron_continuo.php");
				// Output is redirected, so the PHP script's output is not shown in a console window,
				// and read to its end so that a full pipe cannot block the script.
				Process process = Process.Start(new ProcessStartInfo()
				{
					FileName = phpPath,
					RedirectStandardInput = false,
					RedirectStandardOutput = true,
					Arguments = String.Format("\"{0}\"", file),
					UseShellExecute = false,
					CreateNoWindow = true
				});
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				process.Close();
				
				tracer.TraceInformation("Cron Continuo executed perfectly");
			}
			catch (Exception ex)
			{
				// Event ids 20 and 21 tell the two jobs apart in the trace, and the wrapped
				// exception keeps the original as InnerException.
				tracer.TraceEvent(TraceEventType.Error, 20, "eHPanel.Core.Cron.Continuo: Error, unable Cron Continuo! " + ex.Message);
				throw new Exception("Error, unable Cron Continuo! " + ex.Message, ex);
			}
		}
		/// <summary>
		/// Same sequence as Continuo, but it runs cron_diario.php and traces under event id 21.
		/// </summary>
		public void Diario()
		{
			try
			{
				string file = Path.Combine(batchPath, "cron_diario.php");
				Process process = Process.Start(new ProcessStartInfo()
				{
					FileName = phpPath,
					RedirectStandardInput = false,
					RedirectStandardOutput = true,
					Arguments = String.Format("\"{0}\"", file),
					UseShellExecute = false,
					CreateNoWindow = true
				});
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				process.Close();
				
				tracer.TraceInformation("Cron Diario executed perfectly");
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Error, 21, "eHPanel.Core.Cron.Diario: Error, unable Cron Diario! " + ex.Message);
				throw new Exception("Error, unable Cron Diario! " + ex.Message, ex);
			}
		}
	}
}
