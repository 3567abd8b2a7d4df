using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using ImportadorBD.Presentacion.Properties;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Gestión del servicio Windows BBDD_Sync de un equipo (local o remoto) con la línea de
    /// comandos sc (query, create, start, stop, delete). Las operaciones devuelven null si van
    /// bien o el texto del error.
    /// </summary>
    public class OperacionesWindows
    {
        public const string NombreServicio = "BBDD_Sync";
        private const string NombreEjecutable = "BBDD_Sync.exe";

        // Equipo de la última llamada a existeServicio: lo usan las llamadas que no lo reciben.
        private string host = "";

        /// <summary>Ruta del ejecutable del servicio en la carpeta de instalación de este equipo.</summary>
        public static string GetRutaEjecutableServicio()
        {
            return Path.Combine(Settings.Default.servicio_carpeta, NombreEjecutable);
        }

        /// <summary>Indica si el servicio está instalado en el equipo y lo recuerda para las demás llamadas.</summary>
        public bool existeServicio(string host)
        {
            this.host = (host ?? "").Trim();
            string salida;
            return Sc(out salida, "query", NombreServicio) == 0;
        }

        /// <summary>Estado del servicio según sc query (Stopped si no se puede leer).</summary>
        public ServiceControllerStatus estadoServicio()
        {
            string salida;
            Sc(out salida, "query", NombreServicio);
            // La línea de estado es p.ej. "STATE : 4  RUNNING" (la etiqueta va traducida en Windows en español).
            Match m = Regex.Match(salida, @":\s*(\d)\s+(STOPPED|RUNNING|PAUSED|[A-Z]+_PENDING)\b");
            return m.Success ? (ServiceControllerStatus)int.Parse(m.Groups[1].Value) : ServiceControllerStatus.Stopped;
        }

        public string iniciarServicio()
        {
            return Ejecutar("start", NombreServicio);
        }

        public string detenerServicio()
        {
            return Ejecutar("stop", NombreServicio);
        }

        /// <summary>Detiene el servicio (si no está parado), espera a que pare y lo vuelve a iniciar.</summary>
        public string reiniciarServicio()
        {
            return DetenerYEsperar() ?? iniciarServicio();
        }

        /// <summary>
        /// Descarga el paquete del servicio, detiene y elimina el servicio que hubiera, descomprime
        /// el paquete en la carpeta del servicio, lo crea (arranque automático) y, si se pide, lo inicia.
        /// </summary>
        public string instalarServicio(string url, bool arrancar)
        {
            string zip = Path.Combine(Path.GetTempPath(), "BBDD_Sync_Servicio_" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(url, zip);
                }

                // El ejecutable en marcha no se puede sobrescribir: primero se quita el servicio anterior.
                string error = null;
                if (existeServicio(host))
                {
                    error = DetenerYEsperar() ?? Ejecutar("delete", NombreServicio);
                }
                if (error != null) return error;

                string carpeta = Settings.Default.servicio_carpeta;
                using (ZipArchive paquete = ZipFile.OpenRead(zip))
                {
                    foreach (ZipArchiveEntry entrada in paquete.Entries)
                    {
                        string destino = Path.Combine(carpeta, entrada.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(destino));
                        if (entrada.Name != "") entrada.ExtractToFile(destino, true);
                    }
                }

                error = Ejecutar("create", NombreServicio, "binPath=", "\"" + GetRutaEjecutableServicio() + "\"", "start=", "auto");
                if (error == null && arrancar) error = iniciarServicio();
                return error;
            }
            catch (Exception ex)
            {
                return "Error al instalar el servicio " + NombreServicio + ": " + ex.Message;
            }
            finally
            {
                try { File.Delete(zip); } catch { }
            }
        }

        // Para el servicio si no está parado y espera hasta 30 s a que quede parado.
        private string DetenerYEsperar()
        {
            if (estadoServicio() == ServiceControllerStatus.Stopped) return null;
            string error = detenerServicio();
            if (error != null) return error;
            for (int i = 0; i < 60 && estadoServicio() != ServiceControllerStatus.Stopped; i++) Thread.Sleep(500);
            return estadoServicio() == ServiceControllerStatus.Stopped ? null : "El servicio " + NombreServicio + " no se ha detenido en 30 segundos.";
        }

        // Lanza sc y devuelve null si termina bien o su salida (el error) si no.
        private string Ejecutar(params string[] argumentos)
        {
            string salida;
            int codigo = Sc(out salida, argumentos);
            if (codigo == 0) return null;
            return salida.Trim() != "" ? salida.Trim() : "sc terminó con el código " + codigo + ".";
        }

        // Lanza "sc [\\host] argumentos" y devuelve su código de salida (-1 si no se pudo lanzar).
        private int Sc(out string salida, params string[] argumentos)
        {
            string equipo = host == "" || host == "." ? "" : "\\\\" + host + " ";
            ProcessStartInfo psi = new ProcessStartInfo("sc", equipo + string.Join(" ", argumentos));
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            try
            {
                using (Process p = Process.Start(psi))
                {
                    var error = p.StandardError.ReadToEndAsync();
                    salida = p.StandardOutput.ReadToEnd() + error.Result;
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception ex)
            {
                salida = "No se pudo lanzar sc: " + ex.Message;
                return -1;
            }
        }
    }
}
