using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Volcados: análisis de columnas y claves de un volcado contra el origen (ODBC) o el destino
    /// (espejo MySQL), cambios en la tabla destino y autoconfiguración del modelo _Bak.
    /// </summary>
    public partial class Importaciones
    {
        /// <summary>Clave leída de un lado: PRIMARY, UNIQUE o INDEX con sus columnas en orden.</summary>
        private class ClaveVolcado
        {
            public string Nombre, Tipo;
            public List<string> Columnas = new List<string>();
            public override string ToString() { return Nombre + " (" + string.Join(", ", Columnas) + ")"; }
        }

        /// <summary>
        /// Columnas del volcado en el ORIGEN (todas las de la tabla origen) o en el DESTINO (las de la
        /// tabla del espejo), en una sola pasada: vacía, longitud máxima de las de texto, PK/índice,
        /// si están en el volcado (Incluir empieza igual) e id_campo.
        /// </summary>
        public DataTable AnalizarColumnasVolcado(int id_volcado, bool origen)
        {
            DataRow v = DatosVolcado(id_volcado);
            string esquema = Convert.ToString(v[origen ? "esquema_origen" : "esquema_destino"]);
            string tabla = Convert.ToString(v[origen ? "tabla_origen" : "tabla_destino"]);
            DataTable columnas = ColumnasVolcado(origen, esquema, tabla);
            List<ClaveVolcado> claves = origen ? ClavesOrigen(esquema, tabla) : ClavesDestino(esquema, tabla);
            DataTable mapeo = MapeoVolcado(id_volcado, v);

            bool sqlServer = origen && Driver().IndexOf("SQL Server", StringComparison.OrdinalIgnoreCase) >= 0;
            Func<string, string> citar = n => origen ? CitarOrigen(n) : ConexionServidor.Citar(n);
            StringBuilder sql = new StringBuilder("SELECT COUNT(*)");
            foreach (DataRow c in columnas.Rows)
            {
                string col = citar(c[0].ToString());
                sql.Append(", COUNT(" + col + ")");
                sql.Append(EsTextoVolcado(c[1]) ? ", MAX(" + (sqlServer ? "LEN(" : "CHAR_LENGTH(") + col + "))" : ", NULL");
            }
            sql.Append(" FROM " + citar(esquema) + "." + citar(tabla));
            DataRow datos = ConsultarVolcado(origen, sql.ToString()).Rows[0];

            DataTable r = new DataTable();
            r.Columns.Add("Incluir", typeof(bool));
            r.Columns.Add("Columna", typeof(string));
            r.Columns.Add("Vacia", typeof(bool));
            r.Columns.Add("en_volcado", typeof(bool));
            r.Columns.Add("PK", typeof(string));
            r.Columns.Add("Indice", typeof(string));
            r.Columns.Add("Long. recom.", typeof(long));
            r.Columns.Add("id_campo", typeof(int));
            ClaveVolcado pk = claves.Find(k => k.Tipo == "PRIMARY");
            for (int i = 0; i < columnas.Rows.Count; i++)
            {
                string col = columnas.Rows[i][0].ToString();
                bool texto = EsTextoVolcado(columnas.Rows[i][1]);
                object largo = datos[2 + 2 * i];
                bool vacia = Convert.ToInt64(datos[1 + 2 * i]) == 0 || (texto && (largo == DBNull.Value || Convert.ToInt64(largo) == 0));
                // Origen: el campo del catálogo con ese nombre; destino: el campo mapeado a esa columna.
                DataRow[] m = mapeo.Select((origen ? "nombre" : "nombre_destino") + " = '" + col.Replace("'", "''") + "'");
                bool enVolcado = m.Length > 0 && m[0]["nombre_destino"] != DBNull.Value;
                int pos = pk == null ? -1 : pk.Columnas.IndexOf(col);
                r.Rows.Add(enVolcado, col, vacia, enVolcado,
                    pos < 0 ? "" : "PK" + (pk.Columnas.Count > 1 ? (pos + 1).ToString() : ""),
                    claves.Exists(k => k.Tipo == "UNIQUE" && k.Columnas.Contains(col)) ? "UQ"
                        : claves.Exists(k => k.Tipo == "INDEX" && k.Columnas.Contains(col)) ? "IDX" : "",
                    texto && largo != DBNull.Value ? (object)Convert.ToInt64(largo) : DBNull.Value,
                    m.Length > 0 ? Convert.ToInt32(m[0]["id_campo"]) : 0);
            }
            return r;
        }

        /// <summary>
        /// Compara PK y UNIQUE del origen (con sus columnas traducidas al nombre destino) con las
        /// claves de la tabla destino. aviso: claves del origen que usan columnas fuera del volcado e
        /// índices no únicos del destino (los del origen no se leen).
        /// </summary>
        public List<ComparacionClave> CompararClavesVolcado(int id_volcado, out string aviso)
        {
            DataRow v = DatosVolcado(id_volcado);
            string esquema = v["esquema_destino"].ToString(), tabla = v["tabla_destino"].ToString();
            Dictionary<string, string> nombres = new Dictionary<string, string>();
            foreach (DataRow m in MapeoVolcado(id_volcado, v).Rows)
            {
                if (m["nombre_destino"] != DBNull.Value) nombres[m["nombre"].ToString()] = m["nombre_destino"].ToString();
            }
            List<ClaveVolcado> destino = ClavesDestino(esquema, tabla);
            List<ComparacionClave> r = new List<ComparacionClave>();
            StringBuilder avisos = new StringBuilder();
            foreach (ClaveVolcado k in ClavesOrigen(v["esquema_origen"].ToString(), v["tabla_origen"].ToString()))
            {
                List<string> fuera = k.Columnas.FindAll(c => !nombres.ContainsKey(c));
                string columnas = string.Join(", ", k.Columnas.ConvertAll(c => nombres.ContainsKey(c) ? nombres[c] : c));
                ClaveVolcado igual = destino.Find(d => d.Tipo == k.Tipo
                    && string.Equals(string.Join(", ", d.Columnas), columnas, StringComparison.OrdinalIgnoreCase));
                destino.Remove(igual);
                string estado = fuera.Count > 0 ? "Columnas fuera del volcado" : igual != null ? "Coincide" : "Falta en destino";
                if (fuera.Count > 0) avisos.Append("La clave " + k.Nombre + " del origen usa columnas que no están en el volcado: " + string.Join(", ", fuera) + ". ");
                r.Add(new ComparacionClave { Tipo = k.Tipo, Columnas = columnas, Origen = k.ToString(), Destino = igual == null ? "" : igual.ToString(),
                    Estado = estado, Accion = estado == "Falta en destino" ? "crear" : "", EsquemaDestino = esquema, TablaDestino = tabla,
                    IndexDestino = igual == null ? null : igual.Nombre });
            }
            foreach (ClaveVolcado d in destino)
            {
                r.Add(new ComparacionClave { Tipo = d.Tipo, Columnas = string.Join(", ", d.Columnas), Origen = "", Destino = d.ToString(),
                    Estado = "Sobra en destino", Accion = "quitar", EsquemaDestino = esquema, TablaDestino = tabla, IndexDestino = d.Nombre });
            }
            if (destino.Exists(d => d.Tipo == "INDEX")) avisos.Append("Los índices no únicos del origen no se comparan (solo PK y UNIQUE).");
            aviso = avisos.Length == 0 ? null : avisos.ToString().Trim();
            return r;
        }

        /// <summary>Crea en la tabla destino la clave que falta; null si va bien, si no el error.</summary>
        public string CrearClaveEnDestino(ComparacionClave c)
        {
            string[] columnas = Array.ConvertAll(c.Columnas.Split(new[] { ", " }, StringSplitOptions.None), ConexionServidor.Citar);
            return AlterarDestinoVolcado(c.EsquemaDestino, c.TablaDestino, "ADD " + (c.Tipo == "PRIMARY" ? "PRIMARY KEY" : c.Tipo == "UNIQUE" ? "UNIQUE KEY" : "INDEX")
                + " (" + string.Join(", ", columnas) + ")");
        }

        /// <summary>Quita de la tabla destino la clave que sobra; null si va bien, si no el error.</summary>
        public string QuitarClaveEnDestino(ComparacionClave c)
        {
            return AlterarDestinoVolcado(c.EsquemaDestino, c.TablaDestino, c.Tipo == "PRIMARY" ? "DROP PRIMARY KEY" : "DROP INDEX " + ConexionServidor.Citar(c.IndexDestino));
        }

        /// <summary>DROP COLUMN en la tabla destino de los campos dados del volcado; devuelve cuántas se eliminaron.</summary>
        public int EliminarColumnasDestino(int id_volcado, List<int> columnas)
        {
            DataRow v = DatosVolcado(id_volcado);
            int n = 0;
            foreach (DataRow m in MapeoVolcado(id_volcado, v).Rows)
            {
                if (m["nombre_destino"] != DBNull.Value && columnas.Contains(Convert.ToInt32(m["id_campo"]))
                    && AlterarDestinoVolcado(v["esquema_destino"].ToString(), v["tabla_destino"].ToString(), "DROP COLUMN " + ConexionServidor.Citar(m["nombre_destino"].ToString())) == null)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Añade al volcado la columna origen con el nombre destino dado: al catálogo de campos si no
        /// estaba, al mapeo y, si la tabla destino ya existe, como columna nueva. null si va bien.
        /// </summary>
        public string MapearCampoAVolcado(int id_volcado, string origen, string destino)
        {
            DataRow v = DatosVolcado(id_volcado);
            DataTable col = ConsultarVolcado(true,
                "SELECT column_name, data_type AS tipo, character_maximum_length AS longitud, numeric_precision AS precision_numerica, " +
                "numeric_scale AS escala, is_nullable, ordinal_position " +
                "FROM information_schema.columns WHERE table_schema = ? AND table_name = ? AND column_name = ?",
                v["esquema_origen"], v["tabla_origen"], origen);
            if (col.Rows.Count == 0) return "no existe en el origen.";
            DataRow c = col.Rows[0];
            object id_campo = cs.Escalar("SELECT id_campo FROM campos WHERE id_tabla = @p0 AND nombre = @p1", v["id_tabla"], origen)
                ?? cs.Insertar("INSERT INTO campos (id_tabla, nombre, tipo, longitud, precision_numerica, escala, nullable, posicion) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", v["id_tabla"], origen, c[1], c[2], c[3], c[4], c[5].ToString() == "YES", c[6]);
            cs.Ejecutar("INSERT IGNORE INTO volcados_campos (id_volcado, id_campo, nombre_destino) VALUES (@p0, @p1, @p2)", id_volcado, id_campo, destino);
            DataTable enDestino = ColumnasVolcado(false, v["esquema_destino"].ToString(), v["tabla_destino"].ToString());
            if (enDestino.Rows.Count == 0 || enDestino.Select("column_name = '" + destino.Replace("'", "''") + "'").Length > 0) return null;
            return AlterarDestinoVolcado(v["esquema_destino"].ToString(), v["tabla_destino"].ToString(), "ADD COLUMN " + ConexionServidor.Citar(destino) + " " + TipoMySql(c) + " NULL");
        }

        /// <summary>
        /// Modelo _Bak: si la conexión lo usa y el origen tiene la gemela X_Bak de la tabla del volcado
        /// (columnas lsysDate/User Insert/Update/Delete), el volcado pasa a incremental desde X_Bak
        /// (tabla_bak, sin borrado previo) y los campos de la PK de X quedan como clave. Devuelve lo
        /// configurado para mostrarlo, o null si la conexión no es _Bak.
        /// </summary>
        public string ConfigurarModeloBak(int id_volcado)
        {
            if (!Convert.ToBoolean(cs.Escalar("SELECT modelo_bak FROM conexiones WHERE id_conexion = @p0", IdConexion))) return null;
            DataRow v = DatosVolcado(id_volcado);
            string esquema = v["esquema_origen"].ToString(), tabla = v["tabla_origen"].ToString();
            DataTable gemela = ConsultarVolcado(true, "SELECT table_name FROM information_schema.columns WHERE table_schema = ? " +
                "AND LOWER(table_name) = LOWER(?) AND LOWER(column_name) LIKE 'lsysdate%'", esquema, tabla + "_Bak");
            if (gemela.Rows.Count == 0) return "Modelo _Bak: no existe en el origen " + tabla + "_Bak con columnas lsysDate; el volcado no se autoconfigura.";
            cs.Ejecutar("UPDATE volcados SET tabla_bak = @p1, borrado_previo = 0, campo_incremental = NULL WHERE id_volcado = @p0",
                id_volcado, gemela.Rows[0][0]);
            ClaveVolcado pk = ClavesOrigen(esquema, tabla).Find(k => k.Tipo == "PRIMARY");
            foreach (string c in pk == null ? new List<string>() : pk.Columnas)
            {
                cs.Ejecutar("UPDATE volcados_campos vc JOIN campos c ON c.id_campo = vc.id_campo SET vc.es_clave = 1 " +
                    "WHERE vc.id_volcado = @p0 AND c.nombre = @p1", id_volcado, c);
            }
            return "Modelo _Bak: incremental desde " + gemela.Rows[0][0] + (pk == null ? " (la tabla no tiene clave primaria)" : " con clave " + string.Join(", ", pk.Columnas)) + ".";
        }

        /// <summary>Volcado con esquema_origen (el esquema SQL en SQL Server), tabla_origen y los datos del destino.</summary>
        private DataRow DatosVolcado(int id_volcado)
        {
            DataTable dt = cs.Consultar("SELECT v.*, COALESCE(NULLIF(t.esquema_sql, ''), e.nombre) AS esquema_origen, t.nombre AS tabla_origen FROM volcados v " +
                "JOIN tablas t ON t.id_tabla = v.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE v.id_volcado = @p0", id_volcado);
            if (dt.Rows.Count == 0) throw new InvalidOperationException("No existe el volcado " + id_volcado + ".");
            return dt.Rows[0];
        }

        /// <summary>Campos del catálogo de la tabla origen con su nombre destino si están en el volcado.</summary>
        private DataTable MapeoVolcado(int id_volcado, DataRow v)
        {
            return cs.Consultar("SELECT c.id_campo, c.nombre, vc.nombre_destino FROM campos c LEFT JOIN volcados_campos vc " +
                "ON vc.id_campo = c.id_campo AND vc.id_volcado = @p0 WHERE c.id_tabla = @p1", id_volcado, v["id_tabla"]);
        }

        private DataTable ColumnasVolcado(bool origen, string esquema, string tabla)
        {
            return ConsultarVolcado(origen, "SELECT column_name, data_type FROM information_schema.columns " +
                "WHERE table_schema = ? AND table_name = ? ORDER BY ordinal_position", esquema, tabla);
        }

        private List<ClaveVolcado> ClavesOrigen(string esquema, string tabla)
        {
            return AgruparClaves(ConsultarVolcado(true,
                "SELECT tc.constraint_name, CASE WHEN tc.constraint_type = 'PRIMARY KEY' THEN 'PRIMARY' ELSE 'UNIQUE' END, kcu.column_name " +
                "FROM information_schema.table_constraints tc JOIN information_schema.key_column_usage kcu " +
                "ON kcu.constraint_schema = tc.constraint_schema AND kcu.constraint_name = tc.constraint_name " +
                "AND kcu.table_schema = tc.table_schema AND kcu.table_name = tc.table_name " +
                "WHERE tc.table_schema = ? AND tc.table_name = ? AND tc.constraint_type IN ('PRIMARY KEY', 'UNIQUE') " +
                "ORDER BY tc.constraint_name, kcu.ordinal_position", esquema, tabla));
        }

        private List<ClaveVolcado> ClavesDestino(string esquema, string tabla)
        {
            return AgruparClaves(ConsultarVolcado(false,
                "SELECT index_name, IF(index_name = 'PRIMARY', 'PRIMARY', IF(non_unique = 0, 'UNIQUE', 'INDEX')), column_name " +
                "FROM information_schema.statistics WHERE table_schema = ? AND table_name = ? ORDER BY index_name, seq_in_index", esquema, tabla));
        }

        /// <summary>Filas (nombre, tipo, columna) ordenadas por clave → una ClaveVolcado por nombre.</summary>
        private static List<ClaveVolcado> AgruparClaves(DataTable filas)
        {
            List<ClaveVolcado> r = new List<ClaveVolcado>();
            foreach (DataRow f in filas.Rows)
            {
                if (r.Count == 0 || r[r.Count - 1].Nombre != f[0].ToString()) r.Add(new ClaveVolcado { Nombre = f[0].ToString(), Tipo = f[1].ToString() });
                r[r.Count - 1].Columnas.Add(f[2].ToString());
            }
            return r;
        }

        private string AlterarDestinoVolcado(string esquema, string tabla, string cambio)
        {
            try
            {
                ConsultarVolcado(false, "ALTER TABLE " + ConexionServidor.Citar(esquema) + "." + ConexionServidor.Citar(tabla) + " " + cambio);
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Consulta con parámetros ? en el origen (ODBC) o en el destino (MySQL, como @p0, @p1…),
        /// abriendo la conexión si hace falta.
        /// </summary>
        private DataTable ConsultarVolcado(bool origen, string sql, params object[] valores)
        {
            if (origen)
            {
                if (!isConnectedODBC && !ConectarODBC()) throw new InvalidOperationException("No se pudo conectar con el origen.");
                return ConsultarOrigen(sql, valores);
            }
            DataTable dt = new DataTable();
            if (Destino == null || Destino.State != ConnectionState.Open) ConectarDestino();
            int i = 0;
            using (MySqlCommand cmd = ConexionServidor.Comando(Destino, Regex.Replace(sql, @"\?", m => "@p" + i++), valores))
            using (MySqlDataReader r = cmd.ExecuteReader()) dt.Load(r);
            return dt;
        }

        private static bool EsTextoVolcado(object tipo)
        {
            string t = tipo.ToString().ToLowerInvariant();
            return t.Contains("char") || t.Contains("text");
        }
    }
}
