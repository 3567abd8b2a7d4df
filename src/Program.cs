using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Logica;

namespace ImportadorBD.Presentacion
{
    static class Program
    {
        /// <summary>
        /// Carpeta de los ficheros de log locales de este equipo (servicio_yyyyMMdd.log).
        /// </summary>
        public static string AppLogDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("BBDD_SYNC_LOG_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BBDD_Sync", "logs");
                }
                return dir;
            }
        }

        /// <summary>
        /// Versión del programa (versión de fichero del ensamblado).
        /// </summary>
        public static string GetVersionApp()
        {
            Assembly asm = typeof(Program).Assembly;
            AssemblyFileVersionAttribute fv = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyFileVersionAttribute));
            return fv != null ? fv.Version : asm.GetName().Version.ToString();
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ImportadorLogger.Info("Inicio de ImportadorBD v" + GetVersionApp());
            Application.Run(new MainForm());
        }
    }
}
