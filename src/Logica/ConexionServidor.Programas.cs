/*
 * Reads and writes programs, their links to volcados and the history of their runs. Every query
 * goes through Consultar, Ejecutar or Escalar with positional parameters, where the n-th argument
 * after the SQL binds to @pn. addPrograma and updatePrograma both use GuardarPrograma, which
 * builds its column and parameter lists from ColumnasPrograma, so their argument order must match
 * that array one position at a time, with the id placed last as @p13. The methods that add or
 * remove volcado links discard the row count from Ejecutar and return true.
 */
using System;
using System.Data;
using System.Linq;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Programas (grupos de volcados con su periodicidad), sus volcados y el registro de sus
    /// ejecuciones (import_programa_ejecucion) y de cada volcado ejecutado (importaciones).
    /// </summary>
    public partial class ConexionServidor
    {
        // ---------------- Programas ----------------

        /// <summary>
        /// Programas con su detalle de planificación; servidor = nombre del servidor de ejecución
        /// ("TODOS" o null: todos).
        /// </summary>
        public DataTable getAllProgramasView(string servidor)
        {
            // The Detalle text is built in SQL. Periodicity 1 gives "cada N min de HH:MM a HH:MM"
            // and any other periodicity gives "a las HH:MM", taken from fh_inicio. The ' hasta
            // ...' part disappears when fh_fin is NULL, because CONCAT with NULL yields NULL and
            // IFNULL turns that into ''. Programs with no execution server still show when no
            // server is chosen, but a named server filters them out because their s.nombre is
            // NULL.
            return Consultar(
                "SELECT p.id_programa AS Id, p.nombre AS Nombre, " +
                "CONCAT(per.nombre, IF(p.id_periodicidad = 1, CONCAT(' cada ', p.intradiario_intervalo_minutos, ' min de ', " +
                "TIME_FORMAT(p.intradiario_hora_desde, '%H:%i'), ' a ', TIME_FORMAT(p.intradiario_hora_hasta, '%H:%i')), " +
                "CONCAT(' a las ', DATE_FORMAT(p.fh_inicio, '%H:%i'))), ' desde ', DATE_FORMAT(p.fh_inicio, '%d/%m/%Y'), " +
                "IFNULL(CONCAT(' hasta ', DATE_FORMAT(p.fh_fin, '%d/%m/%Y')), ''), ' · ', " +
                "(SELECT COUNT(*) FROM programas_volcados pv WHERE pv.id_programa = p.id_programa), ' volcado(s)', " +
                "IF(p.is_verificacion = 1, ' · verificación', '')) AS Detalle, " +
                "c.nombre AS Conexión, s.nombre AS Servidor, IF(p.habilitado = 1, 'Sí', 'No') AS Habilitado " +
                "FROM programas p JOIN periodicidad per ON per.id_periodicidad = p.id_periodicidad " +
                "JOIN conexiones c ON c.id_conexion = p.id_conexion " +
                "LEFT JOIN servidores s ON s.id_servidor = p.id_servidor_ejecucion " +
                "WHERE (@p0 IS NULL OR @p0 = 'TODOS' OR s.nombre = @p0) ORDER BY p.nombre", servidor);
        }

        private static readonly string[] ColumnasPrograma = { "nombre", "fh_inicio", "habilitado", "id_conexion", "id_periodicidad",
            "ejecutar_proc_siempre", "id_servidor_ejecucion", "is_verificacion", "procedimiento", "fh_fin", "intradiario_intervalo_minutos",
            "intradiario_hora_desde", "intradiario_hora_hasta" };

        public bool addPrograma(string nombre, DateTime fh_inicio, bool habilitado, int id_conexion, int id_periodicidad,
            bool ejecutar_proc_siempre, int id_servidor_ejecucion, bool is_verificacion, string procedimiento, DateTime? fh_fin,
            int? intradiario_intervalo_minutos, TimeSpan? intradiario_hora_desde, TimeSpan? intradiario_hora_hasta, int? id_programa)
        {
            // Un id tecleado se usa como id del nuevo programa; sin él, el autonumérico.
            return GuardarPrograma("INSERT INTO programas ({0}, id_programa) VALUES ({1}, @p13)", nombre, fh_inicio, habilitado, id_conexion,
                id_periodicidad, ejecutar_proc_siempre, id_servidor_ejecucion, is_verificacion, procedimiento, fh_fin,
                intradiario_intervalo_minutos, intradiario_hora_desde, intradiario_hora_hasta, id_programa);
        }

        /// <summary>Guarda el programa id_programa; el id tecleado (id_programa_texto) no lo cambia.</summary>
        public bool updatePrograma(int id_programa, string nombre, DateTime fh_inicio, bool habilitado, int id_conexion, int id_periodicidad,
            bool ejecutar_proc_siempre, int id_servidor_ejecucion, bool is_verificacion, string procedimiento, DateTime? fh_fin,
            int? intradiario_intervalo_minutos, TimeSpan? intradiario_hora_desde, TimeSpan? intradiario_hora_hasta, int? id_programa_texto)
        {
            // Only {2}, the SET list, is used. It contains no id column, and @p13 receives
            // id_programa for the WHERE. id_programa_texto is never passed on.
            return GuardarPrograma("UPDATE programas SET {2} WHERE id_programa = @p13", nombre, fh_inicio, habilitado, id_conexion, id_periodicidad,
                ejecutar_proc_siempre, id_servidor_ejecucion, is_verificacion, procedimiento, fh_fin, intradiario_intervalo_minutos,
                intradiario_hora_desde, intradiario_hora_hasta, id_programa);
        }

        /// <summary>
        /// Ejecuta la plantilla ({0} columnas, {1} sus parámetros, {2} columna = parámetro) con los
        /// valores en el orden de ColumnasPrograma más el id (@p13).
        /// </summary>
        private bool GuardarPrograma(string plantilla, params object[] v)
        {
            // Marcas como 1/0; servidor 0 = sin servidor de ejecución; procedimiento vacío = sin procedimiento.
            foreach (int i in new[] { 2, 5, 7 }) v[i] = (bool)v[i] ? 1 : 0;
            // The casts depend on argument positions: index 6 must hold a boxed int and index 8 a
            // string. A null string passes the cast and stays null.
            if ((int)v[6] == 0) v[6] = null;
            if (string.IsNullOrWhiteSpace((string)v[8])) v[8] = null;
            // For the INSERT this produces "(nombre, …, intradiario_hora_hasta, id_programa)
            // VALUES (@p0, …, @p12, @p13)". It returns true only when exactly one affected row is
            // reported.
            return Ejecutar(string.Format(plantilla, string.Join(", ", ColumnasPrograma),
                string.Join(", ", ColumnasPrograma.Select((c, i) => "@p" + i)),
                string.Join(", ", ColumnasPrograma.Select((c, i) => c + " = @p" + i))), v) == 1;
        }

        /// <summary>Borra el programa con sus volcados asociados y el historial de sus ejecuciones.</summary>
        public bool deletePrograma(int id_programa)
        {
            // Four statements run in one call, children before the parent. The first delete
            // reaches importaciones through import_programa_ejecucion, so it must run before those
            // execution rows are removed. The result is true when the reported affected count is
            // positive.
            return Ejecutar(
                "DELETE i FROM importaciones i JOIN import_programa_ejecucion e ON e.id_programa_ejecucion = i.id_programa_ejecucion WHERE e.id_programa = @p0; " +
                "DELETE FROM import_programa_ejecucion WHERE id_programa = @p0; " +
                "DELETE FROM programas_volcados WHERE id_programa = @p0; " +
                "DELETE FROM programas WHERE id_programa = @p0;", id_programa) > 0;
        }

        public bool updateProgramaContinuarSiError(int id_programa, bool continuar)
        {
            // The flag is stored as 1/0. The result is true only when exactly one row is reported
            // affected.
            return Ejecutar("UPDATE programas SET continuar_si_error = @p1 WHERE id_programa = @p0", id_programa, continuar ? 1 : 0) == 1;
        }

        public bool updateProgramaForzarBorradoPrevio(int id_programa, bool forzar)
        {
            // This follows the same pattern as updateProgramaContinuarSiError, but for
            // forzar_borrado_previo.
            return Ejecutar("UPDATE programas SET forzar_borrado_previo = @p1 WHERE id_programa = @p0", id_programa, forzar ? 1 : 0) == 1;
        }

        // ---------------- Volcados de un programa ----------------

        /// <summary>
        /// Volcados de la conexión del programa; S (bool) marca los que pertenecen al programa.
        /// </summary>
        public DataTable getProgramasVolcadosSeleccionadosByPrograma(int id_programa)
        {
            // The query lists every volcado of the program's connection, not only the linked ones.
            // The LEFT JOIN to programas_volcados leaves pv.id_programa non-null only for linked
            // volcados, so sel is 1 or 0. An unknown program id gives an empty table. A missing
            // table or schema makes Origen NULL.
            DataTable dt = Consultar(
                "SELECT pv.id_programa IS NOT NULL AS sel, v.id_volcado AS Id, CONCAT(e.nombre, '.', t.nombre) AS Origen, " +
                "CONCAT(v.esquema_destino, '.', v.tabla_destino) AS Destino " +
                "FROM programas p JOIN volcados v ON v.id_conexion = p.id_conexion " +
                "LEFT JOIN tablas t ON t.id_tabla = v.id_tabla LEFT JOIN esquemas e ON e.id_esquema = t.id_esquema " +
                "LEFT JOIN programas_volcados pv ON pv.id_programa = p.id_programa AND pv.id_volcado = v.id_volcado " +
                "WHERE p.id_programa = @p0 ORDER BY v.id_volcado", id_programa);
            // La casilla de la rejilla necesita una columna bool.
            DataColumn s = dt.Columns.Add("S", typeof(bool));
            // Moving S to position 0 makes it the first column of the grid.
            s.SetOrdinal(0);
            // sel comes back as an integer whose exact type depends on the provider.
            // Convert.ToInt64 accepts any numeric type, and 1 becomes true.
            foreach (DataRow r in dt.Rows) r["S"] = Convert.ToInt64(r["sel"]) == 1;
            dt.Columns.Remove("sel");
            // Without this, the rows filled here would count as modified. After it, only later
            // edits show up as row changes.
            dt.AcceptChanges();
            return dt;
        }

        public bool addProgramaVolcado(int id_programa, int id_volcado)
        {
            // The new link's orden is one more than the program's highest current orden, or 1 if
            // it has no links. For example, existing orders 1, 2 and 3 give 4. INSERT IGNORE turns
            // rows that would violate a key into a silent skip.
            Ejecutar(
                "INSERT IGNORE INTO programas_volcados (id_programa, id_volcado, orden) " +
                "SELECT @p0, @p1, IFNULL(MAX(orden), 0) + 1 FROM programas_volcados WHERE id_programa = @p0", id_programa, id_volcado);
            // The affected count is ignored, so a skipped insert also returns true.
            return true;
        }

        public bool deleteProgramaVolcado(int id_programa, int id_volcado)
        {
            Ejecutar("DELETE FROM programas_volcados WHERE id_programa = @p0 AND id_volcado = @p1", id_programa, id_volcado);
            return true;
        }

        /// <summary>Añade al programa todos los volcados de su conexión que aún no tiene.</summary>
        public bool addAllProgramasVolcados(int id_programa)
        {
            // Here orden is copied from id_volcado rather than counted, so volcado 17 gets orden
            // 17. Rows rejected by a key are skipped by INSERT IGNORE.
            Ejecutar(
                "INSERT IGNORE INTO programas_volcados (id_programa, id_volcado, orden) " +
                "SELECT p.id_programa, v.id_volcado, v.id_volcado FROM programas p JOIN volcados v ON v.id_conexion = p.id_conexion " +
                "WHERE p.id_programa = @p0", id_programa);
            return true;
        }

        public bool deleteAllProgramasVolcados(int id_programa)
        {
            // Only the links are removed; the volcados themselves remain.
            Ejecutar("DELETE FROM programas_volcados WHERE id_programa = @p0", id_programa);
            return true;
        }

        // ---------------- Ejecuciones ----------------

        /// <summary>
        /// Últimas ejecuciones de programa, filtradas por servidor y programa (por nombre; "TODOS" o
        /// null: todos). estado_ (OK / CON_ERRORES / EN_PROCESO) da el color de la fila.
        /// </summary>
        public DataTable getAllEjecucionesView(int ultimas, string servidor, string programa)
        {
            // The inner query keeps the newest `ultimas` runs by id, and the outer one repeats
            // Estado as estado_ for row colouring. State 2 maps to EN_PROCESO, 3 to OK, and any
            // other value, NULL included, to CON_ERRORES. While fh_fin is NULL, the duration runs
            // up to NOW(). Error counts importaciones in states 4 and 6. Proc shows '-' when
            // proc_ok is NULL. The bindings are @p0 ultimas, @p1 servidor and @p2 programa.
            return Consultar(
                "SELECT x.*, x.Estado AS estado_ FROM (SELECT e.id_programa_ejecucion AS Id, " +
                "CASE e.id_estado WHEN 2 THEN 'EN_PROCESO' WHEN 3 THEN 'OK' ELSE 'CON_ERRORES' END AS Estado, " +
                "p.nombre AS Programa, s.nombre AS Servidor, e.host_name AS Host, e.fh_inicio AS Inicio, e.fh_fin AS Fin, " +
                "SEC_TO_TIME(TIMESTAMPDIFF(SECOND, e.fh_inicio, IFNULL(e.fh_fin, NOW()))) AS Duración, " +
                "(SELECT COUNT(*) FROM importaciones i WHERE i.id_programa_ejecucion = e.id_programa_ejecucion) AS Volcados, " +
                "(SELECT COUNT(*) FROM importaciones i WHERE i.id_programa_ejecucion = e.id_programa_ejecucion AND i.id_estado = 3) AS OK, " +
                "(SELECT COUNT(*) FROM importaciones i WHERE i.id_programa_ejecucion = e.id_programa_ejecucion AND i.id_estado IN (4, 6)) AS Error, " +
                "CASE e.proc_ok WHEN 1 THEN 'Sí' WHEN 0 THEN 'No' ELSE '-' END AS Proc, IF(e.manual = 1, 'Sí', 'No') AS Manual " +
                "FROM import_programa_ejecucion e JOIN programas p ON p.id_programa = e.id_programa " +
                "LEFT JOIN servidores s ON s.id_servidor = e.id_servidor " +
                "WHERE (@p1 IS NULL OR @p1 = 'TODOS' OR s.nombre = @p1) AND (@p2 IS NULL OR @p2 = 'TODOS' OR p.nombre = @p2) " +
                "ORDER BY e.id_programa_ejecucion DESC LIMIT @p0) x", ultimas, servidor, programa);
        }

        /// <summary>
        /// Últimas importaciones (volcados ejecutados), de una ejecución de programa si
        /// id_programa_ejecucion > 0. id_estado_ da el color; Motivo, el error.
        /// </summary>
        public DataTable getAllImportacionesView(int max, string servidor, bool soloErrores, string programa, long id_programa_ejecucion)
        {
            // The bindings do not follow the signature order: @p0 max, @p1 id_programa_ejecucion,
            // @p2 servidor, @p3 soloErrores as 1/0, @p4 programa. An id_programa_ejecucion of 0 or
            // less disables that filter. Importaciones with no execution survive the LEFT JOINs,
            // but naming a server or program drops them because those names are NULL.
            return Consultar(
                "SELECT i.id_importacion AS Id, p.nombre AS Programa, CONCAT(v.esquema_destino, '.', v.tabla_destino) AS Volcado, " +
                "est.nombre AS Estado, i.fh_inicio AS Inicio, i.fh_fin AS Fin, " +
                "SEC_TO_TIME(TIMESTAMPDIFF(SECOND, i.fh_inicio, IFNULL(i.fh_fin, NOW()))) AS Duración, i.filas AS Filas, " +
                "i.host_name AS Host, i.motivo AS Motivo, i.id_estado AS id_estado_ " +
                "FROM importaciones i JOIN volcados v ON v.id_volcado = i.id_volcado JOIN estados est ON est.id_estado = i.id_estado " +
                "LEFT JOIN import_programa_ejecucion e ON e.id_programa_ejecucion = i.id_programa_ejecucion " +
                "LEFT JOIN programas p ON p.id_programa = e.id_programa LEFT JOIN servidores s ON s.id_servidor = e.id_servidor " +
                "WHERE (@p1 <= 0 OR i.id_programa_ejecucion = @p1) AND (@p2 IS NULL OR @p2 = 'TODOS' OR s.nombre = @p2) " +
                "AND (@p3 = 0 OR i.id_estado IN (4, 6)) AND (@p4 IS NULL OR @p4 = 'TODOS' OR p.nombre = @p4) " +
                "ORDER BY i.id_importacion DESC LIMIT @p0", max, id_programa_ejecucion, servidor, soloErrores ? 1 : 0, programa);
        }

        /// <summary>Hay algún volcado importándose ahora (estado 2, en proceso).</summary>
        public bool hayImportacionEnProceso()
        {
            // Escalar gives null when no row matches, so a single row in state 2 is enough to
            // return true.
            return Escalar("SELECT 1 FROM importaciones WHERE id_estado = 2 LIMIT 1") != null;
        }
    }
}
