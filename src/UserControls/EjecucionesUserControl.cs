/*
 * Shows a master grid of program executions filtered by server, program and row count, with a
 * detail grid listing the dumps of the selected execution, inside the main form's panel. Both
 * loads go through UIAsync.CargarDatos, which receives a fetch delegate and a callback that binds
 * the returned DataTable. Separate volatile flags stop a second master or detail load from
 * starting while one is pending. After the master rebinds, rows are coloured from the hidden
 * estado_ column and the previous execution is reselected by Id, which raises SelectionChanged
 * and, if the Id changed, loads its detail. A System.Threading.Timer posts periodic refreshes back
 * to the UI thread and is stopped when the control loses its parent or is disposed.
 */
using ImportadorBD.Logica;
using ImportadorBD.Presentacion.UserControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    /// <summary>
    /// Pantalla de ejecuciones PADRE: maestro = ejecuciones de programa
    /// (import_programa_ejecucion) con banner OK/ERROR y su procedimiento final;
    /// detalle = los volcados de la ejecución seleccionada.
    /// </summary>
    public class EjecucionesUserControl : UserControl
    {
        /// <summary>
        /// Supplies the panel this control is placed in (MainPanel_) and the connection object that
        /// every query goes through (conexionServidor).
        /// </summary>
        private readonly MainForm MainF;

        private DataGridView gridMaster;
        private DataGridView gridDetalle;
        private ComboBox servidorCombo;
        private ComboBox programaCombo;
        private ComboBox ultimasCombo;
        private Label lblDetalle;
        private CheckBox autoCheck;
        private NumericUpDown autoNum;
        /// <summary>
        /// Its callbacks run on thread-pool threads, so they never touch controls directly and go
        /// through BeginInvoke instead.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Created on the first colouring pass and reused for every bold cell in later passes.
        /// </summary>
        private Font _fuenteBold;
        // Candados INDEPENDIENTES para no bloquear el detalle si refrescar() se cuelga.
        private volatile bool _cargando = false;        // lectura pseudo-atómica bool ok
        private volatile bool _cargandoDetalle = false;   // candado propio del detalle
        private bool _poblandoProgramas = false;          // guarda de SelectedIndexChanged durante poblado
        /// <summary>
        /// Zero means no execution is selected. OnSeleccionMaster uses it to skip reselecting the
        /// same execution, and the detail callback uses it to discard results for an execution that
        /// is no longer selected.
        /// </summary>
        private long _ejecSeleccionada = 0L;           // id_programa_ejecucion seleccionado

        public EjecucionesUserControl(MainForm mainF)
        {
            MainF = mainF;

            // The panel is emptied before this control is added, so this screen replaces whatever
            // was shown. Being parented here matters because Refrescar returns early while Parent
            // is null.
            Utilidades.Vaciar(MainF.MainPanel_);
            MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;

            // The UI must be built first: the populate methods and Refrescar read the combos and
            // grids it creates.
            ConstruirUI();
            // Setting the server index inside this call fires the server handler, which
            // repopulates programs and refreshes. The Refrescar on the next lines may then be
            // skipped by the _cargando guard if that load is still pending.
            PoblarServidores();
            PoblarProgramas();
            Refrescar();

            // El temporizador debe morir cuando el control se desmonte (navegar a otra pantalla).
            this.ParentChanged += (c, e) => { if (this.Parent == null) DetenerAuto(); };
            // Disposal can happen without a parent change, so it stops the timer as well.
            this.Disposed += (c, e) => DetenerAuto();

            // Auto-refresco ACTIVO por defecto nada más montar la pantalla
            // (cada 10 segundos). Cambiar el valor o desmarcar lo reajusta.
            try
            {
                // Value is already 10 from ConstruirUI, so this raises no ValueChanged. Checking
                // the box then fires CheckedChanged, and ConfigurarAuto creates the timer, which
                // first ticks after 10 seconds.
                autoNum.Value = 10;
                autoCheck.Checked = true;
            }
            catch { }
        }

        private void ConstruirUI()
        {
            // ---- Barra superior de filtros ----
            Panel filtroPanel = new Panel() { Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 6, 8, 4) };

            Label lblSrv = new Label() { Text = "Servidor:", AutoSize = true, Location = new Point(6, 12) };
            // TODOS-first + auto-selección por hostname.
            servidorCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(62, 8), Width = 150 };
            // Encadenado — cambiar servidor refresca el combo de programas.
            servidorCombo.SelectedIndexChanged += (c, e) => { PoblarProgramas(); Refrescar(); };

            Label lblProg = new Label() { Text = "Programa:", AutoSize = true, Location = new Point(224, 12) };
            programaCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(286, 8), Width = 200 };
            // Guarda de poblado aquí también
            programaCombo.SelectedIndexChanged += (c, e) => { if (!_poblandoProgramas) Refrescar(); };

            Label lblUlt = new Label() { Text = "Últimas:", AutoSize = true, Location = new Point(500, 12) };
            ultimasCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(556, 8), Width = 70 };
            ultimasCombo.Items.AddRange(new object[] { "50", "100", "200", "500" });
            // The index is set before the handler is attached, so this initial selection does not
            // trigger a refresh.
            ultimasCombo.SelectedIndex = 1;   // 100
            ultimasCombo.SelectedIndexChanged += (c, e) => Refrescar();

            Button btnRefrescar = new Button() { Text = "Actualizar", Location = new Point(636, 7), Width = 90 };
            btnRefrescar.Click += (c, e) => Refrescar();

            autoCheck = new CheckBox() { Text = "Auto", AutoSize = true, Location = new Point(736, 12) };
            autoNum = new NumericUpDown() { Location = new Point(792, 8), Width = 50, Minimum = 1, Maximum = 3600, Value = 10 };
            autoCheck.CheckedChanged += (c, e) => ConfigurarAuto();
            // Changing the interval rebuilds the timer only while Auto is ticked. With the box
            // unticked, no timer exists to adjust.
            autoNum.ValueChanged += (c, e) => { if (autoCheck.Checked) ConfigurarAuto(); };

            filtroPanel.Controls.AddRange(new Control[] {
                lblSrv, servidorCombo, lblProg, programaCombo, lblUlt, ultimasCombo,
                btnRefrescar, autoCheck, autoNum
            });

            // ---- Split: maestro (arriba) / detalle (abajo) ----
            SplitContainer split = new SplitContainer()
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal,
                SplitterDistance = 300
            };

            gridMaster = CrearGrid();
            // Fires on user clicks and also when ReseleccionarMaster sets CurrentCell after a
            // rebind.
            gridMaster.SelectionChanged += (c, e) => OnSeleccionMaster();
            // Repintar banner/colores SOLO en binding complete (no en cada RowPrePaint).
            gridMaster.DataBindingComplete += (c, e) => { ColorearMaster(); };
            split.Panel1.Controls.Add(gridMaster);

            lblDetalle = new Label()
            {
                Dock = DockStyle.Top,
                Height = 22,
                Font = new Font(this.Font, FontStyle.Bold),
                Padding = new Padding(4, 4, 0, 0),
                Text = "Volcados de la ejecución seleccionada:"
            };
            gridDetalle = CrearGrid();
            // Colorear detalle en binding complete, nunca en RowPrePaint.
            gridDetalle.DataBindingComplete += (c, e) => { ColorearDetalle(); };
            split.Panel2.Controls.Add(gridDetalle);
            // Added after the grid so the top-docked label is laid out first and the grid fills
            // the rest, by the same reverse-order rule as the filter bar.
            split.Panel2.Controls.Add(lblDetalle);

            // Añadir el split PRIMERO y el filtro después: en WinForms se dockea
            // en orden INVERSO al de inserción, así el filtro queda arriba y el
            // split llena lo que sobre.
            this.Controls.Add(split);
            this.Controls.Add(filtroPanel);
        }

        private static DataGridView CrearGrid()
        {
            // Columns are generated from the DataTable's column names. Every lookup by name in
            // this class, such as "Id", "estado_" or "Error", depends on those names.
            return new DataGridView()
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoGenerateColumns = true,
                BackgroundColor = Color.White
            };
        }

        private void PoblarServidores()
        {
            servidorCombo.Items.Clear();
            servidorCombo.Items.Add("TODOS");    // TODOS preferido por defecto

            try
            {
                DataTable dt = MainF.conexionServidor.getTableBy("servidores", null, null);
                foreach (DataRow row in dt.Rows)
                {
                    // Null or empty names are skipped, so no blank entries appear in the list.
                    string nombre = row["nombre"] == DBNull.Value ? "" : row["nombre"].ToString();
                    if (!string.IsNullOrEmpty(nombre))
                        servidorCombo.Items.Add(nombre);
                }
            }
            catch { }

            // Auto-selección por hostname (si existe un servidor con el nombre de esta máquina).
            int pre = 0;
            for (int i = 1; i < servidorCombo.Items.Count; i++)
                if (string.Equals(servidorCombo.Items[i].ToString(), Environment.MachineName,
                        StringComparison.OrdinalIgnoreCase)) { pre = i; break; }
            // Changing the index here fires the server handler, which populates programs and
            // refreshes.
            servidorCombo.SelectedIndex = pre;   // pre = 0 si no hay match → TODOS
        }

        private void PoblarProgramas()
        {
            // Encadenar programa por servidor seleccionado + combo movido junto a Servidor.
            if (programaCombo == null) return;

            string srvSel = servidorCombo != null && servidorCombo.SelectedItem != null
                ? servidorCombo.SelectedItem.ToString() : null;
            // The current program is remembered so it stays selected if the new server still lists
            // it.
            string progPrev = programaCombo.SelectedItem != null
                ? programaCombo.SelectedItem.ToString() : "TODOS";

            // Set before Items.Clear because clearing and reselecting raise SelectedIndexChanged
            // on the program combo.
            _poblandoProgramas = true;
            programaCombo.BeginUpdate();
            programaCombo.Items.Clear();
            programaCombo.Items.Add("TODOS");

            try
            {
                // Lista encadenable por servidor (getAllProgramasView).
                DataTable dt = MainF.conexionServidor.getAllProgramasView(srvSel);
                var nombres = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    string nombre = row["Nombre"] == DBNull.Value ? "" : row["Nombre"].ToString();
                    if (!string.IsNullOrEmpty(nombre) && !nombres.Contains(nombre))
                        nombres.Add(nombre);
                }
                nombres.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (string n in nombres)
                    programaCombo.Items.Add(n);
            }
            catch { }

            int pi = programaCombo.Items.IndexOf(progPrev);
            programaCombo.SelectedIndex = pi >= 0 ? pi : 0;
            programaCombo.EndUpdate();
            _poblandoProgramas = false;   // el último Refrescar lo hace el caller (Load inicial / SelectedIndexChanged de servidor)
        }

        private int Ultimas()
        {
            // Defaults to 100. If TryParse fails it sets n to 0, and the final check turns that
            // back into 100. For example, "200" gives 200.
            int n = 100;
            if (ultimasCombo != null && ultimasCombo.SelectedItem != null)
                int.TryParse(ultimasCombo.SelectedItem.ToString(), out n);
            return n <= 0 ? 100 : n;
        }

        private void Refrescar()
        {
            // The flag blocks overlapping master loads, so a timer tick during a slow load is
            // dropped, not queued. With no parent, no load is started.
            if (_cargando || this.IsDisposed || this.Parent == null) return;   // ni tras Dispose ni sin padre
            _cargando = true;

            // Filter values are read on the UI thread here, so the fetch delegate uses these
            // captured copies and never touches the combos.
            int ultimas = Ultimas();
            string srv = servidorCombo != null && servidorCombo.SelectedItem != null
                ? servidorCombo.SelectedItem.ToString() : null;
            string prog = programaCombo != null && programaCombo.SelectedItem != null
                ? programaCombo.SelectedItem.ToString() : null;

            UIAsync.CargarDatos(this,
                () => MainF.conexionServidor.getAllEjecucionesView(ultimas, srv, prog),
                dt =>
                {
                    try
                    {
                        if (dt != null)
                        {
                            // Captured before DataSource is set, because binding can move the
                            // current row. That raises SelectionChanged, which overwrites
                            // _ejecSeleccionada.
                            long idPrev = _ejecSeleccionada;   // Reseleccionar tras refrescar si sigue en el conjunto

                            // Binding raises DataBindingComplete, which runs ColorearMaster before
                            // the lines below.
                            gridMaster.DataSource = dt;

                            // Columna interna del banner fuera
                            if (gridMaster.Columns.Contains("estado_"))
                                gridMaster.Columns["estado_"].Visible = false;

                            UIAsync.AutoAjustarEficiente(gridMaster);
                            PonerTooltipsMaster();
                            // Runs after the tooltips so the restored selection is the last
                            // change, and OnSeleccionMaster loads detail only if it points to a
                            // different execution.
                            ReseleccionarMaster(idPrev);
                        }
                    }
                    finally { _cargando = false; }   // En el finally SIEMPRE se libera (dt=null o excepción)
                });
        }

        /// <summary>Tras refrescar, reselecciona la ejecución que estaba en foco (si aún aparece)
        /// o la primera fila. Así el usuario no se queda en blanco tras un filtrado.</summary>
        private void ReseleccionarMaster(long idPrev)
        {
            // With no rows, the selection is reset to 0, so the next non-empty result loads the
            // detail of whatever row gets selected.
            if (gridMaster.Rows.Count == 0) { _ejecSeleccionada = 0; return; }

            DataGridViewRow sel = null;
            // For example, if execution 57 was selected and is still in the new result, that row
            // is reselected. Otherwise the first row is used.
            if (idPrev > 0 && gridMaster.Columns.Contains("Id"))
                foreach (DataGridViewRow row in gridMaster.Rows)
                    if (ToLong(row.Cells["Id"].Value) == idPrev) { sel = row; break; }
            if (sel == null) sel = gridMaster.Rows[0];

            try
            {
                gridMaster.ClearSelection();
                sel.Selected = true;
                // Setting CurrentCell raises SelectionChanged, and that is how the detail of a
                // newly chosen row is loaded.
                gridMaster.CurrentCell = sel.Cells[gridMaster.Columns["Id"].Index];
            }
            catch { }
        }

        /// <summary>Tooltips explicativos por columna del maestro.</summary>
        private void PonerTooltipsMaster()
        {
            // TipMaster skips columns the result does not contain, so missing columns cause no
            // errors.
            TipMaster("Id", "Identificador de la ejecución del programa (id_programa_ejecucion). Agrupa todas sus importaciones.");
            TipMaster("Estado", "Resultado agregado de la ejecución:\r\n• OK (verde): todos los volcados correctos.\r\n• CON_ERRORES (rojo): al menos un volcado falló o el procedimiento falló.\r\n• EN_PROCESO (azul): la ejecución sigue en curso.");
            TipMaster("Programa", "Programa ejecutado.");
            TipMaster("Servidor", "Servidor de ejecución configurado en el programa.");
            TipMaster("Host", "Máquina real (hostname) donde se ejecutó (servicio o app manual).");
            TipMaster("Inicio", "Fecha/hora de inicio de la ejecución.");
            TipMaster("Fin", "Fecha/hora de fin (vacío si sigue en curso).");
            TipMaster("Duración", "Tiempo transcurrido entre inicio y fin (o hasta ahora si en curso).");
            TipMaster("Volcados", "Nº de volcados (tablas) que se intentaron importar en la ejecución.");
            TipMaster("OK", "Nº de volcados importados correctamente.");
            TipMaster("Error", "Nº de volcados que fallaron (en rojo si > 0).");
            TipMaster("Proc", "¿Se ejecutó bien el procedimiento final del programa?\r\n• Sí / No / - (no había procedimiento o no se llegó a ejecutar).");
            TipMaster("Manual", "Sí = ejecución lanzada a mano; No = ejecución del planificador (servicio).");
        }

        private void TipMaster(string columna, string texto)
        {
            if (gridMaster.Columns.Contains(columna))
                gridMaster.Columns[columna].ToolTipText = texto;
        }

        private void OnSeleccionMaster()
        {
            // A null CurrentRow or a missing Id column means there is nothing to load.
            if (gridMaster.CurrentRow == null || !gridMaster.Columns.Contains("Id")) return;
            long idEjec = ToLong(gridMaster.CurrentRow.Cells["Id"].Value);
            // Reselecting the same execution, as an automatic refresh usually does, leaves the
            // detail grid as it is.
            if (idEjec <= 0 || idEjec == _ejecSeleccionada) return;
            // Updated before CargarDetalle so a callback that is still pending can tell its result
            // is stale.
            _ejecSeleccionada = idEjec;
            CargarDetalle(idEjec);
        }

        /// <summary>Detalle = volcados de la ejecución (filtro por id_programa_ejecucion).</summary>
        private void CargarDetalle(long idEjec)
        {
            // Candado INDEPENDIENTE (antes el detalle compartía candado con el refresco).
            if (_cargandoDetalle) return;

            // If a load is pending, the call returns here. For example, if the user selects 5 and
            // then 7 while 5 is loading, the call for 7 returns early. The callback for 5 sees 5
            // is not 7, discards its table and then loads 7.
            _cargandoDetalle = true;
            // The label changes right away, while the grid keeps the previous rows until the new
            // table arrives.
            lblDetalle.Text = "Volcados de la ejecución #" + idEjec + ":";

            UIAsync.CargarDatos(this,
                () => MainF.conexionServidor.getAllImportacionesView(1000, null, false, null, idEjec),
                (DataTable dt) =>
                {
                    try
                    {
                        if (dt != null && idEjec == _ejecSeleccionada)
                        {
                            gridDetalle.DataSource = dt;
                            // Both columns are hidden only from view. ColorearDetalle still reads
                            // id_estado_ from the bound rows.
                            foreach (string col in new[] { "id_estado_", "Motivo" })
                                if (gridDetalle.Columns.Contains(col)) gridDetalle.Columns[col].Visible = false;

                            UIAsync.AutoAjustarEficiente(gridDetalle);
                        }
                    }
                    finally { _cargandoDetalle = false; }   // Liberación independiente

                    // La selección cambió mientras se cargaba: cargar la ejecución vigente.
                    long vigente = _ejecSeleccionada;
                    // This runs after the finally block so the flag is already cleared and the
                    // nested CargarDetalle call is not rejected by its own guard.
                    if (vigente > 0 && vigente != idEjec && !this.IsDisposed)
                        CargarDetalle(vigente);
                });
        }

        private void ColorearMaster()
        {
            // Without the hidden estado_ column there is nothing to colour from, so rows keep
            // their default style.
            if (!gridMaster.Columns.Contains("estado_")) return;

            if (_fuenteBold == null)
                _fuenteBold = new Font(gridMaster.Font, FontStyle.Bold);

            foreach (DataGridViewRow row in gridMaster.Rows)
            {
                string estado = Convert.ToString(row.Cells["estado_"].Value);
                Color fondoFila, fondoTexto, foreTexto;
                // Each known status picks a light row background plus a strong banner colour with
                // white text for the Estado cell. Any other value gets white with a grey banner.
                switch (estado)
                {
                    case "OK":
                        fondoFila = Color.FromArgb(232, 248, 232);
                        fondoTexto = Color.FromArgb(76, 175, 80);
                        foreTexto = Color.White;
                        break;

                    case "CON_ERRORES":
                        fondoFila = Color.FromArgb(255, 226, 226);
                        fondoTexto = Color.FromArgb(211, 47, 47);
                        foreTexto = Color.White;
                        break;

                    case "EN_PROCESO":
                        fondoFila = Color.FromArgb(224, 238, 255);
                        fondoTexto = Color.FromArgb(33, 150, 243);
                        foreTexto = Color.White;
                        break;

                    default:
                        fondoFila = Color.White;
                        fondoTexto = Color.Gainsboro;
                        foreTexto = Color.Black;
                        break;
                }

                row.DefaultCellStyle.BackColor = fondoFila;

                if (gridMaster.Columns.Contains("Estado"))
                {
                    var cell = row.Cells["Estado"];
                    cell.Style.BackColor = fondoTexto;
                    cell.Style.ForeColor = foreTexto;
                    // Selection colours match the normal colours so the banner keeps its colour
                    // when its row is selected.
                    cell.Style.SelectionBackColor = fondoTexto;
                    cell.Style.SelectionForeColor = foreTexto;
                    cell.Style.Font = _fuenteBold;
                }

                // Error>0 en rojo
                if (gridMaster.Columns.Contains("Error"))
                {
                    // ToLong turns null, DBNull or non-numeric text into 0, so such cells are not
                    // highlighted.
                    long err = ToLong(row.Cells["Error"].Value);
                    if (err > 0)
                    {
                        row.Cells["Error"].Style.ForeColor = Color.FromArgb(180, 0, 0);
                        row.Cells["Error"].Style.Font = _fuenteBold;
                    }
                }

                // Proc==No en rojo
                if (gridMaster.Columns.Contains("Proc") &&
                    Convert.ToString(row.Cells["Proc"].Value) == "No")
                {
                    row.Cells["Proc"].Style.ForeColor = Color.FromArgb(180, 0, 0);
                    row.Cells["Proc"].Style.Font = _fuenteBold;
                }
            }
        }

        private void ColorearDetalle()
        {
            if (!gridDetalle.Columns.Contains("id_estado_")) return;

            foreach (DataGridViewRow row in gridDetalle.Rows)
            {
                // Missing or non-numeric values become 0 and fall to the white default.
                int est = (int)ToLong(row.Cells["id_estado_"].Value);
                Color fondoFila;
                // The status codes reuse the master's tones: 3 green, 4 and 6 red, 2 blue, and 5
                // grey.
                switch (est)
                {
                    case 3:
                        fondoFila = Color.FromArgb(232, 248, 232);
                        break;

                    case 4:
                    case 6:
                        fondoFila = Color.FromArgb(255, 226, 226);
                        break;

                    case 2:
                        fondoFila = Color.FromArgb(224, 238, 255);
                        break;

                    case 5:
                        fondoFila = Color.FromArgb(238, 238, 238);
                        break;

                    default: // cualquier estado no contemplado: blanco
                        fondoFila = Color.White;
                        break;
                }
                row.DefaultCellStyle.BackColor = fondoFila;
            }
        }

        private void ConfigurarAuto()
        {
            // The old timer is always disposed first, so toggling Auto or changing the interval
            // never leaves two timers running.
            DetenerAuto();

            if (autoCheck.Checked)
            {
                // NumericUpDown already limits the value to 1–3600, and this check also keeps it
                // from dropping below 1.
                int s = (int)autoNum.Value;
                if (s < 1) s = 1;

                timer = new System.Threading.Timer(c =>
                {
                    try
                    {
                        // Re-validar el Parent en el tick y detenerse si el control
                        // ya no está en pantalla; también nunca tras Dispose.
                        if (this.IsDisposed || this.Parent == null) { DetenerAuto(); return; }
                        // The refresh is posted to the UI thread. If the control's handle is gone,
                        // BeginInvoke throws, and the catch stops the timer.
                        this.BeginInvoke(new Action(() => { Refrescar(); }));
                    }
                    catch { DetenerAuto(); }
                }, null, s * 1000, s * 1000);
            }
        }

        /// <summary>Detiene el timer y deja la referencia a null. Idempotente.</summary>
        private void DetenerAuto()
        {
            // Captura local + Dispose sobre la copia.
            System.Threading.Timer t = timer;
            // Called from both the UI thread and the timer thread. Copying the field first means
            // the null check and Dispose use the same instance even if another caller clears the
            // field in between.
            timer = null;
            if (t != null) { try { t.Dispose(); } catch { } }
        }

        private static long ToLong(object o)
        {
            // Converts through the value's text. For example, a boxed 42 gives 42, while "abc",
            // null or DBNull give 0, which callers treat as no id or no count.
            if (o == null || o == DBNull.Value) return 0;
            long v;
            return long.TryParse(o.ToString(), out v) ? v : 0;
        }
    }
}
