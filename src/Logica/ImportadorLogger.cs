using System;
using System.IO;
using ImportadorBD.Presentacion;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Log del programa: cada entrada va al fichero del día (servicio_yyyyMMdd.log) en
    /// Program.AppLogDir.
    /// </summary>
    public static class ImportadorLogger
    {
        private static readonly object bloqueo = new object();

        /// <summary>BBDD central conectada (null mientras no hay sesión).</summary>
        public static ConexionServidor Conexion { get; set; }

        public static void Info(string mensaje)
        {
            Escribir("INFO", mensaje, null);
        }

        public static void Warning(string mensaje)
        {
            Escribir("WARNING", mensaje, null);
        }

        public static void Error(string mensaje, Exception ex = null)
        {
            Escribir("ERROR", mensaje, ex);
        }

        private static void Escribir(string nivel, string mensaje, Exception ex)
        {
            try
            {
                string linea = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + nivel + "] " + mensaje
                    + (ex != null ? Environment.NewLine + ex : "");
                lock (bloqueo)
                {
                    Directory.CreateDirectory(Program.AppLogDir);
                    File.AppendAllText(Path.Combine(Program.AppLogDir, "servicio_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), linea + Environment.NewLine);
                }
            }
            catch
            {
                // El log nunca interrumpe al programa.
            }
        }
    }
}
