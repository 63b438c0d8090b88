/*
 * Runs an external archiver as a child process to add a backup file to a zip archive named after a
 * log file, writing a start banner, the archiver's standard output or any exception message to the
 * caller's writer. Quote wraps each path as one command-line argument.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Compresion
{
    public static class Zip
    {
        public static void Agregar(string uri_7zip, string bak_name, string _bd, string log_name, ref StreamWriter sw )
        {
            // Every "log_" and ".txt" is removed, so "C:\logs\log_db1.txt" becomes "C:\logs\db1".
            string _zip = log_name.Replace("log_", "").Replace(".txt", "");
            string _argumentos = @" a -tzip " + Quote(_zip) + " " + Quote(bak_name); //a Agregar tipo archivo comprimido 

            try
            {
                using (Process myProcess = new Process())
                {
                    sw.WriteLine("-");
                    sw.WriteLine("----- Iniciando COMPRESION  - " + System.DateTime.Now.Date.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
                    sw.WriteLine("-");
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.FileName = uri_7zip;
                    myProcess.StartInfo.Arguments = _argumentos;
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.Start();
                    // Output is read to the end before waiting, so a full redirected pipe cannot
                    // stall the child while the parent waits.
                    sw.Write(myProcess.StandardOutput.ReadToEnd());
                    myProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sw.Write(ex.Message);
            }
        }

        private static string Quote(string value)
        {
            if (value == null)
                return "\"\"";
            // Trailing backslashes are trimmed because one before the closing quote would escape
            // it, so "C:\dir\" becomes "C:\dir".
            return "\"" + value.Replace("\"", "").TrimEnd('\\') + "\"";
        }
    }
}
