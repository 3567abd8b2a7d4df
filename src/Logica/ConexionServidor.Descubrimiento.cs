using System;
using System.Data;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Catálogo descubierto de cada conexión: esquemas, tablas, campos y caché de metadatos.
    /// </summary>
    public partial class ConexionServidor
    {
        /// <summary>Todos los campos descubiertos de la conexión, con su esquema y tabla.</summary>
        public DataTable getAllCamposView(int id_conexion)
        {
            return Consultar(
                "SELECT e.nombre AS esquema, t.esquema_sql, t.nombre AS tabla, IF(t.es_vista = 1, 'Vista', 'Tabla') AS tipo_tabla, " +
                "c.nombre AS campo, c.tipo, c.longitud, c.precision_numerica, c.escala, c.nullable, c.posicion " +
                "FROM campos c JOIN tablas t ON t.id_tabla = c.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema " +
                "WHERE e.id_conexion = @p0 ORDER BY e.nombre, t.esquema_sql, t.nombre, c.posicion", id_conexion);
        }

        /// <summary>Esquemas de la conexión que tienen alguna tabla descubierta.</summary>
        public DataTable getEsquemasConTablas(int id_conexion)
        {
            return Consultar(
                "SELECT e.id_esquema, e.nombre FROM esquemas e WHERE e.id_conexion = @p0 " +
                "AND EXISTS (SELECT 1 FROM tablas t WHERE t.id_esquema = e.id_esquema) ORDER BY e.nombre", id_conexion);
        }

        /// <summary>Tablas del esquema con el número de volcados que las usan.</summary>
        public DataTable getTablasConVolcado(int id_esquema)
        {
            return Consultar(
                "SELECT t.id_tabla, t.nombre, t.esquema_sql, t.es_vista, " +
                "(SELECT COUNT(*) FROM volcados v WHERE v.id_tabla = t.id_tabla) AS n_volcados " +
                "FROM tablas t WHERE t.id_esquema = @p0 ORDER BY t.esquema_sql, t.nombre", id_esquema);
        }

        public bool hasEsquemas(int id_conexion)
        {
            return Convert.ToInt64(Escalar("SELECT COUNT(*) FROM esquemas WHERE id_conexion = @p0", id_conexion)) > 0;
        }

        /// <summary>
        /// Borra el catálogo descubierto de la conexión (caché, campos, tablas y esquemas) en una
        /// transacción; false si no se pudo. Los volcados que usaban esas tablas quedan sin referencia.
        /// </summary>
        public bool deleteAllEsquemas(int id_conexion)
        {
            try
            {
                EjecutarEnTransaccion(
                    "DELETE m FROM metadatos_tablas m JOIN tablas t ON t.id_tabla = m.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0; " +
                    "DELETE c FROM campos c JOIN tablas t ON t.id_tabla = c.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0; " +
                    "DELETE t FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0; " +
                    "DELETE FROM esquemas WHERE id_conexion = @p0", id_conexion);
                return true;
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("No se pudo eliminar el catálogo de la conexión " + id_conexion, ex);
                return false;
            }
        }

        /// <summary>Resumen de metadatos guardado de las tablas de la conexión.</summary>
        public DataTable getMetadatosCacheByConexion(int id_conexion)
        {
            return Consultar(
                "SELECT m.* FROM metadatos_tablas m JOIN tablas t ON t.id_tabla = m.id_tabla " +
                "JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0", id_conexion);
        }
    }
}
