/*
 * Shows the synchronisation error log from the central database in a grid inside the main form's
 * panel, filtered by level, server and text, with optional grouping of identical entries. The
 * constructor builds the toolbar and grid, fills the server list and does a first load. After
 * that, any filter change, Enter in the search box or the Refrescar button calls Refrescar, which
 * reads the current filter values and asks MainForm's shared connection for at most 500 rows
 * through UIAsync.CargarDatos. The two delete buttons each ask for confirmation first: one removes
 * rows in the database by age and server, the other removes this machine's log files. After each
 * bind, rows are coloured by level, and a double-click opens a copyable detail window.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    /// <summary>
    /// Vista del log que dejan los errores de sincronización en la BBDD central.
    /// Filtro por nivel (ERROR/WARN), búsqueda de texto y
    /// opción de borrar los registros.
    /// </summary>
    public class LogsErroresUserControl : UserControl
    {
        /// <summary>
        /// Host form that supplies the panel this control fills, the central database connection
        /// (conexionServidor) and the message callback (showMsg) used for every result and error.
        /// </summary>
        private MainForm MainF;
        private ComboBox nivelCombo;
        private TextBox buscarBox;
        private CheckBox agruparCheck;
        private ComboBox borrarCombo;
        private ComboBox servidorCombo;
        private DataGridView grid;
        private Label resumenLabel;

        public LogsErroresUserControl(MainForm mainF)
        {
            MainF = mainF;
            // The panel is emptied before this control is added, so it becomes the panel's only
            // content and Dock Fill takes the whole area.
            Utilidades.Vaciar(MainF.MainPanel_);
            MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            // Order matters: ConstruirUI creates the combos, text box and grid that
            // CargarServidores and Refrescar read, so it must run first.
            ConstruirUI();
            CargarServidores();
            Refrescar();
        }

        private void ConstruirUI()
        {
            FlowLayoutPanel barra = new FlowLayoutPanel();
            barra.Dock = DockStyle.Top;
            barra.Height = 40;
            barra.AutoSize = true;
            barra.FlowDirection = FlowDirection.LeftToRight;
            barra.WrapContents = true;
            barra.Padding = new Padding(6, 6, 6, 0);

            Label nivelLbl = new Label() { Text = "Nivel:", AutoSize = true, Margin = new Padding(4, 9, 4, 0) };
            nivelCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
            nivelCombo.Items.AddRange(new object[] { "TODOS", "ERROR", "WARN" });
            // The index is set before the handler is attached, so building the UI does not fire
            // Refrescar while the grid does not exist yet.
            nivelCombo.SelectedIndex = 0;
            nivelCombo.SelectedIndexChanged += delegate { Refrescar(); };

            Label hostLbl = new Label() { Text = "Servidor:", AutoSize = true, Margin = new Padding(16, 9, 4, 0) };
            servidorCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
            servidorCombo.Items.Add("TODOS");
            // Set before subscribing for the same reason; CargarServidores later refills this list
            // and restores the selection.
            servidorCombo.SelectedIndex = 0;
            servidorCombo.SelectedIndexChanged += ServidorChanged;

            Label buscarLbl = new Label() { Text = "Buscar:", AutoSize = true, Margin = new Padding(16, 9, 4, 0) };
            buscarBox = new TextBox() { Width = 240 };
            buscarBox.KeyDown += delegate(object s, KeyEventArgs ev)
            {
                // SuppressKeyPress keeps the Enter from being processed as a key press by the
                // single-line TextBox after the refresh is started.
                if (ev.KeyCode == Keys.Return) { Refrescar(); ev.SuppressKeyPress = true; }
            };
            agruparCheck = new CheckBox() { Text = "Agrupar iguales", AutoSize = true, Margin = new Padding(16, 9, 4, 0) };
            agruparCheck.CheckedChanged += delegate { Refrescar(); };

            Button refrescarBtn = new Button() { Text = "Refrescar", AutoSize = true, Margin = new Padding(16, 4, 4, 0) };
            refrescarBtn.Click += delegate { Refrescar(); };

            Label borrarLbl = new Label() { Text = "Borrar:", AutoSize = true, Margin = new Padding(24, 9, 4, 0) };
            borrarCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            borrarCombo.Items.AddRange(new object[] { "Anteriores a 1h", "Anteriores a 2h", "Anteriores a 4h", "Anteriores a 24h", "Anteriores a 48h", "Anteriores a 1 mes", "TODOS" });
            // Index 3 makes "Anteriores a 24h" the default age, so deleting without choosing
            // removes rows older than 24 hours.
            borrarCombo.SelectedIndex = 3;
            Button borrarBtn = new Button() { Text = "Borrar logs (BD)", AutoSize = true, Margin = new Padding(6, 4, 4, 0) };
            borrarBtn.Click += delegate { BorrarLogs(); };

            Button borrarLocalesBtn = new Button() { Text = "Borrar ficheros LOCALES", AutoSize = true, Margin = new Padding(6, 4, 4, 0) };
            borrarLocalesBtn.Click += delegate { BorrarFicherosLocales(); };

            resumenLabel = new Label() { AutoSize = true, Margin = new Padding(16, 9, 4, 0), ForeColor = Color.DimGray };

            barra.Controls.Add(nivelLbl);
            barra.Controls.Add(nivelCombo);
            barra.Controls.Add(hostLbl);
            barra.Controls.Add(servidorCombo);
            barra.Controls.Add(buscarLbl);
            barra.Controls.Add(buscarBox);
            barra.Controls.Add(agruparCheck);
            barra.Controls.Add(refrescarBtn);
            barra.Controls.Add(borrarLbl);
            barra.Controls.Add(borrarCombo);
            barra.Controls.Add(borrarBtn);
            barra.Controls.Add(borrarLocalesBtn);
            barra.Controls.Add(resumenLabel);

            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            // DisplayedCells sizes columns only from the rows on screen, which keeps binding up to
            // 500 rows cheap.
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(248, 248, 248);
            grid.EnableHeadersVisualStyles = true;
            grid.ScrollBars = ScrollBars.Both;
            grid.DataBindingComplete += Grid_DataBindingComplete;
            grid.CellDoubleClick += Grid_CellDoubleClick;

            // El grid (Fill) va primero para que el dock de la barra (Top) lo reparta bien.
            this.Controls.Add(grid);
            // Added after the grid so that the Top-docked bar keeps its height and the Fill-docked
            // grid takes only the space that remains.
            this.Controls.Add(barra);
        }

        // Rellena el desplegable de servidores con los host_name que hay en el log
        // de la BBDD central, conservando la selección actual.
        private void CargarServidores()
        {
            string seleccionado = servidorCombo.SelectedItem == null ? "TODOS" : servidorCombo.SelectedItem.ToString();
            try
            {
                DataTable hosts = MainF.conexionServidor.getHostsLog();
                // The handler is detached so that Items.Clear and setting SelectedIndex below do
                // not each trigger a database reload; it is attached again after the list is
                // rebuilt.
                servidorCombo.SelectedIndexChanged -= ServidorChanged;
                servidorCombo.Items.Clear();
                servidorCombo.Items.Add("TODOS");
                foreach (DataRow r in hosts.Rows)
                {
                    servidorCombo.Items.Add(r["host_name"].ToString());
                }
                int previo = servidorCombo.Items.IndexOf(seleccionado);
                servidorCombo.SelectedIndex = previo >= 0 ? previo : 0;
                servidorCombo.SelectedIndexChanged += ServidorChanged;
            }
            catch { /* BD central inaccesible: el desplegable queda con TODOS */ }
        }

        private void ServidorChanged(object sender, EventArgs e)
        {
            Refrescar();
        }

        private void Refrescar()
        {
            // All filter values are read here on the UI thread and captured by the delegate, so
            // the query uses the values from the moment of the request, not whatever the controls
            // hold when it runs.
            string nivel = nivelCombo.SelectedItem == null ? "TODOS" : nivelCombo.SelectedItem.ToString();
            string host = servidorCombo.SelectedItem == null ? "TODOS" : servidorCombo.SelectedItem.ToString();
            bool agrupar = agruparCheck.Checked;
            string buscar = buscarBox.Text.Trim();
            // Asíncrono: la consulta a la BBDD central no bloquea el hilo de la UI.
            UIAsync.CargarDatos(this,
                delegate { return MainF.conexionServidor.getLogErrores(nivel, buscar, agrupar, 500, host); },
                delegate(DataTable dt)
                {
                    // A null table is the failure signal. The grid keeps its previous data and
                    // only an error message is shown.
                    if (dt == null) { MainF.showMsg.Invoke("No se pudo leer el log de errores (ver traza).", (int)MainForm.tiposMsg.Error, true); return; }
                    grid.DataSource = dt;
                    // The row count is what came back, not the total in the log. For example,
                    // grouping with 12 rows returned shows "Grupos: 12 (máx. 500)".
                    resumenLabel.Text = (agrupar ? "Grupos: " : "Registros: ") + dt.Rows.Count + " (máx. 500)";
                });
        }

        private void BorrarLogs()
        {
            string elegido = borrarCombo.SelectedItem == null ? "" : borrarCombo.SelectedItem.ToString();
            string alcance;
            switch (elegido)
            {
                case "Anteriores a 1h": alcance = "1H"; break;
                case "Anteriores a 2h": alcance = "2H"; break;
                case "Anteriores a 4h": alcance = "4H"; break;
                case "Anteriores a 24h": alcance = "24H"; break;
                case "Anteriores a 48h": alcance = "48H"; break;
                case "Anteriores a 1 mes": alcance = "1MES"; break;
                default: alcance = "TODOS"; break;
            }
            string hostSel = servidorCombo.SelectedItem == null ? "TODOS" : servidorCombo.SelectedItem.ToString();
            bool unServidor = !string.IsNullOrEmpty(hostSel) && hostSel.ToUpperInvariant() != "TODOS";
            // Builds the confirmation text from the same choices that are sent. For example,
            // "Anteriores a 48h" with host SRV1 reads "los registros anteriores a 48h del servidor
            // 'SRV1'".
            string txtAlcance = alcance == "TODOS" ? "TODOS los registros" : "los registros " + elegido.ToLower();
            string txtHost = unServidor ? (" del servidor '" + hostSel + "'") : " de TODOS los servidores";
            DialogResult r = MessageBox.Show(
                "Vas a borrar (en la BBDD central) " + txtAlcance + txtHost + ".\r\nEsta acción no se puede deshacer.\r\n\r\n¿Continuar?",
                "Borrar logs (BD)", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (r != DialogResult.Yes) return;

            // The delete call runs on the UI thread, so the wait cursor is the only feedback until
            // it returns.
            Cursor.Current = Cursors.WaitCursor;
            int borrados;
            try
            {
                // Null as the host argument means all servers; a name is passed only when one
                // specific server is selected.
                borrados = MainF.conexionServidor.borrarLogErrores(alcance, unServidor ? hostSel : null);
            }
            catch (Exception ex)
            {
                MainF.showMsg.Invoke("No se pudieron borrar los logs: " + ex.Message, (int)MainForm.tiposMsg.Error, true);
                return;
            }
            finally
            {
                // This runs both after a normal return and after the catch's return, so the cursor
                // is always restored.
                Cursor.Current = Cursors.Default;
            }

            // A negative count is treated as a failure reported by borrarLogErrores without an
            // exception. Zero or more is shown as the number of deleted rows.
            if (borrados < 0)
                MainF.showMsg.Invoke("No se pudieron borrar los logs (ver log).", (int)MainForm.tiposMsg.Error, true);
            else
                MainF.showMsg.Invoke("Borrados " + borrados + " registro(s) del log.", (int)MainForm.tiposMsg.Informacion, true);
            // The grid is reloaded after either outcome, so it reflects what remains in the
            // database.
            Refrescar();
        }

        // Borra los ficheros de log LOCALES (servicio_*.log) de este equipo salvo el del
        // día de hoy; los que estén en uso se cuentan como no borrados. No toca la BBDD.
        private void BorrarFicherosLocales()
        {
            DialogResult r = MessageBox.Show(
                "Vas a borrar los ficheros de log LOCALES (servicio_*.log) de ESTA máquina,\r\nsalvo el de HOY (en uso). No afecta a la BBDD central.\r\n\r\n¿Continuar?",
                "Borrar ficheros locales", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (r != DialogResult.Yes) return;

            int borrados = 0, fallidos = 0;
            // Today's file name uses the local clock in yyyyMMdd format. It is excluded because
            // the comparison below skips it.
            string hoy = "servicio_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            System.Collections.Generic.List<string> carpetas = new System.Collections.Generic.List<string>();
            carpetas.Add(@"C:\BBDD_Sync\logs");
            // Two folders are searched: a fixed one and the application log folder when it is set.
            // If both are the same path, the second pass finds nothing left to delete.
            if (!String.IsNullOrEmpty(Program.AppLogDir)) carpetas.Add(Program.AppLogDir);
            foreach (string carpeta in carpetas)
            {
                // Each folder has its own try, so a missing or inaccessible folder does not stop
                // the other one from being cleaned.
                try
                {
                    if (!System.IO.Directory.Exists(carpeta)) continue;
                    foreach (string f in System.IO.Directory.GetFiles(carpeta, "servicio_*.log"))
                    {
                        // The match ignores case, so today's file is kept whatever the casing on
                        // disk.
                        if (System.IO.Path.GetFileName(f).Equals(hoy, StringComparison.OrdinalIgnoreCase)) continue;
                        // Each file is deleted separately. A failure, for example a file held open
                        // by another process, is only counted and the loop continues.
                        try { System.IO.File.Delete(f); borrados++; }
                        catch { fallidos++; }
                    }
                    // También se borra el fichero de estado del log de la carpeta.
                    try
                    {
                        // The state file is removed with every folder pass, and any error here is
                        // ignored and not counted in fallidos.
                        string estado = System.IO.Path.Combine(carpeta, "log_sync_state.txt");
                        if (System.IO.File.Exists(estado)) System.IO.File.Delete(estado);
                    }
                    catch { }
                }
                catch { /* carpeta inaccesible: se omite */ }
            }
            // The message is Neutro if any file failed and Informacion if all succeeded.
            MainF.showMsg.Invoke("Ficheros de log locales borrados: " + borrados + (fallidos > 0 ? " (no se pudieron " + fallidos + ", en uso)" : "") + ".", fallidos > 0 ? (int)MainForm.tiposMsg.Neutro : (int)MainForm.tiposMsg.Informacion, true);
        }

        private void Grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Colouring depends on a column named "Nivel". If the result has no such column, for
            // example with a different query shape, rows keep the default and alternating colours.
            if (!grid.Columns.Contains("Nivel")) return;
            foreach (DataGridViewRow row in grid.Rows)
            {
                object nv = row.Cells["Nivel"].Value;
                string nivel = nv == null ? "" : nv.ToString();
                // Only the exact texts "ERROR" and "WARN" are coloured; any other value, including
                // empty or null, keeps the default style.
                if (nivel == "ERROR")
                {
                    row.DefaultCellStyle.BackColor = Color.FromArgb(255, 235, 235);
                    row.DefaultCellStyle.ForeColor = Color.FromArgb(140, 0, 0);
                }
                else if (nivel == "WARN")
                {
                    row.DefaultCellStyle.BackColor = Color.FromArgb(255, 248, 225);
                    row.DefaultCellStyle.ForeColor = Color.FromArgb(120, 80, 0);
                }
            }
        }

        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 is the column header row, so double-clicking a header opens
            // nothing.
            if (e.RowIndex < 0) return;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // One "Header: value" line is built per column in grid order, and a null cell
                // gives an empty value.
                object val = grid.Rows[e.RowIndex].Cells[c.Name].Value;
                sb.AppendLine(c.HeaderText + ": " + (val == null ? "" : val.ToString()));
            }
            MostrarDetalleCopiable("Detalle del error", sb.ToString());
        }

        /// <summary>Ventana con TextBox de sólo lectura (seleccionable y copiable) y botón de copiar todo al portapapeles.</summary>
        private void MostrarDetalleCopiable(string titulo, string texto)
        {
            Form dlg = new Form();
            dlg.Text = titulo;
            dlg.Width = 800;
            dlg.Height = 480;
            dlg.StartPosition = FormStartPosition.CenterParent;

            TextBox tb = new TextBox();
            tb.Multiline = true;
            tb.ReadOnly = true;
            tb.ScrollBars = ScrollBars.Both;
            tb.WordWrap = false;
            tb.Dock = DockStyle.Fill;
            tb.Font = new Font("Consolas", 9F);
            tb.Text = texto;
            // Placing the caret at the start with no selection stops the whole text from appearing
            // selected when the window opens.
            tb.Select(0, 0);

            FlowLayoutPanel botones = new FlowLayoutPanel();
            botones.Dock = DockStyle.Bottom;
            botones.Height = 42;
            botones.FlowDirection = FlowDirection.LeftToRight;
            botones.Padding = new Padding(6, 6, 6, 0);

            Button btnCopiar = new Button() { Text = "Copiar al portapapeles", AutoSize = true };
            btnCopiar.Click += delegate
            {
                // Clipboard.SetText is not called with empty text, and clipboard errors are
                // swallowed so the dialog stays open; the button text changes in either case.
                try { if (!String.IsNullOrEmpty(texto)) Clipboard.SetText(texto); } catch { }
                btnCopiar.Text = "¡Copiado!";
            };
            Button btnCerrar = new Button() { Text = "Cerrar", AutoSize = true };
            btnCerrar.Click += delegate { dlg.Close(); };

            botones.Controls.Add(btnCopiar);
            botones.Controls.Add(btnCerrar);
            dlg.Controls.Add(tb);
            // The bottom-docked button bar is added after the Fill text box, so the text box takes
            // only the space above the buttons.
            dlg.Controls.Add(botones);
            // Modal: the call returns only when the dialog is closed, and then the dialog and its
            // font are released.
            using (dlg) using (tb.Font) { dlg.ShowDialog(); }
        }
    }
}
