using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ImportadorBD.Presentacion;
using MySqlConnector;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Acceso de las pruebas a la BBDD central que arranca .ci/entorno.sh y a las pantallas.
    /// </summary>
    public static class Entorno
    {
        public static string Servidor => Var("IMPORTADOR_DB_HOST", "127.0.0.1");
        public static int Puerto => int.Parse(Var("IMPORTADOR_DB_PORT", "3306"));
        public static string Usuario => Var("IMPORTADOR_DB_USER", "importador");
        public static string Password => Var("IMPORTADOR_DB_PASS", "importador");
        public static string BBDD => Var("IMPORTADOR_DB_NAME", "importador");
        public static string PgHost => Var("IMPORTADOR_PG_HOST", "127.0.0.1");

        static string Var(string nombre, string defecto) => Environment.GetEnvironmentVariable(nombre) ?? defecto;

        /// <summary>Consulta directa a la BBDD central, con parámetros @p0, @p1…</summary>
        public static DataTable Sql(string sql, params object[] valores)
        {
            var b = new MySqlConnectionStringBuilder { Server = Servidor, Port = (uint)Puerto, UserID = Usuario, Password = Password, Database = BBDD, AllowUserVariables = true };
            using (var c = new MySqlConnection(b.ConnectionString))
            {
                c.Open();
                var cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                var dt = new DataTable();
                using (var r = cmd.ExecuteReader()) dt.Load(r);
                return dt;
            }
        }

        /// <summary>Inserta en la BBDD central y devuelve el id autonumérico.</summary>
        public static int Id(string insert, params object[] valores) => Convert.ToInt32(Sql(insert + "; SELECT LAST_INSERT_ID()", valores).Rows[0][0]);

        /// <summary>Ejecuta sentencias en una BBDD del PostgreSQL de pruebas.</summary>
        public static void PgEjecutar(string bbdd, params string[] sentencias)
        {
            var b = new NpgsqlConnectionStringBuilder { Host = PgHost, Port = 5432, Username = Usuario, Password = Password, Database = bbdd, Pooling = false };
            using (var c = new NpgsqlConnection(b.ConnectionString))
            {
                c.Open();
                foreach (var s in sentencias) using (var cmd = new NpgsqlCommand(s, c)) cmd.ExecuteNonQuery();
            }
        }

        /// <summary>MainForm visible y con sesión abierta, como tras un login correcto.</summary>
        public static MainForm Conectado()
        {
            var f = new MainForm();
            f.Show();
            Eventos();
            Assert.True(f.ConectarServidor(Usuario, Password, Servidor, Puerto, BBDD));
            Eventos();
            return f;
        }

        /// <summary>Procesa los mensajes pendientes de la interfaz durante ms milisegundos.</summary>
        public static void Eventos(int ms = 100)
        {
            var fin = DateTime.Now.AddMilliseconds(ms);
            do { Application.DoEvents(); System.Threading.Thread.Sleep(10); } while (DateTime.Now < fin);
        }

        /// <summary>Espera (procesando eventos) hasta que se cumpla la condición.</summary>
        public static bool Esperar(Func<bool> condicion, int ms = 15000)
        {
            var fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin) { if (condicion()) return true; Eventos(50); }
            return condicion();
        }

        public static T Control<T>(Control raiz, string nombre) where T : Control
            => (T)raiz.Controls.Find(nombre, true).First();

        /// <summary>Todos los controles descendientes de c.</summary>
        public static System.Collections.Generic.IEnumerable<Control> Todos(Control c) =>
            c.Controls.Cast<Control>().SelectMany(h => new[] { h }.Concat(Todos(h)));

        public static T PorTexto<T>(Control raiz, string texto) where T : Control => Todos(raiz).OfType<T>().First(c => c.Text == texto);

        public static string Mensaje(MainForm f) => Control<Label>(f, "MensajeLabel").Text;

        /// <summary>Responde "Sí" o "No" al primer PreguntaForm que se abra.</summary>
        public static void ResponderPregunta(bool si)
        {
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var p = Application.OpenForms.OfType<PreguntaForm>().FirstOrDefault();
                if (p == null) return;
                t.Stop();
                ((Button)p.Controls.Find(si ? "SiButton" : "NoButton", true)[0]).PerformClick();
            };
            t.Start();
        }
    }
}
