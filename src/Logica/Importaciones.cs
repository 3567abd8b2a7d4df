using System;
using System.Data;
using System.Data.Odbc;
using System.Text;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Trabajo sobre una conexión origen (id_conexion): la conexión ODBC al origen y la conexión
    /// MySQL al espejo de su servidor destino. Cada área está en Importaciones.*.cs.
    /// </summary>
    public partial class Importaciones
    {
        protected readonly ConexionServidor cs;
        public int IdConexion { get; private set; }

        private OdbcConnection odbc;
        private MySqlConnection destino;

        public Importaciones(ConexionServidor cs, int id_conexion)
        {
            this.cs = cs;
            IdConexion = id_conexion;
        }

        /// <summary>La conexión ODBC al origen está abierta.</summary>
        public bool isConnectedODBC
        {
            get { return odbc != null && odbc.State == ConnectionState.Open; }
        }

        internal OdbcConnection Odbc { get { return odbc; } }
        internal MySqlConnection Destino { get { return destino; } }

        /// <summary>Nombre del driver ODBC de la conexión (tabla drivers).</summary>
        internal string Driver()
        {
            return Convert.ToString(cs.Escalar(
                "SELECT d.driver FROM conexiones c JOIN drivers d ON d.id_driver = c.id_driver WHERE c.id_conexion = @p0", IdConexion));
        }

        /// <summary>
        /// Cadena ODBC: Driver={driver}; más los valores de parámetro de la conexión.
        /// </summary>
        internal string CadenaODBC()
        {
            StringBuilder sb = new StringBuilder("Driver={" + Driver() + "};");
            DataTable valores = cs.Consultar(
                "SELECT p.parametro, v.valor FROM conexiones_parametros_valores v JOIN parametros p ON p.id_parametro = v.id_parametro " +
                "WHERE v.id_conexion = @p0 ORDER BY p.id_parametro", IdConexion);
            foreach (DataRow r in valores.Rows)
            {
                sb.Append(r["parametro"]).Append('=').Append(r["valor"]).Append(';');
            }
            return sb.ToString();
        }

        /// <summary>Orden al origen por ODBC con parámetros ? en el orden de valores.</summary>
        internal OdbcCommand ComandoOrigen(string sql, OdbcTransaction tx, params object[] valores)
        {
            OdbcCommand cmd = new OdbcCommand(sql, odbc, tx);
            foreach (object v in valores) cmd.Parameters.AddWithValue("?", v ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Consulta al origen por ODBC con parámetros ? en el orden de valores.</summary>
        internal DataTable ConsultarOrigen(string sql, params object[] valores)
        {
            using (OdbcCommand cmd = ComandoOrigen(sql, null, valores))
            using (OdbcDataReader r = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(r);
                return dt;
            }
        }

        /// <summary>Abre la conexión ODBC al origen; false si no se puede.</summary>
        public bool ConectarODBC()
        {
            try
            {
                if (odbc != null) odbc.Dispose();
                odbc = new OdbcConnection(CadenaODBC());
                odbc.Open();
                return true;
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("No se pudo abrir la conexión ODBC " + IdConexion, ex);
                odbc = null;
                return false;
            }
        }

        /// <summary>
        /// Abre la conexión MySQL al espejo del servidor destino de la conexión. En el entorno PRE
        /// usa ip_pre / puerto_pre (sin puerto PRE, el de producción) y no conecta sin ip_pre.
        /// Lanza la excepción si no puede conectar.
        /// </summary>
        public void ConectarDestino()
        {
            DataTable s = cs.Consultar(
                "SELECT s.* FROM conexiones c JOIN servidores s ON s.id_servidor = c.id_servidor_destino WHERE c.id_conexion = @p0", IdConexion);
            if (s.Rows.Count == 0) throw new InvalidOperationException("La conexión " + IdConexion + " no tiene servidor destino.");
            DataRow r = s.Rows[0];
            string ip = Convert.ToString(r["ip"]);
            string puerto = Convert.ToString(r["puerto"]);
            if (EntornoConfig.Activo == "PRE")
            {
                ip = Convert.ToString(r["ip_pre"]);
                if (string.IsNullOrWhiteSpace(ip)) throw new InvalidOperationException("El servidor destino no tiene IP PRE.");
                if (!string.IsNullOrWhiteSpace(Convert.ToString(r["puerto_pre"]))) puerto = Convert.ToString(r["puerto_pre"]);
            }
            MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
            b.Server = ip;
            b.Port = uint.Parse(puerto);
            b.UserID = Convert.ToString(r["usuario"]);
            b.Password = Convert.ToString(r["password"]);
            b.CharacterSet = "utf8mb4";
            b.AllowUserVariables = true;
            b.ConvertZeroDateTime = true;
            b.AllowLoadLocalInfile = true;
            b.DefaultCommandTimeout = 3600;
            MySqlConnection c = new MySqlConnection(b.ConnectionString);
            c.Open();
            if (destino != null) destino.Dispose();
            destino = c;
        }

        /// <summary>Cierra las conexiones origen y destino.</summary>
        public void DesconectarTodo()
        {
            if (odbc != null) { odbc.Dispose(); odbc = null; }
            if (destino != null) { destino.Dispose(); destino = null; }
        }
    }
}
