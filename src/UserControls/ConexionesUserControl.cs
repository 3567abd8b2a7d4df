/*
 * Lists connections in a read-only grid and edits one of them in the collapsible lower panel:
 * name, destination server, driver, key/value parameters and a _Bak model flag, all stored through
 * MainF.conexionServidor. Opening a connection, by double-click or after a successful add, goes
 * through showEditByIdConexion, which sets lastIDUpdate. Parameter edits, delete, the checks,
 * discovery and volcados all read that field, so a connection must be open first. Each check and
 * each navigation builds a fresh MainF.importaciones for the open connection with
 * initDescubrimiento before using it. Slow loads run in the background through UIAsync, two flags
 * mute event handlers while controls are filled from code, and several handlers adjust for how
 * Mono's DataGridView behaves.
 */
using ImportadorBD.Logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    public partial class ConexionesUserControl : UserControl
    {
        
        /// <summary>
        /// Host form: supplies the main panel this control mounts into, the data-access object
        /// conexionServidor, the message bar and the importaciones slot.
        /// </summary>
        MainForm MainF = null;
        /// <summary>
        /// Id of the connection open in the edit panel, or null when none is. Handlers that read
        /// .Value expect it to be set, and refreshTableParametros compares against it to drop late
        /// results.
        /// </summary>
        int? lastIDUpdate = null;
        /// <summary>
        /// Grid index of the last opened connection; refreshTable(false) reselects it after a
        /// reload, checking it is still in range.
        /// </summary>
        int? lastRowSelected = null;
        // Flag para que la carga inicial del checkbox _Bak no dispare el CheckedChanged.
        bool _cargandoConexion = false;
        // Flag para que el relleno de la rejilla de parámetros no dispare CellValueChanged (Mono lo lanza en Rows.Add).
        bool _cargandoParametros = false;
        /// <summary>Check "Modelo cambios _Bak": el origen es SAGE/Gestoría y sus tablas se replican con una
        /// tabla gemela X_Bak de detección de cambios (columnas lsysDate/User Insert/Update/Delete).
        /// Al crear un volcado se autoconfigura el incremental usando su X_Bak.</summary>
        CheckBox ModeloBakCheck;
        /// <summary>
        /// Shared ToolTip created by ConfigurarTooltips; AnadirCheckModeloBak attaches its tip only
        /// if this already exists.
        /// </summary>
        ToolTip tooltips;

        /// <summary>
        /// Constructing the control is enough to show it, because Init empties MainF's panel and
        /// adds this control to it.
        /// </summary>
        public ConexionesUserControl(MainForm MainF)
        {
            Init(MainF);
        }

        private void Init(MainForm MainF)
        {
            // Designer controls must exist before anything below touches them.
            InitializeComponent();
            this.MainF = MainF;
            Utilidades.Vaciar(this.MainF.MainPanel_);
            this.MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            // The edit panel stays hidden until New or a double-click opens it.
            SplitContainer.Panel2Collapsed = true;

            // The list loads in the background while loadControlsValues fills the combos and
            // creates the parameter columns synchronously; those columns must exist before
            // refreshTableParametros looks up "Parametro".
            refreshTable();
            loadControlsValues();
            // Mono borra la fila con Supr sin lanzar UserDeletingRow: se lanza aquí, y Handled evita que .NET la borre otra vez.
            // Como en .NET, por cada fila seleccionada (en Mono, la cabecera de fila la selecciona sin hacerla actual).
            ParametrosDataGridView.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Delete) return;
                // Only selected rows that are not the placeholder new row count; the selection is
                // copied to a list first, so each row is handled once even though each deletion
                // queues a grid refresh.
                var filas = ParametrosDataGridView.SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                if (filas.Count == 0) return;
                foreach (var fila in filas) ParametrosDataGridView_UserDeletingRow(s, new DataGridViewRowCancelEventArgs(fila));
                // Handled is set only when at least one row was processed; with no selected rows
                // the key is left alone.
                e.Handled = true;
            };
            // Tooltips come before the checkbox, since the checkbox only gets its tip when
            // tooltips already exists.
            ConfigurarTooltips();
            AnadirBotonComprobarNativo();
            AnadirCheckModeloBak();
        }

        /// <summary>
        /// Builds the _Bak checkbox in code, hidden until an existing connection is shown. Any
        /// exception is swallowed so the control still loads; other code checks ModeloBakCheck for
        /// null.
        /// </summary>
        private void AnadirCheckModeloBak()
        {
            try
            {
                ModeloBakCheck = new CheckBox();
                ModeloBakCheck.Text = "Modelo cambios _Bak (SAGE/Gestoría)";
                ModeloBakCheck.AutoSize = true;
                ModeloBakCheck.Visible = false;
                // Placed 4 px below the Comprobar strip (not under it, where it took its clicks), in
                // the same parent, so it moves with the edit panel.
                ModeloBakCheck.Location = new System.Drawing.Point(DriverComboBox.Left, ComprobarToolStrip.Bottom + 4);
                ModeloBakCheck.CheckedChanged += (c, e) =>
                {
                    // Skips changes when no connection is open or when showEditByIdConexion is
                    // setting the stored value, so loading never writes back. Otherwise each
                    // toggle is saved at once, without pressing Guardar.
                    if (lastIDUpdate == null || _cargandoConexion) return;
                    MainF.conexionServidor.setModeloBak(lastIDUpdate.Value, ModeloBakCheck.Checked);
                    MainF.showMsg(ModeloBakCheck.Checked
                        ? "Conexión marcada como modelo _Bak: los nuevos volcados autoconfiguran el incremental."
                        : "Conexión ya no usa el modelo _Bak.", (int)MainForm.tiposMsg.Neutro);
                };
                // Added to the same parent as DriverComboBox so it moves with the edit panel;
                // BringToFront draws it above the designer controls.
                if (DriverComboBox.Parent != null)
                {
                    DriverComboBox.Parent.Controls.Add(ModeloBakCheck);
                    ModeloBakCheck.BringToFront();
                }
                if (tooltips != null)
                {
                    tooltips.SetToolTip(ModeloBakCheck,
                        "Orígenes tipo SAGE/Gestoría cuyas tablas tienen una gemela X_Bak con columnas lsysDate/User Insert/Update/Delete.\r\n" +
                        "Al crear un volcado de una tabla, se autoconfigura el incremental usando su X_Bak y sus claves.");
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds a second button to the Comprobar strip at runtime; any failure is swallowed and the
        /// strip keeps only its designer button.
        /// </summary>
        private void AnadirBotonComprobarNativo()
        {
            try
            {
                var btn = new ToolStripButton("Comprobar NATIVO");
                btn.ToolTipText = "Comprueba la conexión con el ORIGEN por el conector NATIVO (SqlClient/Npgsql), forzándolo aunque el toggle esté desactivado.";
                btn.Click += ComprobarNativoButton_Click;
                ComprobarToolStrip.Items.Add(btn);
                // With this second button the strip would reach into the parameters grid, so it
                // starts at the labels' column instead.
                ComprobarToolStrip.Left = DriverLabel.Left;
            }
            catch { }
        }

        /// <summary>
        /// Needs an open connection. It rebuilds importaciones for that connection, then runs
        /// ComprobarNativo off the UI thread; the callback gets an error text, where null or empty
        /// means success.
        /// </summary>
        private void ComprobarNativoButton_Click(object sender, EventArgs e)
        {
            if (lastIDUpdate == null)
            {
                MainF.showMsg("Selecciona una conexión.", (int)MainForm.tiposMsg.Neutro);
                return;
            }
            initDescubrimiento();
            MainF.showMsg("Comprobando conector nativo…", (int)MainForm.tiposMsg.Neutro, false);
            UIAsync.Ejecutar(this, () => MainF.importaciones.ComprobarNativo(), err =>
            {
                if (string.IsNullOrEmpty(err)) MainF.showMsg("Conexión NATIVA correcta.", (int)MainForm.tiposMsg.Informacion);
                else MainF.showMsg("Nativo: " + err, (int)MainForm.tiposMsg.Error);
            });
        }

        /// <summary>
        /// The tip shows after 400 ms and stays for 30 s so long texts can be read; ShowAlways
        /// shows tips even when the form is not active. The menu items use their own ToolTipText
        /// because ToolStrip items do not take tips from a ToolTip component.
        /// </summary>
        private void ConfigurarTooltips()
        {
            tooltips = new ToolTip();
            tooltips.ShowAlways = true;
            tooltips.InitialDelay = 400;
            tooltips.ReshowDelay = 100;
            tooltips.AutoPopDelay = 30000;
            tooltips.SetToolTip(NewButton, "Crea una nueva conexión a un origen de datos (servidor + driver ODBC + parámetros).");
            tooltips.SetToolTip(AddUpdateButton, "Agrega o guarda la conexión con los datos del formulario.");
            tooltips.SetToolTip(DeleteButton, "Elimina esta conexión y su configuración. No borra datos del origen ni del espejo.");
            tooltips.SetToolTip(ConfiguracionButton, "Abre el DESCUBRIMIENTO del esquema de esta conexión (catalogar esquemas/tablas/campos del origen).");
            tooltips.SetToolTip(VolcadosButton, "Gestiona los VOLCADOS de esta conexión: los mapeos de tabla origen → tabla del espejo.");
            ComprobarDestinoButton.ToolTipText = "Comprueba la conexión con la base de datos DESTINO (espejo).";
            ComprobarODBCButton.ToolTipText = "Comprueba la conexión ODBC con el ORIGEN de datos.";
        }


        /// <summary>
        /// Reloads the list in the background. With unselectRow true (the default) it clears the
        /// selection; with false it reselects lastRowSelected when still in range, e.g. index 5
        /// after a reload of 4 rows selects nothing.
        /// </summary>
        private void refreshTable(bool unselectRow = true)
        {
            // UI sin congelar: la query de conexiones va en segundo plano.
            UIAsync.CargarDatos(this, () => MainF.conexionServidor.getAllConexionesView(), dt =>
            {
                DataGridView.DataSource = dt;
                if (unselectRow)
                    DataGridView.ClearSelection();
                else if (lastRowSelected != null && lastRowSelected >= 0 && lastRowSelected < DataGridView.Rows.Count)
                    DataGridView.Rows[(int)lastRowSelected].Selected = true;
            });
        }

        private void refreshTableParametros()
        {
            // The grid is emptied at once, and with no open connection it stays empty.
            ParametrosDataGridView.Rows.Clear();
            if (lastIDUpdate == null) return;
            // The id is captured so the callback can tell whether the same connection is still
            // open when the data arrives.
            int idc = lastIDUpdate.Value;
            // UI sin congelar: los catálogos de parámetros van en segundo plano.
            UIAsync.Ejecutar(this, () =>
            {
                var parametros = MainF.conexionServidor.getAllParametrosByConexion(idc);
                var paramsValoresByConexion = MainF.conexionServidor.getAllParametrosValoresByConexion(idc);
                return new DataTable[] { parametros, paramsValoresByConexion };
            }, res =>
            {
                // A late answer for a connection that is no longer open is dropped.
                if (res == null || res.Length < 2 || res[0] == null || res[1] == null || lastIDUpdate != idc) return;
                // The catalogue is deduplicated before it is bound and keyed, since a key on
                // column 0 needs unique ids.
                var parametros = DeduplicarPorPrimeraColumna(res[0]);
                var paramsValoresByConexion = res[1];
                ((DataGridViewComboBoxColumn)ParametrosDataGridView.Columns["Parametro"]).DataSource = parametros;
                // Mono solo da el origen a la plantilla de la columna: la fila nueva, ya creada, también lo necesita.
                if (ParametrosDataGridView.NewRowIndex >= 0)
                    ((DataGridViewComboBoxCell)ParametrosDataGridView.Rows[ParametrosDataGridView.NewRowIndex].Cells["Parametro"]).DataSource = parametros;
                // Keying the catalogue by its first column lets Rows.Contains below look up stored
                // values by parameter id; a failure to set the key is ignored.
                if (parametros.Columns.Count > 0)
                {
                    try { parametros.PrimaryKey = new[] { parametros.Columns[0] }; } catch { }
                }
                // Cleared a second time just before filling, so the grid holds only the rows
                // loaded now.
                ParametrosDataGridView.Rows.Clear();
                // Raised around the fill so Rows.Add does not reach
                // ParametrosDataGridView_CellValueChanged and save each row again.
                _cargandoParametros = true;
                foreach (DataRow row in paramsValoresByConexion.Rows)
                {
                    // A stored value whose parameter is missing from the catalogue is not shown
                    // and is deleted for this connection, so opening a connection prunes such
                    // values.
                    if (parametros.Rows.Contains(row["id_parametro"]))
                    {
                        ParametrosDataGridView.Rows.Add(new object[] { row["id_parametro"], row["valor"] });
                    }
                    else
                    {
                        MainF.conexionServidor.deleteParametroValor(idc, int.Parse(row["id_parametro"].ToString()));
                    }
                }
                _cargandoParametros = false;
            });
        }

        /// <summary>Garantiza una clave única por la primera columna (id_parametro) para evitar
        /// "Rows.Add for a key that already exists" al hacer PrimaryKey/Contains. Si la tabla ya viene
        /// con clave única se devuelve tal cual (no duplicamos filas innecesariamente).</summary>
        private static DataTable DeduplicarPorPrimeraColumna(DataTable src)
        {
            // A null table or one with no columns is returned unchanged.
            if (src == null || src.Columns.Count == 0) return src;
            // Otherwise a new table with the same schema is built, keeping the first row for each
            // distinct text of column 0: ids 1, 2, 2, 3 give 1, 2, 3. Keys are compared as text,
            // so DBNull becomes "" and 2 and "2" count as the same.
            var dist = src.Clone();
            var vistos = new HashSet<string>();
            foreach (DataRow r in src.Rows)
            {
                string k = r[0] == null ? "" : r[0].ToString();
                if (vistos.Add(k)) dist.ImportRow(r);
            }
            return dist;
        }

        /// <summary>
        /// Binds the server and driver combos synchronously and creates the two parameter columns
        /// in code. It runs once from Init; running it again would add the columns a second time.
        /// </summary>
        private void loadControlsValues()
        {
            ServidorComboBox.DataSource = MainF.conexionServidor.getTableBy("servidores", null, null);
            ServidorComboBox.DisplayMember = "nombre";
            ServidorComboBox.ValueMember = "id_servidor";
            DriverComboBox.DataSource = MainF.conexionServidor.getTableBy("drivers", null, null);
            DriverComboBox.DisplayMember = "driver";
            DriverComboBox.ValueMember = "id_driver";

            // ParametrosCOmboBox
            var ParametrosColumn = new DataGridViewComboBoxColumn();
            ParametrosColumn.HeaderText = "Parametro";
            ParametrosColumn.Name = "Parametro";
            ParametrosColumn.Width = 50;
            ParametrosColumn.DataPropertyName = "Parametro";
            // The combo cell's value is the parameter id, and the catalogue text is what it
            // displays.
            ParametrosColumn.ValueMember = "id_parametro";
            ParametrosColumn.DisplayMember = "parametro";

            var ValoresColumn = new DataGridViewTextBoxColumn();
            ValoresColumn.HeaderText = "Valor";
            ValoresColumn.Name = "Valor";

            ParametrosDataGridView.Columns.Add(ParametrosColumn);
            ParametrosDataGridView.Columns.Add(ValoresColumn);
            // Mono muestra el id (ValueMember) de la celda combo: se muestra su nombre del catálogo.
            ParametrosDataGridView.CellFormatting += (s, e) =>
            {
                // Only cells of the Parametro column are rewritten, and only when the catalogue
                // has a row with that id; other values are shown as they are.
                object nombre = e.ColumnIndex == ParametrosColumn.Index ? ParametroCatalogo(e.Value, "id_parametro", "parametro") : null;
                if (nombre != null) { e.Value = nombre; e.FormattingApplied = true; }
            };
        }

        /// <summary>Columna hacia de la fila del catálogo de parámetros cuya columna desde vale valor (null si no hay).</summary>
        private object ParametroCatalogo(object valor, string desde, string hacia)
        {
            // Linear search of the bound catalogue, comparing both sides as strings so int 3
            // matches "3". Returns null while no catalogue is bound or for a null value. It is
            // used in both directions: id to name for display, and name to id in CellValueChanged.
            DataTable catalogo = ((DataGridViewComboBoxColumn)ParametrosDataGridView.Columns["Parametro"]).DataSource as DataTable;
            if (catalogo != null && valor != null)
                foreach (DataRow r in catalogo.Rows)
                    if (Convert.ToString(r[desde]) == Convert.ToString(valor)) return r[hacia];
            return null;
        }

        /// <summary>
        /// Empties the form and hides everything that needs a stored connection. The text "Agregar"
        /// is what AddUpdateButton_Click branches on; lastIDUpdate is left as it was.
        /// </summary>
        private void showPanelAsNew()
        {
            SplitContainer.Panel2Collapsed = false;
            IDTextBox.Text = "";
            NombreTextBox.Text = "";
            Utilidades.SinElegir(DriverComboBox, ServidorComboBox);
            AddUpdateButton.Text = "Agregar";
            DeleteButton.Visible = false;
            ConfiguracionButton.Visible = false;
            ParametrosDataGridView.Visible = false;
            ComprobarToolStrip.Visible = false;
            VolcadosButton.Visible = false;
            if (ModeloBakCheck != null) ModeloBakCheck.Visible = false;
            NombreTextBox.Focus();
            DataGridView.ClearSelection();
        }
        /// <summary>
        /// Switches the button to "Guardar" and shows the controls for a stored connection; it does
        /// not fill the fields, since showEditByIdConexion does that before calling it.
        /// </summary>
        private void showPanelAsEdit()
        {
            SplitContainer.Panel2Collapsed = false;
            AddUpdateButton.Text = "Guardar";
            DeleteButton.Visible = true;
            ConfiguracionButton.Visible = true;
            ParametrosDataGridView.Visible = true;
            ComprobarToolStrip.Visible = true;
            VolcadosButton.Visible = true;
            if (ModeloBakCheck != null) ModeloBakCheck.Visible = true;
            NombreTextBox.Focus();
        }

        private void hidePanel()
        {
            SplitContainer.Panel2Collapsed = true;
        }


        private void NewButton_Click(object sender, EventArgs e)
        {
            showPanelAsNew();
        }

        private void DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Acts only when exactly one row is selected, and reads that row's Id column rather
            // than the clicked cell; a double-click with nothing selected does nothing.
            if (DataGridView.SelectedRows.Count == 1)
                showEditByIdConexion(int.Parse(DataGridView.SelectedRows[0].Cells["Id"].Value.ToString()));
        }

        private void AddUpdateButton_Click(object sender, EventArgs e)
        {
            if (AddUpdateButton.Text == "Agregar")
            {
                int? idTecleado = null;
                // An optional id typed by the user goes to addConexion; text that is not a number,
                // such as an empty box, passes null.
                if (int.TryParse(IDTextBox.Text, out int idparse))
                    idTecleado = idparse;
                // Name must be non-empty and both combos must have a selection, in add mode and in
                // save mode alike.
                if (NombreTextBox.Text != "" && ServidorComboBox.SelectedIndex != -1 && DriverComboBox.SelectedIndex != -1)
                {
                    if (MainF.conexionServidor.addConexion(NombreTextBox.Text, int.Parse(ServidorComboBox.SelectedValue.ToString()), int.Parse(DriverComboBox.SelectedValue.ToString()), idTecleado))
                    {
                        MainF.showMsg("Conexión agregada correctamente", (int)MainForm.tiposMsg.Informacion);
                        // La lista se carga aquí sin esperar, para encontrar en ella la conexión nueva.
                        DataGridView.DataSource = MainF.conexionServidor.getAllConexionesView();
                        // Cleared first, so a connection opened earlier is not edited if the new
                        // one is not found.
                        lastIDUpdate = null;
                        // The new connection is found by matching its name against the Nombre
                        // column; if several connections share the name, the first one listed is
                        // opened.
                        for (int i = 0; i < DataGridView.RowCount; i++)
                        {
                            if (DataGridView.Rows[i].Cells["Nombre"].Value.ToString() == NombreTextBox.Text)
                            {
                                // Selected is set before showEditByIdConexion because that method
                                // reads SelectedRows[0].
                                DataGridView.Rows[i].Selected = true;
                                lastIDUpdate = int.Parse(DataGridView.Rows[i].Cells["Id"].Value.ToString());
                                showEditByIdConexion(lastIDUpdate.Value);
                                break;
                            }
                        }
                        // Found: stay in edit mode for the new connection; not found: the form is
                        // reset for another add.
                        if (lastIDUpdate != null)
                        {
                            showPanelAsEdit();
                        }
                        else
                        {
                            showPanelAsNew();
                        }
                    }
                    else
                    {
                        MainF.showMsg("Error al agregar la conexión", (int)MainForm.tiposMsg.Error);
                    }
                }
                else
                {
                    MainF.showMsg("Faltan campos por completar", (int)MainForm.tiposMsg.Error);
                }
            }
            else if (AddUpdateButton.Text == "Guardar")
            {
                if (NombreTextBox.Text != "" && ServidorComboBox.SelectedIndex != -1 && DriverComboBox.SelectedIndex != -1)
                {
                    // The id typed in IDTextBox and the id that was open are both passed to
                    // updateConexion, e.g. open 7 with 9 typed gives (9, …, 7); after a save the
                    // typed id becomes lastIDUpdate.
                    if (int.TryParse(IDTextBox.Text, out int idConexion))
                    {
                        if (MainF.conexionServidor.updateConexion(idConexion, NombreTextBox.Text, int.Parse(ServidorComboBox.SelectedValue.ToString()),
                                int.Parse(DriverComboBox.SelectedValue.ToString()), lastIDUpdate))
                        {
                            MainF.showMsg("Conexión guardada correctamente", (int)MainForm.tiposMsg.Informacion);
                            lastIDUpdate = int.Parse(IDTextBox.Text);
                            // refreshTable(false) reselects the saved connection by its stored row
                            // index.
                            refreshTable(false);
                            refreshTableParametros();
                        }
                        else
                        {
                            MainF.showMsg("Error al guardar la conexión", (int)MainForm.tiposMsg.Error);
                        }
                    }
                    else
                    {
                        MainF.showMsg("Error al indentificar el ID de la conexión", (int)MainForm.tiposMsg.Error);
                    }
                }
                else
                {
                    MainF.showMsg("Faltan campos por completar", (int)MainForm.tiposMsg.Error);
                }
            }
        }

        /// <summary>Borrado seguro de una conexión: comprueba primero las dependencias (esquemas, programas,
        /// volcados y parámetros de conexión) antes de intentar eliminar. Si la conexión está en uso por
        /// esquemas o programas NO se permite; si solo tiene parámetros se eliminan en cascada.</summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Each dependency row has a table name and a row count. Every table with a count above
            // 0 is listed in the detail text; only esquemas, programas and
            // conexiones_parametros_valores are also counted, and other tables just add to the
            // text.
            int idc = lastIDUpdate.Value;
            DataTable dep = MainF.conexionServidor.getDependenciasConexion(idc);
            long nEsq = 0, nProg = 0, nParam = 0;
            var detalle = new System.Text.StringBuilder();
            foreach (DataRow row in dep.Rows)
            {
                long n = Convert.ToInt64(row["filas"]);
                string tabla = row["tabla"].ToString();
                if (n > 0) detalle.AppendLine($"   • {tabla}: {n} registro(s)");
                if (tabla == "esquemas") nEsq = n;
                else if (tabla == "programas") nProg = n;
                else if (tabla == "conexiones_parametros_valores") nParam = n;
            }

            // Si la conexión está en uso por datos "reales" (esquemas o programas) no se permite borrar.
            if (nEsq > 0 || nProg > 0)
            {
                MessageBox.Show(
                    $"No se puede eliminar la conexión {idc} porque está EN USO:\r\n\r\n{detalle}\r\n" +
                    $"Elimina o reasigna primero esos esquemas y programas (y sus volcados) y vuelve a intentarlo.",
                    "Eliminar conexión", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // With only parameters, e.g. esquemas 0, programas 0 and 3 parameter values, the
            // question warns that the 3 values go with the connection.
            string pregunta = nParam > 0
                ? $"La conexión {idc} solo tiene sus parámetros de conexión asociados:\r\n\r\n{detalle}\r\nSe eliminarán esos parámetros y la conexión. ¿Continuar?"
                : $"¿Eliminar la conexión {idc}? No tiene dependencias.";
            if (MessageBox.Show(pregunta, "Eliminar conexión",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // The delete runs synchronously under a wait cursor; finally restores the cursor even
            // if the call throws. deleteConexionCascada returns null on success and an error text
            // otherwise.
            Cursor.Current = Cursors.WaitCursor;
            string err;
            try { err = MainF.conexionServidor.deleteConexionCascada(idc); }
            finally { Cursor.Current = Cursors.Default; }

            if (err == null)
            {
                MainF.showMsg("Conexión eliminada correctamente", (int)MainForm.tiposMsg.Informacion);
                // On success the list reloads with no selection and the panel collapses;
                // lastIDUpdate keeps the deleted id.
                refreshTable();
                hidePanel();
            }
            else
            {
                MessageBox.Show($"No se pudo eliminar la conexión {idc}.\r\n\r\nMotivo: {err}",
                    "Eliminar conexión", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ConfiguracionButton_Click(object sender, EventArgs e)
        {
            // Builds importaciones for the open connection, then creates the discovery control for
            // it; the new object is not stored here.
            initDescubrimiento();
            new ConfiguracionConexionUserControl(MainF, lastIDUpdate.Value);
        }

        private void ParametrosDataGridView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            // Storage is touched only when both cells hold values, so an unfinished row is removed
            // from the grid alone.
            if (e.Row.Cells["Parametro"].Value != null && e.Row.Cells["Valor"].Value != null)
            {
                int parametro = int.Parse(e.Row.Cells["Parametro"].Value.ToString());
                if (MainF.conexionServidor.deleteParametroValor(lastIDUpdate.Value, parametro))
                {
                    MainF.showMsg("Parámetro eliminado correctamente", (int)MainForm.tiposMsg.Informacion);
                    // Tras el evento: las demás filas seleccionadas siguen en la rejilla hasta borrarse.
                    BeginInvoke(new Action(refreshTableParametros));
                }
                else
                {
                    MainF.showMsg($"Error al eliminar el parámetro: {parametro}", (int)MainForm.tiposMsg.Error);
                }
            }
        }
        private void ParametrosDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Muted while refreshTableParametros fills the grid.
            if (_cargandoParametros) return;
            // Mono guarda en la celda combo el nombre elegido, no su id (ValueMember): se cambia por el id.
            DataGridViewCell celdaParametro = ParametrosDataGridView.Rows[e.RowIndex].Cells["Parametro"];
            // Under Mono this handler runs twice for a choice: picking "X" finds its id, say 4,
            // writes 4 into the cell, and that write raises this event again. On that second call
            // the value is not a string and the save below runs.
            object id = celdaParametro.Value is string ? ParametroCatalogo(celdaParametro.Value, "parametro", "id_parametro") : null;
            if (id != null) { celdaParametro.Value = id; return; }
            // Saves only once both cells are filled, so picking a parameter saves after its value
            // is typed; a later edit of either cell saves again.
            if (ParametrosDataGridView.Rows[e.RowIndex].Cells["Parametro"].Value != null && ParametrosDataGridView.Rows[e.RowIndex].Cells["Valor"].Value != null)
            {
                int parametro = int.Parse(ParametrosDataGridView.Rows[e.RowIndex].Cells["Parametro"].Value.ToString());
                string valor = ParametrosDataGridView.Rows[e.RowIndex].Cells["Valor"].Value.ToString();
                if (MainF.conexionServidor.addParametroValor(lastIDUpdate.Value, parametro, valor))
                {
                    MainF.showMsg("Parámetro agregado correctamente", (int)MainForm.tiposMsg.Informacion);
                    // Tras el evento: vaciar la rejilla mientras la celda aún se confirma falla en Mono.
                    BeginInvoke(new Action(refreshTableParametros));
                }
                else
                {
                    MainF.showMsg($"Error al agregar el parámetro: {parametro}", (int)MainForm.tiposMsg.Error);
                }
            }
        }

        /// <summary>
        /// Replaces MainF.importaciones with a fresh Importaciones for the open connection, so each
        /// check or navigation starts from a new instance; it needs lastIDUpdate to be set.
        /// </summary>
        public void initDescubrimiento()
        {
            MainF.importaciones = null;
            MainF.importaciones = new Importaciones(MainF.conexionServidor, lastIDUpdate.Value);
        }

        private void ComprobarDestinoButton_Click(object sender, EventArgs e)
        {
            initDescubrimiento();
            try
            {
                // ConectarDestino reports failure by throwing; the user sees a generic message and
                // the exception text goes only to the console.
                MainF.importaciones.ConectarDestino();
                MainF.showMsg("Conectado correctamente a destino", (int)MainForm.tiposMsg.Informacion);
            }
            catch (Exception ex)
            {
                MainF.showMsg("Error al conectar", (int)MainForm.tiposMsg.Error);
                Console.WriteLine(ex.Message);
            }

        }

        private void ComprobarODBCButton_Click(object sender, EventArgs e)
        {
            initDescubrimiento();
            try
            {
                // ConectarODBC reports failure either by returning false or by throwing, and both
                // show the same error.
                if (MainF.importaciones.ConectarODBC())
                    MainF.showMsg("Conexión ODBC correcta", (int)MainForm.tiposMsg.Informacion);
                else
                    MainF.showMsg("Error al conectar ODBC", (int)MainForm.tiposMsg.Error);
            }
            catch (Exception ex)
            {
                MainF.showMsg("Error al conectar ODBC", (int)MainForm.tiposMsg.Error);
                Console.WriteLine(ex.Message);
            }
        }

        private void showEditByIdConexion(int id_conexion)
        {
            // Loads the connection row by id and acts only when exactly one row matches. It reads
            // SelectedRows[0], so a grid row must already be selected; both callers ensure that.
            var res = MainF.conexionServidor.getTableBy("conexiones", "id_conexion", id_conexion);
            if (res.Rows.Count == 1)
            {
                IDTextBox.Text = res.Rows[0]["id_conexion"].ToString();
                NombreTextBox.Text = res.Rows[0]["nombre"].ToString();
                Utilidades.Elegir(ServidorComboBox, res.Rows[0]["id_servidor_destino"]);
                DriverComboBox.SelectedValue = res.Rows[0]["id_driver"];
                // lastIDUpdate is set before refreshTableParametros and before the checkbox
                // handler could run, since both read it.
                lastIDUpdate = int.Parse(res.Rows[0]["id_conexion"].ToString());
                lastRowSelected = DataGridView.SelectedRows[0].Index;
                if (ModeloBakCheck != null)
                {
                    // The flag stops the CheckedChanged handler from saving the loaded value back;
                    // finally clears it even if getModeloBak throws.
                    _cargandoConexion = true;
                    try { ModeloBakCheck.Checked = MainF.conexionServidor.getModeloBak(lastIDUpdate.Value); }
                    finally { _cargandoConexion = false; }
                }
                refreshTableParametros();
                showPanelAsEdit();
            }
        }

        private void VolcadosButton_Click(object sender, EventArgs e)
        {
            // Same order as discovery: fresh importaciones first, then the volcados control for
            // the open connection.
            initDescubrimiento();
            new VolcadosUserControl(MainF, lastIDUpdate.Value);
        }

        private void conexiónJDBCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This item only shows a message and runs no test.
            MainF.showMsg("Función de prueba JDBC/DB2 desactivada.", (int)MainForm.tiposMsg.Neutro);
        }
    }
}
