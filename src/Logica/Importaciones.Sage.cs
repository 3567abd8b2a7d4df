using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Contabilidad (Sage) por la conexión ODBC: proyectos y apuntes analíticos de la carga
    /// analítica. SQL con parámetros ?, válida en SQL Server y en su sustituto.
    /// </summary>
    public partial class Importaciones
    {
        /// <summary>Ejecuta la sentencia de un apunte (su único ? es el UID) y devuelve el UID.</summary>
        internal string InsertarApunteSage(string sql, OdbcTransaction tx)
        {
            string uid = Guid.NewGuid().ToString().ToUpperInvariant();
            using (OdbcCommand cmd = ComandoOrigen(sql, tx, uid)) cmd.ExecuteNonQuery();
            return uid;
        }

        /// <summary>Proyectos de la empresa; la primera columna es el código.</summary>
        public DataTable getProyectosSage(int empresa)
        {
            return ConsultarOrigen("SELECT codigoproyecto, proyecto FROM dbo.proyectos WHERE codigoempresa = ? ORDER BY codigoproyecto", empresa);
        }

        /// <summary>
        /// Crea el proyecto en la empresa. real = false: lo inserta en una transacción que deshace
        /// (simulación). Devuelve las filas insertadas.
        /// </summary>
        public int crearProyectoSage(int empresa, string codigo, string descripcion, bool real)
        {
            using (OdbcTransaction tx = Odbc.BeginTransaction())
            using (OdbcCommand cmd = ComandoOrigen("INSERT INTO dbo.proyectos (codigoempresa, codigoproyecto, proyecto) VALUES (?, ?, ?)", tx, empresa, codigo, descripcion))
            {
                int filas = cmd.ExecuteNonQuery();
                if (real) tx.Commit(); else tx.Rollback();
                return filas;
            }
        }

        /// <summary>Apuntes en Sage con la identidad de un apunte del log (evita duplicarlo al imputarlo).</summary>
        public int contarApunteSage(int empresa, int ejercicio, int periodo, string proyecto, string comentario, long asiento, bool usaAsiento, bool usaProyecto)
        {
            string sql = "SELECT COUNT(*) FROM dbo.asientosanaliticos WHERE codigoempresa = ? AND ejercicio = ? AND numeroperiodo = ? AND comentario = ?";
            List<object> valores = new List<object> { empresa, ejercicio, periodo, comentario };
            if (usaAsiento) { sql += " AND asiento = ?"; valores.Add((int)asiento); }
            if (usaProyecto) { sql += " AND codigoproyecto = ?"; valores.Add(proyecto); }
            using (OdbcCommand cmd = ComandoOrigen(sql, null, valores.ToArray()))
                return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Vuelve a ejecutar la sentencia guardada de un apunte. real = false: en una transacción que
        /// deshace (simulación). Devuelve el UID del apunte.
        /// </summary>
        public string reimputarApunteSage(string sql, bool real)
        {
            using (OdbcTransaction tx = Odbc.BeginTransaction())
            {
                string uid = InsertarApunteSage(sql, tx);
                if (real) tx.Commit(); else tx.Rollback();
                return uid;
            }
        }
    }
}
