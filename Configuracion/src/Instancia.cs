/*
 * Reads a JSON configuration file into a Datos object once and shares it through one static
 * instance, which GetInstance creates on its first call.
 */
using System;
using Newtonsoft.Json;
using System.Net.Mail;
using System.IO;

namespace Configuracion
{
    public class Instancia
    {
        private static Instancia _instance = null;
        public Datos _datos { get; set; }
        private string _config { get; set; }

        private Instancia(string uri_config)
        {
            _datos = GetDatos(uri_config);
            _config = uri_config;
        }
        public static Instancia GetInstance(string uri_config)
        {

            // Only the first call's path is used; later calls return the existing instance
            // whatever path they pass.
            if (_instance == null)
            {
                _instance = new Instancia(uri_config);
            }

            return _instance;
        }

        public Datos GetDatos(string uri_config)
        {
            try
            {
                using (StreamReader reader = File.OpenText(uri_config))
                {
                    string strMessage = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<Datos>(strMessage);
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is printed to the console and returns null, leaving
                // _datos null for callers to check.
                Console.WriteLine("ERROR DESERIALIZACIÓN: " + ex.ToString());
                return null;
            }
        }
    }
}
