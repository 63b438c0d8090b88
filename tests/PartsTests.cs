/*
 * Checks single steps in isolation. Two tests run the backup and zip steps with /bin/echo and
 * inspect, through Handed, the command line each step would pass to its program. The others cover
 * picking the log for the body and reading settings that cannot be found.
 */
using System.IO;
using System.Threading;
using BackupDB;
using Compresion;
using Configuracion;
using Sincronizacion;
using Xunit;

namespace Tests
{
    // The rules that the run rests on. echo stands for sqlcmd and 7z where what they are handed is
    // what counts.
    public class PartsTests
    {
        /// <summary>
        /// Runs step against a writer over memory, flushes it, rewinds, and returns all the text
        /// the step wrote.
        /// </summary>
        static string Handed(System.Action<StreamWriter> step)
        {
            using (var sw = new StreamWriter(new MemoryStream()))
            {
                step(sw);
                sw.Flush();
                sw.BaseStream.Position = 0;
                return new StreamReader(sw.BaseStream).ReadToEnd();
            }
        }

        [Fact]
        public void BackupQueryEscapesTheDatabaseName()
        {
            // echo prints its arguments into the log. The name Ven]tas'X must come out as
            // [Ven]]tas'X] inside brackets and as Ven]tas''X inside quoted literals.
            string log = Handed(sw => new Backup_SQLServer("/bin/echo", "srv", "Ven]tas'X").Execute(@"C:\b\Ven]tas'X.bak", "", ref sw));

            Assert.Contains(@"BACKUP DATABASE [Ven]]tas'X] TO DISK = 'C:\b\Ven]tas''X.bak' WITH NOFORMAT, NOINIT, NAME = 'Ven]tas''X-Completa", log);
        }

        [Fact]
        public void ZipIsNamedFromTheLog()
        {
            // The zip is named from the log, not from the backup: log_ventas_1.txt gives ventas_1
            // in the log's folder.
            string log = Handed(sw => Zip.Agregar("/bin/echo", @"C:\Backup\ventas_1.bak", "ventas", @"C:\Sync\log_ventas_1.txt", ref sw));

            Assert.Contains(@"a -tzip C:\Sync\ventas_1 C:\Backup\ventas_1.bak", log);
        }

        [Fact]
        public void TodaysNewestLogIsTheBody()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // An empty folder gives an empty string.
            Assert.Equal("", LogSync.GetLogToDay(dir));

            File.WriteAllText(Path.Combine(dir, "antes.html"), "");
            // The pause gives the two files different write times, so the later one is returned.
            Thread.Sleep(50);
            File.WriteAllText(Path.Combine(dir, "despues.html"), "");
            Assert.Equal(Path.Combine(dir, "despues.html"), LogSync.GetLogToDay(dir));
        }

        [Fact]
        public void UnreadableSettingsGiveNull()
        {
            // A missing file makes GetDatos return null rather than throw.
            Assert.Null(Instancia.GetInstance("missing.json").GetDatos("missing.json"));
        }
    }
}
