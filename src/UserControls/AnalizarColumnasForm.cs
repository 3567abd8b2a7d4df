/*
 * Shows one dump's columns, analysed against either the source or the destination, in an editable
 * grid, and turns the client's check marks into changes to the dump's column list. A second tab
 * compares primary keys and indexes between the two sides and can add a missing key to the
 * destination or drop an extra one. Each analysis, comparison or change runs through UIAsync: the
 * first delegate does the work through MainF's importaciones or conexionServidor, and the second
 * receives its result and updates the controls. The last analysis is kept in vista, and the
 * buttons read the check marks from the table behind it. After an exclusion or inclusion, the
 * source is analysed again so the grid shows the new state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ImportadorBD.Logica;

namespace ImportadorBD.Presentacion.UserControls
{
    /// <summary>
    /// Análisis de las columnas de un volcado contra el origen o el destino: vacías y longitud
    /// recomendada, con su PK/índice de referencia. El cliente decide qué conservar: desmarcadas
    /// se excluyen del volcado; con "eliminar del destino" además se borran de la tabla destino.
    /// </summary>
    public class AnalizarColumnasForm : Form
    {
        /// <summary>
        /// Owner form; it gives access to the import logic, the server connection and the shared
        /// status message area.
        /// </summary>
        private readonly MainForm MainF;
        /// <summary>
        /// Identifier of the dump being analysed; it is passed to every analysis, comparison and
        /// change.
        /// </summary>
        private readonly int idVolcado;
        private readonly string etiqueta;
        private DataGridView grid;
        /// <summary>
        /// btnExcluir and btnIncluir stay disabled until an analysis succeeds, so neither acts on
        /// an empty grid.
        /// </summary>
        private Button btnOrigen, btnDestino, btnMarcarConDatos, btnExcluir, btnCerrar, btnIncluir;
        private CheckBox chkDropDestino;
        private ComboBox filtroCombo;
        private Label lblEstado;
        /// <summary>
        /// Replaced on every successful Analizar; the combo filter applies to it and Tabla() reads
        /// its underlying table, so hidden rows are still part of the data.
        /// </summary>
        private System.Data.DataView vista;                  // vista editable sobre la tabla del último análisis
        private DataGridView gridClaves;                     // PK/índices comparados origen ↔ destino
        private Button btnCompararClaves;
        private Label lblAvisoClaves;
        /// <summary>
        /// Null until a comparison succeeds, and set back to null when one fails; the grid binds to
        /// this same list.
        /// </summary>
        private List<ComparacionClave> _claves;              // carga actual (para crear/quitar)
        /// <summary>
        /// Set by Analizar to the side that was analysed last.
        /// </summary>
        private bool _ultimoOrigen = true;
        /// <summary>
        /// Created on first use in Grid_DataBindingComplete and then reused, so every PK cell
        /// shares one bold Font.
        /// </summary>
        private Font _fuentePk;                              // negrita de la columna PK, una para todas las filas

        public AnalizarColumnasForm(MainForm mainF, int idVolcado, string etiqueta)
        {
            this.MainF = mainF;
            this.idVolcado = idVolcado;
            // A null label falls back to the dump id, e.g. id 42 gives "volcado 42" in the window
            // title.
            this.etiqueta = etiqueta ?? ("volcado " + idVolcado);
            this.Text = "Analizar columnas — " + this.etiqueta;
            this.Width = 720;
            this.Height = 620;
            this.StartPosition = FormStartPosition.CenterParent;
            // All controls are built here, before the form is shown, so the handlers never see
            // null controls.
            ConstruirUI();
        }

        /// <summary>
        /// Builds the Columns tab (top toolbar, status label, analysis grid, bottom action panel)
        /// and then the Keys tab.
        /// </summary>
        private void ConstruirUI()
        {
            // Top toolbar; it is docked to the top and its controls are placed at fixed pixel
            // positions.
            Panel pnlSup = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 6, 8, 6) };
            btnOrigen = new Button { Text = "Analizar ORIGEN", AutoSize = true, Location = new Point(8, 7) };
            btnDestino = new Button { Text = "Analizar DESTINO", AutoSize = true, Location = new Point(130, 7) };
            btnMarcarConDatos = new Button { Text = "Marcar solo con datos", AutoSize = true, Location = new Point(260, 7) };
            filtroCombo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 260,
                Location = new Point(400, 8)
            };
            // The item order is tied to the switch in AplicarFiltro, which filters by
            // SelectedIndex 1–3, so adding or reordering items means updating that switch too.
            filtroCombo.Items.AddRange(new object[]
            {
                "Todas",
                "SIN datos en origen (en volcado → excluir)",
                "NO en volcado y CON datos (→ incluir)",
                "En volcado CON datos"
            });
            // Index 0 ("Todas") means no filter, so the first analysis shows every row.
            filtroCombo.SelectedIndex = 0;
            // Changing the combo refilters the current vista at once, without a new analysis.
            filtroCombo.SelectedIndexChanged += (c, e) => { AplicarFiltro(); };
            btnOrigen.Click += (c, e) => { Analizar(true); };
            btnDestino.Click += (c, e) => { Analizar(false); };
            btnMarcarConDatos.Click += (c, e) => { MarcarSoloConDatos(); };
            pnlSup.Controls.Add(btnOrigen);
            pnlSup.Controls.Add(btnDestino);
            pnlSup.Controls.Add(btnMarcarConDatos);
            pnlSup.Controls.Add(filtroCombo);
            lblEstado = new Label
            {
                Dock = DockStyle.Top,
                Height = 22,
                Text = "Pulsa \"Analizar ORIGEN\" o \"Analizar DESTINO\".",
                Padding = new Padding(8, 4, 0, 0),
                ForeColor = Color.DimGray
            };

            // Only the "Incluir" column is editable, and Grid_DataBindingComplete enforces that
            // after each bind rather than here.
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                AlternatingRowsDefaultCellStyle = { BackColor = Color.FromArgb(248, 248, 248) }
            };
            // Column layout, read-only flags and row colours are applied after each bind, because
            // the columns only exist once the DataTable has been bound.
            grid.DataBindingComplete += Grid_DataBindingComplete;

            Panel pnlInf = new Panel { Dock = DockStyle.Bottom, Height = 70, Padding = new Padding(8, 6, 8, 6) };
            // Starts disabled; Analizar enables it after any successful analysis.
            btnExcluir = new Button
            {
                Text = "Excluir del volcado las DESMARCADAS (en volcado)",
                AutoSize = true,
                Location = new Point(8, 8),
                Enabled = false
            };
            // Starts disabled; Analizar enables it only after a source analysis.
            btnIncluir = new Button
            {
                Text = "Incluir en el volcado las MARCADAS (nuevas con datos)",
                AutoSize = true,
                Location = new Point(360, 8),
                Enabled = false
            };
            // Read once, when ExcluirDesmarcadas starts; it decides whether the columns are also
            // removed from the destination table.
            chkDropDestino = new CheckBox
            {
                Text = "al excluir, eliminarlas también del DESTINO (DROP COLUMN)",
                AutoSize = true,
                Location = new Point(10, 42)
            };
            btnCerrar = new Button { Text = "Cerrar", AutoSize = true, Location = new Point(700, 8) };
            // The action buttons only gather the check marks and confirm; the real work happens in
            // the methods they call.
            btnExcluir.Click += (c, e) => { ExcluirDesmarcadas(); };
            btnIncluir.Click += (c, e) => { IncluirNuevas(); };
            btnCerrar.Click += (c, e) => { Close(); };
            pnlInf.Controls.Add(btnExcluir);
            pnlInf.Controls.Add(btnIncluir);
            pnlInf.Controls.Add(chkDropDestino);
            pnlInf.Controls.Add(btnCerrar);

            // --- Pestañas: Columnas | Claves (PK/índices comparados) ---
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };

            // WinForms docks children in reverse order of addition, so the Fill grid is added
            // first and the Top and Bottom panels added after it take their edges first. pnlSup,
            // added after lblEstado, ends up above it.
            TabPage tabColumnas = new TabPage("Columnas");
            tabColumnas.Controls.Add(grid);
            tabColumnas.Controls.Add(lblEstado);
            tabColumnas.Controls.Add(pnlSup);
            tabColumnas.Controls.Add(pnlInf);

            // The Keys tab works apart from the Columns tab and has its own button, label and
            // grid.
            TabPage tabClaves = new TabPage("Claves");
            ConstruirTabClaves(tabClaves);

            tabs.TabPages.Add(tabColumnas);
            tabs.TabPages.Add(tabClaves);
            this.Controls.Add(tabs);
        }

        /// <summary>Pestaña "Claves": comparar PK/índices origen ↔ destino.</summary>
        private void ConstruirTabClaves(TabPage tab)
        {
            // Same docking rule as the Columns tab: gridClaves (Fill) is added first, and the
            // label and toolbar are stacked above it.
            Panel pnlSup = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 6, 8, 6) };
            btnCompararClaves = new Button { Text = "Comparar claves origen ↔ destino", AutoSize = true, Location = new Point(8, 7) };
            btnCompararClaves.Click += (c, e) => { CompararClaves(); };
            pnlSup.Controls.Add(btnCompararClaves);

            lblAvisoClaves = new Label
            {
                Dock = DockStyle.Top,
                Height = 40,
                Text = "Pulsa \"Comparar claves\" para ver PK/índices de ambos lados.",
                Padding = new Padding(8, 4, 8, 0),
                ForeColor = Color.DimGray,
                AutoEllipsis = true
            };

            // Read-only and one row at a time; the only actions are the Create/Remove button cells
            // added in ClavesGrid_DataBindingComplete.
            gridClaves = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                ReadOnly = true,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoGenerateColumns = true,            // columnas = propiedades de ComparacionClave
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White
            };
            gridClaves.DataBindingComplete += ClavesGrid_DataBindingComplete;
            // CellContentClick fires when the button inside a cell is clicked, not on any click in
            // the cell.
            gridClaves.CellContentClick += ClavesGrid_CellContentClick;

            tab.Controls.Add(gridClaves);
            tab.Controls.Add(lblAvisoClaves);
            tab.Controls.Add(pnlSup);
        }

        /// <summary>
        /// Loads the key comparison for the dump, binds it to gridClaves and sums up the counts by
        /// state in lblAvisoClaves. It is also called after each successful create or remove to
        /// refresh the rows.
        /// </summary>
        private void CompararClaves()
        {
            // Disabled while the comparison runs, and enabled again at the start of the result
            // callback.
            btnCompararClaves.Enabled = false;
            lblAvisoClaves.Text = "Comparando claves…";
            lblAvisoClaves.ForeColor = Color.DimGray;
            UIAsync.Ejecutar(this, delegate
            {
                // Exceptions are caught here and returned as {null, message}, so the callback
                // always gets an array and never an exception.
                try
                {
                    string aviso;
                    // aviso is an optional warning from the comparison; it is shown below the
                    // counts and colours the label orange.
                    List<ComparacionClave> r = MainF.importaciones.CompararClavesVolcado(idVolcado, out aviso);
                    return new object[] { r, aviso };
                }
                catch (Exception e) { return new object[] { null, e.Message }; }
            }, delegate(object[] r)
            {
                btnCompararClaves.Enabled = true;
                // A null list, whether from an exception or from the comparison itself, leads to
                // the failure branch.
                _claves = r == null ? null : (List<ComparacionClave>)r[0];
                string aviso = r == null ? "Error al comparar." : (string)r[1];
                // On failure the grid is unbound so no stale keys can be clicked.
                if (_claves == null)
                {
                    lblAvisoClaves.Text = "No se pudo comparar (¿conexión origen/destino?).";
                    lblAvisoClaves.ForeColor = Color.Firebrick;
                    gridClaves.DataSource = null;
                    return;
                }
                // Only the three known states are counted. E.g. 5 rows with 3 "Coincide", 1 "Falta
                // en destino" and 1 "Sobra en destino" give "Coinciden: 3 · Faltan en destino: 1 ·
                // Sobran en destino: 1"; a row with any other state is counted nowhere.
                int falta = 0, sobra = 0, coincide = 0;
                foreach (ComparacionClave c in _claves)
                {
                    if (c.Estado == "Coincide") coincide++;
                    else if (c.Estado == "Falta en destino") falta++;
                    else if (c.Estado == "Sobra en destino") sobra++;
                }
                // Setting null first forces a full rebind even when the new list is the same
                // object as the old one.
                gridClaves.DataSource = null;
                gridClaves.DataSource = _claves;       // AutoGenerate las columnas
                lblAvisoClaves.Text = "Coinciden: " + coincide + "  ·  Faltan en destino: " + falta
                    + "  ·  Sobran en destino: " + sobra
                    + (string.IsNullOrEmpty(aviso) ? "" : "\r\n⚠ " + aviso);
                // Orange only when there is a warning; a clean comparison keeps the neutral grey.
                lblAvisoClaves.ForeColor = string.IsNullOrEmpty(aviso) ? Color.DimGray : Color.DarkOrange;
            });
        }

        /// <summary>
        /// Runs after each bind of gridClaves. It adds the Create/Remove button columns, sets
        /// column widths and tooltips, and fills each row's buttons and colour from its
        /// ComparacionClave.
        /// </summary>
        private void ClavesGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // The button columns are added only if missing, so rebinding does not duplicate them.
            if (!gridClaves.Columns.Contains("colCrear"))
            {
                // UseColumnTextForButtonValue = false makes each cell show its own Value, which
                // lets the row loop show the label only on rows where the action applies.
                DataGridViewButtonColumn colCrear = new DataGridViewButtonColumn
                {
                    Name = "colCrear",
                    HeaderText = "",
                    Text = "Crear",
                    UseColumnTextForButtonValue = false,
                    FillWeight = 45f
                };
                DataGridViewButtonColumn colQuitar = new DataGridViewButtonColumn
                {
                    Name = "colQuitar",
                    HeaderText = "",
                    Text = "Quitar",
                    UseColumnTextForButtonValue = false,
                    FillWeight = 45f
                };
                gridClaves.Columns.Add(colCrear);
                gridClaves.Columns.Add(colQuitar);
            }
            // Anchos pedidos (Origen/Destino y Columnas mayores que Tipo, Estado, Acciones)
            if (gridClaves.Columns.Contains("Origen")) gridClaves.Columns["Origen"].FillWeight = 120f;
            // FillWeight values are relative. Origen at 120 against Tipo at 55 makes Origen about
            // 2.2 times as wide.
            if (gridClaves.Columns.Contains("Destino")) gridClaves.Columns["Destino"].FillWeight = 120f;
            if (gridClaves.Columns.Contains("Columnas")) gridClaves.Columns["Columnas"].FillWeight = 120f;
            if (gridClaves.Columns.Contains("Estado")) gridClaves.Columns["Estado"].FillWeight = 90f;
            if (gridClaves.Columns.Contains("Tipo")) gridClaves.Columns["Tipo"].FillWeight = 55f;

            // Ayudas al pasar el cursor.
            SetTip("Estado", "Comparación de esta clave entre origen y destino:\r\n"
                + "• Coincide (verde): existe igual en ambos lados.\r\n"
                + "• Falta en destino (azul): está en el origen pero NO en el destino → botón Crear.\r\n"
                + "• Sobra en destino (rojo): está en el destino pero NO en el origen → botón Quitar.");
            // SetTip does nothing for a missing column, so these calls are safe even if
            // ComparacionClave lacks a property.
            SetTip("Tipo", "Tipo de clave/índice:\r\n"
                + "• PRIMARY = clave primaria.\r\n"
                + "• UNIQUE = índice único.\r\n"
                + "• INDEX = índice normal (no único).");
            SetTip("Columnas", "Columnas que forman la clave, YA TRADUCIDAS al nombre que tienen en el "
                + "DESTINO (según el mapeo del volcado), en orden.");
            SetTip("Origen", "Clave tal cual está en el ORIGEN (SQL Server): nombre del índice y sus columnas.\r\n"
                + "Vacío si la clave solo existe en el destino.");
            SetTip("Destino", "Clave tal cual está en el DESTINO (MySQL): nombre del índice y sus columnas.\r\n"
                + "Vacío si aún no existe en el destino.");
            SetTip("colCrear", "Crea en el DESTINO esta clave que falta (ALTER TABLE ADD). Solo activo "
                + "en filas 'Falta en destino'.");
            SetTip("colQuitar", "Elimina del DESTINO esta clave que sobra (ALTER TABLE DROP). Operación "
                + "destructiva; solo activo en filas 'Sobra en destino'.");

            // Habilitar botón por acción + color de fila por estado.
            foreach (DataGridViewRow row in gridClaves.Rows)
            {
                // Rows not bound to a ComparacionClave are skipped and keep their current style.
                ComparacionClave c = row.DataBoundItem as ComparacionClave;
                if (c == null) continue;
                // A button cell with an empty Value shows a blank button; clicking it is ignored
                // because ClavesGrid_CellContentClick checks Accion again.
                row.Cells["colCrear"].Value = c.Accion == "crear" ? "Crear" : "";
                row.Cells["colQuitar"].Value = c.Accion == "quitar" ? "Quitar" : "";
                // Row colour follows Estado; any state other than the three known ones gets the
                // neutral light grey.
                switch (c.Estado)
                {
                    case "Coincide":
                        row.DefaultCellStyle.BackColor = Color.FromArgb(232, 248, 232); // verde
                        break;
                    case "Falta en destino":
                        row.DefaultCellStyle.BackColor = Color.FromArgb(224, 238, 255); // azul
                        break;
                    case "Sobra en destino":
                        row.DefaultCellStyle.BackColor = Color.FromArgb(255, 235, 235); // rojo
                        break;
                    default:
                        row.DefaultCellStyle.BackColor = Color.FromArgb(248, 248, 248);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets a column header tooltip by column name, and only if the column exists.
        /// </summary>
        private void SetTip(string columna, string texto)
        {
            if (gridClaves.Columns.Contains(columna)) gridClaves.Columns[columna].ToolTipText = texto;
        }

        /// <summary>Crear / Quitar la clave de ESA fila en el destino (sobre la tabla MAPEADA).</summary>
        private void ClavesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Negative indexes mean a header cell was clicked, which has no key behind it.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            // Column names are compared rather than indexes, because the button columns sit after
            // the generated columns and their position depends on ComparacionClave.
            string col = gridClaves.Columns[e.ColumnIndex].Name;
            if (col != "colCrear" && col != "colQuitar") return;
            ComparacionClave c = gridClaves.Rows[e.RowIndex].DataBoundItem as ComparacionClave;
            if (c == null) return;
            // The clicked column decides the action, but it only runs when the row's Accion allows
            // it. E.g. clicking "Crear" on a row whose Accion is "quitar" does nothing.
            bool crear = col == "colCrear";
            if (crear && c.Accion != "crear") return;
            if (!crear && c.Accion != "quitar") return;

            // The target is shown in backtick-quoted schema.table form for the confirmation text
            // only.
            string objetivo = "`" + c.EsquemaDestino + "`.`" + c.TablaDestino + "`";
            string msg = crear
                ? "¿CREAR en destino " + objetivo + " la clave " + c.Tipo + " (" + c.Columnas + ")?"
                : "¿QUITAR de destino " + objetivo + " la clave " + c.Tipo + " '" + c.IndexDestino + "' ("
                  + c.Columnas + ")?\r\n\r\nEs una operación DESTRUCTIVA sobre el destino.";
            // Nothing is changed unless the user answers Yes; the remove prompt uses the warning
            // icon.
            if (MessageBox.Show(msg, crear ? "Crear clave en destino" : "Quitar clave en destino",
                    MessageBoxButtons.YesNo, crear ? MessageBoxIcon.Question : MessageBoxIcon.Warning)
                != DialogResult.Yes) return;

            // The compare button is disabled while the change runs, so a comparison cannot start
            // at the same time.
            btnCompararClaves.Enabled = false;
            lblAvisoClaves.Text = (crear ? "Creando" : "Quitando") + " clave en destino…";
            // The worker returns an error string; null or empty means success.
            UIAsync.Ejecutar(this, delegate
            {
                // c is captured from the clicked row, so the action works on that key even if the
                // grid is rebound in the meantime.
                return crear ? MainF.importaciones.CrearClaveEnDestino(c)
                             : MainF.importaciones.QuitarClaveEnDestino(c);
            }, delegate(string err)
            {
                if (string.IsNullOrEmpty(err))
                {
                    MainF.showMsg((crear ? "Clave creada" : "Clave quitada") + " en destino.", (int)MainForm.tiposMsg.Informacion, true);
                    // Refreshing re-enables btnCompararClaves, so only the error branch has to
                    // enable it directly.
                    CompararClaves();   // refresca para verla "Coincide" o ya sin sobrar
                }
                else
                {
                    btnCompararClaves.Enabled = true;
                    MainF.showMsg("No se pudo " + (crear ? "crear" : "quitar") + " la clave: " + err, (int)MainForm.tiposMsg.Error, true);
                }
            });
        }

        /// <summary>
        /// Runs the column analysis for the source (true) or the destination (false), binds the
        /// resulting DataTable to the grid and reports counts in lblEstado. The table is expected
        /// to have Vacia, Incluir, Columna and id_campo columns; en_volcado may be missing.
        /// </summary>
        private void Analizar(bool origen)
        {
            _ultimoOrigen = origen;
            // All four buttons are disabled while analysing. On failure only Origen/Destino come
            // back, so Exclude/Include stay off until an analysis succeeds.
            btnOrigen.Enabled = btnDestino.Enabled = btnExcluir.Enabled = btnIncluir.Enabled = false;
            lblEstado.Text = "Analizando " + (origen ? "ORIGEN" : "DESTINO") + " (una sola pasada)…";
            UIAsync.CargarDatos(this, delegate
            {
                // The origen flag picks which side the import logic analyses.
                return MainF.importaciones.AnalizarColumnasVolcado(idVolcado, origen);
            }, delegate(System.Data.DataTable dt)
            {
                btnOrigen.Enabled = btnDestino.Enabled = true;
                // A null table and an empty one are treated the same, as a failed analysis; the
                // previous vista stays bound.
                if (dt == null || dt.Rows.Count == 0)
                {
                    lblEstado.Text = "No se pudo analizar (¿sin conexión o sin columnas?).";
                    MainF.showMsg("No se pudo analizar las columnas (revisa conexión origen/destino).", (int)MainForm.tiposMsg.Error, true);
                    return;
                }
                // A new DataView each time; any filter on the old view is dropped, and
                // AplicarFiltro reapplies the combo's filter below.
                vista = new System.Data.DataView(dt);
                grid.DataSource = vista;
                int vacias = 0, sinVolcadoConDatos = 0;
                int total = dt.Rows.Count;
                // Without en_volcado every row counts as already in the dump, so
                // sinVolcadoConDatos stays 0.
                bool hayColumnaEnVolcado = dt.Columns.Contains("en_volcado");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // A DBNull Vacia counts as not empty.
                    bool vacia = r["Vacia"] != DBNull.Value && (bool)r["Vacia"];
                    bool enVol = !hayColumnaEnVolcado || (r["en_volcado"] != DBNull.Value && (bool)r["en_volcado"]);
                    if (vacia) vacias++;
                    // E.g. 10 rows with 3 empty and 2 with data but not in the dump give "ORIGEN:
                    // 10 columnas · 3 vacías · 2 NO en volcado con datos.".
                    if (!enVol && !vacia) sinVolcadoConDatos++;   // posible nueva columna a INCLUIR
                }
                lblEstado.Text = (origen ? "ORIGEN" : "DESTINO") + ": " + total + " columnas · "
                    + vacias + " vacías" + (origen ? " · " + sinVolcadoConDatos + " NO en volcado con datos" : "") + ".  "
                    + "Desmarca para excluir; marca las nuevas y pulsa Incluir.";
                btnExcluir.Enabled = true;
                // Including new columns needs them to come from the source, so the button is
                // enabled only after a source analysis.
                btnIncluir.Enabled = origen;   // incluir nuevas solo tiene sentido cruzando contra ORIGEN
                // Applied last, once vista holds the new table.
                AplicarFiltro();
            });
        }

        /// <summary>Aplica el filtro del combo a la vista (automático).</summary>
        private void AplicarFiltro()
        {
            // Does nothing before the first successful analysis, so changing the combo early is
            // harmless.
            if (vista == null) return;
            switch (filtroCombo.SelectedIndex)
            {
                // Case 1: empty columns that are in the dump (candidates to exclude). Case 2:
                // columns with data that are not in the dump (candidates to include). Case 3:
                // columns in the dump that have data.
                case 1: vista.RowFilter = "Vacia = true AND en_volcado = true"; break;
                case 2: vista.RowFilter = "en_volcado = false AND Vacia = false"; break;
                case 3: vista.RowFilter = "en_volcado = true AND Vacia = false"; break;
                // Index 0 and any other value clear the filter and show every row.
                default: vista.RowFilter = ""; break;
            }
        }

        /// <summary>
        /// Runs after each bind of the analysis grid. It hides id_campo, sets headers, widths and
        /// tooltips, makes only "Incluir" editable, and colours rows and PK/index cells.
        /// </summary>
        private void Grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // id_campo is hidden but still read by ExcluirDesmarcadas.
            if (grid.Columns.Contains("id_campo")) grid.Columns["id_campo"].Visible = false;
            if (grid.Columns.Contains("en_volcado"))
            {
                grid.Columns["en_volcado"].HeaderText = "En volcado";
                grid.Columns["en_volcado"].FillWeight = 55f;
            }
            // Every setting is guarded by Contains, because source and destination analyses may
            // return different column sets.
            if (grid.Columns.Contains("Incluir")) grid.Columns["Incluir"].FillWeight = 40f;
            if (grid.Columns.Contains("Columna")) grid.Columns["Columna"].FillWeight = 160f;
            if (grid.Columns.Contains("PK"))
            {
                grid.Columns["PK"].HeaderText = "PK";
                grid.Columns["PK"].FillWeight = 35f;
                grid.Columns["PK"].ToolTipText = "Clave primaria (PK1/PK2… = orden en clave compuesta)";
            }
            if (grid.Columns.Contains("Indice"))
            {
                grid.Columns["Indice"].HeaderText = "Índice";
                grid.Columns["Indice"].FillWeight = 40f;
                grid.Columns["Indice"].ToolTipText = "IDX = en algún índice · UQ = en índice único (solo SQL Server)";
            }
            if (grid.Columns.Contains("Long. recom."))
            {
                grid.Columns["Long. recom."].HeaderText = "Long. recom.";
                grid.Columns["Long. recom."].FillWeight = 55f;
                grid.Columns["Long. recom."].ToolTipText = "Longitud máxima real de los datos de esa columna de texto (tamaño sugerido)";
            }

            // Solo "Incluir" editable; el resto lectura.
            foreach (DataGridViewColumn col in grid.Columns)
                col.ReadOnly = (col.Name != "Incluir");

            // The same rule as in Analizar: a missing en_volcado column means every row counts as
            // in the dump.
            bool hayColumnaEnVolcado = grid.Columns.Contains("en_volcado");
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Cell values are checked for both null and DBNull before the cast to bool, so
                // empty cells count as false.
                bool vacia = row.Cells["Vacia"].Value != null && row.Cells["Vacia"].Value != DBNull.Value
                             && (bool)row.Cells["Vacia"].Value;
                bool enVol = !hayColumnaEnVolcado || (row.Cells["en_volcado"].Value != null
                             && row.Cells["en_volcado"].Value != DBNull.Value && (bool)row.Cells["en_volcado"].Value);
                // Rojo = vacía (excluir). Azul = NUEVA en origen con datos (a INCLUIR).
                if (vacia) row.DefaultCellStyle.BackColor = Color.FromArgb(255, 235, 235);
                else if (!enVol) row.DefaultCellStyle.BackColor = Color.FromArgb(226, 240, 255);
                // Rows that are neither empty nor new keep the grid's default and alternating
                // background; only their PK and index cells may be highlighted.
                if (grid.Columns.Contains("PK"))
                {
                    object pk = row.Cells["PK"].Value;
                    if (pk != null && pk != DBNull.Value && pk.ToString() != "")
                    {
                        row.Cells["PK"].Style.BackColor = Color.FromArgb(255, 244, 214);
                        // The bold font is created once from grid.Font and reused for every PK
                        // cell.
                        row.Cells["PK"].Style.Font = _fuentePk ?? (_fuentePk = new Font(grid.Font, FontStyle.Bold));
                    }
                }
                // Any non-empty Indice value gets the green highlight, whatever marker it holds.
                if (grid.Columns.Contains("Indice"))
                {
                    object idx = row.Cells["Indice"].Value;
                    if (idx != null && idx != DBNull.Value && idx.ToString() != "")
                        row.Cells["Indice"].Style.BackColor = Color.FromArgb(224, 245, 224);
                }
            }
        }

        /// <summary>Tabla actual (de la vista editable o del DataSource).</summary>
        private System.Data.DataTable Tabla()
        {
            // Prefers vista.Table, which holds all rows whatever the RowFilter, so the bulk
            // actions see rows the filter hides.
            return vista != null ? vista.Table : grid.DataSource as System.Data.DataTable;
        }

        /// <summary>
        /// A row is in the dump when its table has no en_volcado column, or when en_volcado is
        /// true; a DBNull value counts as not in the dump.
        /// </summary>
        private static bool EnVolcado(System.Data.DataRow r)
        {
            return !r.Table.Columns.Contains("en_volcado")
                   || (r["en_volcado"] != DBNull.Value && (bool)r["en_volcado"]);
        }

        /// <summary>
        /// Sets Incluir to true for rows with data and false for empty rows. It works on every row
        /// of the table, including new ones and rows hidden by the filter.
        /// </summary>
        private void MarcarSoloConDatos()
        {
            // Returns quietly when nothing has been analysed yet.
            System.Data.DataTable dt = Tabla();
            if (dt == null) return;
            foreach (System.Data.DataRow r in dt.Rows)
            {
                bool vacia = r["Vacia"] != DBNull.Value && (bool)r["Vacia"];
                // A DBNull Vacia counts as having data, so such rows get checked.
                r["Incluir"] = !vacia;
            }
            // Repaints the grid so the changed Incluir values show.
            grid.Refresh();
        }

        /// <summary>
        /// Takes rows already in the dump whose Incluir is unchecked, asks for confirmation,
        /// optionally drops those columns from the destination, removes them from the dump, and
        /// then analyses the source again.
        /// </summary>
        private void ExcluirDesmarcadas()
        {
            System.Data.DataTable dt = Tabla();
            if (dt == null) return;
            // EndEdit commits a checkbox still being edited, so the last click is counted.
            grid.EndEdit();
            // Holds the id_campo of each column to exclude; the same list feeds the destination
            // drop and the per-field delete.
            List<int> aExcluir = new List<int>();
            foreach (System.Data.DataRow r in dt.Rows)
            {
                // Solo tiene sentido excluir del volcado columnas QUE YA están (las nuevas ya se descartan).
                if (!EnVolcado(r)) continue;
                bool incluir = r["Incluir"] != DBNull.Value && (bool)r["Incluir"];
                int idCampo = 0;
                // An id_campo that cannot be converted becomes 0 and the row is skipped by the
                // check below.
                try { idCampo = Convert.ToInt32(r["id_campo"]); } catch { }
                // E.g. 8 rows in the dump, 2 unchecked with ids 15 and 22, give aExcluir = {15,
                // 22}.
                if (!incluir && idCampo > 0) aExcluir.Add(idCampo);
            }
            // With nothing to exclude, only a neutral message is shown and no confirmation is
            // asked.
            if (aExcluir.Count == 0)
            {
                MainF.showMsg("No hay columnas desmarcadas para excluir.", (int)MainForm.tiposMsg.Neutro, true);
                return;
            }
            if (MessageBox.Show("Se van a EXCLUIR del volcado " + aExcluir.Count + " columna(s) desmarcadas.\r\n"
                + "Dejarán de importarse (puedes volver a añadirlas después). ¿Continuar?",
                "Excluir columnas", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // The checkbox is read before the work starts, so changing it afterwards does not
            // affect this run.
            bool dropDestino = chkDropDestino != null && chkDropDestino.Checked;
            // btnExcluir is not re-enabled in the callback; the Analizar(true) there enables it
            // again if it succeeds.
            btnOrigen.Enabled = btnDestino.Enabled = btnExcluir.Enabled = false;
            lblEstado.Text = "Excluyendo " + aExcluir.Count + " columna(s)" + (dropDestino ? " y eliminándolas del destino" : "") + "…";
            // The worker returns {deleted, failed, dropped}.
            UIAsync.Ejecutar(this, delegate
            {
                int droppeadas = 0;
                // An exception from the destination drop is swallowed and leaves droppeadas at 0;
                // the exclusion from the dump still goes ahead.
                if (dropDestino)
                {
                    // 1) Borrarlas del destino PRIMERO (mientras aún están en el volcado).
                    try { droppeadas = MainF.importaciones.EliminarColumnasDestino(idVolcado, aExcluir); }
                    catch { }
                }
                // 2) Excluirlas del volcado (no se mapearán más) — en ambos casos.
                int filas = 0, fallos = 0;
                // Each field is deleted on its own, so one failure does not stop the others; a
                // false result and an exception both count as a failure.
                foreach (int idCampo in aExcluir)
                {
                    try
                    {
                        if (MainF.conexionServidor.deleteCampoVolcado(idVolcado, idCampo)) filas++;
                        else fallos++;
                    }
                    catch { fallos++; }
                }
                // E.g. 5 ids with 4 deleted and 1 failed return {4, 1, dropped}.
                return new int[] { filas, fallos, droppeadas };
            }, delegate(int[] r)
            {
                btnOrigen.Enabled = btnDestino.Enabled = true;
                // A null result counts as nothing deleted and nothing dropped.
                int filas = r == null ? 0 : r[0];
                // A null result means the background work produced nothing, so every id is counted
                // as failed and the message is shown as Error rather than Informacion.
                int fallos = r == null ? aExcluir.Count : r[1];
                // The dropped count appears in the message only when the destination drop was
                // requested.
                int drop = r == null ? 0 : r[2];
                // Any failure turns the message type to Error. E.g. {4, 1, 0} gives "Columnas
                // excluidas del volcado: 4 (fallaron 1)…" as an Error.
                MainF.showMsg("Columnas excluidas del volcado: " + filas
                    + (fallos > 0 ? " (fallaron " + fallos + ")" : "")
                    + (dropDestino ? " · eliminadas del destino: " + drop : "")
                    + ". Reejecuta el volcado para probar con las restantes.",
                    fallos > 0 ? (int)MainForm.tiposMsg.Error : (int)MainForm.tiposMsg.Informacion, true);
                // Always analyses the source again, whichever side was shown before, so the grid
                // reflects the new dump contents.
                Analizar(true);
            });
        }

        /// <summary>Añade al volcado las columnas MARCADAS que aún NO están (catálogo + mapeo + destino).</summary>
        private void IncluirNuevas()
        {
            // Returns quietly when nothing has been analysed yet.
            System.Data.DataTable dt = Tabla();
            if (dt == null) return;
            // Commits a pending checkbox edit before the marks are read, as in ExcluirDesmarcadas.
            grid.EndEdit();
            // Holds the source column names, taken from the "Columna" cell of each checked row not
            // yet in the dump.
            List<string> aIncluir = new List<string>();
            foreach (System.Data.DataRow r in dt.Rows)
            {
                // Checked rows already in the dump are ignored here; unchecking them is what
                // ExcluirDesmarcadas handles.
                if (EnVolcado(r)) continue;   // las que ya están no se tocan
                bool incluir = r["Incluir"] != DBNull.Value && (bool)r["Incluir"];
                if (incluir) aIncluir.Add(r["Columna"].ToString());
            }
            // With nothing checked among the new columns, a neutral hint is shown and nothing is
            // asked.
            if (aIncluir.Count == 0)
            {
                MainF.showMsg("Marca (columna Incluir) las columnas NUEVAS que quieras añadir al volcado.", (int)MainForm.tiposMsg.Neutro, true);
                return;
            }
            // One confirmation covers all selected columns.
            if (MessageBox.Show("Se van a AÑADIR al volcado " + aIncluir.Count + " columna(s) del origen "
                + "(catálogo + mapeo + columna en destino).\r\n\r\n¿Continuar?",
                "Incluir columnas nuevas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // All four buttons are disabled; Analizar(true) in the callback enables them again.
            btnOrigen.Enabled = btnDestino.Enabled = btnExcluir.Enabled = btnIncluir.Enabled = false;
            lblEstado.Text = "Incluyendo " + aIncluir.Count + " columna(s) nueva(s)…";
            // The worker returns {created count, error text}; each column is mapped on its own so
            // one failure does not stop the rest.
            UIAsync.Ejecutar(this, delegate
            {
                int creadas = 0;
                StringBuilder sb = new StringBuilder();
                foreach (string col in aIncluir)
                {
                    try
                    {
                        // The column name is passed as both arguments, so the mapping reuses the
                        // source column's name.
                        string err = MainF.importaciones.MapearCampoAVolcado(idVolcado, col, col);
                        // A null return means success; any other string is recorded with the
                        // column name.
                        if (err == null) creadas++;
                        else sb.AppendLine(col + ": " + err);
                    }
                    catch (Exception ex) { sb.AppendLine(col + ": " + ex.Message); }
                }
                // E.g. 3 columns with 1 failure return {2, "col: message\r\n"}.
                return new object[] { creadas, sb.ToString() };
            }, delegate(object[] r)
            {
                // A null result counts as nothing created and no warnings.
                int creadas = r == null ? 0 : (int)r[0];
                string avisos = r == null ? "" : (string)r[1];
                // Any recorded warning, even with some columns created, makes the message type
                // Error.
                MainF.showMsg("Columnas añadidas al volcado: " + creadas
                    + (string.IsNullOrEmpty(avisos) ? "" : " (con avisos)")
                    + ". Crea/actualiza la tabla destino y reejecuta si procede.",
                    string.IsNullOrEmpty(avisos) ? (int)MainForm.tiposMsg.Informacion : (int)MainForm.tiposMsg.Error, true);
                // Analyses the source again so the added columns now show as in the dump.
                Analizar(true);
            });
        }
    }
}
