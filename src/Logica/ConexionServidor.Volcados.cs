using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Catálogo de volcados (tabla origen → tabla del espejo), sus campos y las variables de las
    /// condiciones.
    /// </summary>
    public partial class ConexionServidor
    {
        /// <summary>Volcados de una conexión para la rejilla de VolcadosUserControl.</summary>
        public DataTable getAllVolcadosView(int id_conexion)
        {
            return Consultar(
                "SELECT v.id_volcado AS Id, CONCAT(e.nombre, '.', t.nombre) AS Origen, " +
                "CONCAT(v.esquema_destino, '.', v.tabla_destino) AS Destino, " +
                "(SELECT COUNT(*) FROM volcados_campos vc WHERE vc.id_volcado = v.id_volcado) AS Campos, " +
                "v.borrado_previo AS `Borrado previo`, v.campo_incremental AS Incremental, v.tabla_bak AS `Tabla _Bak`, " +
                "v.habilitado AS Habilitado, v.condicion AS `Condición` " +
                "FROM volcados v LEFT JOIN tablas t ON t.id_tabla = v.id_tabla LEFT JOIN esquemas e ON e.id_esquema = t.id_esquema " +
                "WHERE v.id_conexion = @p0 ORDER BY v.id_volcado", id_conexion);
        }

        /// <summary>Tablas descubiertas de la conexión (id_tabla, nombre = esquema.tabla).</summary>
        public DataTable getTablasDescubiertas(int id_conexion)
        {
            return Consultar(
                "SELECT t.id_tabla, CONCAT(e.nombre, '.', t.nombre) AS nombre FROM tablas t " +
                "JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0 ORDER BY nombre", id_conexion);
        }

        /// <summary>
        /// Agrega (id_volcado null) o guarda un volcado y deja en volcados_campos exactamente los
        /// campos dados: los nuevos con su nombre de origen como nombre destino, los que ya estaban
        /// sin tocar. Devuelve el id del volcado.
        /// </summary>
        public int guardarVolcado(int? id_volcado, int id_conexion, int id_tabla, string esquema_destino, string tabla_destino,
            string condicion, bool borrado_previo, string campo_incremental, string tabla_bak, bool habilitado, List<int> campos)
        {
            object[] v = { id_conexion, id_tabla, esquema_destino, tabla_destino, condicion, borrado_previo,
                string.IsNullOrEmpty(campo_incremental) ? null : campo_incremental,
                string.IsNullOrEmpty(tabla_bak) ? null : tabla_bak, habilitado, id_volcado };
            if (id_volcado == null)
            {
                id_volcado = (int)Insertar(
                    "INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino, condicion, borrado_previo, " +
                    "campo_incremental, tabla_bak, habilitado) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", v);
            }
            else
            {
                Ejecutar("UPDATE volcados SET id_tabla = @p1, esquema_destino = @p2, tabla_destino = @p3, condicion = @p4, " +
                    "borrado_previo = @p5, campo_incremental = @p6, tabla_bak = @p7, habilitado = @p8 WHERE id_volcado = @p9", v);
            }
            string lista = string.Join(",", campos);
            Ejecutar("DELETE FROM volcados_campos WHERE id_volcado = @p0 AND FIND_IN_SET(id_campo, @p1) = 0", id_volcado, lista);
            Ejecutar("INSERT IGNORE INTO volcados_campos (id_volcado, id_campo, nombre_destino) " +
                "SELECT @p0, id_campo, nombre FROM campos WHERE FIND_IN_SET(id_campo, @p1) > 0", id_volcado, lista);
            return id_volcado.Value;
        }

        /// <summary>Guarda la condición ("condicion") o el texto libre ("texto") del volcado.</summary>
        public bool updateVolcadoTexto(int id_volcado, string columna, string valor)
        {
            return Ejecutar("UPDATE volcados SET " + (columna == "texto" ? "texto" : "condicion") + " = @p1 WHERE id_volcado = @p0",
                id_volcado, valor) > 0;
        }

        /// <summary>Elimina el volcado y sus campos; null si va bien, si no el motivo.</summary>
        public string deleteVolcado(int id_volcado)
        {
            try
            {
                // En una transacción: si el volcado no se puede borrar (programas, ejecuciones) conserva sus campos.
                EjecutarEnTransaccion("DELETE FROM volcados_campos WHERE id_volcado = @p0; DELETE FROM volcados WHERE id_volcado = @p0", id_volcado);
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Quita un campo del volcado (deja de importarse).</summary>
        public bool deleteCampoVolcado(int id_volcado, int id_campo)
        {
            return Ejecutar("DELETE FROM volcados_campos WHERE id_volcado = @p0 AND id_campo = @p1", id_volcado, id_campo) > 0;
        }

        // Variables $nombre$ de las condiciones. Las que crea el usuario son editables (is_sql = 1);
        // EditarCondicionForm bloquea las de is_sql = 0.

        public bool addVariable(string nombre, string valor)
        {
            return IntentarVariable(() => Ejecutar("INSERT INTO variables (nombre, valor, is_sql) VALUES (@p0, @p1, 1)", nombre, valor));
        }

        public bool updateVariable(int id_variable, string nombre, string valor)
        {
            return IntentarVariable(() => Ejecutar("UPDATE variables SET nombre = @p1, valor = @p2 WHERE id_variable = @p0", id_variable, nombre, valor));
        }

        public bool deleteVariable(int id_variable)
        {
            return IntentarVariable(() => Ejecutar("DELETE FROM variables WHERE id_variable = @p0", id_variable));
        }

        /// <summary>true si la sentencia afecta a alguna fila; false (y al log) si falla.</summary>
        private static bool IntentarVariable(Func<int> sentencia)
        {
            try
            {
                return sentencia() > 0;
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("Error en variables", ex);
                return false;
            }
        }
    }
}
