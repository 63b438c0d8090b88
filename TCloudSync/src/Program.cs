/*
 * Runs one backup job from start to finish. It finds a JSON settings file, builds time-stamped
 * names for the backup and log files, and asks a SQL Server backup helper to write a .bak file. If
 * that file then exists, it compresses it, syncs it with FreeFileSync and emails a report. One
 * StreamWriter on the job log is passed by ref through the backup, compression and sync steps, and
 * it is closed before that log is attached to the email. The email body is the day's FreeFileSync
 * log on success, or an HTML error page on failure, and the sending outcome goes to a separate
 * email log.
 */
using BackupDB;
using Configuracion;
using Emailer;
using Sincronizacion;
using System;
using System.IO;
using System.Net.Mail;
using Compresion;
using System.Reflection;
using System.Threading;

namespace TCloud_Sync
{
    class Program
    {
        /// <summary>
        /// Success of the backup is judged only by whether the .bak file exists afterwards. Any
        /// exception thrown outside the email try block ends the process.
        /// </summary>
        static void Main(string[] args)
        {
            #region Variables
            // These placeholders are overwritten once the settings load, and an early return
            // leaves them untouched.
            string Nombre_BackUp = "undefined";
            string Nombre_Log_Sync = "undefined";
            string Nombre_Email_Log = "undefined";
            string AsuntoCorreo = "undefined";
            string CuerpoCorreo = "undefined";
            #endregion

            Console.Title = "TCloud - Servicios Demo";
            Console.BackgroundColor = ConsoleColor.Black;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Clear();

            Console.WriteLine("========== Iniciando Backup ========== ");
            // This pause, and the ones after most console lines, only slow the output so each step
            // can be read, so removing them changes timing alone.
            Thread.Sleep(1500);

            // Ubicación del Sync (Directorio)
            string Uri_Sync = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine("Ubicación de la Aplicación: " + Uri_Sync);
            Thread.Sleep(1500);

            // Ruta completa del JSON
            string PathJson = Path.Combine(Uri_Sync, "TCloud.json");

            // Verificamos si el JSON se carga por Parámetro o usa el de la carpeta de la Aplicación
            foreach (string x in args)
            {
                // With several arguments each one overwrites PathJson, so the last argument wins,
                // and with none the TCloud.json next to the executable is used.
                try
                {
                    PathJson = x;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return;
                }
            }

            // This is reached only when the last argument has zero length, and then a fixed path
            // on drive C is used instead.
            if (PathJson.Length == 0)
                PathJson = @"C:\TCloud\TCloud.json";

            Console.WriteLine("JSON encontrado: " + PathJson);
            Thread.Sleep(1500);

            if (PathJson.Length > 0)
            {
                // Instanciamos la Clase donde leermos el JSON
                Instancia config = Instancia.GetInstance(PathJson);
                // GetDatos has already printed why the settings could not be read.
                if (config._datos == null)
                    return;


                Console.WriteLine("========== INICIANDO LECTURA DEL JSON ==========");
                Thread.Sleep(2000);

                // Asignação variblaes de direcciones y nombres
                    
                    #region Precreación de Nombres y Direcciones de BackUp, Sync, correo y de las Sincronizaciones
                    string fecha_str = DateTime.Now.Date.ToShortDateString().Replace("/", "");

                    // Date and time lose their separators so they can sit inside a file name. Both
                    // follow the current culture, so a short time of 14:05 becomes 1405, while a
                    // date separator other than '/' would stay in the name.
                    string time_str = DateTime.Now.ToShortTimeString().Replace(":", "");

                    // URI y NOMBRE DEL BACKUP
                    Nombre_BackUp = String.Concat(config._datos.Uri_bkp, "\\", config._datos.NombreBD, "_", fecha_str, "_", time_str, ".bak");

                    // Nombre_BackUp joins Uri_bkp, a backslash and NombreBD_date_time.bak, so with
                    // NombreBD Ventas and time 1405 it ends in Ventas_<date>_1405.bak. Two runs
                    // within the same minute produce the same name.
                    Console.WriteLine("Direccion del Backup    : " + config._datos.Uri_bkp + "\n"); 
                    Thread.Sleep(1500);

                    Console.WriteLine("Nombre del Backup       : " + config._datos.NombreBD + "_" + fecha_str + "_" + time_str + ".bak\n");
                    Thread.Sleep(1500);
                    //***********************************************************************************
                    // URI LOG_SYNC TXT

                    Nombre_Log_Sync = String.Concat(config._datos.Uri_Sync, "\\","log_", config._datos.NombreBD, "_", fecha_str, "_", time_str, ".txt");

                    // The job log (log_...) and the email log (Email_Log_...) both go into
                    // Uri_Sync with the same stamp, so each run keeps its own pair of files unless
                    // two runs share a minute.
                    Console.WriteLine("Direccion del Backup    : " + config._datos.Uri_Sync + "\n");
                    Thread.Sleep(1500);

                    Console.WriteLine("Nombre Logico           : " + config._datos.NombreBD + "_" + fecha_str + "_" + time_str + ".bak\n");
                    Thread.Sleep(1500);
                    //***********************************************************************************
                    // URI EMAIL_LOG TXT

                    Nombre_Email_Log = String.Concat(config._datos.Uri_Sync, "\\", "Email_Log_", config._datos.NombreBD, "_", fecha_str, "_", time_str, ".txt");
                    Console.WriteLine("Direccion del Email Log : " + config._datos.Uri_Sync + "\n");
                    Thread.Sleep(1500);

                    Console.WriteLine("Nombre Email Lag        : " + config._datos.NombreBD + "_" + fecha_str + "_" + time_str + ".txt\n");
                    Thread.Sleep(1500);
                    //***********************************************************************************

                    //***********************************************************************************
                    // correo - asunto y cuerpo
                    AsuntoCorreo = "Reporte TCloud Sync - " + config._datos.NombreEmpresa;

                    Console.WriteLine("Asunto del Correo       : " + AsuntoCorreo + "\n");
                    Thread.Sleep(1500);
                    //***********************************************************************************
                    #endregion

                    CuerpoCorreo = "";
                    Console.WriteLine("========== FINALIZADO LA LECTURA DEL JSON ==========");
                    Thread.Sleep(2000);

                // Creating the writer creates or overwrites the job log before the backup starts,
                // and the backup, compression and sync helpers all write through this one writer.
                // It is closed on both branches below before the email attaches the file, so
                // buffered lines reach the disk first.
                StreamWriter Email_Log = new StreamWriter(Nombre_Log_Sync);

                // Backup SQLExpress
                Console.WriteLine("Realizando Backup de la Base de Datos en la Dirección: " + config._datos.Uri_bkp + "\n");
                Thread.Sleep(1500);

                // The helper receives the sqlcmd path, server name and database name, and the
                // connection line printed next is whatever its ToString returns.
                var CadenaBD = new Backup_SQLServer(config._datos.Uri_Sqlcmd, config._datos.NombrerServidor, config._datos.NombreBD);
                // muestro cadena de conexión por consola
                Console.WriteLine(String.Format("Cadena de Conexción     : {0}\n", CadenaBD));
                Thread.Sleep(2000);

                //executando backup dentro da classe Backup_SQLServer, passando o caminho onde sera
                //guardado o arquivo de backup
                CadenaBD.Execute(Nombre_BackUp, Nombre_Log_Sync, ref Email_Log);

                // Si el backup fue Exitoso hace la compreción, Sincronización en CLOUD y sincroniza el LOG por mail
                if (File.Exists(Nombre_BackUp))
                {
                    #region 7zip - Compreción del BackUp
                    // Compreción del Backup
                    Console.WriteLine("Iniciando Compreción del Backup en la carpeta: " + config._datos.Uri_Sync + "\n");
                    // Compression gets the 7-Zip path, the backup file, the database name and the
                    // job log path, plus the shared writer for its own log lines.
                    Thread.Sleep(2000);

                    // Ahora hacemos la compreción con Zip.

                    Zip.Agregar(config._datos.Uri_7zip,
                                Nombre_BackUp,
                                config._datos.NombreBD,
                                Nombre_Log_Sync,
                                ref Email_Log);

                    Console.WriteLine("Proceso Finalizado...!\n");
                    Thread.Sleep(2000);
                    #endregion

                    #region FREEFILESYNC - Sincronización con Servidor FTP
                    Console.WriteLine("Iniciando Sincronizacion al FTP\n");

                    // Sync receives the FreeFileSync executable and the batch file to run.
                    Sync oSync = new Sync(config._datos.Uri_FreeFileSync,
                        config._datos.Uri_BatchRun);

                    oSync.Execute(Nombre_Log_Sync, ref Email_Log);
                    // The sync is the last step that writes to the job log, so the writer is
                    // closed right after it.
                    Email_Log.Close();
                    Console.WriteLine("Sincronizaciín Finalizada..!\n");
                    Thread.Sleep(2000);
                    #endregion

                    #region LOG DE SINTROCIZACION DE FREEFILESYNC
                    // The email body is the FreeFileSync log text (empty when it wrote none
                    // today), while the attachment is the job's own log at Nombre_Log_Sync.
                    string NombreFFS_LOG = LogSync.GetLogToDay(config._datos.Uri_LogSync);
                    // A zero length means no FreeFileSync log was found for today, so the body
                    // stays as the empty text set after the JSON step.
                    if (NombreFFS_LOG.Length > 0)
                    {
                        StreamReader L_Sinc = new StreamReader(NombreFFS_LOG);
                        CuerpoCorreo = L_Sinc.ReadToEnd();
                        L_Sinc.Close();
                    }
                    #endregion
                }
                else
                {
                    // When the .bak is missing, compression and sync are skipped, the job log is
                    // still closed so it can be attached, and ErrorBackup.html becomes the body.
                    Console.WriteLine("Error, no realizó el Backup..!\n");
                    Thread.Sleep(2000);
                    Email_Log.Close();

                    // ErrorBackup.html ships in the application folder in Uri_Sync.
                    StreamReader ErrorBK = new StreamReader(Path.Combine(Uri_Sync, "ErrorBackup.html"));
                    CuerpoCorreo = ErrorBK.ReadToEnd();
                    ErrorBK.Close();
                }

                // escribir LOG del envío de correo

                StreamWriter O_Email_Log = new StreamWriter(Nombre_Email_Log);

                #region Enviar correo electrónico con el Log de la Sincronización
                // Only the sending step is guarded. Any exception from it is written to the email
                // log and the console, the program then ends normally, and finally closes the
                // email log whether or not sending worked.
                try
                {
                    Console.WriteLine("Iniciando Envio de Gmail\n");
                    // The parameterless SmtpClient takes its host, port and credentials from the
                    // mailSettings section of the application configuration, if present.
                    SmtpClient smtp = new SmtpClient();

                    O_Email_Log.WriteLine("-");
                    O_Email_Log.WriteLine("----- Iniciando Envio de CORREO ELECTRÓNICO - " + DateTime.Now.Date.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
                    O_Email_Log.WriteLine("-");
                    EmailSender emailSender = new EmailSender(smtp, "notificaciones@correo.example");

                    // Enviar el correo electrónico con el log de la Sincronización
                    emailSender.SendEmail(config._datos.DestinatarioCorreo, AsuntoCorreo, CuerpoCorreo, config._datos.CcCorreo, config._datos.BcCorreo, Nombre_Log_Sync);
                    Console.WriteLine("Correo enviado Correctamente\n");
                    Thread.Sleep(2000);

                    // This success line is reached only when SendEmail returns without throwing,
                    // so the log records failure and success in the same file.
                    O_Email_Log.WriteLine(" Correo enviado correctamente! - " + DateTime.Now.Date.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());

                    Console.WriteLine("========== FINALIZADO BACKUP ========== ");
                    Thread.Sleep(2500);
                }
                catch (Exception e2)
                {
                    O_Email_Log.WriteLine(e2.Message);
                    Console.WriteLine(e2.Message);
                }
                finally
                {
                    O_Email_Log.Close();
                }
                #endregion
            }
        }
    }
}
