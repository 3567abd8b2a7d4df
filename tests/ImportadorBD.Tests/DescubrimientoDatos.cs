/*
 * Builds two throwaway source databases for the discovery tests, one on PostgreSQL and one on
 * MariaDB, and registers them in the central database as connections under a new server row. The
 * constructor recreates both databases from scratch, then inserts the server and its connections.
 * Dispose walks the other way: discovered schemas and connection rows first, then the server, and
 * the databases last.
 */
using System;
using System.Data;
using ImportadorBD.Logica;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Orígenes de las pruebas de descubrimiento: la base PostgreSQL origen_descubrimiento_* (dos
    /// esquemas, tablas, vista, PK, índice único, FK, fecha con default now() y trigger) y la base
    /// MariaDB origen_descubrimiento_my_*, con sus conexiones (drivers PostgreSQL Unicode y MariaDB
    /// Unicode) en la BBDD central. Al acabar borra lo que creó en la BBDD central.
    /// </summary>
    public class DescubrimientoDatos : IDisposable
    {
        // Con el nombre de la BBDD central, para que dos ejecuciones en paralelo no se pisen.
        public static readonly string BasePg = "origen_descubrimiento_" + BBDD, BaseMy = "origen_descubrimiento_my_" + BBDD;

        /// <summary>
        /// Keys of the server row and of the PostgreSQL and MariaDB connections. Connections added
        /// later through ConexionMala hang off the same IdServidor, so Dispose finds them too.
        /// </summary>
        public int IdServidor, Pg, My;

        public DescubrimientoDatos()
        {
            // The drop runs from the postgres database because a database cannot be dropped over a
            // connection to itself. FORCE ends any sessions that are still open.
            PgEjecutar("postgres", $"DROP DATABASE IF EXISTS {BasePg} WITH (FORCE)", $"CREATE DATABASE {BasePg}");
            PgEjecutar(BasePg, @"CREATE SCHEMA maestros; CREATE SCHEMA ventas;
CREATE TABLE maestros.clientes (id serial PRIMARY KEY, nombre varchar(100) NOT NULL, email varchar(200));
CREATE UNIQUE INDEX ux_clientes_email ON maestros.clientes (email);
CREATE TABLE ventas.pedidos (id integer GENERATED ALWAYS AS IDENTITY PRIMARY KEY,
  id_cliente integer NOT NULL REFERENCES maestros.clientes (id), importe numeric(12,2), fecha date, creado timestamp DEFAULT now());
CREATE TABLE ventas.vacia (id integer PRIMARY KEY);
CREATE VIEW ventas.v_pedidos AS SELECT p.id, c.nombre, p.importe FROM ventas.pedidos p JOIN maestros.clientes c ON c.id = p.id_cliente;
CREATE FUNCTION ventas.f_creado() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN NEW.creado := now(); RETURN NEW; END $$;
CREATE TRIGGER tr_pedidos BEFORE UPDATE ON ventas.pedidos FOR EACH ROW EXECUTE FUNCTION ventas.f_creado();
INSERT INTO maestros.clientes (nombre, email) VALUES ('Ana', 'ana@ejemplo.es'), ('Luis', 'luis@ejemplo.es');
INSERT INTO ventas.pedidos (id_cliente, importe, fecha) VALUES (1, 10.5, '2024-01-02'), (1, 20, '2024-02-03'), (2, 5, '2024-03-04');");

            // Created through the central connection, so the MariaDB source sits on the same
            // server as the central database; its tables are qualified with the database name.
            Sql($"DROP DATABASE IF EXISTS {BaseMy}; CREATE DATABASE {BaseMy}; " +
                $"CREATE TABLE {BaseMy}.articulos (id INT AUTO_INCREMENT PRIMARY KEY, codigo VARCHAR(20) NOT NULL UNIQUE, alta DATETIME DEFAULT CURRENT_TIMESTAMP); " +
                $"CREATE TABLE {BaseMy}.stock (id_articulo INT NOT NULL, almacen VARCHAR(10) NOT NULL, unidades INT, PRIMARY KEY (id_articulo, almacen), " +
                $"FOREIGN KEY (id_articulo) REFERENCES {BaseMy}.articulos (id)); INSERT INTO {BaseMy}.articulos (codigo) VALUES ('A1'), ('A2');");

            // The destination server row carries the central server's own address and credentials.
            IdServidor = Id("INSERT INTO servidores (nombre, ip, puerto, usuario, password) VALUES ('Espejo descubrimiento', @p0, @p1, @p2, @p3)",
                Servidor, Puerto, Usuario, Password);
            Pg = Conexion("Origen descubrimiento PG", 1, PgHost, 5432, BasePg);
            My = Conexion("Origen descubrimiento MariaDB", 2, Servidor, Puerto, BaseMy);
        }


        public int Conexion(string nombre, int driver, string server, int puerto, string bbdd, string uid = null, string pwd = null)
        {
            int id = Id("INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES (@p0, @p1, @p2)", nombre, IdServidor, driver);
            // Parameter ids 1..5 take server, port as text, database, user and password in that
            // order. A null uid or pwd falls back to the central credentials, so the bad MariaDB
            // connection differs only in its password.
            Sql("INSERT INTO conexiones_parametros_valores (id_conexion, id_parametro, valor) VALUES (@p0, 1, @p1), (@p0, 2, @p2), (@p0, 3, @p3), (@p0, 4, @p4), (@p0, 5, @p5)",
                id, server, puerto.ToString(), bbdd, uid ?? Usuario, pwd ?? Password);
            return id;
        }

        /// <summary>
        /// Otra conexión al mismo origen con la contraseña mala.
        /// </summary>
        public int ConexionMala(int driver) => driver == 1
            ? Conexion("Origen descubrimiento PG mala", 1, PgHost, 5432, BasePg, Usuario, "mala")
            : Conexion("Origen descubrimiento MariaDB mala", 2, Servidor, Puerto, BaseMy, null, "mala");

        /// <summary>
        /// Filters by connection through the joins: esquemas directly, tablas through esquemas, and
        /// any table with id_tabla through tablas and then esquemas.
        /// </summary>
        public static long Cuenta(string tabla, int id_conexion) => Convert.ToInt64(Sql(
            "SELECT COUNT(*) FROM " + tabla + (tabla == "esquemas" ? " x" : tabla == "tablas" ? " x JOIN esquemas e ON e.id_esquema = x.id_esquema"
            : " x JOIN tablas t ON t.id_tabla = x.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema") +
            (tabla == "esquemas" ? " WHERE x.id_conexion = @p0" : " WHERE e.id_conexion = @p0"), id_conexion).Rows[0][0]);

        public void Dispose()
        {
            // Schemas are removed before each connection's parameters and row, and the server only
            // once all its connections are gone.
            foreach (DataRow r in Sql("SELECT id_conexion FROM conexiones WHERE id_servidor_destino = @p0", IdServidor).Rows)
            {
                new ConexionServidor(Usuario, Password, Servidor, Puerto, BBDD).deleteAllEsquemas(Convert.ToInt32(r[0]));
                Sql("DELETE FROM conexiones_parametros_valores WHERE id_conexion = @p0; DELETE FROM conexiones WHERE id_conexion = @p0", r[0]);
            }
            Sql("DELETE FROM servidores WHERE id_servidor = @p0", IdServidor);
            Sql($"DROP DATABASE IF EXISTS {BaseMy}");
            PgEjecutar("postgres", $"DROP DATABASE IF EXISTS {BasePg} WITH (FORCE)");
        }
    }
}
