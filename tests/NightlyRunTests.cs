/*
 * Runs the whole program end to end and checks what it leaves behind and what it mails. Run copies
 * the test output into a fresh folder, picks a free port and writes the program's SMTP config. It
 * rewrites the shipped settings to point into that folder, then starts the mail server and the
 * program. Once the program exits, Run returns the folder and the one stored message. Body decodes
 * the HTML part of that message, so each test can compare it with a file on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // The nightly run as users start it: TCloudSync.exe as a process under Xvfb, in a folder of the
    // test's own with its shipped files, on settings of the test's own, mailing an SMTP server on this
    // machine that keeps what it receives in a Maildir.
    public class NightlyRunTests
    {
        /// <summary>
        /// Four folders above the test binaries, holding the sqlcmd and 7z executables that Run
        /// puts into the settings.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/"));

        [Fact]
        public void BacksUpCompressesSyncsAndMailsTheReport()
        {
            string mail;
            string dir = Run("TCloudDemo", out mail);

            // Exactly one backup for the database must exist, and the zip's name must also be
            // found in Nube.
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "Backup"), "TCloudDemo_*.bak"));
            string zip = Path.GetFileName(Directory.GetFiles(Path.Combine(dir, "Sync"), "TCloudDemo_*.zip").Single());
            Assert.True(File.Exists(Path.Combine(dir, "Nube", zip)));
            // The mail body must equal the only log in LogSync, and the attachment must be the job
            // log written in Sync.
            Assert.Equal(File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "LogSync")).Single()), Body(mail));
            Assert.Contains("filename=" + Path.GetFileName(Directory.GetFiles(Path.Combine(dir, "Sync"), "log_*.txt").Single()), mail);
            // The stored message has bare \n line endings. The blank first entry of CcCorreo is
            // dropped, leaving one Cc address.
            Assert.Contains("\nTo: sistemas@empresa.example\nCc: soporte@empresa.example\n", mail);
            // X-RcptTo lists every envelope recipient, so the third address, absent from To and
            // Cc, reaches the server only as a blind copy.
            Assert.Contains("\nX-RcptTo: sistemas@empresa.example, soporte@empresa.example, auditoria@empresa.example\n", mail);
        }

        [Fact]
        public void MailsTheJobLogWhenFreeFileSyncWroteNoLogToday()
        {
            string mail;
            // Uri_LogSync points at the empty Otra folder, so no log is found: the body is empty,
            // yet the job log is still attached.
            string dir = Run("TCloudDemo", out mail, logFolder: "Otra");

            Assert.Equal("", Body(mail));
            Assert.Contains("filename=" + Path.GetFileName(Directory.GetFiles(Path.Combine(dir, "Sync"), "log_*.txt").Single()), mail);
        }

        // Started from another folder, as a scheduled task is.
        [Fact]
        public void MailsErrorBackupWhenTheDatabaseIsUnknown()
        {
            string mail;
            // An unknown name makes the backup fail. The working folder is Otra, so the program
            // has to find its files without relying on the current directory.
            string dir = Run("NoExiste", out mail, workingFolder: "Otra");

            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Backup")));
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "ErrorBackup.html")), Body(mail));
        }

        static string Run(string database, out string mail, string logFolder = "LogSync", string workingFolder = "")
        {
            // Every file next to the test binaries is copied in, including TCloud.json and
            // ErrorBackup.html, which are read from dir below.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            foreach (string folder in new[] { "Backup", "Sync", "LogSync", "Nube", "Otra" })
                Directory.CreateDirectory(Path.Combine(dir, folder));

            // Port 0 lets the OS choose a free port. The port is read and then released so the
            // SMTP server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // A parameterless SmtpClient reads host and port from the standard system.net
            // mailSettings section of the program's .config file.
            File.WriteAllText(Path.Combine(dir, "TCloudSync.exe.config"),
                "<configuration><system.net><mailSettings><smtp><network host=\"localhost\" port=\"" + port + "\" /></smtp></mailSettings></system.net></configuration>");

            // The shipped settings are kept, with only these keys overridden, and saved as
            // prueba.json, which is passed to the program as its argument.
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "TCloud.json")));
            settings["NombreBD"] = database;
            settings["Uri_Sqlcmd"] = Stubs + "sqlcmd";
            settings["Uri_7zip"] = Stubs + "7z";
            settings["Uri_bkp"] = Path.Combine(dir, "Backup");
            settings["Uri_Sync"] = Path.Combine(dir, "Sync");
            settings["Uri_LogSync"] = Path.Combine(dir, logFolder);
            settings["CcCorreo"] = new JArray(" ", "soporte@empresa.example");
            File.WriteAllText(Path.Combine(dir, "prueba.json"), settings.ToString());

            // The Mailbox handler stores each message in the Maildir "mail" under dir, so new
            // messages appear in mail/new.
            using (Process smtp = Start("/usr/bin/python3", "-m aiosmtpd -n -l localhost:" + port + " -c aiosmtpd.handlers.Mailbox mail", dir))
            using (Process run = Start("xvfb-run", "-a mono " + dir + "/TCloudSync.exe " + dir + "/prueba.json", Path.Combine(dir, workingFolder)))
            {
                // Reading stdout to the end before waiting keeps the child from blocking on a full
                // pipe.
                run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                smtp.Kill();
            }
            // Single also asserts that exactly one message arrived.
            mail = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "mail", "new")).Single());
            return dir;
        }

        static Process Start(string program, string arguments, string dir)
        {
            var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all lets Mono match paths without regard to case and with backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        // The HTML body: the base64 lines of the part that Mono's SmtpClient writes first.
        static string Body(string mail)
        {
            // Mono writes the part's header in lowercase. The part's base64 text starts after the
            // first blank line and ends at the next one.
            string part = mail.Substring(mail.IndexOf("content-type: text/html"));
            part = part.Substring(part.IndexOf("\n\n") + 2);
            // FromBase64String skips the \n between base64 lines.
            return Encoding.UTF8.GetString(Convert.FromBase64String(part.Substring(0, part.IndexOf("\n\n"))));
        }
    }
}
