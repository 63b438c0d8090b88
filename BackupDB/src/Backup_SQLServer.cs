/*
 * Runs a full SQL Server database backup by starting sqlcmd as a child process with Windows
 * integrated authentication, using the server and database from the constructor and the caller's
 * .bak path. Execute writes a start banner, sqlcmd's standard output and any error text to the
 * caller's StreamWriter, and echoes errors to the console in red. The escaping helpers first
 * double the characters that would end a T-SQL bracketed identifier or string literal. They then
 * backslash-escape double quotes so each value stays inside the quoted -S and -Q arguments.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace BackupDB
{
    public class Backup_SQLServer
    {
        private string _bd { get; set; }
        private string _servidor { get; set; }
        private string _Sqlcmd { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Sqlcmd"></param> Path del Sqlcmd.exe
        /// <param name="Servidor"></param> 
        /// <param name="BD"></param>
        public Backup_SQLServer(string sqlcmd, string servidor, string bd)
        {
            _Sqlcmd = sqlcmd;
            _bd = bd;
            _servidor = servidor;
        }

        /// <summary>
        /// Ejecuta backup de la BD como integrated de la Maquina.
        /// </summary>
        /// <param name="Nombre de archivo.bak"></param>
        public void Execute(string bkp_name, string log_name, ref StreamWriter sw)
        {
            // NOINIT appends this backup set to an existing file instead of overwriting it, and
            // STATS = 10 reports progress every 10 percent. For example, database a]b becomes
            // [a]]b], and path C:\o'k.bak becomes 'C:\o''k.bak'.
            string args = string.Format("-E  -C -S \"{0}\" -Q \"BACKUP DATABASE [{1}] TO DISK = '{2}' WITH NOFORMAT, NOINIT, NAME = '{3}-Completa Base de datos Copia de seguridad', SKIP, NOREWIND, NOUNLOAD, STATS = 10\"",
            EscaparComillas(_servidor), EscaparIdentificador(_bd), EscaparLiteral(bkp_name), EscaparLiteral(_bd));

            try
            {
                using (Process process = new Process())
                {
                    sw.WriteLine("-");
                    sw.WriteLine(" ----- Iniciando BKP de base de datos - " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
                    sw.WriteLine("-");

                    Console.WriteLine("Ejecutando Proceso...");
                    System.Threading.Thread.Sleep(1000);

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.FileName = _Sqlcmd;
                    process.StartInfo.Arguments = args;
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();

                    // Both redirected streams are read to the end before WaitForExit, so all of
                    // sqlcmd's text is captured once it exits.
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();

                    process.WaitForExit();



                    sw.WriteLine("---- OUTPUT ----");
                    sw.WriteLine(output);

                    // Only non-blank stderr text decides whether the error block is written; the
                    // exit code is not read.
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        sw.WriteLine("---- ERROR ----");
                        sw.WriteLine(error);

                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("ERROR EN SQLCMD:");
                        Console.WriteLine(error);
                        Console.ResetColor();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a wrong sqlcmd path at Start, are logged and printed but not
                // rethrown, so the caller carries on.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\n❌ ERROR EN Execute ❌\n" + ex);
                Console.ResetColor();

                sw.WriteLine("\n❌ ERROR EN Execute ❌\n" + ex);
            }
        }

        private static string EscaparComillas(string valor)
        {
            // A null value stays null.
            return valor == null ? null : valor.Replace("\"", "\\\"");
        }

        private static string EscaparIdentificador(string valor)
        {
            // Brackets are doubled before quotes are escaped, so the added backslashes are never
            // altered by the bracket step.
            return valor == null ? null : EscaparComillas(valor.Replace("]", "]]"));
        }

        private static string EscaparLiteral(string valor)
        {
            return valor == null ? null : EscaparComillas(valor.Replace("'", "''"));
        }
    }
}
