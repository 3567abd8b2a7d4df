/*
 * Integration tests for the dump (volcado) screen, driven through the real MainForm. The
 * DatosVolcados fixture builds a PostgreSQL source with two tables and registers a server and two
 * connections in the app catalog with a hand-written discovered schema. It also creates the mirror
 * database, and xUnit shares that one instance with every test in VolcadosTests. Each test inserts
 * its own volcados, clicks buttons or invokes protected event handlers by reflection, then checks
 * catalog and mirror rows with SQL. Modal dialogs and message boxes block the clicking call, so
 * WinForms timers act on them from inside the dialog's message loop.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Origen PostgreSQL origen_volcados (clientes y su gemela clientes_bak), dos conexiones a él
    /// (la segunda con modelo _Bak) con el catálogo descubierto de clientes sin la columna alta, y
    /// el espejo espejo_volcados en el MariaDB de las pruebas. Al terminar se borra lo creado.
    /// </summary>
    public class DatosVolcados : IDisposable
    {
        /// <summary>
        /// Catalog ids of the plain connection and the modelo_bak connection, set by the
        /// constructor and read by the tests.
        /// </summary>
        public int Conexion, ConexionBak;

        public DatosVolcados()
        {
            // WITH (FORCE) ends other sessions on the database so a copy left open by an earlier
            // run does not block the drop.
            PgEjecutar("postgres", "DROP DATABASE IF EXISTS origen_volcados WITH (FORCE)", "CREATE DATABASE origen_volcados");
            // clientes has a primary key on id and a UNIQUE on codigo, which the key comparison
            // expects as PRIMARY and UNIQUE. notas is NULL in every row, so analysis reports it
            // empty, while alta has one non-null date. clientes_bak repeats the columns with audit
            // columns and no keys.
            PgEjecutar("origen_volcados", "CREATE TABLE clientes (id INT PRIMARY KEY, codigo VARCHAR(10) NOT NULL UNIQUE, nombre VARCHAR(100), notas VARCHAR(50), alta DATE);" +
                "INSERT INTO clientes VALUES (1, 'C1', 'Ana', NULL, '2024-01-01'), (2, 'C2', 'Luis', NULL, NULL);" +
                "CREATE TABLE clientes_bak (id INT, codigo VARCHAR(10), nombre VARCHAR(100), notas VARCHAR(50), alta DATE, lsysDateInsert TIMESTAMP, " +
                "lsysUserInsert VARCHAR(50), lsysDateUpdate TIMESTAMP, lsysUserUpdate VARCHAR(50), lsysDateDelete TIMESTAMP, lsysUserDelete VARCHAR(50))");
            // Clearing before inserting removes catalog rows left by a run that never reached
            // Dispose, so name-based lookups only see this run's rows.
            Limpiar();
            // The server row reuses the Entorno connection values, so espejo_volcados is created
            // where Sql can later inspect it.
            int servidor = Id("INSERT INTO servidores (nombre, ip, puerto, usuario, password) VALUES ('espejo_volcados', @p0, @p1, @p2, @p3)", Servidor, Puerto, Usuario, Password);
            // Both connections point at the same PostgreSQL database; only the catalog name and
            // modelo_bak differ, and both names start with origen_volcados so Limpiar's LIKE finds
            // them.
            Conexion = NuevaConexion(servidor, "origen_volcados", false);
            ConexionBak = NuevaConexion(servidor, "origen_volcados_bak", true);
            Sql("CREATE DATABASE IF NOT EXISTS espejo_volcados");
        }

        /// <summary>
        /// Writes one connection and everything the app would have discovered for it: parameter
        /// values, schema public, tables clientes and clientes_bak, and their fields. Returns the
        /// new conexiones id.
        /// </summary>
        int NuevaConexion(int servidor, string nombre, bool bak)
        {
            int c = Id("INSERT INTO conexiones (nombre, id_servidor_destino, id_driver, modelo_bak) VALUES (@p0, @p1, 1, @p2)", nombre, servidor, bak);
            Sql("INSERT INTO conexiones_parametros_valores VALUES (@p0, 1, '127.0.0.1'), (@p0, 2, '5432'), (@p0, 3, 'origen_volcados'), " +
                "(@p0, 4, 'importador'), (@p0, 5, 'importador')", c);
            int e = Id("INSERT INTO esquemas (id_conexion, nombre) VALUES (@p0, 'public')", c);
            int t = Id("INSERT INTO tablas (id_esquema, nombre) VALUES (@p0, 'clientes')", e);
            // alta is deliberately not cataloged, so the analysis dialog sees it in the source
            // with en_volcado false and can add it.
            Sql("INSERT INTO campos (id_tabla, nombre, tipo, posicion) VALUES (@p0, 'id', 'integer', 1), (@p0, 'codigo', 'character varying', 2), " +
                "(@p0, 'nombre', 'character varying', 3), (@p0, 'notas', 'character varying', 4)", t);
            t = Id("INSERT INTO tablas (id_esquema, nombre) VALUES (@p0, 'clientes_bak')", e);
            // Only id is cataloged for clientes_bak.
            Sql("INSERT INTO campos (id_tabla, nombre, tipo, posicion) VALUES (@p0, 'id', 'integer', 1)", t);
            return c;
        }


        /// <summary>
        /// Deletes dependent rows before the rows they point to. The mias subquery reads
        /// conexiones, so conexiones must go after every statement that uses it or those statements
        /// would match nothing and leave orphans. The variables pattern covers both cod_volcados
        /// and cod_volcados0.
        /// </summary>
        static void Limpiar()
        {
            const string mias = "(SELECT id_conexion FROM conexiones WHERE nombre LIKE 'origen_volcados%')";
            Sql("DELETE FROM programas_volcados WHERE id_volcado IN (SELECT id_volcado FROM volcados WHERE id_conexion IN " + mias + ");" +
                "DELETE FROM programas WHERE id_conexion IN " + mias + ";" +
                "DELETE FROM volcados_campos WHERE id_volcado IN (SELECT id_volcado FROM volcados WHERE id_conexion IN " + mias + ");" +
                "DELETE FROM volcados WHERE id_conexion IN " + mias + ";" +
                "DELETE FROM campos WHERE id_tabla IN (SELECT t.id_tabla FROM tablas t JOIN esquemas e USING (id_esquema) WHERE e.id_conexion IN " + mias + ");" +
                "DELETE FROM tablas WHERE id_esquema IN (SELECT id_esquema FROM esquemas WHERE id_conexion IN " + mias + ");" +
                "DELETE FROM esquemas WHERE id_conexion IN " + mias + ";" +
                "DELETE FROM conexiones_parametros_valores WHERE id_conexion IN " + mias + ";" +
                "DELETE FROM conexiones WHERE nombre LIKE 'origen_volcados%';" +
                "DELETE FROM servidores WHERE nombre = 'espejo_volcados'; DELETE FROM variables WHERE nombre LIKE 'cod_volcados%';" +
                "DROP DATABASE IF EXISTS espejo_volcados");
        }

        /// <summary>
        /// Runs once, after the last test in the class.
        /// </summary>
        public void Dispose() => Limpiar();
    }

    public class VolcadosTests : IClassFixture<DatosVolcados>
    {
        /// <summary>
        /// Same fixture instance for every test, so tests must find their rows by id rather than
        /// assume an empty catalog.
        /// </summary>
        readonly DatosVolcados d;
        public VolcadosTests(DatosVolcados d) { this.d = d; }



        /// <summary>
        /// Looks the button up by control name under raiz and raises Click through PerformClick, as
        /// a user click would.
        /// </summary>
        static void Clic(Control raiz, string nombre) => Control<Button>(raiz, nombre).PerformClick();

        /// <summary>
        /// Invokes a protected On... method, since grid events like cell double click have no
        /// public way to raise them. A misspelled name makes GetMethod return null and Invoke fail
        /// with NullReferenceException.
        /// </summary>
        static void Evento(Control c, string metodo, object args) =>
            c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new[] { args });

        /// <summary>Conexiones (navegación) → doble clic en la conexión → botón Volcados.</summary>
        static VolcadosUserControl Abrir(MainForm f, int conexion, out ConexionesUserControl conexiones)
        {
            // Navigating to Conexiones first gives a known starting view even when a volcados view
            // is already shown.
            Control<Button>(f, "NavConexionesButton").PerformClick();
            // Single requires exactly one ConexionesUserControl in MainPanel_.
            conexiones = f.MainPanel_.Controls.OfType<ConexionesUserControl>().Single();
            DobleClic(Control<DataGridView>(conexiones, "DataGridView"), conexion);
            Clic(conexiones, "VolcadosButton");
            var v = f.MainPanel_.Controls.OfType<VolcadosUserControl>().Single();
            // The list grid may be bound after the clicks return, so Esperar polls until
            // DataSource is set.
            Assert.True(Esperar(() => Control<DataGridView>(v, "DataGridView").DataSource != null));
            return v;
        }

        /// <summary>Doble clic en la fila de la rejilla con ese Id.</summary>
        static void DobleClic(DataGridView grid, int id)
        {
            // fila is a function so each call rescans the current rows, because a rebind replaces
            // them. Convert.ToInt32 accepts whatever numeric type the Id cell holds.
            Func<DataGridViewRow> fila = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => Convert.ToInt32(r.Cells["Id"].Value) == id);
            Assert.True(Esperar(() => fila() != null));
            // Selecting the row first lets a handler that reads the current selection see the
            // intended row.
            fila().Selected = true;
            // Column 0 and the found row's index form the event args the grid would raise for a
            // double click there.
            Evento(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, fila().Index));
        }

        /// <summary>
        /// Double-clicking a volcado row opens it for editing, which the tests detect by the button
        /// text Guardar.
        /// </summary>
        static void Editar(VolcadosUserControl v, int id) => DobleClic(Control<DataGridView>(v, "DataGridView"), id);

        /// <summary>Lanza abrir y, cuando se muestra el diálogo T, hace accion en él (los fallos salen después).</summary>
        static void ConDialogo<T>(Action abrir, Action<T> accion) where T : Form
        {
            // fallo and visto carry results out of the Tick handler, which runs while abrir is
            // still blocked.
            Exception fallo = null;
            bool visto = false;
            // A WinForms Timer ticks on the UI thread. While abrir is inside ShowDialog the modal
            // loop keeps pumping messages, so Tick still runs and can act on the dialog.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (dlg == null) return;
                // Stopping before accion makes it run once, even if accion itself opens more
                // message boxes that keep the loop pumping.
                t.Stop();
                visto = true;
                // Closing the dialog on failure ends ShowDialog so abrir returns; the exception is
                // rethrown afterwards on the test's own call.
                try { accion(dlg); } catch (Exception ex) { fallo = ex; dlg.Close(); }
            };
            t.Start();
            abrir();
            // Also covers the case where the dialog never showed and the timer is still armed.
            t.Stop();
            if (fallo != null) throw new Exception(typeof(T).Name + ": " + fallo.Message, fallo);
            // visto false means abrir returned without T ever becoming visible.
            Assert.True(visto, typeof(T).Name + " no se abrió");
        }

        /// <summary>Responde Sí al siguiente MessageBox.</summary>
        static void ResponderSi()
        {
            // Arms a timer and returns at once, so it must be called before the click that shows
            // the message box. Each call answers one box, because the timer stops after the first
            // match.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // Matches any visible form whose type name contains MessageBox; setting
                // DialogResult on a modal form closes it with that result.
                var m = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name.Contains("MessageBox"));
                if (m == null) return;
                t.Stop();
                m.DialogResult = DialogResult.Yes;
            };
            t.Start();
        }

        /// <summary>
        /// Creates a volcado straight in the catalog, bypassing the UI: clientes of the given
        /// connection to espejo_volcados.clientes. Both statements run in one batch so
        /// LAST_INSERT_ID reads this insert.
        /// </summary>
        int NuevoVolcado(int conexion, params string[] campos)
        {
            int id = Convert.ToInt32(Sql("INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino) " +
                "SELECT @p0, t.id_tabla, 'espejo_volcados', 'clientes' FROM tablas t JOIN esquemas e USING (id_esquema) " +
                "WHERE e.id_conexion = @p0 AND t.nombre = 'clientes'; SELECT LAST_INSERT_ID()", conexion).Rows[0][0]);
            // FIND_IN_SET matches each cataloged field name against the joined list, e.g. ("id",
            // "codigo") gives "id,codigo" and adds those two fields; names not in the catalog,
            // such as alta, are silently skipped.
            Sql("INSERT INTO volcados_campos (id_volcado, id_campo, nombre_destino) SELECT @p0, c.id_campo, c.nombre FROM campos c " +
                "JOIN volcados v ON v.id_tabla = c.id_tabla WHERE v.id_volcado = @p0 AND FIND_IN_SET(c.nombre, @p1)", id, string.Join(",", campos));
            return id;
        }

        /// <summary>
        /// Recreates the destination with no primary key, no unique codigo, an extra ix_nombre
        /// index and no alta column. These are the differences the analysis and key tests expect.
        /// Its two rows match the source.
        /// </summary>
        static void EspejoClientes() => Sql("DROP TABLE IF EXISTS espejo_volcados.clientes;" +
            "CREATE TABLE espejo_volcados.clientes (id INT NOT NULL, codigo VARCHAR(10), nombre VARCHAR(100), notas VARCHAR(50), KEY ix_nombre (nombre));" +
            "INSERT INTO espejo_volcados.clientes VALUES (1, 'C1', 'Ana', NULL), (2, 'C2', 'Luis', NULL)");

        /// <summary>
        /// filtro is spliced into the SQL as raw text; the default "1" keeps every field. Sorting
        /// makes array comparisons independent of insert order.
        /// </summary>
        static string[] Campos(int volcado, string filtro = "1") =>
            Sql("SELECT nombre_destino FROM volcados_campos WHERE id_volcado = @p0 AND " + filtro + " ORDER BY 1", volcado).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();

        /// <summary>
        /// Columns of the mirror clientes table, sorted by name, read from information_schema.
        /// </summary>
        static string[] ColumnasEspejo() =>
            Sql("SELECT column_name FROM information_schema.columns WHERE table_schema = 'espejo_volcados' AND table_name = 'clientes' ORDER BY 1")
                .Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();

        [Fact]
        public void Crear_listar_editar_y_eliminar_volcados_y_Atras_vuelve_a_Conexiones()
        {
            using (var f = Conectado())
            {
                // Opening Volcados hides the Conexiones view instead of removing it.
                var v = Abrir(f, d.Conexion, out var conexiones);
                Assert.False(conexiones.Visible);
                Clic(v, "NewButton");
                var tabla = Control<ComboBox>(v, "TablaComboBox");
                // Selecting clientes_bak and pressing New again must reset the table combo to no
                // selection.
                tabla.SelectedIndex = tabla.FindStringExact("public.clientes_bak");
                Clic(v, "NewButton");
                Assert.Equal(-1, tabla.SelectedIndex);
                tabla.SelectedIndex = tabla.FindStringExact("public.clientes");
                var campos = Control<CheckedListBox>(v, "CamposCheckedListBox");
                // Picking a table checks all of its fields by default.
                Assert.Equal(campos.Items.Count, campos.CheckedItems.Count);
                // Keeps id, codigo and nombre and unchecks notas.
                for (int i = 0; i < campos.Items.Count; i++) campos.SetItemChecked(i, "id codigo nombre".Split().Contains(campos.Items[i]));
                // The destination table name defaults to the source table name.
                Assert.Equal("clientes", Control<TextBox>(v, "TablaDestinoTextBox").Text);
                Control<TextBox>(v, "EsquemaDestinoTextBox").Text = "espejo_volcados";
                Clic(v, "AddUpdateButton");
                Assert.Equal("Volcado agregado correctamente", Mensaje(f));
                // Newest volcado of this connection, i.e. the one just added.
                var fila = Sql("SELECT * FROM volcados WHERE id_conexion = @p0 ORDER BY id_volcado DESC LIMIT 1", d.Conexion).Rows[0];
                int id = (int)fila["id_volcado"];
                Assert.Equal("espejo_volcados.clientes", fila["esquema_destino"] + "." + fila["tabla_destino"]);
                // borrado_previo defaults to true when the check box is never touched.
                Assert.True((bool)fila["borrado_previo"]);
                Assert.Equal(new[] { "codigo", "id", "nombre" }, Campos(id));

                // Listado y edición al volver a entrar.
                v = Abrir(f, d.Conexion, out conexiones);
                Editar(v, id);
                Assert.Equal("Guardar", Control<Button>(v, "AddUpdateButton").Text);
                campos = Control<CheckedListBox>(v, "CamposCheckedListBox");
                Assert.Equal(new[] { "codigo", "id", "nombre" }, campos.CheckedItems.Cast<string>().OrderBy(n => n));
                // Unchecking nombre and checking notas turns the saved field set into codigo, id,
                // notas.
                campos.SetItemChecked(campos.Items.IndexOf("nombre"), false);
                campos.SetItemChecked(campos.Items.IndexOf("notas"), true);
                Control<TextBox>(v, "TablaDestinoTextBox").Text = "clientes_copia";
                Control<ComboBox>(v, "CampoIncrementalComboBox").SelectedItem = "id";
                Control<CheckBox>(v, "BorradoPrevioCheck").Checked = false;
                Clic(v, "AddUpdateButton");
                fila = Sql("SELECT * FROM volcados WHERE id_volcado = @p0", id).Rows[0];
                Assert.Equal("clientes_copia", fila["tabla_destino"]);
                Assert.Equal("id", fila["campo_incremental"]);
                Assert.False((bool)fila["borrado_previo"]);
                Assert.Equal(new[] { "codigo", "id", "notas" }, Campos(id));

                // ResponderPregunta must be armed before the delete click, which asks for
                // confirmation.
                ResponderPregunta(true);
                Clic(v, "DeleteButton");
                Assert.Equal(0L, Sql("SELECT COUNT(*) FROM volcados WHERE id_volcado = @p0", id).Rows[0][0]);
                // The grid refresh can lag the delete, so Esperar polls until no row carries the
                // deleted id.
                Assert.True(Esperar(() => Control<DataGridView>(v, "DataGridView").Rows.Cast<DataGridViewRow>().All(r => (int)r.Cells["Id"].Value != id)));

                // Atras disposes the volcados control, removes it from MainPanel_ and shows
                // Conexiones again.
                Clic(v, "AtrasButton");
                Assert.True(conexiones.Visible);
                Assert.True(v.IsDisposed);
                Assert.DoesNotContain(v, f.MainPanel_.Controls.Cast<Control>());
            }
        }

        [Fact]
        public void Condicion_con_campos_operadores_y_variables_y_texto_libre()
        {
            // Starts from a volcado with id and codigo, so codigo is offered in the field combo.
            int id = NuevoVolcado(d.Conexion, "id", "codigo");
            // Seeded with the cod_volcados prefix so Limpiar removes it.
            Sql("INSERT INTO variables (nombre, valor, is_sql) VALUES ('cod_volcados0', 'SELECT 1', 1)");
            using (var f = Conectado())
            {
                var v = Abrir(f, d.Conexion, out _);
                Editar(v, id);
                ConDialogo<EditarCondicionForm>(() => Clic(v, "CondicionButton"), c =>
                {
                    // The field picker is taken as the first DropDownList combo in the dialog.
                    var campos = Todos(c).OfType<ComboBox>().First(x => x.DropDownStyle == ComboBoxStyle.DropDownList);
                    campos.SelectedItem = "codigo";
                    // Inserting the field and then "=" builds the start of the condition, codigo
                    // =.
                    PorTexto<Button>(c, "Insertar campo").PerformClick();
                    PorTexto<Button>(c, "=").PerformClick();
                    var operadores = Todos(c).OfType<FlowLayoutPanel>().Single();
                    // Each operator button and the panel itself must end within their parent's
                    // client height, so nothing is clipped at the bottom.
                    Assert.All(operadores.Controls.Cast<Control>().Concat(new[] { operadores }), b => Assert.InRange(b.Bottom, 0, b.Parent.ClientSize.Height));

                    var nombre = Control<ComboBox>(c, "VariableComboBox");
                    var valor = Control<TextBox>(c, "VariableTextBox");
                    // An empty variable name is rejected with a message and nothing is saved.
                    nombre.Text = "";
                    Clic(c, "AgregarGuardarVariableButton");
                    Assert.Equal("Se debe definir un nombre para la variable", Mensaje(f));

                    nombre.Text = "cod_volcados";
                    valor.Text = "SELECT 'C1'";
                    Clic(c, "AgregarGuardarVariableButton");
                    Assert.Equal("SELECT 'C1'", Sql("SELECT valor FROM variables WHERE nombre = 'cod_volcados'").Rows[0][0]);
                    // Elegida de la lista: muestra su valor y pasa a guardar (G) y eliminar.
                    Clic(c, "NuevaVariableButton");
                    // New clears the variable selection.
                    Assert.Equal(-1, nombre.SelectedIndex);
                    nombre.SelectedIndex = nombre.FindStringExact("cod_volcados");
                    // One string checks three things at once: the value shown, the button switched
                    // to G (save), and the delete button visible.
                    Assert.Equal("SELECT 'C1' G True", valor.Text + " " + Control<Button>(c, "AgregarGuardarVariableButton").Text + " " + Control<Button>(c, "EliminarVariableButton").Visible);
                    valor.Text = "SELECT 'C2'";
                    Clic(c, "AgregarGuardarVariableButton");
                    Assert.Equal("Variable guardada correctamente", Mensaje(f));
                    Assert.Equal("SELECT 'C2'", Sql("SELECT valor FROM variables WHERE nombre = 'cod_volcados'").Rows[0][0]);
                    // The variable is inserted into the condition before being deleted; the saved
                    // condition keeps the $cod_volcados$ reference anyway.
                    Clic(c, "InsertarVariableButton");
                    Clic(c, "EliminarVariableButton");
                    Assert.Equal(0L, Sql("SELECT COUNT(*) FROM variables WHERE nombre = 'cod_volcados'").Rows[0][0]);
                    Clic(c, "AceptarButton");
                });
                // The condition dialog's Aceptar writes the built text to volcados.condicion.
                Assert.Equal("codigo = $cod_volcados$", Sql("SELECT condicion FROM volcados WHERE id_volcado = @p0", id).Rows[0][0]);

                ConDialogo<EditarTextoForm>(() => Clic(v, "TextoButton"), t =>
                {
                    Control<TextBox>(t, "EditarTextBox").Text = "Clientes activos";
                    Clic(t, "AceptarButton");
                });
                Assert.Equal("Clientes activos", Sql("SELECT texto FROM volcados WHERE id_volcado = @p0", id).Rows[0][0]);
            }
        }

        [Fact]
        public void Volcado_nuevo_en_conexion_Bak_toma_el_incremental_de_X_Bak_y_la_clave_de_X()
        {
            using (var f = Conectado())
            {
                // This connection has modelo_bak set, so saving a new volcado runs the _Bak step
                // and reports a message starting with Modelo _Bak.
                var v = Abrir(f, d.ConexionBak, out _);
                foreach (var tabla in new[] { "clientes", "clientes_bak" })
                {
                    Clic(v, "NewButton");
                    var combo = Control<ComboBox>(v, "TablaComboBox");
                    combo.SelectedIndex = combo.FindStringExact("public." + tabla);
                    Control<TextBox>(v, "EsquemaDestinoTextBox").Text = "espejo_volcados";
                    Clic(v, "AddUpdateButton");
                    // On timeout the failure text includes every volcado's id and tabla_bak, to
                    // show what the _Bak step did.
                    Assert.True(Esperar(() => Mensaje(f).StartsWith("Modelo _Bak")), tabla + ": " + Mensaje(f) + "|" + Sql("SELECT GROUP_CONCAT(CONCAT_WS(',', id_volcado, tabla_bak)) FROM volcados").Rows[0][0]);
                }
                // La gemela de clientes_bak no existe: ese volcado queda como se creó.
                Assert.StartsWith("Modelo _Bak: no existe en el origen clientes_bak_Bak", Mensaje(f));
                // Ordered by id: row 0 is the clientes volcado, row 1 the clientes_bak one.
                var filas = Sql("SELECT v.id_volcado, v.tabla_bak, v.borrado_previo FROM volcados v WHERE v.id_conexion = @p0 ORDER BY 1", d.ConexionBak).Rows;
                // The clientes volcado got clientes_bak as its bak table, borrado_previo off, and
                // id as its only key field.
                Assert.Equal("clientes_bak", filas[0]["tabla_bak"]);
                Assert.False((bool)filas[0]["borrado_previo"]);
                Assert.Equal(new[] { "id" }, Campos((int)filas[0]["id_volcado"], "es_clave = 1"));
                // clientes_bak_Bak does not exist in the source, so that volcado keeps a NULL
                // tabla_bak.
                Assert.Equal(DBNull.Value, filas[1]["tabla_bak"]);
                // The form still shows the last volcado saved.
                Assert.Equal("clientes_bak", Control<TextBox>(v, "TablaDestinoTextBox").Text);
            }
        }

        [Fact]
        public void Analizar_columnas_excluye_vacias_del_volcado_y_del_destino_e_incluye_nuevas()
        {
            // Every cataloged field is in the volcado, alta is not, since it is not cataloged.
            int id = NuevoVolcado(d.Conexion, "id", "codigo", "nombre", "notas");
            EspejoClientes();
            using (var f = Conectado())
            {
                var v = Abrir(f, d.Conexion, out _);
                Editar(v, id);
                ConDialogo<AnalizarColumnasForm>(() => Clic(v, "AnalizarButton"), a =>
                {
                    var grid = Todos(a).OfType<DataGridView>().First();
                    // Reads the DataRow behind the grid for a column name, so checks use the bound
                    // values rather than formatted cells.
                    Func<string, DataRow> fila = col => ((DataView)grid.DataSource).Table.Rows.Cast<DataRow>().First(r => (string)r["Columna"] == col);
                    // Waits until the button is usable, clears DataSource so the next wait detects
                    // a new binding, then clicks and waits for both the binding and the button to
                    // come back.
                    Action<string> analizar = lado =>
                    {
                        var boton = PorTexto<Button>(a, "Analizar " + lado);
                        Assert.True(Esperar(() => boton.Enabled));
                        grid.DataSource = null;
                        boton.PerformClick();
                        Assert.True(Esperar(() => grid.DataSource != null && boton.Enabled), lado);
                    };
                    analizar("ORIGEN");
                    // Five rows: the four cataloged columns plus alta, which exists only in the
                    // source.
                    Assert.Equal(5, grid.Rows.Count);
                    Assert.Equal(new object[] { true, true, true }, new[] { "Vacia", "en_volcado", "Incluir" }.Select(c => fila("notas")[c]));
                    Assert.Equal("PK", fila("id")["PK"]);
                    Assert.Equal("UQ", fila("codigo")["Indice"]);
                    // 4 matches the longest nombre value, Luis, against Ana with 3.
                    Assert.Equal(4L, fila("nombre")["Long. recom."]);
                    Assert.False((bool)fila("alta")["en_volcado"]);
                    // alta is not empty because one row has a date.
                    Assert.False((bool)fila("alta")["Vacia"]);

                    fila("notas")["Incluir"] = false;
                    // With DROP COLUMN checked, excluding notas also removes it from the mirror
                    // table.
                    PorTexto<CheckBox>(a, "al excluir, eliminarlas también del DESTINO (DROP COLUMN)").Checked = true;
                    ResponderSi();
                    PorTexto<Button>(a, "Excluir del volcado las DESMARCADAS (en volcado)").PerformClick();
                    // Passes once the volcado is down to three fields and the result message
                    // shows.
                    Assert.True(Esperar(() => Campos(id).Length == 3 && Mensaje(f).StartsWith("Columnas excluidas")), Mensaje(f));
                    Assert.DoesNotContain("notas", ColumnasEspejo());

                    // After the exclusion the grid is rebound; the include button must be enabled
                    // before use.
                    Assert.True(Esperar(() => grid.DataSource != null && PorTexto<Button>(a, "Incluir en el volcado las MARCADAS (nuevas con datos)").Enabled));
                    fila("alta")["Incluir"] = true;
                    ResponderSi();
                    PorTexto<Button>(a, "Incluir en el volcado las MARCADAS (nuevas con datos)").PerformClick();
                    Assert.True(Esperar(() => Mensaje(f).StartsWith("Columnas añadidas")), Mensaje(f));
                    Assert.StartsWith("Columnas añadidas al volcado: 1.", Mensaje(f));
                    Assert.Contains("alta", Campos(id));
                    Assert.Contains("alta", ColumnasEspejo());
                    // Including alta also creates its catalog field, with the date type taken from
                    // the source.
                    Assert.Equal("date", Sql("SELECT c.tipo FROM campos c JOIN volcados v USING (id_tabla) WHERE v.id_volcado = @p0 AND c.nombre = 'alta'", id).Rows[0][0]);

                    analizar("DESTINO");
                    // After the drop and the add, the destination has alta, codigo, id and nombre,
                    // all in the volcado.
                    Assert.Equal(new[] { "alta", "codigo", "id", "nombre" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Columna"].Value).OrderBy(c => c));
                    Assert.True(grid.Rows.Cast<DataGridViewRow>().All(r => (bool)r.Cells["en_volcado"].Value));
                    // ix_nombre, a plain index on the mirror, is reported as IDX.
                    Assert.Equal("IDX", fila("nombre")["Indice"]);
                    a.Close();
                });
                // Back in the edit form the field list reflects the changes: id, codigo, nombre
                // and alta checked.
                Assert.Equal(4, Control<CheckedListBox>(v, "CamposCheckedListBox").CheckedItems.Count);
            }
        }

        [Fact]
        public void Comparar_claves_crea_la_PK_que_falta_y_quita_el_indice_que_sobra_en_destino()
        {
            // Leaving codigo out puts the source UNIQUE on a column outside the volcado.
            int id = NuevoVolcado(d.Conexion, "id", "nombre");
            EspejoClientes();
            using (var f = Conectado())
            {
                var v = Abrir(f, d.Conexion, out _);
                Editar(v, id);
                ConDialogo<AnalizarColumnasForm>(() => Clic(v, "AnalizarButton"), a =>
                {
                    // Key comparison lives on the second tab; its grid is the last DataGridView in
                    // the dialog.
                    Todos(a).OfType<TabControl>().First().SelectedIndex = 1;
                    var grid = Todos(a).OfType<DataGridView>().Last();
                    var aviso = Todos(a).OfType<Label>().First(l => l.Text.StartsWith("Pulsa \"Comparar"));
                    Func<System.Collections.Generic.List<ComparacionClave>> claves = () => (System.Collections.Generic.List<ComparacionClave>)grid.DataSource;
                    // Index lookup by key type, recomputed on each call because every action
                    // replaces the list.
                    Func<string, int> fila = tipo => claves().FindIndex(k => k.Tipo == tipo);
                    PorTexto<Button>(a, "Comparar claves origen ↔ destino").PerformClick();
                    Assert.True(Esperar(() => grid.DataSource != null));
                    // Three rows in this order: the UNIQUE out of scope, the PRIMARY missing in
                    // destination with a create action, and the mirror's ix_nombre with a remove
                    // action.
                    Assert.Equal(new[] { "UNIQUE codigo Columnas fuera del volcado ", "PRIMARY id Falta en destino crear", "INDEX nombre Sobra en destino quitar" },
                        claves().Select(k => k.Tipo + " " + k.Columnas + " " + k.Estado + " " + k.Accion));
                    Assert.Contains("no están en el volcado: codigo", aviso.Text);
                    Assert.Contains("no únicos", aviso.Text);

                    ResponderSi();
                    // Clicking the colCrear cell of the PRIMARY row runs the create; ResponderSi
                    // answers its confirmation.
                    Evento(grid, "OnCellContentClick", new DataGridViewCellEventArgs(grid.Columns["colCrear"].Index, fila("PRIMARY")));
                    // After creating it, the comparison reruns and the PRIMARY row turns to
                    // Coincide.
                    Assert.True(Esperar(() => Mensaje(f) == "Clave creada en destino." && grid.DataSource != null && claves()[fila("PRIMARY")].Estado == "Coincide"), Mensaje(f));
                    Assert.Equal(1L, Sql("SELECT COUNT(*) FROM information_schema.statistics WHERE table_schema = 'espejo_volcados' AND index_name = 'PRIMARY'").Rows[0][0]);

                    ResponderSi();
                    Evento(grid, "OnCellContentClick", new DataGridViewCellEventArgs(grid.Columns["colQuitar"].Index, fila("INDEX")));
                    // Once ix_nombre is dropped the INDEX row disappears, leaving two rows.
                    Assert.True(Esperar(() => Mensaje(f) == "Clave quitada en destino." && claves().Count == 2), Mensaje(f));
                    Assert.Equal(0L, Sql("SELECT COUNT(*) FROM information_schema.statistics WHERE table_schema = 'espejo_volcados' AND index_name = 'ix_nombre'").Rows[0][0]);
                    a.Close();
                });
            }
        }

        [Fact]
        public void Sin_campos_o_con_el_volcado_en_un_programa_no_se_guarda_ni_se_borra()
        {
            int id = NuevoVolcado(d.Conexion, "id");
            // The program links this volcado through programas_volcados, which is what blocks its
            // deletion later.
            int programa = Convert.ToInt32(Sql("INSERT INTO programas (nombre, fh_inicio, id_conexion, id_periodicidad) VALUES ('volcados', NOW(), @p0, 2);" +
                "SELECT LAST_INSERT_ID()", d.Conexion).Rows[0][0]);
            Sql("INSERT INTO programas_volcados (id_programa, id_volcado) VALUES (@p0, @p1)", programa, id);
            using (var f = Conectado())
            {
                var v = Abrir(f, d.Conexion, out _);
                Editar(v, id);
                var campos = Control<CheckedListBox>(v, "CamposCheckedListBox");
                // Unchecking the only field leaves none, so saving is refused and the catalog
                // keeps id.
                campos.SetItemChecked(campos.Items.IndexOf("id"), false);
                Clic(v, "AddUpdateButton");
                Assert.Equal("Faltan campos por completar", Mensaje(f));
                Assert.Equal(new[] { "id" }, Campos(id));

                // The delete is confirmed, yet it fails because a program still uses the volcado,
                // and its fields remain.
                ResponderPregunta(true);
                Clic(v, "DeleteButton");
                Assert.StartsWith("No se pudo eliminar el volcado", Mensaje(f));
                Assert.Equal(new[] { "id" }, Campos(id));
            }
        }
    }
}
