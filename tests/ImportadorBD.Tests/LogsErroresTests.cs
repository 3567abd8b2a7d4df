/*
 * Tests the error-log screen and ImportadorLogger against the log_errores table of the central
 * database and a local log folder. Tests insert rows whose host names start with LOGS-PRUEBA- and
 * delete them before and after, so rows left by other runs do not change the counts. Abrir opens
 * the screen through navigation and waits for its first asynchronous load. AlAbrirse arms a timer
 * that acts on a window before the click that shows it. EnCarpetaLog points the log folder at a
 * throwaway directory through an environment variable for the length of one test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    public class LogsErroresTests
    {


        // Abre la pantalla como la navegación.
        static LogsErroresUserControl Abrir(MainForm f)
        {
            // Clicking the navigation button must leave exactly one LogsErroresUserControl in the
            // main panel, or Single throws.
            Control<Button>(f, "NavLogsdeerroresButton").PerformClick();
            var pantalla = f.MainPanel_.Controls.OfType<LogsErroresUserControl>().Single();
            // La carga inicial es asíncrona: se espera a que llegue para que no pise un filtro posterior.
            Assert.True(Esperar(() => Todos(pantalla).OfType<DataGridView>().Single().DataSource != null));
            return pantalla;
        }

        // Cuando se abra la ventana con ese título (MessageBox o diálogo), le aplica la acción.
        static void AlAbrirse(string titulo, Action<Form> accion)
        {
            // Polls Application.OpenForms every 100 ms for an exact title match. The timer stops
            // before the action runs, so the action fires once even if the form stays open. Call
            // it before the click that opens the window, because that click does not return while
            // a modal form is up; timer ticks still run inside the modal loop.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == titulo);
                if (d == null) return;
                t.Stop();
                accion(d);
            };
            t.Start();
        }

        /// <summary>
        /// Convert.ToString turns a null cell value into an empty string, so comparisons never meet
        /// null.
        /// </summary>
        static string Celda(DataGridView g, int fila, string col) => Convert.ToString(g.Rows[fila].Cells[col].Value);

        /// <summary>
        /// The timestamp is computed on the database clock: a minutosAtras of 180 stores a row
        /// dated three hours before NOW().
        /// </summary>
        static void Insertar(string host, string nivel, string mensaje, int minutosAtras) =>
            Sql("INSERT INTO log_errores (fh, nivel, mensaje, host_name) VALUES (NOW() - INTERVAL @p0 MINUTE, @p1, @p2, @p3)", minutosAtras, nivel, mensaje, host);

        static void EnCarpetaLog(Action<string> prueba)
        {
            // A fresh GUID-named folder per call keeps runs from sharing files. The previous
            // variable value, possibly null, is restored and the folder deleted recursively even
            // when the test throws.
            string dir = Path.Combine(Path.GetTempPath(), "logs_pruebas_" + Guid.NewGuid().ToString("N"));
            string previa = Environment.GetEnvironmentVariable("BBDD_SYNC_LOG_DIR");
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("BBDD_SYNC_LOG_DIR", dir);
            try { prueba(dir); }
            finally
            {
                Environment.SetEnvironmentVariable("BBDD_SYNC_LOG_DIR", previa);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Errores_del_programa_se_ven_con_su_equipo_se_filtran_agrupan_y_se_detallan()
        {
            const string error = "No se pudo abrir la conexión ODBC 97007";
            Sql("DELETE FROM log_errores WHERE mensaje = @p0 OR host_name LIKE 'LOGS-PRUEBA-%'", error);
            Insertar("LOGS-PRUEBA-OTRO", "WARN", "Aviso de otro equipo LOGS-PRUEBA", 5);
            using (var f = Conectado())
            {
                // Dos fallos reales del programa: una conexión ODBC que no se puede abrir.
                Assert.False(new Importaciones(f.conexionServidor, 97007).ConectarODBC());
                Assert.False(new Importaciones(f.conexionServidor, 97007).ConectarODBC());
                Assert.True(Esperar(() => Sql("SELECT 1 FROM log_errores WHERE mensaje = @p0", error).Rows.Count == 2));

                var pantalla = Abrir(f);
                var grid = Todos(pantalla).OfType<DataGridView>().Single();
                var combos = Todos(pantalla).OfType<ComboBox>().ToList();
                ComboBox nivel = combos[0], servidor = combos[1];
                var buscar = Todos(pantalla).OfType<TextBox>().Single();

                buscar.Text = "ODBC 97007";
                PorTexto<Button>(pantalla, "Refrescar").PerformClick();
                // Only the two ODBC rows match the search text, and their Servidor column must
                // hold this machine's name.
                Assert.True(Esperar(() => grid.Rows.Count == 2 && grid.Columns.Contains("Servidor")));
                Assert.Equal(Environment.MachineName, Celda(grid, 0, "Servidor"));
                Assert.Equal("ERROR", Celda(grid, 0, "Nivel"));

                // Doble clic: la entrada entera, con el detalle de la excepción, en un diálogo copiable.
                string detalle = null;
                AlAbrirse("Detalle del error", d => { detalle = Todos(d).OfType<TextBox>().Single().Text; d.Close(); });
                // OnCellDoubleClick is protected, so reflection invokes it with column 0, row 0 to
                // raise CellDoubleClick as a real double-click would. Meanwhile, AlAbrirse
                // captures the dialog's single TextBox and then closes it.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
                Assert.Contains("Mensaje: " + error, detalle);
                Assert.Contains("Servidor: " + Environment.MachineName, detalle);
                Assert.Contains("Exception", detalle);

                nivel.SelectedItem = "WARN";
                // Both search matches are ERROR, so switching the level filter to WARN must empty
                // the grid.
                Assert.True(Esperar(() => grid.Rows.Count == 0));

                buscar.Text = "";
                servidor.SelectedItem = "LOGS-PRUEBA-OTRO";
                // With the search cleared and the server filter set, only the row inserted for the
                // other host remains. The level filter is still WARN, which matches that row.
                Assert.True(Esperar(() => grid.Rows.Count == 1 && Celda(grid, 0, "Servidor") == "LOGS-PRUEBA-OTRO"));
                Assert.Equal("Aviso de otro equipo LOGS-PRUEBA", Celda(grid, 0, "Mensaje"));

                // Cada cambio lanza su propia carga asíncrona: se espera a cada una antes del siguiente.
                buscar.Text = "ODBC 97007";
                nivel.SelectedItem = "TODOS";
                Assert.True(Esperar(() => grid.Rows.Count == 0));
                servidor.SelectedItem = "TODOS";
                Assert.True(Esperar(() => grid.Rows.Count == 2));
                PorTexto<CheckBox>(pantalla, "Agrupar iguales").Checked = true;
                Assert.True(Esperar(() => grid.Rows.Count == 1 && grid.Columns.Contains("Veces")));
                Assert.Equal("2", Celda(grid, 0, "Veces"));
            }
        }

        [Fact]
        public void Borrar_logs_por_antiguedad_y_servidor_borra_solo_esos_y_da_la_cuenta()
        {
            Sql("DELETE FROM log_errores WHERE host_name LIKE 'LOGS-PRUEBA-%'");
            // Worked case: server B with "older than one hour" selects B's 180 and 120 minute
            // rows, whatever their level, giving 2. B's 10 minute row and the host C row must
            // survive.
            Insertar("LOGS-PRUEBA-B", "ERROR", "viejo", 180);
            Insertar("LOGS-PRUEBA-B", "WARN", "viejo", 120);
            Insertar("LOGS-PRUEBA-B", "ERROR", "reciente", 10);
            Insertar("LOGS-PRUEBA-C", "ERROR", "viejo", 180);
            using (var f = Conectado())
            {
                var pantalla = Abrir(f);
                var combos = Todos(pantalla).OfType<ComboBox>().ToList();
                combos[1].SelectedItem = "LOGS-PRUEBA-B";
                combos[2].SelectedItem = "Anteriores a 1h";
                // Setting DialogResult on the confirmation form closes it with Yes, which lets the
                // blocked click go ahead with the delete.
                AlAbrirse("Borrar logs (BD)", d => d.DialogResult = DialogResult.Yes);
                PorTexto<Button>(pantalla, "Borrar logs (BD)").PerformClick();
                Assert.Equal("Borrados 2 registro(s) del log.", Mensaje(f));
            }
            var quedan = Sql("SELECT CONCAT(host_name, ':', mensaje) FROM log_errores WHERE host_name LIKE 'LOGS-PRUEBA-%' ORDER BY 1")
                .Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString());
            Assert.Equal(new[] { "LOGS-PRUEBA-B:reciente", "LOGS-PRUEBA-C:viejo" }, quedan);
            Sql("DELETE FROM log_errores WHERE host_name LIKE 'LOGS-PRUEBA-%'");
        }

        [Fact]
        public void Borrar_ficheros_locales_borra_los_antiguos_y_conserva_el_de_hoy() => EnCarpetaLog(dir =>
        {
            string hoy = "servicio_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            // Five files are written: two dated in the past, today's log, a state file and an
            // unrelated one. The expected result is a reported count of 2, with only otro.txt and
            // today's log left.
            foreach (var n in new[] { "servicio_20200101.log", "servicio_20200102.log", hoy, "log_sync_state.txt", "otro.txt" })
                File.WriteAllText(Path.Combine(dir, n), "x");
            using (var f = Conectado())
            {
                var pantalla = Abrir(f);
                AlAbrirse("Borrar ficheros locales", d => d.DialogResult = DialogResult.Yes);
                PorTexto<Button>(pantalla, "Borrar ficheros LOCALES").PerformClick();
                Assert.Equal("Ficheros de log locales borrados: 2.", Mensaje(f));
            }
            Assert.Equal(new[] { "otro.txt", hoy }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        });

        [Fact]
        public void Logger_escribe_fichero_y_log_central_y_sin_central_no_lanza() => EnCarpetaLog(dir =>
        {
            string marca = "LOGS-PRUEBA " + Guid.NewGuid().ToString("N");
            try
            {
                // ImportadorLogger.Conexion is static, so it is set here and reset to null in
                // finally; otherwise later tests would log centrally through it.
                ImportadorLogger.Conexion = new ConexionServidor(Usuario, Password, Servidor, Puerto, BBDD);
                ImportadorLogger.Warning("Aviso " + marca);
                ImportadorLogger.Error("Fallo " + marca, new InvalidOperationException("causa interna"));
                Assert.True(Esperar(() => Sql("SELECT 1 FROM log_errores WHERE mensaje LIKE @p0", "%" + marca).Rows.Count == 2));
                // ORDER BY nivel sorts ERROR before WARN alphabetically, which fixes the row
                // indexes below. The inner exception's message must appear in detalle.
                var filas = Sql("SELECT nivel, detalle, host_name FROM log_errores WHERE mensaje LIKE @p0 ORDER BY nivel", "%" + marca);
                Assert.Equal("ERROR", filas.Rows[0]["nivel"]);
                Assert.Contains("causa interna", filas.Rows[0]["detalle"].ToString());
                Assert.Equal("WARN", filas.Rows[1]["nivel"]);
                Assert.Equal(Environment.MachineName, filas.Rows[1]["host_name"]);

                // Port 1 gives a connection that cannot reach the central database. Error must
                // still return without throwing and write to the file, and the read below shows
                // that line next to the earlier WARN one.
                ImportadorLogger.Conexion = new ConexionServidor(Usuario, Password, Servidor, 1, BBDD);
                ImportadorLogger.Error("Sin central " + marca);
                string fichero = File.ReadAllText(Path.Combine(dir, "servicio_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                Assert.Contains("[WARN] Aviso " + marca, fichero);
                Assert.Contains("[ERROR] Sin central " + marca, fichero);
            }
            finally
            {
                ImportadorLogger.Conexion = null;
                Sql("DELETE FROM log_errores WHERE mensaje LIKE @p0", "%" + marca);
            }
        });

        [Fact]
        public void Borrar_logs_con_alcance_desconocido_o_sin_central_devuelve_negativo()
        {
            Sql("DELETE FROM log_errores WHERE host_name LIKE 'LOGS-PRUEBA-%'");
            Insertar("LOGS-PRUEBA-D", "ERROR", "viejo", 600);
            // The unrecognised scope 3H and a connection with a wrong password must both return a
            // negative result. The 600 minute old row of D must still exist afterwards.
            Assert.True(new ConexionServidor(Usuario, Password, Servidor, Puerto, BBDD).borrarLogErrores("3H", "LOGS-PRUEBA-D") < 0);
            Assert.True(new ConexionServidor(Usuario, "mala", Servidor, Puerto, BBDD).borrarLogErrores("TODOS", "LOGS-PRUEBA-D") < 0);
            Assert.Equal(1, Sql("SELECT 1 FROM log_errores WHERE host_name = 'LOGS-PRUEBA-D'").Rows.Count);
            Sql("DELETE FROM log_errores WHERE host_name LIKE 'LOGS-PRUEBA-%'");
        }
    }
}
