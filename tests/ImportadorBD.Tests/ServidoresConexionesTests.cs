/*
 * Tests for the Servidores and Conexiones screens that seed rows directly with SQL, open the
 * screen from its navigation button, act on its controls and then check the tables and the message
 * shown. Protected grid handlers are raised, and private fields of the screens and dialogs are
 * reached, through reflection. Grid actions go through Editar and Teclear, which imitate a
 * double-click and cell editing. Modal dialogs are answered by a UI timer armed before the click
 * that opens them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Pantallas Servidores y Conexiones. Los servidores y conexiones de estas pruebas se
    /// llaman "catalogo_prueba …" y se borran antes y después de cada una.
    /// </summary>
    public class ServidoresConexionesTests : IDisposable
    {
        /// <summary>
        /// Subquery with the ids of the test connections, concatenated into the DELETE statements
        /// of Limpiar.
        /// </summary>
        const string Mias = "(SELECT id_conexion FROM conexiones WHERE nombre LIKE 'catalogo_prueba%')";

        /// <summary>
        /// xUnit creates a new instance for every test, so the constructor and Dispose run the
        /// cleanup before and after each test.
        /// </summary>
        public ServidoresConexionesTests() { Limpiar(); }
        public void Dispose() { Limpiar(); }

        /// <summary>
        /// Declared in this class, so it takes precedence over the statically imported Limpiar.
        /// Rows are deleted in dependency order: programs and schemas that point at test
        /// connections first, then the connections, then the servers.
        /// </summary>
        static void Limpiar()
        {
            Sql("DELETE FROM programas WHERE id_conexion IN " + Mias + " OR nombre LIKE 'catalogo_prueba%'");
            Sql("DELETE FROM esquemas WHERE id_conexion IN " + Mias);
            Sql("DELETE FROM conexiones WHERE nombre LIKE 'catalogo_prueba%'");
            Sql("DELETE FROM servidores WHERE nombre LIKE 'catalogo_prueba%'");
        }

        /// <summary>
        /// Appends SELECT LAST_INSERT_ID() to the same batch so the generated id of the insert is
        /// returned.
        /// </summary>
        static int Insertar(string sql, params object[] v) => Convert.ToInt32(Sql(sql + "; SELECT LAST_INSERT_ID()", v).Rows[0][0]);
        static int Servidor(string nombre) => Insertar("INSERT INTO servidores (nombre, ip, puerto, usuario) VALUES (@p0, '127.0.0.1', 3306, 'importador')", nombre);
        static int Conexion(string nombre, int servidor) => Insertar("INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES (@p0, @p1, 2)", nombre, servidor);
        /// <summary>
        /// Returns null when there is no row and DBNull when the first column is NULL. Tests use
        /// Assert.Null to mean the row is gone.
        /// </summary>
        static object Valor(string sql, params object[] v) { var t = Sql(sql, v); return t.Rows.Count == 0 ? null : t.Rows[0][0]; }

        /// <summary>Login y la pantalla abierta desde su botón de navegación.</summary>
        static MainForm Abrir(string pantalla)
        {
            var f = Conectado();
            Control<Button>(f, "Nav" + pantalla + "Button").PerformClick();
            Eventos();
            return f;
        }

        static DataGridView Lista(MainForm f) => Control<DataGridView>(f.MainPanel_, "DataGridView");

        /// <summary>
        /// Polls until a row with that Nombre appears, then searches once more to return it.
        /// </summary>
        static DataGridViewRow Fila(MainForm f, string nombre)
        {
            Func<DataGridViewRow> buscar = () => Lista(f).Rows.Cast<DataGridViewRow>().FirstOrDefault(r => Convert.ToString(r.Cells["Nombre"].Value) == nombre);
            Assert.True(Esperar(() => buscar() != null), "no aparece " + nombre);
            return buscar();
        }

        /// <summary>Doble clic en la fila de ese nombre, como el usuario para editarla.</summary>
        static void Editar(MainForm f, string nombre)
        {
            var fila = Fila(f, nombre);
            Lista(f).ClearSelection();
            fila.Selected = true;
            // Raises the protected OnCellDoubleClick through reflection on column 0 of the
            // selected row, which opens the row for editing.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Lista(f), new object[] { new DataGridViewCellEventArgs(0, fila.Index) });
            Eventos();
        }

        /// <summary>Escribe en la celda como el usuario (en una celda combo elige ese texto de su lista): edición, texto y confirmación.</summary>
        static void Teclear(DataGridViewCell celda, string texto)
        {
            // The current cell must be set before BeginEdit, because editing always starts on the
            // current cell.
            celda.DataGridView.CurrentCell = celda;
            celda.DataGridView.BeginEdit(true);
            var combo = celda.DataGridView.EditingControl as ComboBox;
            // FindStringExact returns -1 for text that is not in the list, which leaves the combo
            // without a selection.
            if (combo != null) combo.SelectedIndex = combo.FindStringExact(texto);
            else celda.DataGridView.EditingControl.Text = texto;
            // EndEdit commits the value to the cell, which is what makes the screen save it.
            celda.DataGridView.EndEdit();
            Eventos();
        }

        static void Clic(MainForm f, string boton) { Control<Button>(f.MainPanel_, boton).PerformClick(); Eventos(); }
        static void Escribir(MainForm f, string caja, string texto) => Control<TextBox>(f.MainPanel_, caja).Text = texto;
        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, and
        /// the call then throws.
        /// </summary>
        static T Campo<T>(object o, string nombre) => (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>Contesta al primer MessageBox que se abra; en la lista queda su texto.</summary>
        static List<string> Responder(DialogResult respuesta)
        {
            // The list is returned empty and filled later on the UI thread, so it must be read
            // only after the click that opens the dialog. Unlike ConfirmarMensaje, any modal form
            // is answered.
            var textos = new List<string>();
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                if (d == null) return;
                t.Stop();
                // The dialog's text is taken from its private msgbox_text field before it is
                // closed.
                textos.Add(Campo<string>(d, "msgbox_text"));
                d.DialogResult = respuesta;
            };
            t.Start();
            return textos;
        }

        // ----- Servidores -----------------------------------------------

        [Fact]
        public void Listas_de_servidores_y_de_conexiones()
        {
            int s = Servidor("catalogo_prueba lista");
            int c = Conexion("catalogo_prueba con lista", s);
            // The program uses the server as its execution server and the connection as its
            // destination, so both appear in the server's list row.
            Sql("INSERT INTO programas (nombre, fh_inicio, id_conexion, id_servidor_ejecucion, id_periodicidad) VALUES ('catalogo_prueba prog', NOW(), @p0, @p1, 2)", c, s);
            using (var f = Abrir("Servidores"))
            {
                var fila = Fila(f, "catalogo_prueba lista");
                Assert.Equal(new object[] { s, "catalogo_prueba prog", "catalogo_prueba con lista" },
                    new[] { "Id", "Programas (ejecucion)", "Conexiones (destino)" }.Select(n => fila.Cells[n].Value));

                Control<Button>(f, "NavConexionesButton").PerformClick();
                fila = Fila(f, "catalogo_prueba con lista");
                // Driver 2, set by Conexion, is listed by its name.
                Assert.Equal(new object[] { c, "catalogo_prueba lista", "MariaDB Unicode" },
                    new[] { "Id", "Servidor destino", "Driver" }.Select(n => fila.Cells[n].Value));
            }
        }

        [Fact]
        public void Servidores_nuevo_y_agregar_guarda_el_servidor()
        {
            using (var f = Abrir("Servidores"))
            {
                Clic(f, "NewButton");
                Escribir(f, "NombreTextBox", "catalogo_prueba nuevo");
                Escribir(f, "IpTextBox", "127.0.0.1");
                Control<NumericUpDown>(f.MainPanel_, "PuertoNumericUpDown").Value = 3307;
                Escribir(f, "UsuarioTextBox", "espejo");
                Escribir(f, "PasswordTextBox", "clave");
                Escribir(f, "host_name_textbox", "equipo_prueba");
                var uc = f.MainPanel_.Controls.OfType<ServidoresUserControl>().Single();
                // The PRE address and port fields are reached through private fields of the screen
                // instead of the Control helper.
                Campo<TextBox>(uc, "IpPreTextBox").Text = "127.0.0.2";
                Campo<TextBox>(uc, "PuertoPreTextBox").Text = "3310";
                Clic(f, "AddUpdateButton");
                Assert.Equal("Servidor agregado correctamente", Mensaje(f));
                var r = Sql("SELECT ip, puerto, usuario, password, host_name, ip_pre, puerto_pre FROM servidores WHERE nombre = 'catalogo_prueba nuevo'").Rows[0];
                // Every field typed on the form comes back as stored, with the port numbers as
                // integers.
                Assert.Equal(new object[] { "127.0.0.1", 3307, "espejo", "clave", "equipo_prueba", "127.0.0.2", 3310 }, r.ItemArray);
                Fila(f, "catalogo_prueba nuevo");
            }
        }

        [Fact]
        public void Servidores_editar_y_guardar_con_PRE_y_nuevo_id()
        {
            int s = Servidor("catalogo_prueba editar");
            int c = Conexion("catalogo_prueba con editar", s);
            // A new primary key 1000 above the current one, typed into the ID box, changes the
            // server's id on save.
            int nuevoId = s + 1000;
            using (var f = Abrir("Servidores"))
            {
                Editar(f, "catalogo_prueba editar");
                var uc = f.MainPanel_.Controls.OfType<ServidoresUserControl>().Single();
                Assert.Equal("Guardar", Control<Button>(f.MainPanel_, "AddUpdateButton").Text);
                Escribir(f, "IDTextBox", nuevoId.ToString());
                Escribir(f, "NombreTextBox", "catalogo_prueba editado");
                Campo<TextBox>(uc, "IpPreTextBox").Text = "127.0.0.2";
                Campo<TextBox>(uc, "PuertoPreTextBox").Text = "3310";
                Clic(f, "AddUpdateButton");
                Assert.Equal("Servidor guardado correctamente", Mensaje(f));
                Assert.Equal(new object[] { "catalogo_prueba editado", "127.0.0.2", 3310 },
                    Sql("SELECT nombre, ip_pre, puerto_pre FROM servidores WHERE id_servidor = @p0", nuevoId).Rows[0].ItemArray);
                // La conexión sigue a su servidor con el id nuevo.
                Assert.Equal(nuevoId, Valor("SELECT id_servidor_destino FROM conexiones WHERE id_conexion = @p0", c));

                // PRE vacío: sin IP PRE y con el puerto de producción (NULL).
                Campo<TextBox>(uc, "IpPreTextBox").Text = "";
                Campo<TextBox>(uc, "PuertoPreTextBox").Text = "";
                Clic(f, "AddUpdateButton");
                Assert.Equal(new object[] { DBNull.Value, DBNull.Value },
                    Sql("SELECT ip_pre, puerto_pre FROM servidores WHERE id_servidor = @p0", nuevoId).Rows[0].ItemArray);
            }
        }

        [Fact]
        public void Servidores_guardar_con_ID_no_numerico_da_error()
        {
            Servidor("catalogo_prueba id");
            using (var f = Abrir("Servidores"))
            {
                Editar(f, "catalogo_prueba id");
                Escribir(f, "IDTextBox", "x1");
                Escribir(f, "NombreTextBox", "catalogo_prueba id cambiado");
                Clic(f, "AddUpdateButton");
                // A non-numeric ID stops the save, so the new name is never written.
                Assert.Equal("Error al indentificar el ID de servidor", Mensaje(f));
                Assert.Null(Valor("SELECT 1 FROM servidores WHERE nombre = 'catalogo_prueba id cambiado'"));
            }
        }

        [Fact]
        public void Servidores_eliminar_deja_sus_conexiones_sin_servidor()
        {
            int s = Servidor("catalogo_prueba eliminar");
            int c = Conexion("catalogo_prueba con huerfana", s);
            using (var f = Abrir("Servidores"))
            {
                Editar(f, "catalogo_prueba eliminar");
                Clic(f, "DeleteButton");
                Assert.Equal("Servidor eliminado correctamente", Mensaje(f));
                Assert.Null(Valor("SELECT 1 FROM servidores WHERE id_servidor = @p0", s));
                // Deleting the server leaves its connection with a NULL destination server instead
                // of deleting it.
                Assert.Equal(DBNull.Value, Valor("SELECT id_servidor_destino FROM conexiones WHERE id_conexion = @p0", c));
                // After the delete, the detail panel is collapsed.
                Assert.True(Control<SplitContainer>(f.MainPanel_, "SplitContainer").Panel2Collapsed);
            }
        }

        // ----- Conexiones -----------------------------------------------

        [Fact]
        public void Conexiones_agregar_guarda_la_conexion_y_la_deja_en_edicion()
        {
            int s = Servidor("catalogo_prueba destino");
            using (var f = Abrir("Conexiones"))
            {
                Clic(f, "NewButton");
                Escribir(f, "NombreTextBox", "catalogo_prueba nueva");
                Control<ComboBox>(f.MainPanel_, "ServidorComboBox").SelectedValue = s;
                Control<ComboBox>(f.MainPanel_, "DriverComboBox").SelectedValue = 1;
                Clic(f, "AddUpdateButton");
                Assert.Equal("Conexión agregada correctamente", Mensaje(f));
                var id = Valor("SELECT id_conexion FROM conexiones WHERE nombre = 'catalogo_prueba nueva' AND id_servidor_destino = @p0 AND id_driver = 1", s);
                Assert.NotNull(id);
                // After adding, the button changes to Guardar and the ID box shows the new id, so
                // the screen stays on the saved connection.
                Assert.Equal("Guardar", Control<Button>(f.MainPanel_, "AddUpdateButton").Text);
                Assert.Equal(id.ToString(), Control<TextBox>(f.MainPanel_, "IDTextBox").Text);
            }
        }

        [Fact]
        public void Conexiones_sin_driver_faltan_campos()
        {
            int s = Servidor("catalogo_prueba destino");
            // The open connection has driver 1. After New, the driver combo must be empty, so a
            // save without choosing a driver reports missing fields and inserts nothing.
            Sql("UPDATE conexiones SET id_driver = 1 WHERE id_conexion = @p0", Conexion("catalogo_prueba abierta", s));
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba abierta");
                Clic(f, "NewButton");
                Escribir(f, "NombreTextBox", "catalogo_prueba incompleta");
                Control<ComboBox>(f.MainPanel_, "ServidorComboBox").SelectedValue = s;
                Clic(f, "AddUpdateButton");
                Assert.Equal("Faltan campos por completar", Mensaje(f));
                Assert.Null(Valor("SELECT 1 FROM conexiones WHERE nombre = 'catalogo_prueba incompleta'"));
            }
        }

        [Fact]
        public void Conexiones_editar_y_guardar()
        {
            int s = Servidor("catalogo_prueba destino");
            int s2 = Servidor("catalogo_prueba destino 2");
            int c = Conexion("catalogo_prueba editar", s);
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba editar");
                Assert.Equal(s, Convert.ToInt32(Control<ComboBox>(f.MainPanel_, "ServidorComboBox").SelectedValue));
                Escribir(f, "NombreTextBox", "catalogo_prueba editada");
                Control<ComboBox>(f.MainPanel_, "ServidorComboBox").SelectedValue = s2;
                Control<ComboBox>(f.MainPanel_, "DriverComboBox").SelectedValue = 1;
                Clic(f, "AddUpdateButton");
                Assert.Equal("Conexión guardada correctamente", Mensaje(f));
                Assert.Equal(new object[] { "catalogo_prueba editada", s2, 1 },
                    Sql("SELECT nombre, id_servidor_destino, id_driver FROM conexiones WHERE id_conexion = @p0", c).Rows[0].ItemArray);
                // Sin servidor (se borró en Servidores), abierta tras otra que lo tiene.
                Sql("UPDATE conexiones SET id_servidor_destino = NULL WHERE id_conexion = @p0", c);
                Editar(f, "catalogo_prueba editada");
                // A connection without a server, opened after one that has a server, must show no
                // server selected instead of keeping the previous one.
                Assert.Equal(-1, Control<ComboBox>(f.MainPanel_, "ServidorComboBox").SelectedIndex);
            }
        }

        [Fact]
        public void Conexiones_parametros_agregar_cambiar_y_eliminar()
        {
            int c = Conexion("catalogo_prueba parametros", Servidor("catalogo_prueba destino"));
            // Parameter 1 already holds a value. valor reads parameter 3, which the test adds,
            // changes and deletes.
            Sql("INSERT INTO conexiones_parametros_valores VALUES (@p0, 1, '127.0.0.1')", c);
            Func<object> valor = () => Valor("SELECT valor FROM conexiones_parametros_valores WHERE id_conexion = @p0 AND id_parametro = 3", c);
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba parametros");
                var grid = Control<DataGridView>(f.MainPanel_, "ParametrosDataGridView");
                // Typing into the new row only works once the parameter column has its list.
                Assert.True(Esperar(() => ((DataGridViewComboBoxColumn)grid.Columns["Parametro"]).DataSource != null));
                int i = grid.NewRowIndex;
                // Choosing DATABASE in the new row and then typing a value stores it as parameter
                // 3, as valor shows.
                Teclear(grid.Rows[i].Cells["Parametro"], "DATABASE");
                Teclear(grid.Rows[i].Cells["Valor"], "ventas");
                Assert.Equal("ventas", valor());
                Assert.True(Esperar(() => grid.Rows.Cast<DataGridViewRow>().Any(r => Convert.ToString(r.Cells["Valor"].Value) == "ventas")));

                var fila = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells["Valor"].Value) == "ventas");
                // The stored parameter id is shown by its name through FormattedValue.
                Assert.Equal("DATABASE", fila.Cells["Parametro"].FormattedValue);
                Teclear(fila.Cells["Valor"], "compras");
                Assert.Equal("compras", valor());

                Assert.True(Esperar(() => grid.Rows.Cast<DataGridViewRow>().Any(r => Convert.ToString(r.Cells["Valor"].Value) == "compras")));
                fila = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells["Valor"].Value) == "compras");
                // Fila elegida por su cabecera: en Mono la fila actual sigue siendo otra (SERVER).
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells["Valor"].Value) == "127.0.0.1").Cells[0];
                grid.ClearSelection();
                fila.Selected = true;
                // Tecla Supr sobre la fila.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
                Eventos();
                Assert.Null(valor());
                // Deleting one parameter leaves the other row of the same connection untouched.
                Assert.Equal("127.0.0.1", Valor("SELECT valor FROM conexiones_parametros_valores WHERE id_conexion = @p0 AND id_parametro = 1", c));
                Assert.Equal("Parámetro eliminado correctamente", Mensaje(f));
            }
        }

        [Fact]
        public void Conexiones_modelo_Bak_se_guarda_al_marcar_y_desmarcar()
        {
            int c = Conexion("catalogo_prueba bak", Servidor("catalogo_prueba destino"));
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba bak");
                var uc = f.MainPanel_.Controls.OfType<ConexionesUserControl>().Single();
                var check = Campo<CheckBox>(uc, "ModeloBakCheck");
                Assert.True(check.Visible);
                // The checkbox must not overlap the check toolbar of the screen.
                Assert.False(check.Bounds.IntersectsWith(Campo<ToolStrip>(uc, "ComprobarToolStrip").Bounds));
                check.Checked = true;
                // The flag is written as soon as the box is ticked or cleared, with no save.
                Assert.Equal(true, Valor("SELECT modelo_bak FROM conexiones WHERE id_conexion = @p0", c));
                check.Checked = false;
                Assert.Equal(false, Valor("SELECT modelo_bak FROM conexiones WHERE id_conexion = @p0", c));
            }
        }

        [Fact]
        public void Conexiones_eliminar_en_uso_se_rechaza_con_la_lista()
        {
            int s = Servidor("catalogo_prueba destino");
            int c = Conexion("catalogo_prueba en uso", s);
            Sql("INSERT INTO esquemas (id_conexion, nombre) VALUES (@p0, 'catalogo_prueba_esq')", c);
            Sql("INSERT INTO programas (nombre, fh_inicio, id_conexion, id_periodicidad) VALUES ('catalogo_prueba prog', NOW(), @p0, 2)", c);
            Sql("INSERT INTO conexiones_parametros_valores VALUES (@p0, 1, '127.0.0.1')", c);
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba en uso");
                // OK closes the single in-use warning, which lists each referencing table with its
                // row count, and the connection is kept.
                var textos = Responder(DialogResult.OK);
                Clic(f, "DeleteButton");
                Assert.Single(textos);
                Assert.Contains("EN USO", textos[0]);
                Assert.Contains("esquemas: 1 registro(s)", textos[0]);
                Assert.Contains("programas: 1 registro(s)", textos[0]);
                Assert.Contains("conexiones_parametros_valores: 1 registro(s)", textos[0]);
                Assert.NotNull(Valor("SELECT 1 FROM conexiones WHERE id_conexion = @p0", c));
            }
        }

        [Fact]
        public void Conexiones_eliminar_confirmada_borra_tambien_sus_parametros()
        {
            int c = Conexion("catalogo_prueba sin uso", Servidor("catalogo_prueba destino"));
            Sql("INSERT INTO conexiones_parametros_valores VALUES (@p0, 1, '127.0.0.1'), (@p0, 3, 'ventas')", c);
            using (var f = Abrir("Conexiones"))
            {
                Editar(f, "catalogo_prueba sin uso");
                // Yes confirms the delete of a connection whose only dependents are its own
                // parameters. Both its row and its parameters are removed.
                var textos = Responder(DialogResult.Yes);
                Clic(f, "DeleteButton");
                Assert.Contains("solo tiene sus parámetros", textos.Single());
                Assert.Equal("Conexión eliminada correctamente", Mensaje(f));
                Assert.Null(Valor("SELECT 1 FROM conexiones WHERE id_conexion = @p0", c));
                Assert.Null(Valor("SELECT 1 FROM conexiones_parametros_valores WHERE id_conexion = @p0", c));
            }
        }
    }
}
