using System;
using System.Data;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Acceso a la BBDD central (MySQL/MariaDB). Cada llamada abre una conexión del pool, así
    /// que se puede usar desde hilos de fondo. Los miembros de cada área están en los ficheros
    /// ConexionServidor.*.cs.
    /// </summary>
    public partial class ConexionServidor
    {
        public string Usuario { get; private set; }
        public string Servidor { get; private set; }
        public int Puerto { get; private set; }
        public string BBDD { get; private set; }

        private readonly string cadenaConexion;

        public ConexionServidor(string usuario, string password, string servidor, int puerto, string bbdd)
        {
            Usuario = usuario;
            Servidor = servidor;
            Puerto = puerto;
            BBDD = bbdd;
            MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
            b.Server = servidor;
            b.Port = (uint)puerto;
            b.UserID = usuario;
            b.Password = password;
            b.Database = bbdd;
            b.CharacterSet = "utf8mb4";
            b.AllowUserVariables = true;
            b.ConvertZeroDateTime = true;
            b.ConnectionTimeout = 10;
            b.DefaultCommandTimeout = 600;
            cadenaConexion = b.ConnectionString;
        }

        /// <summary>
        /// Comprueba la conexión; lanza la excepción del servidor si no se puede conectar.
        /// </summary>
        public void Conectar()
        {
            using (MySqlConnection c = Abrir()) { }
        }

        internal MySqlConnection Abrir()
        {
            MySqlConnection c = new MySqlConnection(cadenaConexion);
            c.Open();
            return c;
        }

        internal static MySqlCommand Comando(MySqlConnection c, string sql, object[] valores)
        {
            MySqlCommand cmd = new MySqlCommand(sql, c);
            for (int i = 0; valores != null && i < valores.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>Nombre de esquema, tabla o columna de MySQL entre comillas invertidas.</summary>
        internal static string Citar(object nombre)
        {
            return "`" + Convert.ToString(nombre).Replace("`", "``") + "`";
        }

        /// <summary>Consulta con parámetros @p0, @p1… en el orden de valores.</summary>
        internal DataTable Consultar(string sql, params object[] valores)
        {
            using (MySqlConnection c = Abrir())
            using (MySqlCommand cmd = Comando(c, sql, valores))
            using (MySqlDataReader r = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(r);
                return dt;
            }
        }

        internal int Ejecutar(string sql, params object[] valores)
        {
            using (MySqlConnection c = Abrir())
            using (MySqlCommand cmd = Comando(c, sql, valores))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Como Ejecutar, con todas las sentencias de sql en una sola transacción.</summary>
        internal int EjecutarEnTransaccion(string sql, params object[] valores)
        {
            using (MySqlConnection c = Abrir())
            using (MySqlTransaction t = c.BeginTransaction())
            using (MySqlCommand cmd = Comando(c, sql, valores))
            {
                cmd.Transaction = t;
                int filas = cmd.ExecuteNonQuery();
                t.Commit();
                return filas;
            }
        }

        internal object Escalar(string sql, params object[] valores)
        {
            using (MySqlConnection c = Abrir())
            using (MySqlCommand cmd = Comando(c, sql, valores))
            {
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        /// <summary>Inserta y devuelve el id autonumérico generado.</summary>
        internal long Insertar(string sql, params object[] valores)
        {
            using (MySqlConnection c = Abrir())
            using (MySqlCommand cmd = Comando(c, sql, valores))
            {
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        /// <summary>
        /// Filas de una tabla del catálogo, todas o las que tienen campo = valor.
        /// </summary>
        public DataTable getTableBy(string tabla, string campo = null, object valor = null)
        {
            string sql = "SELECT * FROM `" + tabla.Replace("`", "") + "`";
            if (!string.IsNullOrEmpty(campo))
            {
                return Consultar(sql + " WHERE `" + campo.Replace("`", "") + "` = @p0", valor);
            }
            return Consultar(sql);
        }
    }
}
