/*
 * Tests that drive the discovery screen of a connection through a live MainForm. Each test logs in
 * with Conectado and goes to the connections list. It opens a connection by double-clicking its
 * grid row, then presses Configuración to reach the discovery control. The helpers find controls
 * by name and call protected handlers such as OnCellDoubleClick or OnNodeMouseClick by reflection,
 * so the screens react as they would to the mouse. Discovery runs in the background, so checks
 * poll with Esperar while the message loop is pumped. Results are checked on screen and through
 * Cuenta and Sql against the central database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.DescubrimientoDatos;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one DescubrimientoDatos for the whole class and pass it to
    /// the constructor, so d.Pg, d.My and d.IdServidor are shared by every test; tests that need a
    /// catalogue of their own create a connection with a distinct name through d.Conexion.
    /// </summary>
    public class DescubrimientoTests : IClassFixture<DescubrimientoDatos>
    {
        readonly DescubrimientoDatos d;
        public DescubrimientoTests(DescubrimientoDatos d) { this.d = d; }

        /// <summary>Conexiones (navegación) → doble clic en la conexión.</summary>
        static ConexionesUserControl Conexiones(MainForm f, int id)
        {
            // The navigation button swaps the main panel to the connections list; Single then
            // requires exactly one ConexionesUserControl there, so a leftover control fails the
            // lookup.
            Control<Button>(f, "NavConexionesButton").PerformClick();
            var c = f.MainPanel_.Controls.OfType<ConexionesUserControl>().Single();
            var grid = Control<DataGridView>(c, "DataGridView");
            // The row lookup is a closure, not a value, because the grid may still be loading; it
            // is evaluated on every poll and again after the wait, comparing the Id cell converted
            // to int.
            Func<DataGridViewRow> fila = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => Convert.ToInt32(r.Cells["Id"].Value) == id);
            Assert.True(Esperar(() => fila() != null));
            // The row is selected and then OnCellDoubleClick is invoked with column 0 and that
            // row's index, which is what a double-click on it would raise.
            fila().Selected = true;
            Evento(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, fila().Index));
            return c;
        }

        /// <summary>… y botón Configuración: la pantalla de descubrimiento de la conexión.</summary>
        static ConfiguracionConexionUserControl Abrir(MainForm f, int id)
        {
            // Configuración is pressed on the connections control just opened, and Eventos pumps
            // 100 ms of messages so the panel switch completes before Single looks for the
            // discovery control.
            Pulsar(Conexiones(f, id), "ConfiguracionButton");
            Eventos();
            return f.MainPanel_.Controls.OfType<ConfiguracionConexionUserControl>().Single();
        }

        static void Pulsar(Control raiz, string nombre) => Control<Button>(raiz, nombre).PerformClick();
        /// <summary>El paso en curso ha terminado: los botones vuelven a estar activos.</summary>
        static bool Listo(Control uc)
        {
            // Pumps 200 ms of messages and then reads AtrasButton.Enabled; callers poll it inside
            // Esperar, so a step counts as finished only once the buttons are active again.
            Eventos(200);
            return Control<Button>(uc, "AtrasButton").Enabled;
        }
        static DataGridView Grid(Control uc) => Control<DataGridView>(uc, "DataGridView");
        static TreeView Arbol(Control uc) => Control<TreeView>(uc, "EsquemasTablasTreeView");
        /// <summary>
        /// Flattens the tree depth-first, each node followed by its descendants, and returns the
        /// first whose Text matches exactly; First throws when nothing matches, so callers wait for
        /// the node before calling this.
        /// </summary>
        static TreeNode Nodo(TreeNodeCollection nodos, string texto) =>
            nodos.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodos(n.Nodes))).First(n => n.Text == texto);
        /// <summary>
        /// Lazy enumeration of every node at any depth, parents before children; each pass reads
        /// the tree as it is at that moment, which is what lets Esperar see it change.
        /// </summary>
        static IEnumerable<TreeNode> Nodos(TreeNodeCollection nodos) => nodos.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodos(n.Nodes)));

        /// <summary>Lanza un evento protegido del control, como lo haría el ratón.</summary>
        static void Evento(Control c, string metodo, object e) =>
            c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });

        /// <summary>
        /// A single left click at (0,0) on node n, routed through the protected OnNodeMouseClick so
        /// the control's NodeMouseClick handlers run.
        /// </summary>
        static void ClicNodo(TreeView tv, TreeNode n) =>
            Evento(tv, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 1, 0, 0));

        /// <summary>
        /// lanzar is run three times: cancelled at once, run to completion, then repeated to prove
        /// that a second full discovery leaves the stored counts unchanged.
        /// </summary>
        [Fact]
        public void Descubrir_todo_muestra_progreso_cancela_cierra_y_no_duplica()
        {
            int id = d.Conexion("Origen descubrimiento PG todo", 1, PgHost, 5432, BasePg);
            using (var f = Conectado())
            {
                var uc = Abrir(f, id);
                Form prog = null;
                Button boton = null;
                Action lanzar = () =>
                {
                    Pulsar(uc, "DescubrirTodoButton");
                    // The progress window is located among the open forms by its title prefix, and
                    // it must contain exactly one button, which reads Cerrar once the run has
                    // ended.
                    prog = Application.OpenForms.Cast<Form>().First(x => x.Text.StartsWith("Descubrir TODO"));
                    boton = Todos(prog).OfType<Button>().Single();
                    // InRange checks that Right lies between Width and the parent's client width,
                    // meaning Left is not negative and the button does not spill past its panel.
                    Assert.InRange(boton.Right, boton.Width, boton.Parent.ClientSize.Width);   // a la vista en su panel
                };

                lanzar();
                // Cancelling right after launch must leave zero tables stored for this connection,
                // and the log must mention the cancellation.
                boton.PerformClick();                              // Cancelar
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                Assert.Contains("cancelado", Todos(prog).OfType<TextBox>().Single().Text);
                Assert.Equal(0, Cuenta("tablas", id));
                // Cerrar disposes the window; Eventos gives the close time to be processed before
                // IsDisposed is read.
                boton.PerformClick();                              // Cerrar
                Eventos();
                Assert.True(prog.IsDisposed);

                lanzar();
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                string log = Todos(prog).OfType<TextBox>().Single().Text;
                Assert.Contains("Esquema maestros", log);
                Assert.Contains("ventas.pedidos: 5 campos", log);
                // The success text goes to the main form's MensajeLabel, apart from the log, and
                // may arrive after the button caption changes, so it is awaited separately.
                Assert.True(Esperar(() => Mensaje(f) == "Descubrimiento realizado correctamente"));
                boton.PerformClick();
                // A complete run stores 2 schemas, 4 tables and 12 fields, and the grid on the
                // discovery screen then shows one row per field.
                Assert.Equal(2, Cuenta("esquemas", id));
                Assert.Equal(4, Cuenta("tablas", id));
                Assert.Equal(12, Cuenta("campos", id));
                Assert.True(Esperar(() => Grid(uc).Rows.Count == 12));
                Assert.Contains(Grid(uc).Rows.Cast<DataGridViewRow>(), r => r.Cells["campo"].Value.ToString() == "id_cliente" && r.Cells["tabla"].Value.ToString() == "pedidos");

                // Third run over the same source: tables and fields must stay at 4 and 12, with no
                // duplicates.
                lanzar();
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                boton.PerformClick();
                Assert.Equal(4, Cuenta("tablas", id));
                Assert.Equal(12, Cuenta("campos", id));
            }
        }

        /// <summary>
        /// Servidores is pressed while the discovery thread is still running. The progress window
        /// must still reach Cerrar and report success, the main panel must end on the Servidores
        /// control, and all 12 fields must be stored.
        /// </summary>
        [Fact]
        public void Salir_por_el_menu_con_el_descubrimiento_en_marcha_no_cierra_el_programa_y_guarda_el_catalogo()
        {
            int id = d.Conexion("Origen descubrimiento PG salir", 1, PgHost, 5432, BasePg);
            using (var f = Conectado())
            {
                Pulsar(Abrir(f, id), "DescubrirTodoButton");
                Control<Button>(f, "NavServidoresButton").PerformClick();   // el hilo aún no ha acabado
                var prog = Application.OpenForms.Cast<Form>().First(x => x.Text.StartsWith("Descubrir TODO"));
                Assert.True(Esperar(() => Todos(prog).OfType<Button>().Single().Text == "Cerrar"));
                Assert.True(Esperar(() => Mensaje(f) == "Descubrimiento realizado correctamente"));
                Assert.Single(f.MainPanel_.Controls.OfType<ServidoresUserControl>());
                Assert.Equal(12, Cuenta("campos", id));
                // The progress window is a separate form from f and is closed here explicitly.
                prog.Close();
            }
        }

        /// <summary>
        /// Schemas, tables and fields are run as three separate steps, each awaited with Listo
        /// before the next button is pressed. Checking only the BaseMy schema and then only the
        /// stock table narrows the result to that table's 3 fields.
        /// </summary>
        [Fact]
        public void Descubrimiento_parcial_por_pasos_y_Cancelar_vuelve_al_grid()
        {
            using (var f = Conectado())
            {
                var uc = Abrir(f, d.My);
                var tv = Arbol(uc);
                Pulsar(uc, "DescubrirEsquemasButton");                        // Iniciar: esquemas
                // The tree must be visible and hold a top-level node named BaseMy before it can be
                // checked.
                Assert.True(Esperar(() => Listo(uc) && tv.Visible && tv.Nodes.Cast<TreeNode>().Any(n => n.Text == BaseMy)));
                Nodo(tv.Nodes, BaseMy).Checked = true;
                Pulsar(uc, "DescubrirTablasButton");                          // Siguiente: tablas
                // After the tables step only the checked schema remains at the top, with two table
                // nodes under it.
                Assert.True(Esperar(() => Listo(uc) && tv.Nodes.Count == 1 && tv.Nodes[0].Nodes.Count == 2));
                Nodo(tv.Nodes, "stock").Checked = true;
                Pulsar(uc, "DescubrirCamposButton");                          // Finalizar: campos
                Assert.True(Esperar(() => Listo(uc) && Grid(uc).Visible && Grid(uc).Rows.Count == 3));
                // Equal on a sequence compares order as well as contents, so the grid must list
                // the fields in exactly this order.
                Assert.Equal(new[] { "id_articulo", "almacen", "unidades" }, Grid(uc).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["campo"].Value.ToString()));
                Assert.False(tv.Visible);

                // A new partial run is started and cancelled once the schemas show. The view
                // returns to the grid with the earlier 3 fields intact and the start button
                // visible again.
                Pulsar(uc, "DescubrirEsquemasButton");
                Assert.True(Esperar(() => tv.Nodes.Count > 1));
                Pulsar(uc, "CancelarDescubrimientoParcialButton");
                Assert.True(Grid(uc).Visible);
                Assert.False(tv.Visible);
                Assert.True(Control<Button>(uc, "DescubrirEsquemasButton").Visible);
                Assert.Equal(3, Grid(uc).Rows.Count);
                // Leaves the screen through Atrás before the form is disposed.
                Pulsar(uc, "AtrasButton");
            }
        }

        /// <summary>
        /// Uses the shared PostgreSQL connection. After discovering the tables of both schemas,
        /// clicking a table fills a multiline detail box and a list of foreign keys. Clicking a
        /// schema shows a per-level grid. The filter and the hide-empty check box reshape the tree.
        /// </summary>
        [Fact]
        public void Panel_de_metadatos_detalle_FK_nivel_filtro_y_ocultar_vacias()
        {
            using (var f = Conectado())
            {
                var uc = Abrir(f, d.Pg);
                var tv = Arbol(uc);
                Pulsar(uc, "DescubrirEsquemasButton");
                Assert.True(Esperar(() => Listo(uc) && tv.Nodes.Count == 2));
                foreach (TreeNode n in tv.Nodes) n.Checked = true;
                Pulsar(uc, "DescubrirTablasButton");
                Assert.True(Esperar(() => Listo(uc) && Nodos(tv.Nodes).Any(n => n.Text == "pedidos")));
                // The detail box and the filter box are told apart only by Multiline; the title is
                // the first Label in the detail box's parent.
                var texto = Todos(uc).OfType<TextBox>().Single(t => t.Multiline);
                var titulo = texto.Parent.Controls.OfType<Label>().First();
                var fks = Todos(uc).OfType<ListBox>().Single();

                ClicNodo(tv, Nodo(tv.Nodes, "pedidos"));
                // Metadata is computed after the click, so the test waits for the row count line
                // before checking the rest of the text.
                Assert.True(Esperar(() => texto.Text.StartsWith("Filas: 3")));
                foreach (var linea in new[] { "Campos: 5  (integer: 2, numeric: 1, date: 1, timestamp without time zone: 1)", "PK: id",
                    "Autoincremental (identity): id", "Campos fecha: fecha, creado", "Default NOW()/timestamp: creado", "Trigger(s): Sí" })
                    Assert.Contains(linea, texto.Text);
                // One list entry per foreign key; the arrow marks direction, → from this table to
                // its master and ← from a child that points here.
                Assert.Equal("→ maestra: id_cliente → clientes.id", fks.Items.Cast<object>().Single().ToString());
                // The row count shown is also stored in metadatos_tablas for pedidos under this
                // connection.
                Assert.Equal("3", Sql("SELECT m.n_filas FROM metadatos_tablas m JOIN tablas t ON t.id_tabla = m.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema " +
                    "WHERE e.id_conexion = @p0 AND t.nombre = 'pedidos'", d.Pg).Rows[0][0].ToString());

                // La maestra bajo una carpeta de esquema SQL (como en SQL Server): el doble clic la encuentra.
                var filtro = Todos(uc).OfType<TextBox>().Single(t => !t.Multiline);
                // The clientes node's Tag object gets its EsquemaSql field set to dbo by
                // reflection. Setting the filter to x and back to empty makes the tree rebuild,
                // after which clientes sits under a dbo folder node.
                var clientes = Nodo(tv.Nodes, "clientes").Tag;
                clientes.GetType().GetField("EsquemaSql").SetValue(clientes, "dbo");
                filtro.Text = "x";
                filtro.Text = "";
                Assert.True(Esperar(() => Nodos(tv.Nodes).FirstOrDefault(n => n.Text == "clientes")?.Parent.Text == "dbo"));
                fks.SelectedIndex = 0;
                // Double-clicking the selected foreign key must reach the master table despite the
                // extra folder level, switching the title and the detail to clientes.
                Evento(fks, "OnDoubleClick", EventArgs.Empty);                 // va a la maestra
                Assert.True(Esperar(() => titulo.Text == "clientes" && texto.Text.Contains("Índices únicos: ux_clientes_email(email)")));
                Assert.Contains("← hija: pedidos.id_cliente → id", fks.Items.Cast<object>().Select(o => o.ToString()));

                // Clicking a schema node shows the second grid, the one not named DataGridView,
                // and hides the detail text.
                ClicNodo(tv, Nodo(tv.Nodes, "ventas"));                        // grid del nivel
                var nivel = Todos(uc).OfType<DataGridView>().Single(g => g.Name != "DataGridView");
                Assert.True(nivel.Visible && !texto.Visible);
                // Filas must be a long in every row, so the wait also covers the row counts
                // computed in the background.
                Assert.True(Esperar(() => nivel.Rows.Count == 3 && nivel.Rows.Cast<DataGridViewRow>().All(r => r.Cells["Filas"].Value is long)));
                Assert.Equal("Vista", nivel.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["Nombre"].Value.ToString() == "v_pedidos").Cells["Tipo"].Value);

                // The filter PED matches regardless of case: exactly two leaf nodes remain, one of
                // them the view shown with its [Vista] prefix.
                filtro.Text = "PED";
                Assert.True(Esperar(() => Nodos(tv.Nodes).Count(n => n.Nodes.Count == 0) == 2 && Nodos(tv.Nodes).Any(n => n.Text == "[Vista] v_pedidos")));
                filtro.Text = "";
                // Ocultar vacías drops the table vacia from the tree while tables with rows, such
                // as clientes, stay.
                Todos(uc).OfType<CheckBox>().Single(c => c.Text == "Ocultar vacías").Checked = true;
                Assert.True(Esperar(() => !Nodos(tv.Nodes).Any(n => n.Text == "vacia") && Nodos(tv.Nodes).Any(n => n.Text == "clientes")));
                Pulsar(uc, "AtrasButton");                                     // sale y para el cálculo de metadatos
            }
        }

        /// <summary>
        /// The catalogue is built directly through Importaciones, with no screens. The test
        /// connects by ODBC, runs a full discovery and caches the metadata of pedidos, so
        /// metadatos_tablas also has a row to delete.
        /// </summary>
        [Fact]
        public void Eliminar_borra_el_catalogo_de_la_conexion_y_sin_catalogo_lo_avisa()
        {
            int id = d.Conexion("Origen descubrimiento PG eliminar", 1, PgHost, 5432, BasePg);
            using (var f = Conectado())
            {
                var imp = new Importaciones(f.conexionServidor, id);
                Assert.True(imp.ConectarODBC());
                // Descubrir receives a progress action that ignores its text and a cancel check
                // that always returns false, so it runs to the end.
                Assert.True(imp.Descubrir(_ => { }, () => false));
                int pedidos = Convert.ToInt32(Sql("SELECT t.id_tabla FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.id_conexion = @p0 AND t.nombre = 'pedidos'", id).Rows[0][0]);
                Assert.True(imp.CachearMetadatos(pedidos, "ventas", "", "pedidos").Calculado);
                // Closes the connections opened here before the screens open their own.
                imp.DesconectarTodo();
                // Un volcado de esa tabla no impide eliminar: queda sin referencia.
                Sql("INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino) VALUES (@p0, @p1, 'espejo_descubrimiento', 'pedidos')", id, pedidos);

                var uc = Abrir(f, id);
                Assert.Equal(12, Grid(uc).Rows.Count);
                // Eliminar must empty the grid and remove every schema, table, field and metadata
                // row of this connection, so the four counts add up to zero.
                Pulsar(uc, "EliminarButton");
                Assert.Equal("Esquemas eliminados correctamente", Mensaje(f));
                Assert.Equal(0, Grid(uc).Rows.Count);
                Assert.Equal(0, Cuenta("esquemas", id) + Cuenta("tablas", id) + Cuenta("campos", id) + Cuenta("metadatos_tablas", id));
                // The volcado row survives the delete with its id_tabla reference gone; DELETE …
                // RETURNING both proves it is still there and removes it.
                Assert.Single(Sql("DELETE FROM volcados WHERE id_conexion = @p0 RETURNING id_volcado", id).Rows);
                // A second Eliminar on an empty catalogue reports that nothing is discovered
                // instead of reporting success.
                Pulsar(uc, "EliminarButton");
                Assert.Equal("No existen esquemas descubiertos para esta conexión", Mensaje(f));
            }
        }

        /// <summary>
        /// Runs Importaciones with its own ConexionServidor built from the environment values. A
        /// nota column is added and discovered, then the column and the view are dropped and
        /// discovery runs again. The stored field keeps its type and the totals stay at 4 tables
        /// and 13 fields, so rediscovery adds without deleting.
        /// </summary>
        [Fact]
        public void Descubrir_de_nuevo_anade_lo_nuevo_y_no_borra_lo_que_ya_no_esta()
        {
            int id = d.Conexion("Origen descubrimiento PG upsert", 1, PgHost, 5432, BasePg);
            var imp = new Importaciones(new ConexionServidor(Usuario, Password, Servidor, Puerto, BBDD), id);
            Assert.True(imp.ConectarODBC());
            // Reads the stored type of field nota in table vacia for this connection;
            // SingleOrDefault yields null when the row is missing.
            Func<string> nota = () => Sql("SELECT c.tipo FROM campos c JOIN tablas t ON t.id_tabla = c.id_tabla JOIN esquemas e ON e.id_esquema = t.id_esquema " +
                "WHERE e.id_conexion = @p0 AND t.nombre = 'vacia' AND c.nombre = 'nota'", id).Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).SingleOrDefault();
            try
            {
                PgEjecutar(BasePg, "ALTER TABLE ventas.vacia ADD COLUMN nota text");
                Assert.True(imp.Descubrir(_ => { }, () => false));
                Assert.Equal("text", nota());
                PgEjecutar(BasePg, "ALTER TABLE ventas.vacia DROP COLUMN nota", "DROP VIEW ventas.v_pedidos");
                Assert.True(imp.Descubrir(_ => { }, () => false));
                Assert.Equal("text", nota());
                Assert.Equal(4, Cuenta("tablas", id));
                Assert.Equal(13, Cuenta("campos", id));
            }
            finally
            {
                // The finally restores the source database even after a failed assert. IF EXISTS
                // tolerates a column already dropped, and CREATE OR REPLACE rebuilds the view
                // either way.
                PgEjecutar(BasePg, "ALTER TABLE ventas.vacia DROP COLUMN IF EXISTS nota",
                    "CREATE OR REPLACE VIEW ventas.v_pedidos AS SELECT p.id, c.nombre, p.importe FROM ventas.pedidos p JOIN maestros.clientes c ON c.id = p.id_cliente");
                imp.DesconectarTodo();
            }
        }

        /// <summary>
        /// Presses each check of the connections screen and compares the message shown. The good
        /// connections must report success, and the bad ones or the native check on the MySQL-side
        /// connection must report their specific error.
        /// </summary>
        [Fact]
        public void Comprobar_destino_ODBC_y_nativo_dan_el_mensaje_de_exito_o_de_error()
        {
            int pgMala = d.ConexionMala(1), myMala = d.ConexionMala(2);
            using (var f = Conectado())
            {
                Func<int, string, string> comprobar = (id, boton) =>
                {
                    var c = Conexiones(f, id);
                    // Each top-level ToolStrip item is followed by its drop-down items, one level
                    // deep, so entries inside a menu such as Comprobar NATIVO can be clicked too.
                    var items = Control<ToolStrip>(c, "ComprobarToolStrip").Items.Cast<ToolStripItem>()
                        .SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem dd ? dd.DropDownItems.Cast<ToolStripItem>() : new ToolStripItem[0]));
                    // The label is cleared with an empty text first, so the wait below cannot be
                    // satisfied by the message of the previous check.
                    f.showMsg("", 1);
                    // Items are matched by Name or by Text; the native check is found by its
                    // caption.
                    items.First(i => i.Name == boton || i.Text == boton).PerformClick();
                    // The wait ends once the label holds a text that is not the Comprobando
                    // progress message; its result is ignored, and a timeout shows up as a failing
                    // message comparison.
                    Esperar(() => Mensaje(f) != "" && !Mensaje(f).StartsWith("Comprobando"));
                    return Mensaje(f);
                };
                Assert.Equal("Conectado correctamente a destino", comprobar(d.Pg, "ComprobarDestinoButton"));
                Assert.Equal("Conexión ODBC correcta", comprobar(d.Pg, "ComprobarODBCButton"));
                Assert.Equal("Conexión ODBC correcta", comprobar(d.My, "ComprobarODBCButton"));
                Assert.Equal("Conexión NATIVA correcta.", comprobar(d.Pg, "Comprobar NATIVO"));

                Assert.Equal("Error al conectar ODBC", comprobar(pgMala, "ComprobarODBCButton"));
                Assert.Equal("Error al conectar ODBC", comprobar(myMala, "ComprobarODBCButton"));
                Assert.StartsWith("Nativo: 28P01: password authentication failed", comprobar(pgMala, "Comprobar NATIVO"));
                Assert.StartsWith("Nativo: El driver MariaDB Unicode no tiene conector nativo", comprobar(d.My, "Comprobar NATIVO"));
                // The destination check is made to fail by changing the stored server password;
                // the finally puts Password back so later logins keep working.
                Sql("UPDATE servidores SET password = 'mala' WHERE id_servidor = @p0", d.IdServidor);
                try { Assert.Equal("Error al conectar", comprobar(d.Pg, "ComprobarDestinoButton")); }
                finally { Sql("UPDATE servidores SET password = @p1 WHERE id_servidor = @p0", d.IdServidor, Password); }
            }
        }
    }
}
