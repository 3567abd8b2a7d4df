using System;
using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Carga analítica (CargaSageUserControl): asientos pendientes calculados desde el espejo de la
    /// intranet (esquema intranet: asuntos y albaranes), asuntos analíticos y sus equivalencias.
    /// </summary>
    public partial class ConexionServidor
    {
        // Albaranes de la variante con los asuntos de cada lado resueltos: ubicación (asunto) ->
        // su asunto analítico (asunto_analitico) -> equivalencia (analitica_equivalencias; en EAR
        // solo las marcadas EAR) -> asunto del catálogo intranet.asuntos (CodigoProyecto).
        // EAR: salidas de granel de EPI*/CON*; si no, pérdidas (STD PERD) y averías (STD AV).
        private static string FromAlbaranes(bool ear)
        {
            return "FROM intranet.albaranes a JOIN intranet.albaranes_lineas l ON l.cod_albaran = a.cod_albaran" +
                   JoinLado("o", "id_asunto_origen", ear) + JoinLado("d", "id_asunto_destino", ear) +
                   (ear ? " WHERE a.tipo = 'GRANEL' AND (l.cod_producto LIKE 'EPI%' OR l.cod_producto LIKE 'CON%')"
                        : " WHERE a.tipo IN ('STD PERD', 'STD AV')");
        }

        private static string JoinLado(string alias, string columna, bool ear)
        {
            return " LEFT JOIN intranet.asuntos " + alias + " ON " + alias + ".id_asunto = a." + columna +
                   " LEFT JOIN intranet.asuntos " + alias + "a ON " + alias + "a.asunto = " + alias + ".asunto_analitico" +
                   " LEFT JOIN analitica_equivalencias " + alias + "e ON " + alias + "e.id_asunto = " + alias + "a.id_asunto" + (ear ? " AND " + alias + "e.ear = 1" : "") +
                   " LEFT JOIN intranet.asuntos " + alias + "q ON " + alias + "q.id_asunto = " + alias + "e.id_asunto_equiv";
        }

        // Analítico resuelto de un lado (o / d).
        private static string Analitico(string alias)
        {
            return "COALESCE(" + alias + "q.asunto, " + alias + ".asunto_analitico)";
        }

        // Alcance en meses hacia atrás desde el mes en curso; 0 = todo.
        private const string FiltroMeses = " AND (@p0 = 0 OR a.fecha >= DATE_FORMAT(CURRENT_DATE - INTERVAL @p0 MONTH, '%Y-%m-01'))";

        /// <summary>Asientos de pérdida/avería de herramientas del mes (por defecto el anterior).</summary>
        public DataTable generarConsultasAnalitica(int soloPendientes, int ejercicio = 0, int mes = 0)
        {
            return GenerarAnalitica(false, soloPendientes, ejercicio, mes);
        }

        /// <summary>Asientos de EPIs y consumibles de alta rotación del mes (por defecto el anterior).</summary>
        public DataTable generarConsultasAnalitica_EAR(int soloPendientes, int ejercicio = 0, int mes = 0)
        {
            return GenerarAnalitica(true, soloPendientes, ejercicio, mes);
        }

        // Un asiento por albarán del mes; soloPendientes = 1 deja fuera los ya cargados (log).
        // sq_final: sus dos apuntes en Sage, vacío si falta algún asunto (no se genera).
        private DataTable GenerarAnalitica(bool ear, int soloPendientes, int ejercicio, int mes)
        {
            if (ejercicio <= 0 || mes <= 0) CargaAnaliticaMotor.MesAnterior(out ejercicio, out mes);
            string importes = ear
                ? "SUM(l.importe) AS importe_salida_granel, CONCAT('EAR ', a.cod_albaran, ' ', IFNULL(d.asunto, '')) AS comentario_salida_granel"
                : "SUM(IF(a.tipo = 'STD PERD', l.importe, 0)) AS importe_analitico_perdido_asiento, SUM(IF(a.tipo = 'STD AV', l.importe, 0)) AS importe_analitico_irreparable_asiento, " +
                  "CONCAT(IF(a.tipo = 'STD PERD', 'Pérdida ', 'Avería '), a.cod_albaran, ' ', IFNULL(d.asunto, '')) AS comentario_perdido_asiento";
            DataTable dt = Consultar(
                "SELECT YEAR(a.fecha) AS Ejercicio, MONTH(a.fecha) AS NumeroPeriodo, a.cod_albaran, a.fecha, " +
                "o.asunto AS asunto_orig, " + Analitico("o") + " AS asunto_orig_analitico, d.asunto AS asunto_dest, " + Analitico("d") + " AS asunto_dest_analitico, " +
                "COALESCE(dq.asunto, da.asunto) AS CodigoProyecto, " + importes + " " + FromAlbaranes(ear) +
                " AND YEAR(a.fecha) = @p0 AND MONTH(a.fecha) = @p1" +
                " AND (@p2 = 0 OR NOT EXISTS (SELECT 1 FROM carga_analitica_log g WHERE g.cod_albaran = a.cod_albaran AND g.tipo = @p3))" +
                " GROUP BY a.cod_albaran ORDER BY a.cod_albaran", ejercicio, mes, soloPendientes, ear ? "EAR" : "PERDIDAS");
            dt.Columns.Add("sq_final", typeof(string));
            foreach (DataRow r in dt.Rows)
            {
                string cargo = Convert.ToString(r["CodigoProyecto"]), abono = Convert.ToString(r["asunto_orig_analitico"]);
                decimal importe = CargaAnaliticaMotor.Importe(r);
                string comentario = CargaAnaliticaMotor.Comentario(r);
                // El asiento aún no tiene número: se reserva al cargar (aquí '?').
                r["sq_final"] = cargo == "" || abono == "" || importe == 0 ? "" :
                    CargaAnaliticaMotor.SqlApunte(ejercicio, mes, "?", cargo, comentario, importe) + ";\r\n" +
                    CargaAnaliticaMotor.SqlApunte(ejercicio, mes, "?", abono, CargaAnaliticaMotor.Contrapartida + comentario, -importe);
            }
            return dt;
        }

        /// <summary>Importe del granel del mes anterior por tipo de producto (EPIs / Consumibles / Otros).</summary>
        public DataTable getTotalesTipoProductoGranel()
        {
            int ejercicio, mes;
            CargaAnaliticaMotor.MesAnterior(out ejercicio, out mes);
            return Consultar(
                "SELECT CASE WHEN l.cod_producto LIKE 'EPI%' THEN 'EPIs' WHEN l.cod_producto LIKE 'CON%' THEN 'Consumibles' ELSE 'Otros' END AS Tipo, SUM(l.importe) AS Importe " +
                "FROM intranet.albaranes a JOIN intranet.albaranes_lineas l ON l.cod_albaran = a.cod_albaran " +
                "WHERE a.tipo = 'GRANEL' AND YEAR(a.fecha) = @p0 AND MONTH(a.fecha) = @p1 GROUP BY 1", ejercicio, mes);
        }

        /// <summary>Asuntos a los que mapear un analítico (solo los analíticos, o también las obras).</summary>
        public DataTable getAsuntosAnaliticosCandidatos(bool soloAnaliticos, string filtro)
        {
            return Consultar(
                "SELECT id_asunto, CONCAT(asunto, ' - ', IFNULL(descripcion, '')) AS asunto FROM intranet.asuntos " +
                "WHERE (@p0 = 0 OR analitico = 1) AND CONCAT(asunto, ' ', IFNULL(descripcion, '')) LIKE @p1 ORDER BY asunto",
                soloAnaliticos ? 1 : 0, "%" + (filtro ?? "").Trim() + "%");
        }

        /// <summary>Uso del granel agrupado: analítico origen -> analítico destino (tras equivalencias).</summary>
        public DataTable getUsoAnaliticoGranel(int meses)
        {
            return Consultar(
                "SELECT " + Analitico("o") + " AS `Analítico origen`, " + Analitico("d") + " AS `Re-imputado a (destino)`, " +
                "COUNT(DISTINCT a.cod_albaran) AS Movimientos, SUM(l.importe) AS Importe " + FromAlbaranes(true) + FiltroMeses +
                " GROUP BY 1, 2 ORDER BY Importe DESC", meses);
        }

        /// <summary>Analíticos (origen y destino, tras equivalencias) que usa el granel: Analitico, Veces, Importe.</summary>
        public DataTable getAnaliticosRequeridosGranel(int meses)
        {
            string lado = "SELECT {0} AS Analitico, SUM(l.importe) AS importe " + FromAlbaranes(true) + FiltroMeses + " GROUP BY a.cod_albaran";
            return Consultar(
                "SELECT Analitico, COUNT(*) AS Veces, SUM(importe) AS Importe FROM (" + string.Format(lado, Analitico("o")) +
                " UNION ALL " + string.Format(lado, Analitico("d")) + ") x WHERE Analitico IS NOT NULL GROUP BY Analitico ORDER BY Analitico", meses);
        }

        /// <summary>Id en intranet.asuntos del asunto con ese código; 0 si no existe.</summary>
        public int getIdAsunto(string asunto)
        {
            return Convert.ToInt32(Escalar("SELECT id_asunto FROM intranet.asuntos WHERE asunto = @p0", asunto) ?? 0);
        }

        /// <summary>Guarda que lo imputado al analítico idOrig se impute a idDest (ear: también en EAR).</summary>
        public void setAsuntoAnaliticoEquiv(int idOrig, int idDest, bool ear)
        {
            Ejecutar("REPLACE INTO analitica_equivalencias (id_asunto, id_asunto_equiv, ear, usuario) VALUES (@p0, @p1, @p2, @p3)",
                idOrig, idDest, ear ? 1 : 0, Usuario);
        }

        /// <summary>Valor entero de config_app; defecto si no está o no es un número.</summary>
        public int getConfigAppInt(string clave, int defecto)
        {
            int valor;
            return int.TryParse(Convert.ToString(Escalar("SELECT valor FROM config_app WHERE clave = @p0", clave)), out valor) ? valor : defecto;
        }
    }
}
