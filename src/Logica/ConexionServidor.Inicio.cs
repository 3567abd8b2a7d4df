using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Listados de la pantalla de inicio.
    /// </summary>
    public partial class ConexionServidor
    {
        /// <summary>Programas habilitados cuyo periodo de vigencia no ha terminado.</summary>
        public DataTable getAllProgramasActivosView()
        {
            return Consultar(
                "SELECT p.id_programa AS Id, p.nombre AS Programa, c.nombre AS Conexión, pe.nombre AS Periodicidad, " +
                "p.fh_inicio AS Desde, p.fh_fin AS Hasta " +
                "FROM programas p JOIN conexiones c ON c.id_conexion = p.id_conexion " +
                "JOIN periodicidad pe ON pe.id_periodicidad = p.id_periodicidad " +
                "WHERE p.habilitado = 1 AND (p.fh_fin IS NULL OR p.fh_fin >= NOW()) ORDER BY p.nombre");
        }

        /// <summary>Conexiones de la BBDD central con su driver, su servidor destino y su número de volcados.</summary>
        public DataTable getAllConexionesCuentaView()
        {
            return Consultar(
                "SELECT c.id_conexion AS Id, c.nombre AS Conexión, d.driver AS Driver, s.nombre AS Destino, " +
                "(SELECT COUNT(*) FROM volcados v WHERE v.id_conexion = c.id_conexion) AS Volcados " +
                "FROM conexiones c JOIN drivers d ON d.id_driver = c.id_driver " +
                "LEFT JOIN servidores s ON s.id_servidor = c.id_servidor_destino ORDER BY c.nombre");
        }
    }
}
