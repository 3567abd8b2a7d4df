/*
 * Integration tests that drive the main form through the program-scheduling and run-history
 * screens and check the outcome in the catalog tables and in the espejo_motor mirror schema. Each
 * test first calls Preparar and then opens a connected MainForm. Most tests reach a screen through
 * its navigation button, select or double-click grid rows the way a user would, and then poll with
 * Esperar until the database or the grid reaches the expected state. Runs are started either from
 * the screen's buttons, with a timer ready to confirm the prompt, or directly through
 * EjecutarProgramas. Success is judged by counting finished rows in import_programa_ejecucion. The
 * AlTerminar fixture cleans up once, after the last test of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;
using static ImportadorBD.Tests.ProgramasDatos;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// xUnit creates a single AlTerminar for the whole class and disposes it after every test in
    /// the class has run, so Limpiar runs only once at the end and not between tests.
    /// </summary>
    public class ProgramasTests : IClassFixture<ProgramasTests.AlTerminar>
    {
        /// <summary>
        /// Runs the statically imported Limpiar when xUnit disposes the class fixture.
        /// </summary>
        public class AlTerminar : IDisposable { public void Dispose() => Limpiar(); }

        /// <summary>
        /// Converts the scalar from Uno to long, so COUNT(*) and flag columns can be compared with
        /// literals such as 0L and 4L.
        /// </summary>
        static long N(string sql, params object[] v) => Convert.ToInt64(Uno(sql, v));

        /// <summary>Responde Sí al primer MessageBox que se abra.</summary>
        static void ConfirmarMensaje(MainForm f)
        {
            // This is a Windows Forms timer, so Tick runs on the UI thread. It keeps firing while
            // the modal message box runs its own message loop, which is why the timer must be
            // armed before the click that opens the box.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // Looks for any modal form other than the main form. Until the click opens one,
                // each tick returns without doing anything.
                var m = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != f && x.Modal);
                if (m == null) return;
                // The timer stops before the answer is given, so only the first dialog is
                // answered. Setting DialogResult on a modal form closes it.
                t.Stop();
                m.DialogResult = DialogResult.Yes;
            };
            t.Start();
        }

        /// <summary>
        /// Opens the scheduling screen and resets its server filter so that programs of every
        /// server are listed.
        /// </summary>
        static ProgramacionUserControl AbrirProgramacion(MainForm f)
        {
            Control<Button>(f, "NavProgramacionButton").PerformClick();
            // Last() takes the most recently added instance of the control in the panel.
            var pc = f.MainPanel_.Controls.OfType<ProgramacionUserControl>().Last();
            Todos(pc).OfType<ComboBox>().First(c => c.Items.Contains("TODOS")).SelectedItem = "TODOS";
            Eventos(300);
            return pc;
        }

        /// <summary>
        /// Polls until a row whose cell in column col matches valor appears, and fails with "falta"
        /// plus the value if it never does.
        /// </summary>
        static DataGridViewRow Fila(DataGridView g, string col, object valor)
        {
            DataGridViewRow r = null;
            // Both sides are compared as interpolated text, so an int id such as 7 matches a cell
            // holding 7 as long or as a string.
            Assert.True(Esperar(() => (r = g.Rows.Cast<DataGridViewRow>().FirstOrDefault(x => $"{x.Cells[col].Value}" == $"{valor}")) != null), "falta " + valor);
            return r;
        }

        /// <summary>Selecciona el programa en la lista y hace doble clic, como el usuario.</summary>
        static void Editar(ProgramacionUserControl pc, int id)
        {
            var g = Control<DataGridView>(pc, "DataGridView");
            var fila = Fila(g, "Id", id);
            g.ClearSelection();
            fila.Selected = true;
            // OnCellDoubleClick is protected, so it is invoked through reflection with column 0
            // and the row's index. This fires the same handler a real double-click would.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(g, new object[] { new DataGridViewCellEventArgs(0, fila.Index) });
            Eventos(300);
        }

        /// <summary>
        /// Selects the program, then arms ConfirmarMensaje, then clicks the button named by its
        /// text. The arming has to come first because the click opens a modal confirmation that
        /// blocks until it is answered. ejecuciones is the cumulative count of finished runs to
        /// wait for; the third run of a program waits for 3.
        /// </summary>
        static void Ejecutar(MainForm f, ProgramacionUserControl pc, int id, string boton, int ejecuciones)
        {
            var g = Control<DataGridView>(pc, "DataGridView");
            g.ClearSelection();
            Fila(g, "Id", id).Selected = true;
            ConfirmarMensaje(f);
            PorTexto<Button>(pc, boton).PerformClick();
            EsperarEjecuciones(id, ejecuciones);
        }

        /// <summary>
        /// A run counts only once fh_fin is set. The longer 60000 wait covers real imports from the
        /// source database.
        /// </summary>
        static void EsperarEjecuciones(int id, int n) =>
            Assert.True(Esperar(() => N("SELECT COUNT(*) FROM import_programa_ejecucion WHERE id_programa = @p0 AND fh_fin IS NOT NULL", id) == n, 60000));

        /// <summary>
        /// Flattens a query result into text, with columns joined by commas and rows by semicolons.
        /// Two rows (1, Ana) and (2, Luis) become "1,Ana;2,Luis".
        /// </summary>
        static string Lista(string sql, params object[] v) => string.Join(";", Sql(sql, v).Rows.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));

        /// <summary>
        /// expr is spliced into the SELECT as raw SQL. Imports are joined to their run and ordered
        /// by id_importacion, so the text lists the dumps of all of the program's runs in the order
        /// they were recorded.
        /// </summary>
        static string Importaciones(int programa, string expr) => Lista("SELECT " + expr + " FROM importaciones i JOIN import_programa_ejecucion e " +
            "ON e.id_programa_ejecucion = i.id_programa_ejecucion WHERE e.id_programa = @p0 ORDER BY i.id_importacion", programa);

        /// <summary>
        /// Reads a mirror table in the espejo_motor schema, ordered by its first column so the
        /// expected strings are stable.
        /// </summary>
        static string Espejo(string tabla, string columnas) => Lista("SELECT " + columnas + " FROM espejo_motor." + tabla + " ORDER BY 1");

        [Fact]
        public void Programacion_alta_con_validaciones_edicion_borrado_y_atras()
        {
            Preparar();
            using (var f = Conectado())
            {
                var pc = AbrirProgramacion(f);
                Control<Button>(pc, "NewButton").PerformClick();
                Control<TextBox>(pc, "NombreTextBox").Text = "motor alta";
                Control<ComboBox>(pc, "ConexionComboBox").SelectedValue = IdConexion;
                Control<ComboBox>(pc, "PeriocidadComboBox").SelectedValue = 1;
                Control<ComboBox>(pc, "combo_servidores").SelectedValue = IdServidor;
                var inicio = Control<DateTimePicker>(pc, "InicioDateTimePicker").Value;
                Control<CheckBox>(pc, "FinCheckBox").Checked = true;
                // An end date one day before the start date must be rejected before anything is
                // saved.
                Control<DateTimePicker>(pc, "FinDateTimePicker").Value = inicio.AddDays(-1);
                var guardar = Control<Button>(pc, "AddUpdateButton");
                guardar.PerformClick();
                Assert.Equal("La fecha de finalización no puede ser inferior a la fecha de inicio", Mensaje(f));

                Control<DateTimePicker>(pc, "FinDateTimePicker").Value = inicio.AddDays(30);
                Control<DateTimePicker>(pc, "HoraDesdeDateTimePicker").Value = DateTime.Today.AddHours(21);
                guardar.PerformClick();
                Assert.StartsWith("La hora desde la que se ejecuta una tarea intradiaria", Mensaje(f));

                Control<DateTimePicker>(pc, "HoraDesdeDateTimePicker").Value = DateTime.Today.AddHours(7);
                guardar.PerformClick();
                Assert.Equal("Programa agregado correctamente", Mensaje(f));
                // The new program has no known id yet, so it is read back by name.
                var p = Sql("SELECT * FROM programas WHERE nombre = 'motor alta'").Rows[0];
                Assert.Equal(IdConexion, Convert.ToInt32(p["id_conexion"]));
                Assert.Equal(IdServidor, Convert.ToInt32(p["id_servidor_ejecucion"]));
                Assert.Equal(inicio.AddDays(30).Date, ((DateTime)p["fh_fin"]).Date);
                // The intradiary end hour and interval are not set by the test, so this checks the
                // defaults the form saves.
                Assert.Equal("07:00:00|20:00:00|15", p["intradiario_hora_desde"] + "|" + p["intradiario_hora_hasta"] + "|" + p["intradiario_intervalo_minutos"]);

                int id = Convert.ToInt32(p["id_programa"]);
                Editar(pc, id);
                Assert.Equal("motor alta", Control<TextBox>(pc, "NombreTextBox").Text);
                Assert.Equal(IdConexion, Convert.ToInt32(Control<ComboBox>(pc, "ConexionComboBox").SelectedValue));
                Assert.True(Control<CheckBox>(pc, "HabilitadoCheckBox").Checked);
                Control<TextBox>(pc, "NombreTextBox").Text = "motor editado";
                Control<CheckBox>(pc, "HabilitadoCheckBox").Checked = false;
                guardar.PerformClick();
                Assert.Equal("Programa guardado correctamente", Mensaje(f));
                Assert.Equal("motor editado|0", Uno("SELECT CONCAT(nombre, '|', habilitado) FROM programas WHERE id_programa = @p0", id));

                // Nuevo tras abrir un programa de verificación: el detalle queda en blanco y los checks no tocan ese programa.
                Sql("UPDATE programas SET is_verificacion = 1, procedimiento = 'proc', id_periodicidad = 2 WHERE id_programa = @p0", id);
                Editar(pc, id);
                // The run button is shown only because the program was just turned into a
                // verification program with the UPDATE above.
                Assert.True(Control<Button>(pc, "run_prog").Visible);
                Control<Button>(pc, "NewButton").PerformClick();
                // After New, all three combos must be left without a selection (-1) instead of
                // keeping the values of the program that was open.
                Assert.Equal(new[] { -1, -1, -1 }, new[] { "ConexionComboBox", "PeriocidadComboBox", "combo_servidores" }.Select(n => Control<ComboBox>(pc, n).SelectedIndex));
                Assert.False(Control<Button>(pc, "run_prog").Visible || Control<CheckBox>(pc, "tipo_verificacion").Checked);
                Assert.Equal("", Control<TextBox>(pc, "ProcedimientoTextBox").Text);
                var forzar = PorTexto<CheckBox>(pc, "Forzar borrado previo en todos los volcados");
                Assert.False(forzar.Visible || PorTexto<CheckBox>(pc, "Continuar si falla un volcado").Visible);
                forzar.Checked = true;
                // Ticking the checkbox in New mode must not write to the program that was open
                // before, so its stored flag is still 0.
                Assert.Equal(0L, N("SELECT forzar_borrado_previo FROM programas WHERE id_programa = @p0", id));
                Control<ComboBox>(pc, "PeriocidadComboBox").SelectedIndex = 0;   // Intradiaria
                Assert.True(Control<Panel>(pc, "IntradiarioPanel").Visible);

                // Reopening the saved program shows the option checkboxes again, which were hidden
                // in New mode.
                Editar(pc, id);
                Assert.True(forzar.Visible);
                // Sin servidor de ejecución, abierto tras mostrar uno: se guarda NULL.
                Sql("UPDATE programas SET id_servidor_ejecucion = NULL WHERE id_programa = @p0", id);
                Editar(pc, id);
                guardar.PerformClick();
                // The server combo of the previously shown program must not leak into the save;
                // the column stays NULL.
                Assert.Equal(DBNull.Value, Sql("SELECT id_servidor_ejecucion FROM programas WHERE id_programa = @p0", id).Rows[0][0]);
                Control<Button>(pc, "DeleteButton").PerformClick();
                Assert.Equal("Programa eliminado correctamente", Mensaje(f));
                Assert.Equal(0L, N("SELECT COUNT(*) FROM programas WHERE id_programa = @p0", id));

                Control<Button>(pc, "AtrasButton").PerformClick();
                // The back button removes the screen, and the removed control is disposed.
                Assert.True(pc.IsDisposed);
            }
        }

        [Fact]
        public void Programacion_volcados_del_programa_opciones_y_filtro_de_servidor()
        {
            Preparar();
            // The second program has its execution server removed below, so it exists to check the
            // filter and an empty server combo.
            int id = Programa("motor volcados", true, null, false, false);
            int sinServidor = Programa("motor sin servidor", true, null, false, false);
            Sql("UPDATE programas SET id_servidor_ejecucion = NULL WHERE id_programa = @p0", sinServidor);
            using (var f = Conectado())
            {
                var pc = AbrirProgramacion(f);
                var lista = Control<DataGridView>(pc, "DataGridView");
                Fila(lista, "Id", sinServidor);
                Todos(pc).OfType<ComboBox>().First(c => c.Items.Contains("TODOS")).SelectedItem = "motor_srv";
                // With a server selected, every remaining row must show that server's name.
                Assert.True(Esperar(() => lista.Rows.Cast<DataGridViewRow>().All(r => r.Cells["Servidor"].Value.ToString() == "motor_srv")));
                Fila(lista, "Id", id);

                Todos(pc).OfType<ComboBox>().First(c => c.Items.Contains("TODOS")).SelectedItem = "TODOS";
                Editar(pc, sinServidor);
                // Opening the program without a server leaves its server combo unselected (-1).
                Assert.Equal(-1, Control<ComboBox>(pc, "combo_servidores").SelectedIndex);
                Editar(pc, id);
                var g = Control<DataGridView>(pc, "VolcadosProgramasDataGridView");
                var fila = Fila(g, "Id", Volcados["clientes"]);
                // The dump grid lists every available dump (4 here), whether or not it belongs to
                // the program.
                Assert.Equal(4, g.Rows.Count);
                // Ticking the S cell writes the program-dump link at once, with no save button.
                // Unticking it removes the link, leaving 0 rows.
                fila.Cells["S"].Value = true;
                Assert.Equal(1L, N("SELECT COUNT(*) FROM programas_volcados WHERE id_programa = @p0 AND id_volcado = @p1", id, Volcados["clientes"]));
                fila.Cells["S"].Value = false;
                Assert.Equal(0L, N("SELECT COUNT(*) FROM programas_volcados WHERE id_programa = @p0", id));

                // The context menu options link all 4 dumps or unlink them all, and the grid's S
                // cells follow.
                g.ContextMenuStrip.Items["SeleccionarTodosToolStripMenuItem"].PerformClick();
                Assert.Equal(4L, N("SELECT COUNT(*) FROM programas_volcados WHERE id_programa = @p0", id));
                Assert.True(Esperar(() => g.Rows.Cast<DataGridViewRow>().All(r => (bool)r.Cells["S"].Value)));
                g.ContextMenuStrip.Items["EliminarTodosToolStripMenuItem"].PerformClick();
                Assert.Equal(0L, N("SELECT COUNT(*) FROM programas_volcados WHERE id_programa = @p0", id));

                PorTexto<CheckBox>(pc, "Continuar si falla un volcado").Checked = false;
                PorTexto<CheckBox>(pc, "Forzar borrado previo en todos los volcados").Checked = true;
                // Both option checkboxes are also stored as soon as they change, giving
                // continuar_si_error 0 and forzar_borrado_previo 1.
                Assert.Equal("0|1", Uno("SELECT CONCAT(continuar_si_error, '|', forzar_borrado_previo) FROM programas WHERE id_programa = @p0", id));
            }
        }

        [Fact]
        public void Ejecutar_programado_incremental_y_borrado_previo_llenan_el_espejo()
        {
            Preparar();
            // The program is built with the clientes and pedidos dumps, in that order.
            int id = Programa("motor carga", true, null, false, false, "clientes", "pedidos");
            using (var f = Conectado())
            {
                var pc = AbrirProgramacion(f);
                Ejecutar(f, pc, id, "Ejecutar programa (programado)", 1);
                Assert.Equal("1,Ana;2,Luis", Espejo("clientes", "id, nombre"));
                // La condición usa $importe_min_motor$ = 1: el pedido de 0.5 no entra.
                Assert.Equal("1,10.5000000000;2,99.0000000000", Espejo("pedidos", "id, importe"));
                var ej = Sql("SELECT * FROM import_programa_ejecucion WHERE id_programa = @p0", id).Rows[0];
                // A finished manual run from this machine: state 3, manual flag 1, and host_name
                // equal to the machine name.
                Assert.Equal("3|1|" + Environment.MachineName, ej["id_estado"] + "|" + Convert.ToInt32(ej["manual"]) + "|" + ej["host_name"]);
                // Each of the two dumps finished in state 3 with 2 rows.
                Assert.Equal("3:2;3:2", Importaciones(id, "CONCAT(i.id_estado, ':', i.filas)"));

                // Incremental: pedidos nuevos por encima del máximo; clientes sustituidos por clave
                // (un nombre que ya no cabe en VARCHAR(10) ensancha la columna).
                Pg("INSERT INTO ventas.pedidos VALUES (4, 2, 5); UPDATE ventas.clientes SET nombre = 'Ana María de la Luz' WHERE id = 1;" +
                   "INSERT INTO ventas.clientes VALUES (3, 'Eva', NULL)");
                // Second run, so the wait is for 2 finished runs. Pedido 4 is above the previous
                // maximum, and cliente 1 is replaced by its key.
                Ejecutar(f, pc, id, "Ejecutar programa (programado)", 2);
                Assert.Equal("1;2;4", Espejo("pedidos", "id"));
                Assert.Equal("1,Ana María de la Luz;2,Luis;3,Eva", Espejo("clientes", "id, nombre"));

                // Deleting cliente 2 at the source has to disappear from the mirror after a run
                // with prior deletion. The result becomes "1;3" instead of keeping 2.
                Pg("DELETE FROM ventas.clientes WHERE id = 2");
                Ejecutar(f, pc, id, "Ejecutar programa (borrado previo)", 3);
                Assert.Equal("1;3", Espejo("clientes", "id"));
                // The completion message arrives after the run is written, so it is polled for.
                Assert.True(Esperar(() => Mensaje(f) == "Programa " + id + " ejecutado correctamente"));
            }
        }

        [Fact]
        public void Volcado_que_falla_registra_su_motivo_y_sin_continuar_detiene_el_programa()
        {
            Preparar();
            // The procedure inserts one row into marcas, so the number of rows in marcas counts
            // how many times any program's procedure ran.
            Sql("CREATE DATABASE IF NOT EXISTS espejo_motor; CREATE TABLE espejo_motor.marcas (id_programa INT);" +
                "CREATE PROCEDURE espejo_motor.marcar_motor() INSERT INTO espejo_motor.marcas VALUES (0)");
            // The two programs share the same procedure and dumps and differ only in their second
            // and fourth arguments. The failing "roto" dump comes before clientes in both.
            int parar = Programa("motor parar", false, "espejo_motor.marcar_motor()", false, false, "roto", "clientes");
            int seguir = Programa("motor seguir", true, "espejo_motor.marcar_motor()", true, false, "roto", "clientes");
            using (var f = Conectado())
            {
                // Each entry is a pair of program id and connection id. The false argument is
                // passed as is.
                f.EjecutarProgramas(new List<int[]> { new[] { parar, IdConexion }, new[] { seguir, IdConexion } }, false);
                EsperarEjecuciones(seguir, 1);
                string Estados(int p) => Importaciones(p, "CONCAT(i.id_estado, IF(i.motivo LIKE '%no_existe%', ' no_existe', ''))");
                // The stopping program records roto as state 4 with its no_existe reason and
                // leaves clientes in state 5. The continuing program goes on, and clientes ends in
                // state 3.
                Assert.Equal("4 no_existe;5", Estados(parar));
                Assert.Equal("4 no_existe;3", Estados(seguir));
                // El procedimiento solo se ejecuta con errores si el programa lo pide siempre.
                Assert.Equal("4|", Uno("SELECT CONCAT(id_estado, '|', IFNULL(proc_ok, '')) FROM import_programa_ejecucion WHERE id_programa = @p0", parar));
                Assert.Equal("4|1", Uno("SELECT CONCAT(id_estado, '|', IFNULL(proc_ok, '')) FROM import_programa_ejecucion WHERE id_programa = @p0", seguir));
                // Only one row, which comes from the continuing program's procedure run (proc_ok
                // 1). The stopping program's proc_ok stays NULL.
                Assert.Equal(1L, N("SELECT COUNT(*) FROM espejo_motor.marcas"));
                // The error message names the failing table after the program id.
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Programa " + seguir + " con errores: espejo_motor.no_existe:")));
            }
        }

        [Fact]
        public void Incremental_Bak_relee_solo_las_claves_cambiadas()
        {
            Preparar();
            // Uses the movs dump only. Its source has a movs_Bak change table with insert, update
            // and delete dates.
            int id = Programa("motor bak", true, null, false, false, "movs");
            using (var f = Conectado())
            {
                // Sin importación correcta anterior: carga completa.
                f.EjecutarProgramas(new List<int[]> { new[] { id, IdConexion } }, false);
                EsperarEjecuciones(id, 1);
                Assert.Equal("1,a;2,b", Espejo("movs", "id, texto"));

                // Source changes: id 2 updated, id 1 deleted, ids 3 and 4 inserted. movs_Bak marks
                // 1, 2 and 3 with dates far in the future, and 4 with an old date. The result
                // "2,b2;3,c" shows that 2 and 3 were re-read and 1 was removed. Id 4 was not
                // picked up because its change date is older than the previous import.
                Pg("UPDATE ventas.movs SET texto = 'b2' WHERE id = 2; DELETE FROM ventas.movs WHERE id = 1;" +
                   "INSERT INTO ventas.movs VALUES (3, 'c'), (4, 'sin cambio en _Bak');" +
                   "INSERT INTO ventas.\"movs_Bak\" (id, lsysDateUpdate) VALUES (2, '2100-01-01'); INSERT INTO ventas.\"movs_Bak\" (id, lsysDateDelete) VALUES (1, '2100-01-01');" +
                   "INSERT INTO ventas.\"movs_Bak\" (id, lsysDateInsert) VALUES (3, '2100-01-01'), (4, '2000-01-01')");
                f.EjecutarProgramas(new List<int[]> { new[] { id, IdConexion } }, false);
                EsperarEjecuciones(id, 2);
                Assert.Equal("2,b2;3,c", Espejo("movs", "id, texto"));
            }
        }

        [Fact]
        public void Ejecutar_Programa_de_verificacion_compara_origen_y_espejo()
        {
            Preparar();
            int carga = Programa("motor carga", true, null, false, false, "clientes", "pedidos");
            // Same dumps as the loading program, but built as a verification program through the
            // last boolean argument.
            int verif = Programa("motor verificación", true, null, false, true, "clientes", "pedidos");
            using (var f = Conectado())
            {
                f.EjecutarProgramas(new List<int[]> { new[] { carga, IdConexion } }, false);
                EsperarEjecuciones(carga, 1);
                // After the mirror is loaded with 2 clientes, a third is added only at the source,
                // so the verification must find a difference.
                Pg("INSERT INTO ventas.clientes VALUES (3, 'Eva', NULL)");

                var pc = AbrirProgramacion(f);
                Editar(pc, verif);
                var ejecutar = Control<Button>(pc, "run_prog");
                Assert.True(ejecutar.Visible);
                ejecutar.PerformClick();
                Assert.Equal("Iniciando verificación ", Mensaje(f));
                EsperarEjecuciones(verif, 1);
                // clientes ends in state 6 with the row counts 3 and 2 in its reason. pedidos is
                // unchanged and ends in state 3 with an empty reason.
                Assert.Equal("6 Diferencias: origen 3 filas, espejo 2 filas;3 ", Importaciones(verif, "CONCAT(i.id_estado, ' ', IFNULL(i.motivo, ''))"));
                // A single differing dump makes the whole run state 4.
                Assert.Equal(4L, N("SELECT id_estado FROM import_programa_ejecucion WHERE id_programa = @p0", verif));
            }
        }

        [Fact]
        public void Ejecuciones_con_colores_filtros_detalle_y_refresco_automatico()
        {
            Preparar();
            int ok = Programa("motor ok", true, null, false, false);
            int mal = Programa("motor mal", true, null, false, false);
            // Inserts a run directly, then one import per entry in estados. State 2 leaves fh_fin
            // NULL, which makes the run look still in progress. Returns the new run id.
            long Ejecucion(int p, int estado, object proc, params int[] estados)
            {
                long e = Convert.ToInt64(Uno("INSERT INTO import_programa_ejecucion (id_programa, id_servidor, host_name, manual, fh_inicio, fh_fin, id_estado, proc_ok) " +
                    "VALUES (@p0, @p1, 'host_motor', 1, NOW() - INTERVAL 1 MINUTE, IF(@p2 = 2, NULL, NOW()), @p2, @p3); SELECT LAST_INSERT_ID()", p, IdServidor, estado, proc));
                foreach (int s in estados)
                    Sql("INSERT INTO importaciones (id_programa_ejecucion, id_volcado, fh_inicio, fh_fin, id_estado, motivo) VALUES (@p0, @p1, NOW(), NOW(), @p2, 'motivo')",
                        e, Volcados["clientes"], s);
                return e;
            }
            Ejecucion(ok, 3, null, 3, 3);
            // This run is in state 4 with proc_ok 0, and has imports in states 3, 4 and 5.
            long conErrores = Ejecucion(mal, 4, 0, 3, 4, 5);
            using (var f = Conectado())
            {
                Control<Button>(f, "NavEjecucionesButton").PerformClick();
                var ec = f.MainPanel_.Controls.OfType<EjecucionesUserControl>().Single();
                var combos = Todos(ec).OfType<ComboBox>().ToList();
                var grids = Todos(ec).OfType<DataGridView>().ToList();
                // The master grid is the one placed directly in Panel1 of its SplitContainer. The
                // other grid is the detail.
                var maestro = grids.Single(g => g.Parent == ((SplitContainer)g.Parent.Parent).Panel1);
                // Un cambio de filtro mientras carga se descarta, como un clic en Actualizar: se repite.
                void Hasta(int filas) => Assert.True(Esperar(() =>
                {
                    if (maestro.Rows.Count != filas) PorTexto<Button>(ec, "Actualizar").PerformClick();
                    return maestro.Rows.Count == filas;
                }));
                combos[0].SelectedItem = "motor_srv";
                Hasta(2);
                var filaMal = Fila(maestro, "Id", conErrores);
                // Error counts the state-4 imports (1 here) and Volcados counts all of them (3).
                Assert.Equal("CON_ERRORES|No|1|3", filaMal.Cells["Estado"].Value + "|" + filaMal.Cells["Proc"].Value + "|" + filaMal.Cells["Error"].Value + "|" + filaMal.Cells["Volcados"].Value);
                // Red for runs with errors and green for correct ones, as RGB values.
                Assert.Equal(System.Drawing.Color.FromArgb(211, 47, 47), filaMal.Cells["Estado"].Style.BackColor);
                Assert.Equal(System.Drawing.Color.FromArgb(76, 175, 80), Fila(maestro, "Programa", "motor ok").Cells["Estado"].Style.BackColor);

                combos[1].SelectedItem = "motor mal";
                Hasta(1);
                // Detalle: los volcados de la ejecución seleccionada, con el color de su estado.
                var detalle = grids.Single(g => g != maestro);
                Assert.True(Esperar(() => detalle.Rows.Count == 3));
                Assert.False(detalle.Columns["Motivo"].Visible);
                // The green component of each detail row's back color differs per import state, in
                // the import order 3, 4, 5.
                Assert.Equal(new[] { 238, 226, 248 }, detalle.Rows.Cast<DataGridViewRow>().Select(r => (int)r.DefaultCellStyle.BackColor.G));

                // Refresco automático: una ejecución nueva aparece sola.
                Todos(ec).OfType<NumericUpDown>().Single().Value = 1;
                Ejecucion(mal, 2, null, 2);
                // The new in-progress run (state 2) must appear as EN_PROCESO within 5000.
                Assert.True(Esperar(() => maestro.Rows.Count == 2 && maestro.Rows.Cast<DataGridViewRow>().Any(r => (string)r.Cells["Estado"].Value == "EN_PROCESO"), 5000));
                // The form's server connection now reports an import in progress because of that
                // state-2 run.
                Assert.True(f.conexionServidor.hayImportacionEnProceso());
            }
        }
    }
}
