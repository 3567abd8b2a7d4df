using System.Configuration;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Entorno de conexión (PRO / PRE) leído del App.config: Entorno.Activo,
    /// Entorno.PRO.Servidor/Puerto y Entorno.PRE.Servidor/Puerto.
    /// </summary>
    public static class EntornoConfig
    {
        public static string Activo
        {
            get { return (Leer("Entorno.Activo") ?? "PRO").Trim().ToUpperInvariant(); }
        }

        public static string ProServidor { get { return Leer("Entorno.PRO.Servidor") ?? ""; } }
        public static int ProPuerto { get { return LeerPuerto("Entorno.PRO.Puerto"); } }
        public static string PreServidor { get { return Leer("Entorno.PRE.Servidor") ?? ""; } }
        public static int PrePuerto { get { return LeerPuerto("Entorno.PRE.Puerto"); } }

        /// <summary>El entorno PRE está configurado cuando tiene servidor.</summary>
        public static bool PreConfigurado
        {
            get { return !string.IsNullOrWhiteSpace(PreServidor); }
        }

        private static string Leer(string clave)
        {
            return ConfigurationManager.AppSettings[clave];
        }

        private static int LeerPuerto(string clave)
        {
            int p;
            return int.TryParse(Leer(clave), out p) ? p : 3306;
        }
    }
}
