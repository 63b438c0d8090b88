/*
 * Finds the newest file created today in a log folder, and runs an external program with a fixed
 * argument string, copying its standard output into a caller's writer after a banner. Exceptions
 * from this run are written to both the console and the writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Sincronizacion
{

	public static class LogSync
	{
		public static string GetLogToDay(string directorioLog)
		{
			var archivoLog = "";
			DirectoryInfo di = new DirectoryInfo(directorioLog);
			// Dates are matched as current-culture short date strings, and the results are ordered
			// newest first.
			var files = di.GetFiles().Where(p => p.CreationTime.ToShortDateString() == DateTime.Now.ToShortDateString()).OrderByDescending(p => p.CreationTime).ToArray();

			// Only the first, newest file is taken; an empty string comes back when none match.
			foreach (var file in files)
			{
				archivoLog = file.FullName;
				break;
			}

			return archivoLog;
		}
	}

	public class Sync
	{
		private string _ejecutable { get; set; }
		private string _batch { get; set; }
		public Sync(string ejecutable, string batch)
		{
			_ejecutable = ejecutable;
			_batch = batch;
		}

		public void Execute(string log_name,ref StreamWriter sw)
		{
			try
			{
				using (Process p = new Process())
				{
					sw.WriteLine("-");
					sw.WriteLine("----- Iniciando SYNCRONIZACION - " + DateTime.Now.Date.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
					sw.WriteLine("-");
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.FileName = _ejecutable;
					p.StartInfo.Arguments = _batch;
					p.StartInfo.CreateNoWindow = true;
					p.Start();
					// Output is read to the end before waiting, so the child cannot stall on a
					// full output pipe.
					sw.Write(p.StandardOutput.ReadToEnd());
					p.WaitForExit();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				sw.Write(e.Message);
			}
		}
	}
}
