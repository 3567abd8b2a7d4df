using System;
using System.Collections.Generic;
using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Optimizar anchos: columnas de texto del espejo (las tablas destino de los volcados, en el
    /// mismo servidor que la BBDD central) declaradas más anchas que su dato más largo.
    /// </summary>
    public partial class ConexionServidor
    {
        /// <summary>
        /// Columnas varchar/char de las tablas destino de los volcados cuyo ancho declarado supera
        /// su dato más largo. Columnas: esquema, tabla, columna, declarado, sugerido (el dato más
        /// largo), nullable ("NO" si es NOT NULL) y ahorro (declarado - sugerido). Las columnas
        /// sin ningún dato no se listan.
        /// </summary>
        public DataTable AnalizarAnchosDestino()
        {
            DataTable columnas = Consultar(
                "SELECT c.TABLE_SCHEMA, c.TABLE_NAME, c.COLUMN_NAME, c.CHARACTER_MAXIMUM_LENGTH, c.IS_NULLABLE " +
                "FROM INFORMATION_SCHEMA.COLUMNS c " +
                "JOIN (SELECT DISTINCT esquema_destino, tabla_destino FROM volcados) v " +
                "ON c.TABLE_SCHEMA = v.esquema_destino AND c.TABLE_NAME = v.tabla_destino " +
                "WHERE c.DATA_TYPE IN ('varchar', 'char') " +
                "ORDER BY c.TABLE_SCHEMA, c.TABLE_NAME, c.ORDINAL_POSITION");

            DataTable dt = new DataTable();
            dt.Columns.Add("esquema");
            dt.Columns.Add("tabla");
            dt.Columns.Add("columna");
            dt.Columns.Add("declarado", typeof(long));
            dt.Columns.Add("sugerido", typeof(long));
            dt.Columns.Add("nullable");
            dt.Columns.Add("ahorro", typeof(long));

            // Una sola lectura por tabla con el máximo de todas sus columnas de texto.
            int i = 0;
            while (i < columnas.Rows.Count)
            {
                string esquema = columnas.Rows[i][0].ToString();
                string tabla = columnas.Rows[i][1].ToString();
                List<DataRow> filas = new List<DataRow>();
                while (i < columnas.Rows.Count && columnas.Rows[i][0].ToString() == esquema && columnas.Rows[i][1].ToString() == tabla)
                {
                    filas.Add(columnas.Rows[i++]);
                }
                DataRow maximos = Consultar("SELECT " + string.Join(", ", filas.ConvertAll(f => "MAX(CHAR_LENGTH(" + Citar(f[2].ToString()) + "))")) +
                    " FROM " + Citar(esquema) + "." + Citar(tabla)).Rows[0];
                for (int k = 0; k < filas.Count; k++)
                {
                    if (maximos[k] == DBNull.Value) continue;
                    long declarado = Convert.ToInt64(filas[k][3]);
                    long sugerido = Math.Max(1, Convert.ToInt64(maximos[k]));
                    if (declarado <= sugerido) continue;
                    dt.Rows.Add(esquema, tabla, filas[k][2], declarado, sugerido, filas[k][4], declarado - sugerido);
                }
            }
            return dt;
        }

        /// <summary>
        /// Estrecha la columna a nuevo caracteres, con su mismo tipo, juego de caracteres e
        /// intercalación, y NOT NULL si noNull. Nunca por debajo de su dato más largo. Devuelve
        /// null si la ha estrechado, o el motivo si no.
        /// </summary>
        public string EstrecharColumna(string esquema, string tabla, string columna, int nuevo, bool noNull)
        {
            try
            {
                string tablaSql = Citar(esquema) + "." + Citar(tabla);
                object largo = Escalar("SELECT MAX(CHAR_LENGTH(" + Citar(columna) + ")) FROM " + tablaSql);
                if (largo != null && Convert.ToInt64(largo) > nuevo)
                {
                    return "su dato más largo tiene " + largo + " caracteres, más que " + nuevo + ".";
                }
                DataRow d = Consultar("SELECT DATA_TYPE, CHARACTER_SET_NAME, COLLATION_NAME FROM INFORMATION_SCHEMA.COLUMNS " +
                    "WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1 AND COLUMN_NAME = @p2", esquema, tabla, columna).Rows[0];
                Ejecutar("ALTER TABLE " + tablaSql + " MODIFY COLUMN " + Citar(columna) + " " + d[0] + "(" + nuevo + ")" +
                    " CHARACTER SET " + d[1] + " COLLATE " + d[2] + (noNull ? " NOT NULL" : " NULL"));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
