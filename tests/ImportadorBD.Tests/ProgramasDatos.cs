/*
 * Builds the data for program tests in two places. One is a PostgreSQL database, origen_motor,
 * with schema ventas and its tables. The other is catalog rows in the central database that
 * describe that source, its dumps and the mirror target espejo_motor. Preparar must run before
 * Programa, which reads the IdConexion, IdServidor and Volcados that Preparar fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Datos de las pruebas de programas: origen PostgreSQL origen_motor (por ODBC), su conexión
    /// motor_pg con catálogo y volcados en la BBDD central, y el espejo espejo_motor.
    /// </summary>
    public static class ProgramasDatos
    {
        /// <summary>
        /// Static state written by Preparar and read by Volcado and Programa. The values persist
        /// until Preparar runs again.
        /// </summary>
        public static int IdConexion, IdServidor;
        /// <summary>
        /// Maps the keys clientes, pedidos, roto and movs to volcado ids. Programa looks names up
        /// here, so an unknown key throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, int> Volcados = new Dictionary<string, int>();

        public static void Pg(string sql) => PgEjecutar("origen_motor", sql);


        /// <summary>
        /// Returns the first column of the first row; a query with no rows makes Rows[0] throw.
        /// </summary>
        public static object Uno(string sql, params object[] v) => Sql(sql, v).Rows[0][0];

        /// <summary>Deja origen, catálogo y espejo como al principio.</summary>
        public static void Preparar()
        {
            Limpiar();
            // These statements run against the postgres database. WITH (FORCE) ends other sessions
            // on origen_motor so it can be dropped and recreated even while connections remain
            // open.
            PgEjecutar("postgres", "DROP DATABASE IF EXISTS origen_motor WITH (FORCE)", "CREATE DATABASE origen_motor");
            // The double-quoted movs_Bak keeps its mixed case, because PostgreSQL folds unquoted
            // identifiers to lower case.
            Pg(@"CREATE SCHEMA ventas;
                CREATE TABLE ventas.clientes (id int PRIMARY KEY, nombre varchar(40), alta timestamp);
                INSERT INTO ventas.clientes VALUES (1, 'Ana', '2024-01-01 10:00'), (2, 'Luis', '2024-02-01 11:30');
                CREATE TABLE ventas.pedidos (id int PRIMARY KEY, cliente int, importe numeric(10,2));
                INSERT INTO ventas.pedidos VALUES (1, 1, 10.5), (2, 2, 99), (3, 1, 0.5);
                CREATE TABLE ventas.movs (id int PRIMARY KEY, texto varchar(20));
                INSERT INTO ventas.movs VALUES (1, 'a'), (2, 'b');
                CREATE TABLE ventas.""movs_Bak"" (id int, lsysDateInsert timestamp, lsysUserInsert varchar(20),
                    lsysDateUpdate timestamp, lsysUserUpdate varchar(20), lsysDateDelete timestamp, lsysUserDelete varchar(20));");
            IdServidor = Id("INSERT INTO servidores (nombre, ip, puerto, usuario, password) VALUES ('motor_srv', '127.0.0.1', @p0, @p1, @p2)", Puerto, Usuario, Password);
            IdConexion = Id("INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES ('motor_pg', @p0, 1)", IdServidor);
            Sql("INSERT INTO conexiones_parametros_valores (id_conexion, id_parametro, valor) VALUES " +
                "(@p0, 1, '127.0.0.1'), (@p0, 2, '5432'), (@p0, 3, 'origen_motor'), (@p0, 4, 'importador'), (@p0, 5, 'importador')", IdConexion);
            // The pedidos condition refers to this variable as $importe_min_motor$. With the value
            // 1 in place, pedidos 1 (10.5) and 2 (99) pass and 3 (0.5) does not.
            Sql("INSERT INTO variables (nombre, valor, is_sql) VALUES ('importe_min_motor', '1', 0)");
            int esquema = Id("INSERT INTO esquemas (id_conexion, nombre) VALUES (@p0, 'ventas')", IdConexion);
            Volcados.Clear();
            // Campos "nombre tipo [longitud] [K]" (K = clave).
            Volcados["clientes"] = Volcado(esquema, "clientes", null, null, null, "id integer K", "nombre varchar 10", "alta timestamp");
            Volcados["pedidos"] = Volcado(esquema, "pedidos", "id", null, "importe > $importe_min_motor$", "id integer K", "cliente integer", "importe numeric");
            Volcados["roto"] = Volcado(esquema, "no_existe", null, null, null, "id integer K");
            Volcados["movs"] = Volcado(esquema, "movs", null, "movs_Bak", null, "id integer K", "texto varchar 20");
        }

        /// <summary>
        /// Inserts the table, its dump into espejo_motor under the same table name, and one field
        /// plus mapping per spec, with positions counted from 1. Worked specs: "nombre varchar 10"
        /// gives length 10, not a key. "id integer K" gives length 0, stored as NULL, and a key.
        /// "alta timestamp" has two tokens, so its length is 0. A non-numeric third token other
        /// than K makes int.Parse throw.
        /// </summary>
        static int Volcado(int esquema, string tabla, string incremental, string bak, string condicion, params string[] campos)
        {
            int idTabla = Id("INSERT INTO tablas (id_esquema, nombre) VALUES (@p0, @p1)", esquema, tabla);
            int id = Id("INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino, condicion, campo_incremental, tabla_bak) " +
                "VALUES (@p0, @p1, 'espejo_motor', @p2, @p3, @p4, @p5)", IdConexion, idTabla, tabla, condicion, incremental, bak);
            for (int i = 0; i < campos.Length; i++)
            {
                string[] c = campos[i].Split(' ');
                int longitud = c.Length > 2 && c[2] != "K" ? int.Parse(c[2]) : 0;
                int idCampo = Id("INSERT INTO campos (id_tabla, nombre, tipo, longitud, posicion) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    idTabla, c[0], c[1], longitud == 0 ? (object)null : longitud, i + 1);
                Sql("INSERT INTO volcados_campos (id_volcado, id_campo, nombre_destino, es_clave) VALUES (@p0, @p1, @p2, @p3)", id, idCampo, c[0], c.Last() == "K" ? 1 : 0);
            }
            return id;
        }

        /// <summary>Programa de la conexión de pruebas con esos volcados, en ese orden.</summary>
        public static int Programa(string nombre, bool continuar, string procedimiento, bool siempre, bool verificacion, params string[] volcados)
        {
            // Flags are stored as 1 or 0. The volcados keys become programas_volcados rows,
            // numbered from 1 in argument order.
            int id = Id("INSERT INTO programas (nombre, fh_inicio, id_conexion, id_servidor_ejecucion, id_periodicidad, continuar_si_error, procedimiento, " +
                "ejecutar_proc_siempre, is_verificacion) VALUES (@p0, NOW(), @p1, @p2, 2, @p3, @p4, @p5, @p6)",
                nombre, IdConexion, IdServidor, continuar ? 1 : 0, procedimiento, siempre ? 1 : 0, verificacion ? 1 : 0);
            for (int i = 0; i < volcados.Length; i++)
                Sql("INSERT INTO programas_volcados (id_programa, id_volcado, orden) VALUES (@p0, @p1, @p2)", id, Volcados[volcados[i]], i + 1);
            return id;
        }

        public static void Limpiar()
        {
            // A join template filled with a table alias. For example, "v" yields id_conexion =
            // v.id_conexion AND c.nombre = 'motor_pg', so each DELETE touches only rows of the
            // test connection. Campos and tablas reach that connection through esquemas.
            const string c = " JOIN conexiones c ON c.id_conexion = {0}.id_conexion AND c.nombre = 'motor_pg'";
            // The whole batch runs in one call, with foreign key checks off until its end. DELETEs
            // that match nothing and DROP IF EXISTS let it run before any test data exists.
            Sql("SET FOREIGN_KEY_CHECKS = 0;" +
                "DELETE i FROM importaciones i JOIN volcados v ON v.id_volcado = i.id_volcado" + string.Format(c, "v") + ";" +
                "DELETE e FROM import_programa_ejecucion e JOIN programas p ON p.id_programa = e.id_programa" + string.Format(c, "p") + ";" +
                "DELETE pv FROM programas_volcados pv JOIN programas p ON p.id_programa = pv.id_programa" + string.Format(c, "p") + ";" +
                "DELETE p FROM programas p" + string.Format(c, "p") + ";" +
                "DELETE vc FROM volcados_campos vc JOIN volcados v ON v.id_volcado = vc.id_volcado" + string.Format(c, "v") + ";" +
                "DELETE v FROM volcados v" + string.Format(c, "v") + ";" +
                "DELETE ca FROM campos ca JOIN tablas t ON t.id_tabla = ca.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema" + string.Format(c, "e") + ";" +
                "DELETE t FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema" + string.Format(c, "e") + ";" +
                "DELETE e FROM esquemas e" + string.Format(c, "e") + ";" +
                "DELETE pv FROM conexiones_parametros_valores pv" + string.Format(c, "pv") + ";" +
                "DELETE FROM conexiones WHERE nombre = 'motor_pg'; DELETE FROM servidores WHERE nombre = 'motor_srv';" +
                "DELETE FROM variables WHERE nombre = 'importe_min_motor'; SET FOREIGN_KEY_CHECKS = 1;" +
                "DROP DATABASE IF EXISTS espejo_motor;");
        }
    }
}
