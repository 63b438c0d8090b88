/*
 * Holds the settings that Instancia.GetDatos reads from a JSON file: company, database and server
 * names, tool and folder paths, and mail recipients.
 */
using System.Collections.Generic;

namespace Configuracion
{
    public class Datos
    {
        public string NombreEmpresa { get; set; }
        public string NombreBD { get; set; }
        public string NombrerServidor { get; set; }

        public string Uri_Sqlcmd { get; set; }
        public string Uri_FreeFileSync { get; set; }

        public string Uri_LogSync { get; set; }
        public string Uri_BatchRun { get; set; }
        public string Uri_7zip { get; set; }
        public string Uri_bkp { get; set; }
        public string Uri_Sync { get; set; }

        public string DestinatarioCorreo { get; set; }
        /// <summary>
        /// Copy recipients are a list, while the blind-copy recipient is a single string.
        /// </summary>
        public List<string> CcCorreo { get; set; }
        public string BcCorreo { get; set; }
    }
}
