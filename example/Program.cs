using System;
using eHPanel.Core;

// The library's caller in short: the first argument picks the job (continuo, diario, backup,
// restore FILE).
class Program
{
	static int Main(string[] args)
	{
		try
		{
			switch (args[0])
			{
				case "continuo": new Cron().Continuo(); break;
				case "diario": new Cron().Diario(); break;
				case "backup": new MysqlDB().Backup(); break;
				case "restore": new MysqlDB().Restore(args[1]); break;
				default: throw new ArgumentException("Unknown job " + args[0]);
			}
			Console.WriteLine(args[0] + " done");
			return 0;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return 1;
		}
	}
}
