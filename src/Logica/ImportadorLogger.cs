using System;
using System.IO;
using System.Threading;
using ImportadorBD.Presentacion;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Log del programa: cada entrada va al fichero del día (servicio_yyyyMMdd.log) en
    /// Program.AppLogDir y, con la BBDD central conectada, a su tabla log_errores.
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
            Escribir("WARN", mensaje, null);
        }

        public static void Error(string mensaje, Exception ex = null)
        {
            Escribir("ERROR", mensaje, ex);
        }

        private static void Escribir(string nivel, string mensaje, Exception ex)
        {
            DateTime ahora = DateTime.Now;
            try
            {
                string linea = ahora.ToString("yyyy-MM-dd HH:mm:ss") + " [" + nivel + "] " + mensaje
                    + (ex != null ? Environment.NewLine + ex : "");
                lock (bloqueo)
                {
                    Directory.CreateDirectory(Program.AppLogDir);
                    File.AppendAllText(Path.Combine(Program.AppLogDir, "servicio_" + ahora.ToString("yyyyMMdd") + ".log"), linea + Environment.NewLine);
                }
            }
            catch
            {
                // El log nunca interrumpe al programa.
            }
            EscribirCentral(Conexion, ahora, nivel, mensaje, ex);
        }

        // En segundo plano: una BBDD central caída no detiene al que escribe en el log.
        private static void EscribirCentral(ConexionServidor conexion, DateTime fh, string nivel, string mensaje, Exception ex)
        {
            if (conexion == null) return;
            try
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        conexion.Ejecutar("INSERT INTO log_errores (fh, nivel, mensaje, detalle, host_name) VALUES (@p0, @p1, @p2, @p3, @p4)",
                            fh, nivel, mensaje ?? "", ex == null ? null : ex.ToString(), Environment.MachineName);
                    }
                    catch
                    {
                        // Sin BBDD central la entrada queda sólo en el fichero local.
                    }
                });
            }
            catch
            {
            }
        }
    }
}
