/*
 * Manages the list of database servers: the control replaces the contents of MainF's main panel
 * with itself, loads the server view into the grid, and adds the PRE (test environment) host and
 * port fields and the tooltips at run time. Double-clicking a row loads that server through
 * getServidorParaEdicion into the lower panel in edit mode, while NewButton opens the panel empty
 * in add mode. The AddUpdateButton caption chooses the action: "Agregar" calls addServidor with
 * the PRE values included, and "Guardar" calls updateServidor and then updateServidorPre.
 * lastIDUpdate holds the id that updates and deletes target, and lastRowSelected restores the grid
 * selection after a save.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    public partial class ServidoresUserControl : UserControl
    {
        // ----- Configuración del entorno de pruebas (PRE) ------------------
        private TextBox IpPreTextBox;
        /// <summary>
        /// A plain text box rather than a numeric one; its text is parsed on save, and anything
        /// that is not an integer is stored as null.
        /// </summary>
        private TextBox PuertoPreTextBox;
        private ToolTip tooltips;

        /// <summary>
        /// Supplies the main panel, the conexionServidor data object and showMsg; every handler and
        /// refreshTable go through it, so Init assigns it before loading the table.
        /// </summary>
        private MainForm MainF = null;
        /// <summary>
        /// Servira a actualizar este id, en caso de que el usuario cambie el
        /// id del texbox.
        /// </summary>
        private int? lastIDUpdate = null;

        /// <summary>
        /// Servidor id para seleccionar la fila, en caso
        /// de que el usuario cambie algo, y el grid view
        /// se refresh.
        /// </summary>
        private int? lastRowSelected = null;

        public ServidoresUserControl(MainForm MainF)
        {
            Init(MainF);
        }

        private void Init(MainForm MainF)
        {
            // Must run first, because the following lines use SplitContainer and the designer
            // controls.
            this.InitializeComponent();
            this.MainF = MainF;
            // The control clears MainF's main panel with Utilidades.Vaciar, adds itself to it and
            // fills it.
            Utilidades.Vaciar(this.MainF.MainPanel_);
            this.MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            // The edit panel starts hidden, so only the grid shows until New is pressed or a row
            // is double-clicked.
            this.SplitContainer.Panel2Collapsed = true;

            this.refreshTable();

            // Must come before ConfigurarTooltips, which sets tooltips on the PRE boxes only when
            // IpPreTextBox is not null.
            this.ConfigurarCamposPre();
            this.ConfigurarTooltips();
        }

        /// <summary>
        /// Agrega los campos del entorno PRE (pruebas): el host y el puerto
        /// que se usan en PRE en lugar de los de PROD (producción).
        /// </summary>
        private void ConfigurarCamposPre()
        {
            // With the designer layout, IpTextBox spans X 120 plus width 151, so Right is 271,
            // left is 299, valueX is 377 and the PRE boxes are also 151 wide; the labels sit 3
            // pixels lower to line up with the text.
            int left = this.IpTextBox.Right + 28;       // columna derecha
            int valueX = left + 78;                      // columna de valores PRE
            int anchoCaja = this.IpTextBox.Width;

            Label lblTituloPre = new Label { Text = "Entorno PRE (pruebas)", AutoSize = true,
                Location = new Point(left, this.NombreTextBox.Top + 3),
                Font = new Font(this.Font, FontStyle.Bold) };
            Label lblIpPre = new Label { Text = "IP PRE:", AutoSize = true,
                Location = new Point(left, this.IpTextBox.Top + 3) };
            this.IpPreTextBox = new TextBox { Location = new Point(valueX, this.IpTextBox.Top), Width = anchoCaja };

            Label lblPuertoPre = new Label { Text = "Puerto PRE:", AutoSize = true,
                Location = new Point(left, this.PuertoNumericUpDown.Top + 3) };
            this.PuertoPreTextBox = new TextBox { Location = new Point(valueX, this.PuertoNumericUpDown.Top), Width = anchoCaja };

            // The PRE controls share Panel2 with IpTextBox, so they are hidden and shown with the
            // rest of the form; with no parent the boxes still exist and the handlers still read
            // them.
            Control parent = this.IpTextBox.Parent;
            if (parent != null)
            {
                parent.Controls.Add(lblTituloPre);
                parent.Controls.Add(lblIpPre);
                parent.Controls.Add(this.IpPreTextBox);
                parent.Controls.Add(lblPuertoPre);
                parent.Controls.Add(this.PuertoPreTextBox);
                // Raises the PRE boxes above any overlapping sibling controls in the z-order.
                this.IpPreTextBox.BringToFront();
                this.PuertoPreTextBox.BringToFront();
            }
        }

        private void ConfigurarTooltips()
        {
            // Delays are in milliseconds: a tip appears after 400 ms, reappears after 100 ms when
            // moving between controls, and stays for 30 s.
            this.tooltips = new ToolTip { ShowAlways = true, InitialDelay = 400, ReshowDelay = 100, AutoPopDelay = 30000 };
            this.tooltips.SetToolTip(this.NewButton, "Crea un nuevo servidor de base de datos (IP, puerto) usable como origen o destino.");
            this.tooltips.SetToolTip(this.AddUpdateButton, "Agrega o guarda el servidor con los datos del formulario (incluidos IP/Puerto PRE).");
            this.tooltips.SetToolTip(this.DeleteButton, "Elimina este servidor. No borra datos; las conexiones que lo usen quedarán sin servidor.");
            if (this.IpPreTextBox != null)
            {
                this.tooltips.SetToolTip(this.IpPreTextBox, "Host del destino en entorno PRE (pruebas). En modo PRE, los datos se escriben aquí.\r\nSi se deja vacío, en modo PRE NO se conecta a este destino (para no tocar PRODUCCIÓN).");
                this.tooltips.SetToolTip(this.PuertoPreTextBox, "Puerto del destino en entorno PRE. Si se deja vacío, se usa el mismo puerto que en producción.");
            }
        }

        /// <summary>
        /// Refresh the table, unselecting any selected row.
        /// </summary>
        private void refreshTable(bool unselectRow = true)
        {
            // The first delegate fetches the server view and the second binds it to the grid. With
            // unselectRow false, the row at index lastRowSelected is reselected when it is in
            // range; a null lastRowSelected makes both lifted comparisons false, so no row is
            // selected.
            UIAsync.CargarDatos(this,
                () => this.MainF.conexionServidor.getAllServidoresView(),
                dt => {

                    this.DataGridView.DataSource = dt;
                    // Limpia la seleccion o, si se pide, restaura la fila previa.
                    if (unselectRow)
                    {
                        this.DataGridView.ClearSelection();
                    }
                    else if (this.lastRowSelected < this.DataGridView.Rows.Count && this.lastRowSelected >= 0)
                    {
                        this.DataGridView.Rows[this.lastRowSelected.Value].Selected = true;
                    }

                    // Las columnas de texto largo (listas de programas y conexiones) ocupan
                    // el espacio sobrante; el resto se ajusta al contenido.
                    foreach (DataGridViewColumn col in this.DataGridView.Columns)
                    {
                        // The match is on the exact column names from getAllServidoresView, so a
                        // renamed column falls back to DisplayedCells.
                        col.AutoSizeMode = (col.Name == "Programas (ejecucion)" || col.Name == "Conexiones (destino)")
                            ? DataGridViewAutoSizeColumnMode.Fill
                            : DataGridViewAutoSizeColumnMode.DisplayedCells;
                    }
                });
        }

        /// <summary>
        /// Sets the caption to "Agregar", which AddUpdateButton_Click reads as add mode. The port
        /// resets to 3306, the designer default, and Delete is hidden because no stored server is
        /// loaded.
        /// </summary>
        private void showPanelAsNew()
        {
            this.SplitContainer.Panel2Collapsed = false;
            this.IDTextBox.Text = "";
            this.IpTextBox.Text = "";
            this.NombreTextBox.Text = "";
            this.PuertoNumericUpDown.Value = 3306;
            this.UsuarioTextBox.Text = "";
            this.PasswordTextBox.Text = "";
            this.host_name_textbox.Text = "";
            if (this.IpPreTextBox != null) { this.IpPreTextBox.Text = ""; this.PuertoPreTextBox.Text = ""; }
            this.AddUpdateButton.Text = "Agregar";
            this.DeleteButton.Visible = false;
            this.NombreTextBox.Focus();
            this.DataGridView.ClearSelection();
        }

        /// <summary>
        /// Leaves the field values unchanged, so the caller fills the form before calling it.
        /// </summary>
        private void showPanelAsEdit()
        {
            this.SplitContainer.Panel2Collapsed = false;
            this.AddUpdateButton.Text = "Guardar";
            this.DeleteButton.Visible = true;
            this.NombreTextBox.Focus();
        }

        private void hidePanel()
        {
            this.SplitContainer.Panel2Collapsed = true;
        }

        private void DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The grid allows only single full-row selection; the view exposes the key as "Id",
            // while the edit table names it "id_servidor".
            if (this.DataGridView.SelectedRows.Count == 1)
            {
                int id_servidor = Convert.ToInt32(this.DataGridView.SelectedRows[0].Cells["Id"].Value);
                DataTable servidor = this.MainF.conexionServidor.getServidorParaEdicion(id_servidor);

                if (servidor.Rows.Count == 1)
                {
                    this.IDTextBox.Text = servidor.Rows[0]["id_servidor"].ToString();
                    this.IpTextBox.Text = servidor.Rows[0]["ip"].ToString();
                    this.NombreTextBox.Text = servidor.Rows[0]["nombre"].ToString();
                    // Setting NumericUpDown.Value outside its range throws, so the port is clamped
                    // to Minimum (the default, 0) through Maximum (99999). For example, 123456
                    // becomes 99999, and a null or non-numeric port becomes the Minimum.
                    if (int.TryParse(servidor.Rows[0]["puerto"].ToString(), out int puerto))
                    {
                        decimal val = puerto;
                        if (val < PuertoNumericUpDown.Minimum) val = PuertoNumericUpDown.Minimum;
                        if (val > PuertoNumericUpDown.Maximum) val = PuertoNumericUpDown.Maximum;
                        PuertoNumericUpDown.Value = val;
                    }
                    else PuertoNumericUpDown.Value = PuertoNumericUpDown.Minimum;
                    this.UsuarioTextBox.Text = servidor.Rows[0]["usuario"].ToString();
                    // A database NULL password is shown as an empty box.
                    this.PasswordTextBox.Text = servidor.Rows[0]["password"] == DBNull.Value ? "" : servidor.Rows[0]["password"].ToString();
                    this.host_name_textbox.Text = servidor.Rows[0]["host_name"].ToString();
                    if (this.IpPreTextBox != null)
                    {
                        this.IpPreTextBox.Text = servidor.Rows[0]["ip_pre"] == DBNull.Value ? "" : servidor.Rows[0]["ip_pre"].ToString();
                        this.PuertoPreTextBox.Text = servidor.Rows[0]["puerto_pre"] == DBNull.Value ? "" : servidor.Rows[0]["puerto_pre"].ToString();
                    }
                    // Records the id as loaded, so a later change to IDTextBox still targets this
                    // row on save or delete; the row index is kept for reselection after
                    // refreshTable(false).
                    this.lastIDUpdate = int.Parse(servidor.Rows[0]["id_servidor"].ToString());
                    this.lastRowSelected = this.DataGridView.SelectedRows[0].Index;
                    this.showPanelAsEdit();
                }
            }
        }

        private void NewButton_Click(object sender, EventArgs e)
        {
            this.showPanelAsNew();
        }
        private void AddUpdateButton_Click(object sender, EventArgs e)
        {
            // Only the captions "Agregar" and "Guardar", set by the show methods, lead to an
            // action; any other caption does nothing.
            if (this.AddUpdateButton.Text == "Agregar")
            {
                int? id_servidor = null;
                // An empty or non-numeric ID passes null to addServidor.
                if (int.TryParse(this.IDTextBox.Text, out int id))
                {
                    id_servidor = id;
                }

                // Entorno PRE (pruebas), as in the save branch: empty or non-numeric port gives null.
                int? puertoPre = null;
                // For example, "3307" becomes 3307, while "" or "abc" becomes null.
                if (int.TryParse(this.PuertoPreTextBox.Text, out int pp)) puertoPre = pp;
                bool operacion_ok = this.MainF.conexionServidor.addServidor(this.IpTextBox.Text, this.NombreTextBox.Text, (int)this.PuertoNumericUpDown.Value, this.UsuarioTextBox.Text, this.PasswordTextBox.Text, this.host_name_textbox.Text, id_servidor, this.IpPreTextBox.Text, puertoPre);
                if (operacion_ok)
                {
                    this.MainF.showMsg("Servidor agregado correctamente", Utilidades.MessageTypes.okay, true);
                    // The refresh clears the selection, and the form resets so another server can
                    // be entered right away; lastIDUpdate keeps its earlier value.
                    this.refreshTable();
                    // Despues de agregar, limpia los campos y Panel2 para abrir uno nuevo directamente.
                    this.showPanelAsNew();
                }
                else
                {
                    this.MainF.showMsg("Error al agregar el servidor", Utilidades.MessageTypes.error, true);
                }
                return;
            }

            if (this.AddUpdateButton.Text == "Guardar")
            {
                // Passes the new id from the box and lastIDUpdate as the row to update, so the ID
                // itself can be changed.
                if (int.TryParse(this.IDTextBox.Text, out int id_servidor))
                {
                    bool operacion_ok = this.MainF.conexionServidor.updateServidor(this.IpTextBox.Text, this.NombreTextBox.Text, (int)this.PuertoNumericUpDown.Value, this.UsuarioTextBox.Text, this.PasswordTextBox.Text, this.host_name_textbox.Text, id_servidor, this.lastIDUpdate);
                    if (operacion_ok)
                    {
                        // Entorno PRE (pruebas): se guarda aparte, vacío = NO conectar.
                        int? puertoPre = null;
                        if (int.TryParse(this.PuertoPreTextBox.Text, out int pp)) puertoPre = pp;
                        // The PRE values are written in a separate call, made only after the main
                        // update succeeds; an empty PRE IP is passed as an empty string.
                        this.MainF.conexionServidor.updateServidorPre(id_servidor, this.IpPreTextBox.Text, puertoPre);
                        this.MainF.showMsg("Servidor guardado correctamente", Utilidades.MessageTypes.okay, true);
                        // Moves lastIDUpdate to the new id so the next save or delete targets the
                        // renamed row; refreshTable(false) then reselects the row at the previous
                        // index.
                        this.lastIDUpdate = int.Parse(this.IDTextBox.Text);
                        this.refreshTable(false);
                    }
                    else
                    {
                        this.MainF.showMsg("Error al guardar el servidor", Utilidades.MessageTypes.error, true);
                    }
                }
                else
                {
                    this.MainF.showMsg("Error al indentificar el ID de servidor", Utilidades.MessageTypes.error, true);
                }
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Deletes by lastIDUpdate, the id from the last double-click or save, and not by
            // IDTextBox; Delete is visible only in edit mode. On success the table is refreshed
            // and the panel collapsed.
            bool operacion_ok = this.MainF.conexionServidor.deleteServidor(this.lastIDUpdate);
            if (operacion_ok)
            {
                this.MainF.showMsg("Servidor eliminado correctamente", Utilidades.MessageTypes.okay, true);
                this.refreshTable();
                this.hidePanel();
            }
            else
            {
                this.MainF.showMsg("Error al eliminar el servidor", Utilidades.MessageTypes.error, true);
            }
        }
    }
}
