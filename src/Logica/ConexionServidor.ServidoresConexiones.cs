using System;
using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Catálogo de servidores destino y de conexiones origen (driver ODBC + valores de parámetro).
    /// </summary>
    public partial class ConexionServidor
    {
        // ----- Servidores -----------------------------------------------

        /// <summary>
        /// Servidores con los programas que se ejecutan en cada uno y las conexiones que lo
        /// tienen de destino.
        /// </summary>
        public DataTable getAllServidoresView()
        {
            return Consultar(
                "SELECT s.id_servidor AS `Id`, s.nombre AS `Nombre`, s.ip AS `IP`, s.puerto AS `Puerto`, s.usuario AS `Usuario`, " +
                "s.host_name AS `Host Name`, s.ip_pre AS `IP PRE`, s.puerto_pre AS `Puerto PRE`, " +
                "(SELECT GROUP_CONCAT(p.nombre ORDER BY p.nombre SEPARATOR ', ') FROM programas p WHERE p.id_servidor_ejecucion = s.id_servidor) AS `Programas (ejecucion)`, " +
                "(SELECT GROUP_CONCAT(c.nombre ORDER BY c.nombre SEPARATOR ', ') FROM conexiones c WHERE c.id_servidor_destino = s.id_servidor) AS `Conexiones (destino)` " +
                "FROM servidores s ORDER BY s.id_servidor");
        }

        public DataTable getServidorParaEdicion(int id_servidor)
        {
            return getTableBy("servidores", "id_servidor", id_servidor);
        }

        /// <summary>Sin id_servidor, el id lo da el autonumérico; el entorno PRE como en updateServidorPre.</summary>
        public bool addServidor(string ip, string nombre, int puerto, string usuario, string password, string host_name, int? id_servidor, string ip_pre, int? puerto_pre)
        {
            return EjecutarCatalogo("agregar el servidor",
                "INSERT INTO servidores (id_servidor, ip, nombre, puerto, usuario, password, host_name, ip_pre, puerto_pre) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, NULLIF(TRIM(@p7), ''), @p8)",
                id_servidor, ip, nombre, puerto, usuario, password, host_name, ip_pre, puerto_pre);
        }

        /// <summary>
        /// Guarda el servidor cargado (id_anterior) con los datos del formulario, id_servidor
        /// incluido: las conexiones que lo tienen de destino siguen al nuevo id.
        /// </summary>
        public bool updateServidor(string ip, string nombre, int puerto, string usuario, string password, string host_name, int id_servidor, int? id_anterior)
        {
            return EjecutarCatalogo("guardar el servidor " + id_servidor,
                "UPDATE servidores SET id_servidor = @p0, ip = @p1, nombre = @p2, puerto = @p3, usuario = @p4, password = @p5, host_name = @p6 WHERE id_servidor = @p7",
                id_servidor, ip, nombre, puerto, usuario, password, host_name, id_anterior ?? id_servidor);
        }

        /// <summary>
        /// Destino en el entorno PRE: sin IP no se conecta en PRE; sin puerto se usa el de
        /// producción (se guardan como NULL).
        /// </summary>
        public bool updateServidorPre(int id_servidor, string ip_pre, int? puerto_pre)
        {
            return EjecutarCatalogo("guardar el entorno PRE del servidor " + id_servidor,
                "UPDATE servidores SET ip_pre = NULLIF(TRIM(@p1), ''), puerto_pre = @p2 WHERE id_servidor = @p0",
                id_servidor, ip_pre, puerto_pre);
        }

        /// <summary>Las conexiones que lo usan quedan sin servidor destino.</summary>
        public bool deleteServidor(int? id_servidor)
        {
            return EjecutarCatalogo("eliminar el servidor " + id_servidor,
                "DELETE FROM servidores WHERE id_servidor = @p0", id_servidor);
        }

        // ----- Conexiones -----------------------------------------------

        public DataTable getAllConexionesView()
        {
            return Consultar(
                "SELECT c.id_conexion AS `Id`, c.nombre AS `Nombre`, s.nombre AS `Servidor destino`, d.driver AS `Driver`, c.modelo_bak AS `Modelo _Bak` " +
                "FROM conexiones c LEFT JOIN servidores s ON s.id_servidor = c.id_servidor_destino " +
                "LEFT JOIN drivers d ON d.id_driver = c.id_driver ORDER BY c.id_conexion");
        }

        /// <summary>Sin id_conexion, el id lo da el autonumérico.</summary>
        public bool addConexion(string nombre, int id_servidor_destino, int id_driver, int? id_conexion)
        {
            return EjecutarCatalogo("agregar la conexión",
                "INSERT INTO conexiones (id_conexion, nombre, id_servidor_destino, id_driver) VALUES (@p0, @p1, @p2, @p3)",
                id_conexion, nombre, id_servidor_destino, id_driver);
        }

        /// <summary>
        /// Guarda la conexión cargada (id_anterior) con los datos del formulario, id_conexion
        /// incluido: sus valores de parámetro siguen al nuevo id.
        /// </summary>
        public bool updateConexion(int id_conexion, string nombre, int id_servidor_destino, int id_driver, int? id_anterior)
        {
            return EjecutarCatalogo("guardar la conexión " + id_conexion,
                "UPDATE conexiones SET id_conexion = @p0, nombre = @p1, id_servidor_destino = @p2, id_driver = @p3 WHERE id_conexion = @p4",
                id_conexion, nombre, id_servidor_destino, id_driver, id_anterior ?? id_conexion);
        }

        /// <summary>Parámetros que admite la conexión: todo el catálogo vale para cualquier driver.</summary>
        public DataTable getAllParametrosByConexion(int id_conexion)
        {
            return Consultar("SELECT id_parametro, parametro FROM parametros ORDER BY id_parametro");
        }

        public DataTable getAllParametrosValoresByConexion(int id_conexion)
        {
            return Consultar("SELECT id_parametro, valor FROM conexiones_parametros_valores WHERE id_conexion = @p0 ORDER BY id_parametro", id_conexion);
        }

        /// <summary>Da valor al parámetro de la conexión, o lo cambia si ya tenía.</summary>
        public bool addParametroValor(int id_conexion, int id_parametro, string valor)
        {
            return EjecutarCatalogo("guardar el parámetro " + id_parametro + " de la conexión " + id_conexion,
                "INSERT INTO conexiones_parametros_valores (id_conexion, id_parametro, valor) VALUES (@p0, @p1, @p2) " +
                "ON DUPLICATE KEY UPDATE valor = VALUES(valor)", id_conexion, id_parametro, valor);
        }

        public bool deleteParametroValor(int id_conexion, int id_parametro)
        {
            return EjecutarCatalogo("eliminar el parámetro " + id_parametro + " de la conexión " + id_conexion,
                "DELETE FROM conexiones_parametros_valores WHERE id_conexion = @p0 AND id_parametro = @p1", id_conexion, id_parametro);
        }

        /// <summary>Filas (tabla, filas) que dependen de la conexión.</summary>
        public DataTable getDependenciasConexion(int id_conexion)
        {
            return Consultar(
                "SELECT 'esquemas' AS tabla, COUNT(*) AS filas FROM esquemas WHERE id_conexion = @p0 " +
                "UNION ALL SELECT 'programas', COUNT(*) FROM programas WHERE id_conexion = @p0 " +
                "UNION ALL SELECT 'volcados', COUNT(*) FROM volcados WHERE id_conexion = @p0 " +
                "UNION ALL SELECT 'conexiones_parametros_valores', COUNT(*) FROM conexiones_parametros_valores WHERE id_conexion = @p0",
                id_conexion);
        }

        /// <summary>
        /// Elimina la conexión y, en cascada, sus valores de parámetro. Devuelve null si va bien o
        /// el motivo por el que no se pudo (p. ej. esquemas o programas que aún la usan).
        /// </summary>
        public string deleteConexionCascada(int id_conexion)
        {
            try
            {
                return Ejecutar("DELETE FROM conexiones WHERE id_conexion = @p0", id_conexion) > 0
                    ? null : "La conexión " + id_conexion + " no existe.";
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("No se pudo eliminar la conexión " + id_conexion, ex);
                return ex.Message;
            }
        }

        public bool setModeloBak(int id_conexion, bool modelo_bak)
        {
            return EjecutarCatalogo("guardar el modelo _Bak de la conexión " + id_conexion,
                "UPDATE conexiones SET modelo_bak = @p1 WHERE id_conexion = @p0", id_conexion, modelo_bak);
        }

        public bool getModeloBak(int id_conexion)
        {
            return Convert.ToBoolean(Escalar("SELECT modelo_bak FROM conexiones WHERE id_conexion = @p0", id_conexion) ?? false);
        }

        /// <summary>Orden sobre el catálogo: false (y al log) si falla o no toca ninguna fila.</summary>
        private bool EjecutarCatalogo(string que, string sql, params object[] valores)
        {
            try
            {
                return Ejecutar(sql, valores) > 0;
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("No se pudo " + que, ex);
                return false;
            }
        }
    }
}
