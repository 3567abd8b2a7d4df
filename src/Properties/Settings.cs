using System.Configuration;

namespace ImportadorBD.Presentacion.Properties
{
    /// <summary>
    /// Ajustes de usuario del programa (se guardan en el perfil del usuario con Save()).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Ya se ofreció instalar el servicio en este equipo.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool servicio_instalacion_ofrecida
        {
            get { return (bool)this["servicio_instalacion_ofrecida"]; }
            set { this["servicio_instalacion_ofrecida"] = value; }
        }

        /// <summary>Versión del ejecutable del servicio desplegada por última vez.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string servicio_version_desplegada
        {
            get { return (string)this["servicio_version_desplegada"]; }
            set { this["servicio_version_desplegada"] = value; }
        }

        /// <summary>URL del paquete del servicio (Servicio.zip) cuando el programa no se lanzó por ClickOnce.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://apps.updates.example/bbdd_sync/Servicio.zip")]
        public string servicio_paquete_url
        {
            get { return (string)this["servicio_paquete_url"]; }
            set { this["servicio_paquete_url"] = value; }
        }

        /// <summary>Carpeta donde se instala el ejecutable del servicio.</summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"C:\BBDD_Sync\Servicio")]
        public string servicio_carpeta
        {
            get { return (string)this["servicio_carpeta"]; }
            set { this["servicio_carpeta"] = value; }
        }
    }
}
