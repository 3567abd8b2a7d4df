/*
 * Drives the analytic-load screen through its WinForms controls against a stub accounting database
 * rebuilt by a shell script. It then checks the result on screen, over ODBC in that database, and
 * in the central database through Sql. Every test starts with Abrir, so no test depends on what
 * another left behind. A dialog opened by a click is handled by arming AlAbrir or Si before the
 * click, because the click returns only after the dialog closes. The history tests first load two
 * months straight through the engine, then alter the stub and refresh its mirror, so later checks
 * find known differences.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Carga analítica (Carga Sage) contra los sustitutos de stubs/contabilidad.sh: la intranet del
    /// mes anterior (E001..E005 granel, P001..P003 pérdida/avería; OB103 sin analítico, OB104 con
    /// un analítico fuera del catálogo) y la contabilidad sin el proyecto GE400.
    /// </summary>
    public class CargaSageTests
    {
        /// <summary>
        /// Walks up from the test binary folder until the stub script is found, so the script runs
        /// from the repository root however deep the build output sits.
        /// </summary>
        static string Raiz()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "stubs", "contabilidad.sh"))) d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>Ejecuta stubs/contabilidad.sh (sin argumento: todo desde cero; "espejo": el espejo de Sage).</summary>
        internal static void Stub(string arg = "")
        {
            // Runs the script through bash with no shell execution and waits for it. Any non-zero
            // exit code fails the test before the screen can read a half-built stub.
            var p = Process.Start(new ProcessStartInfo("bash", "stubs/contabilidad.sh " + arg) { WorkingDirectory = Raiz(), UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>Sustitutos desde cero, log y equivalencias vacíos, y la pantalla abierta como desde la navegación.</summary>
        internal static CargaSageUserControl Abrir(MainForm f)
        {
            // Order matters: the central log and equivalences are emptied and the stub rebuilt
            // before the screen opens, because opening it fills the preview from current data. The
            // wait gives the first tab time to show at least one row.
            Sql("DELETE FROM carga_analitica_log; DELETE FROM analitica_equivalencias");
            Stub();
            Control<Button>(f, "NavCargaSageButton").PerformClick();
            var c = f.MainPanel_.Controls.OfType<CargaSageUserControl>().Single();
            Assert.True(Esperar(() => Grid(c, 0).Rows.Count > 0), "sin previsualización");
            return c;
        }

        /// <summary>
        /// pestana is a zero-based page of the first tab control under c. In these tests page 0
        /// holds the E albaranes, page 1 the P ones and page 2 the history.
        /// </summary>
        internal static DataGridView Grid(Control c, int pestana) =>
            Todos(c).OfType<TabControl>().First().TabPages[pestana].Controls.OfType<DataGridView>().First();

        internal static T Boton<T>(Control raiz, string texto) where T : Control =>
            Todos(raiz).OfType<T>().First(b => b.Text.StartsWith(texto));


        /// <summary>Cuando se abra un formulario cuyo título empiece por titulo, le aplica accion.</summary>
        internal static void AlAbrir(string titulo, Action<Form> accion)
        {
            // A WinForms timer ticks on the UI thread and keeps firing while a modal dialog runs
            // its own message loop, which is why it must be armed before the click that opens the
            // dialog. It polls every 100 ms and stops at the first visible match, so each call
            // handles exactly one form.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.Text.StartsWith(titulo));
                if (d == null) return;
                t.Stop();
                accion(d);
            };
            t.Start();
        }

        /// <summary>Responde Sí/Aceptar al siguiente cuadro de mensaje con ese título.</summary>
        internal static void Si(string titulo) =>
            AlAbrir(titulo, d => Todos(d).OfType<Button>().First(b => new[] { "Yes", "Sí", "OK", "Aceptar" }.Contains(b.Text.Replace("&", ""))).PerformClick());

        /// <summary>
        /// Opens a fresh ODBC connection to the stub accounting database on the local PostgreSQL;
        /// the caller owns it and must dispose it.
        /// </summary>
        internal static OdbcConnection Sage()
        {
            var c = new OdbcConnection("Driver={PostgreSQL Unicode};SERVER=127.0.0.1;PORT=5432;DATABASE=contabilidad_stub;UID=importador;PWD=importador;");
            c.Open();
            return c;
        }

        /// <summary>Primera columna de la primera fila de una consulta a la contabilidad sustituta.</summary>
        internal static decimal EnSage(string sql)
        {
            // The scalar is converted to decimal, so COUNT results compare against 6m or 0m. For
            // an INSERT, UPDATE or DELETE the scalar is null, which converts to 0, so this also
            // serves to run write statements.
            using (var c = Sage()) return Convert.ToDecimal(new OdbcCommand(sql, c).ExecuteScalar());
        }

        /// <summary>
        /// Counts rows with that project code for company 1001: 0 means absent, 1 means created
        /// once.
        /// </summary>
        static decimal Proyectos(string codigo) => EnSage("SELECT COUNT(*) FROM dbo.proyectos WHERE codigoempresa = 1001 AND codigoproyecto = '" + codigo + "'");

        /// <summary>Texto de un cuadro de mensaje (en Mono se pinta, no es un control).</summary>
        internal static string Texto(Form m) =>
            string.Join(" ", m.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(x => x.FieldType == typeof(string)).Select(x => (string)x.GetValue(m)));

        static DataGridView GridCon(Control raiz, string columna) =>
            Todos(raiz).OfType<DataGridView>().First(g => g.Columns.Contains(columna));

        /// <summary>
        /// Setting CurrentCell makes the row current for the dialog's buttons. First throws when no
        /// row holds the value, which fails the test.
        /// </summary>
        static void ElegirFila(DataGridView g, string columna, string valor)
        {
            var r = g.Rows.Cast<DataGridViewRow>().First(x => Convert.ToString(x.Cells[columna].Value) == valor);
            g.CurrentCell = r.Cells[columna];
        }

        [Fact]
        public void Previsualizacion_subtotales_filas_sin_asunto_y_depurar()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                var g = Grid(c, 0);
                // Five E albaranes in the first tab, two of them flagged with the MistyRose
                // background.
                Assert.Equal(5, g.Rows.Count);
                Assert.Equal(2, g.Rows.Cast<DataGridViewRow>().Count(r => r.DefaultCellStyle.BackColor == System.Drawing.Color.MistyRose));
                string total = Boton<Label>(c, "Total:").Text;
                Assert.Contains("Total: 247.50", total);
                Assert.Contains("EPIs: 137.00", total);
                var subs = (DataTable)GridCon(c, "Apuntes").DataSource;
                // GE300 groups 110 of the 247.50 total in the subtotal grid.
                Assert.Equal(110m, subs.Select("CodigoProyecto = 'GE300'")[0]["Importe"]);

                DataTable diag = null;
                // Armed before the button click because the diagnostics dialog is modal; its table
                // is captured and asserted once the click returns.
                AlAbrir("Depurar asuntos", d =>
                {
                    Assert.True(Esperar(() => d.Text.Contains("con problemas")), d.Text + " | " + Mensaje(f));
                    diag = (DataTable)GridCon(d, "Genera SQL").DataSource;
                    d.Close();
                });
                Boton<Button>(c, "Depurar asuntos").PerformClick();
                // Expected order and reasons: E002 points to GE400, which the stub lacks; E003
                // goes to OB103, which has no analytic code; E004 carries GE777, which is outside
                // the catalogue.
                Assert.Equal(new[] { "E002", "E003", "E004" }, diag.Rows.Cast<DataRow>().Select(r => (string)r["Albarán"]));
                Assert.Contains("'GE400' NO existe en Sage", (string)diag.Rows[0]["Motivo (requisito no cumplido)"]);
                Assert.Contains("DESTINO 'OB103' SIN asunto analítico", (string)diag.Rows[1]["Motivo (requisito no cumplido)"]);
                Assert.Contains("'GE777' NO existe en el catálogo", (string)diag.Rows[2]["Motivo (requisito no cumplido)"]);

                // Selecting the second tab triggers its load, hence the wait. P001..P003 show up
                // with one row flagged, and the total is read from the second "Total:" label.
                Todos(c).OfType<TabControl>().First().SelectedIndex = 1;
                Assert.True(Esperar(() => Grid(c, 1).Rows.Count == 3));
                Assert.Equal(1, Grid(c, 1).Rows.Cast<DataGridViewRow>().Count(r => r.DefaultCellStyle.BackColor == System.Drawing.Color.MistyRose));
                Assert.Contains("Total: 255.00", Todos(c).OfType<Label>().Where(l => l.Text.StartsWith("Total:")).ElementAt(1).Text);
            }
        }

        [Fact]
        public void Gestionar_asuntos_mapea_a_existente_y_crea_en_Sage()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                // Both values are filled inside the dialog callbacks and checked after the outer
                // click returns; -1 tells "never reached" apart from a real count of 0.
                string confirmacion = null;
                decimal enSageAlSimular = -1;
                AlAbrir("Asuntos analíticos", d =>
                {
                    Assert.True(Esperar(() => Todos(d).OfType<DataGridView>().Any(x => x.Columns.Contains("ExisteSage"))));
                    var req = GridCon(d, "ExisteSage");
                    // Two unresolved codes are expected: GE400 and GE777.
                    Assert.True(Esperar(() => req.Rows.Count == 2), Mensaje(f));
                    ElegirFila(req, "Analitico", "GE400");
                    Assert.Equal("NO", req.CurrentRow.Cells["ExisteSage"].Value);
                    // Picks the existing matter with id 5 as the mapping target.
                    Todos(d).OfType<ComboBox>().First(x => x.ValueMember == "id_asunto").SelectedValue = 5;   // GE200
                    Si("Mapear a existente");
                    Boton<Button>(d, "Mapear seleccionado").PerformClick();
                    // Mapping removes the GE400 request, leaving only GE777.
                    Assert.True(Esperar(() => req.Rows.Count == 1));

                    ElegirFila(req, "Analitico", "GE777");
                    Si("Crear proyecto en Sage");
                    // Creation first shows a simulation, then asks for real confirmation. Reading
                    // the project count while that confirmation is open proves that the simulation
                    // wrote nothing.
                    AlAbrir("Confirmar creación REAL", m =>
                    {
                        confirmacion = Texto(m);
                        enSageAlSimular = Proyectos("GE777");
                        Si("Confirmar creación REAL");
                    });
                    Boton<Button>(d, "Crear en Sage").PerformClick();
                    Assert.True(Esperar(() => req.Rows.Count == 0));
                    d.Close();
                });
                Boton<Button>(c, "Gestionar asuntos").PerformClick();
                // The mapping is stored as id 3 → 5 with ear = 1. The simulation text promised one
                // row, the count was 0 at simulation time, and it is 1 after the real insert.
                Assert.Equal(1L, Sql("SELECT COUNT(*) FROM analitica_equivalencias WHERE id_asunto = 3 AND id_asunto_equiv = 5 AND ear = 1").Rows[0][0]);
                Assert.Contains("insertaría 1 fila", confirmacion);
                Assert.Equal(0, enSageAlSimular);
                Assert.Equal(1, Proyectos("GE777"));
                // La previsualización ya imputa E002 a GE200.
                Boton<Button>(c, "Refrescar pendiente").PerformClick();
                // After the refresh, E002 is attributed to GE200 through the new equivalence.
                Assert.True(Esperar(() => Grid(c, 0).Rows.Cast<DataGridViewRow>().Any(r => Convert.ToString(r.Cells["CodigoProyecto"].Value) == "GE200")));
            }
        }

        internal static string Log(Control c) => Todos(c).OfType<TextBox>().First(t => t.Multiline).Text;

        [Fact]
        public void Cargar_se_bloquea_en_el_paso_2_se_crea_el_proyecto_y_carga_y_verifica()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                var cargar = Control<Button>(c, "iniciar_carga");
                var pasos = Control<CheckedListBox>(c, "pasos");
                DataTable faltan = null;
                // The pre-check dialog lists the projects that are missing in the stub, and the
                // test creates GE400 from it.
                AlAbrir("Pre-check", d =>
                {
                    var g = GridCon(d, "proyecto");
                    faltan = (DataTable)g.DataSource;
                    ElegirFila(g, "proyecto", "GE400");
                    Si("Crear proyecto");
                    Boton<Button>(d, "Crear en SAGE").PerformClick();
                    d.Close();
                });
                cargar.PerformClick();
                // The run is over once the dialog has been captured and the button is enabled
                // again; the wait allows up to 30 s.
                Assert.True(Esperar(() => faltan != null && cargar.Enabled, 30000), Mensaje(f));
                Assert.Equal(new[] { "GE400" }, faltan.Rows.Cast<DataRow>().Select(r => (string)r["proyecto"]));
                // Only two steps are ticked: the run stopped at step 2. GE400 now exists and no
                // analytic entry was written.
                Assert.Equal(2, pasos.CheckedItems.Count);
                Assert.Equal(1, Proyectos("GE400"));
                Assert.Equal(0m, EnSage("SELECT COUNT(*) FROM dbo.asientosanaliticos"));

                cargar.PerformClick();
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Carga analítica:"), 30000), Mensaje(f));
                // All four steps are ticked. Now that GE400 exists, E001, E002 and E005 load as
                // entries 501..503, each with a charge and a credit, so 6 rows. The charges sum to
                // 205.5 and the overall sum is 0. The counter moves from 500 to 503, and E003 and
                // E004 stay out.
                Assert.Equal(4, pasos.CheckedItems.Count);
                Assert.Contains("6 de 6 apuntes en SAGE por su UID", Log(c));
                var log = Sql("SELECT cod_albaran, asiento, importe_cargo, uid_cargo, uid_abono FROM carga_analitica_log ORDER BY cod_albaran");
                Assert.Equal(new[] { "E001", "E002", "E005" }, log.Rows.Cast<DataRow>().Select(r => (string)r["cod_albaran"]));
                Assert.Equal(new[] { 501, 502, 503 }, log.Rows.Cast<DataRow>().Select(r => (int)r["asiento"]));
                // Builds a quoted IN list from the six charge and credit UIDs kept in the log.
                string uids = string.Join(",", log.Rows.Cast<DataRow>().SelectMany(r => new[] { r["uid_cargo"], r["uid_abono"] }).Select(u => "'" + u + "'"));
                Assert.Equal(6m, EnSage("SELECT COUNT(*) FROM dbo.asientosanaliticos WHERE analitposicion IN (" + uids + ")"));
                Assert.Equal(205.5m, EnSage("SELECT SUM(importeasiento) FROM dbo.asientosanaliticos WHERE importeasiento > 0"));
                Assert.Equal(0m, EnSage("SELECT SUM(importeasiento) FROM dbo.asientosanaliticos"));
                Assert.Equal(503m, EnSage("SELECT valor FROM dbo.contadores"));

                // Lo cargado ya no está pendiente: otra carga no duplica.
                cargar.PerformClick();
                // The third run finds nothing pending, and the row count stays at 6.
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Nada pendiente"), 30000), Mensaje(f));
                Assert.Equal(6m, EnSage("SELECT COUNT(*) FROM dbo.asientosanaliticos"));
            }
        }

        [Fact]
        public void Cancelar_en_el_paso_3_deja_Sage_intacto()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                using (var s = Sage())
                {
                    // GE400 is created directly so that the pre-check passes and the run reaches
                    // step 3.
                    new OdbcCommand("INSERT INTO dbo.proyectos VALUES (1001, 'GE400', 'Seguridad y salud')", s).ExecuteNonQuery();
                    // Sage lento: otro usuario tiene bloqueado el contador mientras se cancela.
                    var tx = s.BeginTransaction();
                    // A FOR UPDATE lock on the counter inside an open transaction makes the load
                    // wait at step 3. Cancel is clicked while it waits, and only then does
                    // Rollback release the lock.
                    new OdbcCommand("SELECT valor FROM dbo.contadores FOR UPDATE", s, tx).ExecuteNonQuery();
                    Control<Button>(c, "iniciar_carga").PerformClick();
                    Assert.True(Esperar(() => Log(c).Contains("Paso 3")));
                    Si("Cancelar");
                    Boton<Button>(c, "Cancelar").PerformClick();
                    tx.Rollback();
                }
                Assert.True(Esperar(() => Mensaje(f).Contains("CANCELADA"), 30000), Mensaje(f));
                Assert.Contains("rollback total", Log(c));
                Assert.Equal(0m, EnSage("SELECT COUNT(*) FROM dbo.asientosanaliticos"));
                // The counter is still 500 and the log is empty: nothing from the cancelled run
                // remains.
                Assert.Equal(500m, EnSage("SELECT valor FROM dbo.contadores"));
                Assert.Equal(0L, Sql("SELECT COUNT(*) FROM carga_analitica_log").Rows[0][0]);
            }
        }

        // ===== Histórico (verificar, casar, reconciliar, cotejo) =====

        /// <summary>
        /// Carga EAR del mes anterior y del previo, y en Sage borra el cargo de E001 y cambia el de
        /// E005 a 50; luego refresca el espejo de Sage. Devuelve la pestaña del histórico EAR.
        /// </summary>
        static TabPage CargadoYTocadoEnSage(MainForm f, CargaSageUserControl c)
        {
            // EnSage runs the insert; its null scalar becomes 0 and is ignored.
            EnSage("INSERT INTO dbo.proyectos VALUES (1001, 'GE400', 'Seguridad y salud')");
            var imp = new ImportadorBD.Logica.Importaciones(f.conexionServidor, f.conexionServidor.getConfigAppInt("carga_analitica_id_conexion", 1));
            Assert.True(imp.ConectarODBC());
            int ej, per;
            // ant is the month before the previous one; AddMonths rolls back across years, so
            // period 1 of year ej gives period 12 of ej - 1.
            ImportadorBD.Logica.CargaAnaliticaMotor.MesAnterior(out ej, out per);
            var ant = new DateTime(ej, per, 1).AddMonths(-1);
            var m = new ImportadorBD.Logica.CargaAnaliticaMotor(f.conexionServidor, imp);
            // Both months load with the false flag and no-op progress and log callbacks, and each
            // must report Ok.
            Assert.True(m.Cargar("EAR", ej, per, false, (i, n) => { }, x => { }).Ok);
            Assert.True(m.Cargar("EAR", ant.Year, ant.Month, false, (i, n) => { }, x => { }).Ok);
            imp.DesconectarTodo();
            // Deleting E001's charge and changing E005's to 50 plants one missing entry and one
            // edited entry. The mirror refresh lets the screen see them.
            EnSage("DELETE FROM dbo.asientosanaliticos WHERE comentario = 'EAR E001 OB101'");
            EnSage("UPDATE dbo.asientosanaliticos SET importeasiento = 50 WHERE comentario = 'EAR E005 TA01'");
            Stub("espejo");
            var tabs = Todos(c).OfType<TabControl>().First();
            tabs.SelectedIndex = 2;
            return tabs.TabPages[2];
        }

        [Fact]
        public void Verificar_por_alcance_y_reparar_casamiento()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                var tab = CargadoYTocadoEnSage(f, c);
                var g = Grid(c, 2);
                // Clearing E002's charge UID in the log leaves one entry with no UID to match on.
                Sql("UPDATE carga_analitica_log SET uid_cargo = NULL WHERE cod_albaran = 'E002'");

                Boton<Button>(tab, "Verificar").PerformClick();
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Verificación completada: 1")), Mensaje(f));
                var r = ((DataTable)g.DataSource).Rows[0];
                // 3 entries and 6 rows. 5 are found in the stub, 1 is missing (E001's deleted
                // charge), 4 are matched by UID and 2 have none. The values are read as longs.
                Assert.Equal(new object[] { 3L, 6L, 5L, 1L, 4L, 2L }, new[] { "Asientos", "Apuntes", "En Sage", "Faltan", "Con UID", "Sin UID" }.Select(x => r[x]));

                Todos(tab).OfType<ComboBox>().First().SelectedIndex = 4;   // a origen
                Boton<Button>(tab, "Verificar").PerformClick();
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Verificación completada: 2")), Mensaje(f));

                // El resultado del casamiento se ve un instante antes de la nueva verificación.
                var mensajes = new System.Collections.Generic.List<string>();
                // Every message is recorded, because the repair result is immediately followed by
                // a new verification whose message would overwrite it.
                var mostrar = f.showMsg;
                f.showMsg = (m, t, o) => { mensajes.Add(m); mostrar(m, t, o); };
                Si("Reparar casamiento");
                Boton<Button>(tab, "Reparar casamiento").PerformClick();
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Verificación completada")), Mensaje(f));
                Assert.Contains("Casamiento EAR: 1 de 1 apunte(s) sin UID casados.", mensajes);
                // The restored UID must point at E002's charge in the stub, and the "Con UID"
                // count rises from 4 to 5.
                string uid = (string)Sql("SELECT uid_cargo FROM carga_analitica_log WHERE cod_albaran = 'E002'").Rows[0][0];
                Assert.Equal(1m, EnSage("SELECT COUNT(*) FROM dbo.asientosanaliticos WHERE comentario = 'EAR E002 OB102' AND analitposicion = '" + uid + "'"));
                Assert.Equal(5L, ((DataTable)g.DataSource).Rows[0]["Con UID"]);
            }
        }

        [Fact]
        public void Reconciliar_lista_falta_y_editado_y_el_cotejo_los_resuelve()
        {
            using (var f = Conectado())
            {
                var c = Abrir(f);
                var tab = CargadoYTocadoEnSage(f, c);
                // … y en el mismo mes una contrapartida con otro importe en Sage.
                EnSage("UPDATE dbo.asientosanaliticos SET importeasiento = -30 WHERE comentario = 'Contrap. EAR E002 OB102'");
                Stub("espejo");
                var g = Grid(c, 2);
                Boton<Button>(tab, "Reconciliar").PerformClick();
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Reconciliación:")), Mensaje(f));
                // 1 missing (E001) and 2 edited, split as bulk charges (E005) and bulk
                // counter-entries (E002), as the log lines show.
                Assert.Equal("Reconciliación: 1 faltan, 2 editados.", Mensaje(f));
                Assert.Contains("Granel: 1 faltan, 1 editados", Log(c));
                Assert.Contains("Granel contrap.: 0 faltan, 1 editados", Log(c));
                var filas = ((DataTable)g.DataSource).Rows.Cast<DataRow>().ToList();
                Assert.Equal(new[] { "Granel EAR E001 OB101:Falta", "Granel EAR E005 TA01:Editado", "Granel contrap. Contrap. EAR E002 OB102:Editado" },
                    filas.Select(x => x["Apunte"] + " " + x["Comentario"] + ":" + x["Estado"]));

                // Falta: Prevalece Doraemon lo imputa en Sage (simulación y real) y guarda su UID.
                Action<int, Action<Form>> cotejar = (fila, accion) =>
                {
                    // The grid's protected OnCellDoubleClick is invoked by reflection on column 0
                    // of the given row, which opens the per-entry dialog that AlAbrir has just
                    // armed.
                    AlAbrir("Cotejo apunte", accion);
                    typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(g, new object[] { new DataGridViewCellEventArgs(0, fila) });
                };
                string simulado = null;
                Si("Prevalece Doraemon");
                // The real confirmation comes after the simulation, so its captured text must
                // report the simulation as OK.
                AlAbrir("Confirmar imputación REAL", m => { simulado = Texto(m); Si("Confirmar imputación REAL"); });
                cotejar(0, d => Boton<Button>(d, "Prevalece Doraemon").PerformClick());
                Assert.Contains("Simulación OK", simulado);
                // E001 is re-imputed at 110, and the log now holds the UID of the new stub row.
                string uid = (string)Sql("SELECT uid_cargo FROM carga_analitica_log WHERE cod_albaran = 'E001'").Rows[0][0];
                Assert.Equal(110m, EnSage("SELECT importeasiento FROM dbo.asientosanaliticos WHERE comentario = 'EAR E001 OB101' AND analitposicion = '" + uid + "'"));

                // Editado: Recalcular compara con el origen; Prevalece Sage deja en el log el importe de Sage.
                string recalculo = null;
                AlAbrir("Recalcular Doraemon", m => { recalculo = Texto(m); Si("Recalcular Doraemon"); });
                cotejar(1, d =>
                {
                    Boton<Button>(d, "Recalcular Doraemon").PerformClick();
                    Assert.True(Esperar(() => recalculo != null));
                    Si("Prevalece Sage");
                    Boton<Button>(d, "Prevalece Sage").PerformClick();
                });
                // The origin recalculates to 55.50 while the stub holds 50. Choosing the stub side
                // writes 50 into the log, and the stored UID still finds that same row.
                Assert.Contains("Importe recalculado (origen):  55.50", recalculo);
                var log = Sql("SELECT importe_cargo, uid_cargo FROM carga_analitica_log WHERE cod_albaran = 'E005'").Rows[0];
                Assert.Equal(50m, log[0]);
                Assert.Equal(50m, EnSage("SELECT importeasiento FROM dbo.asientosanaliticos WHERE analitposicion = '" + log[1] + "'"));

                // Contrapartida editada: Prevalece Sage deja en el log el importe de Sage.
                Si("Prevalece Sage");
                cotejar(2, d => Boton<Button>(d, "Prevalece Sage").PerformClick());
                // The stub side also wins for the counter-entry, so the log's credit amount
                // becomes -30.
                Assert.Equal(-30m, Sql("SELECT importe_abono FROM carga_analitica_log WHERE cod_albaran = 'E002'").Rows[0][0]);

                Stub("espejo");
                Boton<Button>(tab, "Reconciliar").PerformClick();
                // After one more mirror refresh nothing is left to reconcile.
                Assert.True(Esperar(() => Mensaje(f).StartsWith("Reconciliación: 0 faltan, 0 editados")), Mensaje(f));
            }
        }
    }
}
