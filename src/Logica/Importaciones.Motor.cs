using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Motor de importación: ejecuta los volcados de un programa en orden (o los verifica) y
    /// registra la ejecución del programa (import_programa_ejecucion) y la de cada volcado
    /// (importaciones). Un volcado lee por ODBC los campos elegidos de la tabla origen con su
    /// condición y los escribe en la tabla del espejo.
    /// </summary>
    public partial class Importaciones
    {
        /// <summary>Columnas de fecha de la tabla gemela X_Bak (modelo _Bak).</summary>
        private const string CambiosBak = "(b.lsysDateInsert > ? OR b.lsysDateUpdate > ? OR b.lsysDateDelete > ?)";
        private const int TamLote = 500;

        private string motorOrigen;

        /// <summary>Valor de una marca leída de la BBDD (bool, 1/0, "True"/"False").</summary>
        public static bool EsVerdadero(object valor)
        {
            if (valor is bool) return (bool)valor;
            string s = Convert.ToString(valor).Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Ejecuta el programa completo: conecta, ejecuta sus volcados en orden (o los verifica, si es
        /// de verificación), su procedimiento y registra el resultado. forzar = borrado previo en
        /// todos los volcados. Devuelve null si todo fue bien, si no el resumen de los errores.
        /// </summary>
        internal string EjecutarPrograma(int id_programa, bool forzar, bool manual)
        {
            DataRow p = cs.getTableBy("programas", "id_programa", id_programa).Rows[0];
            string errorConexion = null;
            try
            {
                ConectarDestino();
                if (!ConectarODBC()) errorConexion = "No se pudo abrir la conexión ODBC del origen";
            }
            catch (Exception ex)
            {
                errorConexion = "No se pudo conectar con el destino: " + ex.Message;
            }
            try
            {
                return Recorrer(p, manual, EsVerdadero(p["is_verificacion"]), forzar || EsVerdadero(p["forzar_borrado_previo"]), errorConexion);
            }
            finally
            {
                DesconectarTodo();
            }
        }

        /// <summary>
        /// Lanza en segundo plano la verificación del programa (con las conexiones ya abiertas):
        /// compara las filas de cada volcado en el origen y en el espejo y registra el resultado.
        /// false si no se puede lanzar.
        /// </summary>
        public bool VerificacionProgramada(int id_programa)
        {
            DataTable p = cs.getTableBy("programas", "id_programa", id_programa);
            if (p.Rows.Count != 1 || !isConnectedODBC || Destino == null)
            {
                DesconectarTodo();
                return false;
            }
            Thread hilo = new Thread(() =>
            {
                try { Recorrer(p.Rows[0], true, true, false, null); }
                catch (Exception ex) { ImportadorLogger.Error("Verificación del programa " + id_programa, ex); }
                finally { DesconectarTodo(); }
            });
            hilo.IsBackground = true;
            hilo.Start();
            return true;
        }

        /// <summary>
        /// Registra la ejecución del programa y recorre sus volcados: los importa (o los verifica),
        /// respetando "continuar si falla un volcado"; después, el procedimiento del programa.
        /// </summary>
        private string Recorrer(DataRow p, bool manual, bool verificacion, bool forzar, string errorConexion)
        {
            string host = Environment.MachineName;
            long idEjec = cs.Insertar(
                "INSERT INTO import_programa_ejecucion (id_programa, id_servidor, host_name, manual, fh_inicio, id_estado) VALUES (@p0, @p1, @p2, @p3, NOW(), 2)",
                p["id_programa"], p["id_servidor_ejecucion"], host, manual ? 1 : 0);
            DataTable volcados = cs.Consultar(
                "SELECT v.* FROM programas_volcados pv JOIN volcados v ON v.id_volcado = pv.id_volcado " +
                "WHERE pv.id_programa = @p0 AND v.habilitado = 1 ORDER BY pv.orden, v.id_volcado", p["id_programa"]);
            bool continuar = EsVerdadero(p["continuar_si_error"]);
            List<string> errores = new List<string>();
            foreach (DataRow v in volcados.Rows)
            {
                long idImp = cs.Insertar(
                    "INSERT INTO importaciones (id_programa_ejecucion, id_volcado, host_name, fh_inicio, id_estado) VALUES (@p0, @p1, @p2, NOW(), 2)",
                    idEjec, v["id_volcado"], host);
                int estado;
                long filas = 0;
                string motivo = null;
                if (errores.Count > 0 && !continuar)
                {
                    estado = 5;
                    motivo = "No ejecutado: el programa se detuvo en el volcado que falló";
                }
                else
                {
                    try
                    {
                        if (errorConexion != null) throw new InvalidOperationException(errorConexion);
                        if (verificacion) motivo = Verificar(v, out filas);
                        else filas = EjecutarVolcado(v, forzar || EsVerdadero(v["borrado_previo"]));
                        estado = motivo == null ? 3 : 6;
                    }
                    catch (Exception ex)
                    {
                        estado = 4;
                        motivo = ex.Message;
                    }
                    if (motivo != null) errores.Add(v["esquema_destino"] + "." + v["tabla_destino"] + ": " + motivo);
                }
                cs.Ejecutar("UPDATE importaciones SET fh_fin = NOW(), id_estado = @p1, filas = @p2, motivo = @p3 WHERE id_importacion = @p0",
                    idImp, estado, filas, motivo);
            }
            if (errorConexion != null && errores.Count == 0) errores.Add(errorConexion);

            // Procedimiento final en el destino: siempre con "ejecutar siempre", si no solo sin errores.
            bool? procOk = null;
            string proc = Convert.ToString(p["procedimiento"]).Trim();
            if (!verificacion && proc != "" && errorConexion == null && (errores.Count == 0 || EsVerdadero(p["ejecutar_proc_siempre"])))
            {
                try
                {
                    EnDestino("CALL " + proc, null);
                    procOk = true;
                }
                catch (Exception ex)
                {
                    procOk = false;
                    errores.Add("Procedimiento " + proc + ": " + ex.Message);
                }
            }
            string resumen = errores.Count == 0 ? null : string.Join("; ", errores);
            cs.Ejecutar("UPDATE import_programa_ejecucion SET fh_fin = NOW(), id_estado = @p1, proc_ok = @p2, mensaje = @p3 WHERE id_programa_ejecucion = @p0",
                idEjec, resumen == null ? 3 : 4, procOk, resumen);
            return resumen;
        }

        /// <summary>
        /// Copia la tabla origen del volcado en su tabla del espejo, creándola si no existe.
        /// completo: borra el espejo y recarga todo. Si no, incremental: con campo_incremental las
        /// filas por encima del máximo del espejo; con tabla_bak las claves cambiadas en X_Bak desde
        /// la última importación correcta; si no, sustitución por clave. Devuelve las filas leídas.
        /// </summary>
        private long EjecutarVolcado(DataRow v, bool completo)
        {
            DataTable campos = CamposVolcado(v);
            string esquema = Convert.ToString(v["esquema_destino"]), tabla = Convert.ToString(v["tabla_destino"]);
            string destino = ConexionServidor.Citar(esquema) + "." + ConexionServidor.Citar(tabla);
            List<DataRow> clave = campos.Rows.Cast<DataRow>().Where(c => EsVerdadero(c["es_clave"])).ToList();
            EnDestino("CREATE DATABASE IF NOT EXISTS " + ConexionServidor.Citar(esquema), null);
            EnDestino("CREATE TABLE IF NOT EXISTS " + destino + " (" +
                string.Join(", ", campos.Rows.Cast<DataRow>().Select(c => ConexionServidor.Citar(c["destino"]) + " " + TipoMySql(c))) +
                (clave.Count > 0 ? ", PRIMARY KEY (" + string.Join(", ", clave.Select(c => ConexionServidor.Citar(c["destino"]))) + ")" : "") +
                ") DEFAULT CHARSET=utf8mb4", null);

            string incremental = Convert.ToString(v["campo_incremental"]).Trim();
            string bak = Convert.ToString(v["tabla_bak"]).Trim();
            // Sin incremental, sin _Bak y sin clave no hay con qué sustituir: recarga completa.
            completo = completo || (incremental == "" && bak == "" && clave.Count == 0);
            object desde = null;
            if (!completo && incremental != "")
            {
                DataRow ci = campos.Rows.Cast<DataRow>().FirstOrDefault(c => Convert.ToString(c["origen"]) == incremental);
                if (ci == null) throw new InvalidOperationException("El campo incremental " + incremental + " no está entre los campos del volcado");
                desde = EnDestino("SELECT MAX(" + ConexionServidor.Citar(ci["destino"]) + ") FROM " + destino, null);
            }
            else if (!completo && bak != "")
            {
                // Desde la última importación correcta (no de verificación); sin ella, recarga completa.
                desde = cs.Escalar("SELECT MAX(i.fh_inicio) FROM importaciones i JOIN import_programa_ejecucion e ON e.id_programa_ejecucion = i.id_programa_ejecucion " +
                    "JOIN programas p ON p.id_programa = e.id_programa WHERE i.id_volcado = @p0 AND i.id_estado = 3 AND p.is_verificacion = 0", v["id_volcado"]);
                completo = desde == null;
            }
            bool porBak = !completo && incremental == "" && bak != "";
            string origen = TablaOrigen(v);
            string bakOrigen = origen.Substring(0, origen.LastIndexOf('.') + 1) + CitarOrigen(bak);
            List<string> filtros = new List<string>();
            string condicion = Condicion(v);
            if (condicion != "") filtros.Add(condicion);
            int nDesde = 0;
            if (!completo && desde != null && incremental != "")
            {
                filtros.Add("t." + CitarOrigen(incremental) + " > ?");
                nDesde = 1;
            }
            else if (porBak)
            {
                filtros.Add("EXISTS (SELECT 1 FROM " + bakOrigen + " b WHERE " +
                    string.Join(" AND ", clave.Select(c => "b." + CitarOrigen(c["origen"]) + " = t." + CitarOrigen(c["origen"]))) + " AND " + CambiosBak + ")");
                nDesde = 3;
            }

            MySqlTransaction tx = Destino.BeginTransaction();
            try
            {
                if (completo) EnDestino("DELETE FROM " + destino, tx);
                else if (porBak)
                {
                    // Las claves cambiadas (también las borradas en el origen) salen del espejo y se releen.
                    using (OdbcCommand cambios = ComandoOrigenRepetido("SELECT DISTINCT " + string.Join(", ", clave.Select(c => "b." + CitarOrigen(c["origen"]))) +
                        " FROM " + bakOrigen + " b WHERE " + CambiosBak, desde, 3))
                    using (OdbcDataReader r = cambios.ExecuteReader())
                    {
                        string borrar = "DELETE FROM " + destino + " WHERE " + string.Join(" AND ", clave.Select((c, i) => ConexionServidor.Citar(c["destino"]) + " = @p" + i));
                        object[] k = new object[clave.Count];
                        while (r.Read())
                        {
                            r.GetValues(k);
                            EnDestino(borrar, tx, k);
                        }
                    }
                }
                long filas;
                using (OdbcCommand leer = ComandoOrigenRepetido("SELECT " + string.Join(", ", campos.Rows.Cast<DataRow>().Select(c => "t." + CitarOrigen(c["origen"]))) +
                    " FROM " + origen + " t" + (filtros.Count > 0 ? " WHERE " + string.Join(" AND ", filtros) : ""), desde, nDesde))
                using (OdbcDataReader r = leer.ExecuteReader())
                {
                    filas = Copiar(r, esquema, tabla, campos, tx);
                }
                tx.Commit();
                return filas;
            }
            catch
            {
                tx.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Escribe las filas leídas en el espejo por lotes (REPLACE: sustituye por clave) y ensancha
        /// antes las columnas de texto en las que un valor ya no cabe.
        /// </summary>
        private long Copiar(OdbcDataReader r, string esquema, string tabla, DataTable campos, MySqlTransaction tx)
        {
            string destino = ConexionServidor.Citar(esquema) + "." + ConexionServidor.Citar(tabla);
            string[] columnas = campos.Rows.Cast<DataRow>().Select(c => Convert.ToString(c["destino"])).ToArray();
            Dictionary<string, long> anchos = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using (MySqlCommand cmd = ConexionServidor.Comando(Destino,
                "SELECT COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS " +
                "WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1 AND DATA_TYPE IN ('varchar', 'char')", new object[] { esquema, tabla }))
            {
                cmd.Transaction = tx;
                using (MySqlDataReader d = cmd.ExecuteReader())
                {
                    while (d.Read()) anchos[d.GetString(0)] = Convert.ToInt64(d.GetValue(1));
                }
            }
            string cabecera = "REPLACE INTO " + destino + " (" + string.Join(", ", columnas.Select(c => ConexionServidor.Citar(c))) + ") VALUES ";
            List<object[]> lote = new List<object[]>();
            long filas = 0;
            bool hay = true;
            while (hay)
            {
                hay = r.Read();
                if (hay)
                {
                    object[] fila = new object[columnas.Length];
                    r.GetValues(fila);
                    lote.Add(fila);
                }
                if (lote.Count == 0 || (hay && lote.Count < TamLote)) continue;
                for (int i = 0; i < columnas.Length; i++)
                {
                    long ancho;
                    if (!anchos.TryGetValue(columnas[i], out ancho)) continue;
                    int largo = lote.Max(f => (f[i] as string ?? "").Length);
                    if (largo <= ancho) continue;
                    EnDestino("ALTER TABLE " + destino + " MODIFY " + ConexionServidor.Citar(columnas[i]) + (largo <= 1000 ? " VARCHAR(" + largo + ")" : " MEDIUMTEXT"), tx);
                    anchos[columnas[i]] = largo <= 1000 ? largo : long.MaxValue;
                }
                StringBuilder sql = new StringBuilder(cabecera);
                for (int f = 0; f < lote.Count; f++)
                {
                    sql.Append(f == 0 ? "(" : ", (");
                    sql.Append(string.Join(", ", Enumerable.Range(0, columnas.Length).Select(i => "@p" + (f * columnas.Length + i))));
                    sql.Append(')');
                }
                EnDestino(sql.ToString(), tx, lote.SelectMany(f => f).ToArray());
                filas += lote.Count;
                lote.Clear();
            }
            return filas;
        }

        /// <summary>Verificación de un volcado: null si origen y espejo tienen las mismas filas.</summary>
        private string Verificar(DataRow v, out long filas)
        {
            string condicion = Condicion(v);
            using (OdbcCommand cmd = ComandoOrigenRepetido("SELECT COUNT(*) FROM " + TablaOrigen(v) + " t" + (condicion != "" ? " WHERE " + condicion : ""), null, 0))
            {
                filas = Convert.ToInt64(cmd.ExecuteScalar());
            }
            long espejo = Convert.ToInt64(EnDestino("SELECT COUNT(*) FROM " + ConexionServidor.Citar(v["esquema_destino"]) + "." + ConexionServidor.Citar(v["tabla_destino"]), null));
            return filas == espejo ? null : "Diferencias: origen " + filas + " filas, espejo " + espejo + " filas";
        }

        private DataTable CamposVolcado(DataRow v)
        {
            DataTable campos = cs.Consultar(
                "SELECT c.nombre AS origen, vc.nombre_destino AS destino, vc.es_clave, c.tipo, c.longitud, c.precision_numerica, c.escala " +
                "FROM volcados_campos vc JOIN campos c ON c.id_campo = vc.id_campo WHERE vc.id_volcado = @p0 ORDER BY c.posicion, c.id_campo", v["id_volcado"]);
            if (campos.Rows.Count == 0) throw new InvalidOperationException("El volcado no tiene campos");
            return campos;
        }

        /// <summary>Esquema.tabla del origen, entrecomillados para su motor.</summary>
        private string TablaOrigen(DataRow v)
        {
            DataRow t = cs.Consultar("SELECT e.nombre AS esquema, t.nombre AS tabla FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE t.id_tabla = @p0",
                v["id_tabla"]).Rows[0];
            return CitarOrigen(t["esquema"]) + "." + CitarOrigen(t["tabla"]);
        }

        /// <summary>Condición del volcado entre paréntesis, con sus $variables$ sustituidas ("" sin condición).</summary>
        private string Condicion(DataRow v)
        {
            string condicion = Convert.ToString(v["condicion"]);
            if (condicion.Trim() == "") return "";
            foreach (DataRow variable in cs.getTableBy("variables").Rows)
            {
                string marca = "$" + variable["nombre"] + "$";
                if (!condicion.Contains(marca)) continue;
                // is_sql: el valor es una consulta (en el espejo) cuyo resultado se usa.
                string valor = Convert.ToString(variable["valor"]);
                if (EsVerdadero(variable["is_sql"])) valor = Convert.ToString(EnDestino(valor, null));
                condicion = condicion.Replace(marca, valor);
            }
            return "(" + condicion + ")";
        }

        /// <summary>Tipo MySQL de la columna del espejo para el tipo del campo origen.</summary>
        private static string TipoMySql(DataRow c)
        {
            string t = Convert.ToString(c["tipo"]).ToLowerInvariant();
            int longitud = c["longitud"] == DBNull.Value ? 0 : Convert.ToInt32(c["longitud"]);
            int precision = c["precision_numerica"] == DBNull.Value ? 0 : Convert.ToInt32(c["precision_numerica"]);
            int escala = c["escala"] == DBNull.Value ? 0 : Convert.ToInt32(c["escala"]);
            if (t.Contains("char") || t.Contains("text")) return longitud > 0 && longitud <= 1000 ? "VARCHAR(" + longitud + ")" : "VARCHAR(255)";
            if (t == "bigint") return "BIGINT";
            if (t.EndsWith("int") || t == "integer") return "INT";
            if (t.Contains("bool") || t == "bit") return "TINYINT";
            if (t.Contains("numeric") || t.Contains("decimal") || t.Contains("money")) return precision > 0 && precision <= 65 ? "DECIMAL(" + precision + "," + escala + ")" : "DECIMAL(38,10)";
            if (t.Contains("float") || t.Contains("double") || t == "real") return "DOUBLE";
            if (t.Contains("timestamp") || t.Contains("datetime")) return "DATETIME(6)";
            if (t == "date") return "DATE";
            if (t.StartsWith("time")) return "TIME(6)";
            if (t.Contains("binary") || t == "bytea" || t == "image" || t.Contains("blob")) return "LONGBLOB";
            // Resto (uuid, interval…): texto, que se ensancha si hace falta.
            return "VARCHAR(255)";
        }

        /// <summary>Orden al origen sin límite de tiempo, con el mismo valor en sus veces parámetros.</summary>
        private OdbcCommand ComandoOrigenRepetido(string sql, object valor, int veces)
        {
            OdbcCommand cmd = ComandoOrigen(sql, null, Enumerable.Repeat(valor, veces).ToArray());
            cmd.CommandTimeout = 0;
            return cmd;
        }

        private object EnDestino(string sql, MySqlTransaction tx, params object[] valores)
        {
            using (MySqlCommand cmd = ConexionServidor.Comando(Destino, sql, valores))
            {
                cmd.Transaction = tx;
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        /// <summary>Nombre entrecomillado para el origen, según su motor.</summary>
        private string CitarOrigen(object nombre)
        {
            if (motorOrigen == null) motorOrigen = Motor();
            return Nombre(motorOrigen, Convert.ToString(nombre));
        }
    }
}
