using System;
using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Histórico de la carga analítica: lo anotado en carga_analitica_log frente al espejo de Sage
    /// en la BBDD central (espejo_sage.asientosanaliticos, que refresca un volcado).
    /// </summary>
    public partial class ConexionServidor
    {
        // Apuntes del log de un lado (cargo / abono) del tipo @p1 en el alcance @p0 (meses hacia
        // atrás desde el mes en curso; 0 = todo).
        private static string ApuntesLog(string lado)
        {
            return string.Format(
                "SELECT id, ejercicio, periodo, asiento, proyecto_{0} AS proyecto, comentario_{0} AS comentario, importe_{0} AS importe, uid_{0} AS uid, '{0}' AS lado " +
                "FROM carga_analitica_log WHERE tipo = @p1 AND (@p0 = 0 OR ejercicio * 12 + periodo >= YEAR(CURRENT_DATE) * 12 + MONTH(CURRENT_DATE) - @p0)", lado);
        }

        private static string ApuntesLog()
        {
            return "(" + ApuntesLog("cargo") + " UNION ALL " + ApuntesLog("abono") + ")";
        }

        // Identidad de un apunte p en el espejo s: comentario, y además proyecto (salvo la
        // contrapartida del granel) y asiento (salvo el granel).
        private const string Identidad =
            "s.codigoempresa = 1001 AND s.ejercicio = p.ejercicio AND s.numeroperiodo = p.periodo AND s.comentario = p.comentario" +
            " AND ((@p1 = 'EAR' AND p.lado = 'abono') OR s.codigoproyecto = p.proyecto) AND (@p1 = 'EAR' OR s.asiento = p.asiento)";

        /// <summary>Por periodo: asientos y apuntes del log, cuántos están en Sage por identidad y cuántos por su UID.</summary>
        public DataTable verificarAnaliticaResumen(int meses, string tipo)
        {
            return Consultar(
                "SELECT ejercicio AS Ejercicio, periodo AS Periodo, COUNT(DISTINCT id) AS Asientos, COUNT(*) AS Apuntes, " +
                "CAST(SUM(en_sage) AS SIGNED) AS `En Sage`, CAST(COUNT(*) - SUM(en_sage) AS SIGNED) AS Faltan, " +
                "CAST(SUM(con_uid) AS SIGNED) AS `Con UID`, CAST(COUNT(*) - SUM(con_uid) AS SIGNED) AS `Sin UID` FROM (" +
                "SELECT p.*, EXISTS (SELECT 1 FROM espejo_sage.asientosanaliticos s WHERE " + Identidad + ") AS en_sage, " +
                "EXISTS (SELECT 1 FROM espejo_sage.asientosanaliticos s WHERE s.analitposicion = p.uid) AS con_uid FROM " + ApuntesLog() + " p) x " +
                "GROUP BY ejercicio, periodo ORDER BY ejercicio DESC, periodo DESC", meses, tipo);
        }

        /// <summary>
        /// Rellena los UID vacíos del log con el del apunte de Sage que le corresponde por identidad e
        /// importe, solo si es el único. Devuelve el resumen.
        /// </summary>
        public string casarUidsAnalitica(int meses, string tipo)
        {
            DataTable t = Consultar(
                "SELECT p.id, p.lado, COUNT(s.analitposicion) AS n, MIN(s.analitposicion) AS uid FROM " + ApuntesLog() + " p " +
                "LEFT JOIN espejo_sage.asientosanaliticos s ON " + Identidad + " AND ABS(s.importeasiento - p.importe) < 0.01 " +
                "WHERE IFNULL(p.uid, '') = '' GROUP BY p.id, p.lado", meses, tipo);
            int casados = 0, ambiguos = 0;
            foreach (DataRow r in t.Rows)
            {
                long n = Convert.ToInt64(r["n"]);
                if (n > 1) ambiguos++;
                if (n != 1) continue;
                actualizarUidApunte(Convert.ToInt64(r["id"]), "uid_" + r["lado"], Convert.ToString(r["uid"]));
                casados++;
            }
            return "Casamiento " + tipo + ": " + casados + " de " + t.Rows.Count + " apunte(s) sin UID casados" +
                   (ambiguos > 0 ? ", " + ambiguos + " ambiguo(s) sin tocar" : "") + (t.Rows.Count - casados - ambiguos > 0 ? ", " + (t.Rows.Count - casados - ambiguos) + " sin coincidencia en Sage" : "") + ".";
        }

        /// <summary>Apuntes de cada asiento que se reconcilian por separado: cargo y contrapartida.</summary>
        public int reconNumSlots(string tipo)
        {
            return 2;
        }

        public string reconSlotLabel(string tipo, int i)
        {
            return (string.Equals(tipo, "EAR", StringComparison.OrdinalIgnoreCase) ? "Granel" : "Herramienta") + (i == 1 ? " contrap." : "");
        }

        /// <summary>
        /// Apuntes del lado i que faltan en Sage (Falta) o tienen otro importe (Editado). Apunte es
        /// CHAR(30) para que quepa la etiqueta de cualquier lado en la tabla del primero.
        /// </summary>
        public DataTable reconciliarAnalitica(int meses, string tipo, int i)
        {
            return Consultar(
                "SELECT Apunte, Ejercicio, Periodo, Asiento, Proyecto, Comentario, Previsto, EnSage, IF(EnSage IS NULL, 'Falta', 'Editado') AS Estado FROM (" +
                "SELECT CAST(@p2 AS CHAR(30)) AS Apunte, p.ejercicio AS Ejercicio, p.periodo AS Periodo, p.asiento AS Asiento, p.proyecto AS Proyecto, p.comentario AS Comentario, p.importe AS Previsto, " +
                "(SELECT SUM(s.importeasiento) FROM espejo_sage.asientosanaliticos s WHERE " + Identidad + ") AS EnSage " +
                "FROM (" + ApuntesLog(i == 1 ? "abono" : "cargo") + ") p) x WHERE EnSage IS NULL OR ABS(EnSage - Previsto) >= 0.01 ORDER BY Ejercicio, Periodo, Asiento",
                meses, tipo, reconSlotLabel(tipo, i));
        }

        /// <summary>Apuntes del espejo de Sage con la identidad de un apunte del log.</summary>
        public DataTable getCotejoApunteSage(int empresa, int ejercicio, int periodo, string proyecto, string comentario, long asiento, bool usaAsiento, bool usaProyecto)
        {
            return Consultar(
                "SELECT analitposicion AS AnalitPosicion, ejercicio AS Ejercicio, numeroperiodo AS Periodo, asiento AS Asiento, codigoproyecto AS Proyecto, " +
                "comentario AS Comentario, importeasiento AS ImporteAsiento FROM espejo_sage.asientosanaliticos " +
                "WHERE codigoempresa = @p0 AND ejercicio = @p1 AND numeroperiodo = @p2 AND comentario = @p3 AND (@p4 = 0 OR asiento = @p5) AND (@p6 = 0 OR codigoproyecto = @p7)",
                empresa, ejercicio, periodo, comentario, usaAsiento ? 1 : 0, asiento, usaProyecto ? 1 : 0, proyecto);
        }

        /// <summary>Fila del log de un apunte: id, su sentencia (Sq) y las columnas de su UID e importe.</summary>
        public DataTable getApunteLogInfo(int ejercicio, int periodo, long asiento, string apunte, string comentario)
        {
            string lado = (apunte ?? "").EndsWith("contrap.") ? "abono" : "cargo";
            return Consultar(
                "SELECT id, sq_" + lado + " AS Sq, 'uid_" + lado + "' AS IdSageCol, 'importe_" + lado + "' AS ImporteCol FROM carga_analitica_log " +
                "WHERE ejercicio = @p0 AND periodo = @p1 AND comentario_" + lado + " = @p2 AND (@p3 = 0 OR asiento = @p3) ORDER BY id",
                ejercicio, periodo, comentario, asiento);
        }

        // Solo las columnas de apunte del log (cargo / abono) con ese prefijo.
        private static string ColumnaApunte(string columna, string prefijo)
        {
            if (columna != prefijo + "cargo" && columna != prefijo + "abono") throw new ArgumentException("Columna de apunte no válida: " + columna);
            return columna;
        }

        /// <summary>Enlaza el apunte del log con su UID en Sage.</summary>
        public void actualizarUidApunte(long idLog, string colUid, string uid)
        {
            Ejecutar("UPDATE carga_analitica_log SET " + ColumnaApunte(colUid, "uid_") + " = @p1 WHERE id = @p0", idLog, uid);
        }

        /// <summary>Prevalece Sage: el apunte del log toma el UID y el importe del de Sage.</summary>
        public void resolverPrevaleceSage(long idLog, string colUid, string colImporte, string uid, decimal importe)
        {
            Ejecutar("UPDATE carga_analitica_log SET " + ColumnaApunte(colUid, "uid_") + " = @p1, " + ColumnaApunte(colImporte, "importe_") + " = @p2 WHERE id = @p0",
                idLog, uid, importe);
        }
    }
}
