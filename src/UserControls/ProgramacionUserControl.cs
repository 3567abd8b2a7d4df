/*
 * Manages the "programas" screen, which fills the main form's panel. The top grid lists programs
 * read through the server connection and filtered by an execution-server combo. Double-clicking a
 * row loads that program into the lower detail panel for editing, and the New button clears the
 * panel for a new record. The id of the loaded program is kept in lastIDUpdate, and every action
 * that writes to an existing program (save, delete, linking volcados, the two option boxes, the
 * verification run) reads it from there. Grid reloads go through UIAsync.CargarDatos with a loader
 * delegate and a binding callback, and the recargandoGrid flag stops selection events raised by
 * those rebinds from closing the detail panel.
 */
using ImportadorBD.Logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    public partial class ProgramacionUserControl : UserControl
    {
        /// <summary>
        /// These controls are built in ConfigurarTooltips and ConfigurarBotonesEjecucion, not by
        /// the designer. They stay null until Init has run those methods, which is why several
        /// methods check them for null.
        /// </summary>
        private ToolTip tooltips;
        private Button EjecProgProgramadoButton;
        private Button EjecProgBorradoButton;
        private CheckBox ContinuarSiErrorCheck;
        private CheckBox ForzarBorradoPrevioCheck;
        private ComboBox servidorFiltroCombo;

        /// <summary>
        /// The host form gives access to MainPanel_, the conexionServidor data object, showMsg and
        /// EjecutarProgramas.
        /// </summary>
        MainForm MainF = null;
        /// <summary>
        /// Holds the id of the program loaded in the detail panel and is null in new mode. The
        /// save, delete, link and option handlers all read its Value, so they depend on
        /// CargarProgramaEnDetalle having run first.
        /// </summary>
        int? lastIDUpdate = null;
        /// <summary>
        /// Holds the index of the grid row last opened or reselected. refreshTable uses it only
        /// when it is told not to clear the selection.
        /// </summary>
        int? lastRowSelected = null;
        /// <summary>
        /// Computed once when the control is created. New records and programs without an end date
        /// get midnight of this day as their default end.
        /// </summary>
        DateTime tomorrow = DateTime.Today.AddDays(1);
        /// <summary>
        /// Raised while CargarProgramaEnDetalle writes stored values into the two option boxes.
        /// This stops their CheckedChanged handlers from sending those same values back to the
        /// server.
        /// </summary>
        bool cargandoPrograma = false;
        /// <summary>
        /// Raised while the grid is rebound or reselected by code. DataGridView_SelectionChanged
        /// ignores those changes and so does not collapse the detail panel.
        /// </summary>
        bool recargandoGrid = false;
        public ProgramacionUserControl(MainForm MainF)
        {
            Init(MainF);
        }

        /// <summary>
        /// The order here matters. The combos need MainF before loadControlsValues runs.
        /// ConfigurarBotonesEjecucion must create the filter combo and option boxes before
        /// ReorganizarPanelEdicion moves them and before refreshTable reads the filter.
        /// showPanelAsNew also uses those option boxes.
        /// </summary>
        private void Init(MainForm MainF)
        {
            InitializeComponent();
            this.MainF = MainF;
            // Hides every control already in the host panel so that this control takes their
            // place; AtrasButton_Click makes them visible again.
            foreach (Control ctrl in MainF.MainPanel_.Controls)
            {
                ctrl.Visible = false;
            }
            MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            SplitContainer.Panel2Collapsed = false;

            loadControlsValues();
            ConfigurarBotonesEjecucion();
            ConfigurarTooltips();
            ReorganizarPanelEdicion();
            refreshTable();

            // Subscribed in code after the first refreshTable call rather than in the designer.
            DataGridView.SelectionChanged += DataGridView_SelectionChanged;
            // If the grid has no rows at this point, the detail panel opens ready for a new
            // program; otherwise only the list is shown.
            if (DataGridView.Rows.Count == 0)
            {
                showPanelAsNew();
            }
            else
            {
                SplitContainer.Panel2Collapsed = true;
            }

        }

        private void loadControlsValues()
        {
            // Each combo is bound to a server table, showing its name column and using its id
            // column as the value. SelectedIndex -1 leaves nothing chosen, so SelectedValue stays
            // null until the user picks one, and AddUpdateButton_Click reads that null as 0.
            ConexionComboBox.DisplayMember = "nombre";
            ConexionComboBox.ValueMember = "id_conexion";
            ConexionComboBox.DataSource = MainF.conexionServidor.getTableBy("conexiones");
            ConexionComboBox.SelectedIndex = -1;

            PeriocidadComboBox.DisplayMember = "nombre";
            PeriocidadComboBox.ValueMember = "id_periodicidad";
            PeriocidadComboBox.DataSource = MainF.conexionServidor.getTableBy("periodicidad");
            PeriocidadComboBox.SelectedIndex = -1;

            combo_servidores.DisplayMember = "nombre";
            combo_servidores.ValueMember = "id_servidor";
            combo_servidores.DataSource = MainF.conexionServidor.getTableBy("servidores");
            combo_servidores.SelectedIndex = -1;
        }

        /// <summary>
        /// Reloads the program list for the server chosen in the filter. unselectRow clears the
        /// selection after binding; otherwise the row at lastRowSelected is selected again. despues
        /// lets a caller act on the rebound rows, which the save path uses to reselect the edited
        /// program.
        /// </summary>
        private void refreshTable(bool unselectRow = true, Action despues = null)
        {
            string srv = (servidorFiltroCombo != null && servidorFiltroCombo.SelectedItem != null) ? servidorFiltroCombo.SelectedItem.ToString() : null;
            UIAsync.CargarDatos(this,
                () => MainF.conexionServidor.getAllProgramasView(srv),
                (dt) =>
                {
                    // Binding and selecting both raise SelectionChanged, and this flag makes that
                    // handler ignore them. The finally block lowers the flag again even if binding
                    // throws.
                    recargandoGrid = true;
                    try
                    {
                        DataGridView.DataSource = dt;
                        if (unselectRow)
                        {
                            DataGridView.ClearSelection();
                        }
                        else if (lastRowSelected.HasValue && lastRowSelected.Value >= 0 && lastRowSelected.Value < DataGridView.Rows.Count)
                        {
                            // An index saved before the reload may now be past the end; for
                            // example, index 5 after the list shrank to 3 rows. It is therefore
                            // used only when it is below Rows.Count.
                            DataGridView.Rows[lastRowSelected.Value].Selected = true;
                        }
                    }
                    finally
                    {
                        recargandoGrid = false;
                    }

                    // The "Detalle" column takes the spare width and the others size to their
                    // visible content. This is redone on every reload because rebinding can
                    // regenerate the columns.
                    foreach (DataGridViewColumn col in DataGridView.Columns)
                    {
                        if (col.Name == "Detalle")
                        {
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        }
                        else
                        {
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        }
                    }
                    // Runs on the new rows, once they are bound.
                    if (despues != null) despues();
                });
        }

        /// <summary>
        /// Selecciona (y desplaza la vista hasta) el programa con ese Id en el grid.
        /// Se usa para mantener la línea seleccionada al guardar, en lugar de deseleccionar.
        /// </summary>
        private void SeleccionarProgramaPorId(int id)
        {
            // Uses the same flag as refreshTable, so clearing and reselecting here does not
            // collapse the detail panel that AddUpdateButton_Click is reloading.
            recargandoGrid = true;
            try
            {
                DataGridView.ClearSelection();
                foreach (DataGridViewRow row in DataGridView.Rows)
                {
                    // Ids are compared as strings, so the integer type the cell holds does not
                    // matter. The loop stops at the first match and records its index in
                    // lastRowSelected; if no row matches, the grid is left with nothing selected.
                    if (row.Cells["Id"].Value != null && row.Cells["Id"].Value.ToString() == id.ToString())
                    {
                        row.Selected = true;
                        lastRowSelected = row.Index;
                        try
                        {
                            // Scrolls the match to the top of the view. The scroll can throw in
                            // some grid states, and a failed scroll must not undo the selection.
                            DataGridView.FirstDisplayedScrollingRowIndex = row.Index;
                        }
                        catch
                        {
                            // Ignoramos problemas de scroll.
                        }
                        break;
                    }
                }
            }
            finally
            {
                recargandoGrid = false;
            }
        }

        private void refreshTableVolcados()
        {
            // With no program loaded there is nothing to list. The id is copied to a local so the
            // loader uses the program that was loaded when this reload started.
            if (!lastIDUpdate.HasValue) return;
            int idp = lastIDUpdate.Value;

            UIAsync.CargarDatos(this,
                () => MainF.conexionServidor.getProgramasVolcadosSeleccionadosByPrograma(idp),
                (dt) =>
                {
                    VolcadosProgramasDataGridView.DataSource = dt;
                    foreach (DataGridViewColumn col in VolcadosProgramasDataGridView.Columns)
                    {
                        // Only the "S" column stays editable, so ticking it is the user's only
                        // possible edit and it drives
                        // VolcadosProgramasDataGridView_CellValueChanged. "Id" is narrow and
                        // read-only, and all other columns fill the width and are read-only.
                        if (col.Name == "S" || col.Name == "Id")
                        {
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                            col.ReadOnly = (col.Name == "S") ? false : true;
                        }
                        else
                        {
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                            col.ReadOnly = true;
                        }
                    }
                });
        }

        /// <summary>
        /// Resets the detail fields to the new-program defaults: the end date is disabled, and the
        /// intraday fields are 15 minutes between 08:00 and 20:00. It also sets AddUpdateButton to
        /// "Agregar", which is how AddUpdateButton_Click knows to insert rather than update.
        /// </summary>
        private void showPanelAsNew()
        {
            SplitContainer.Panel2Collapsed = false;
            IDTextBox.Text = "";
            NombreTextBox.Text = "";
            // Horas de programación a 00.00.00 (midnight).
            InicioDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            FinDateTimePicker.Value = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
            FinDateTimePicker.Enabled = false;
            FinCheckBox.Checked = false;
            Utilidades.SinElegir(ConexionComboBox, combo_servidores, PeriocidadComboBox);
            // No program is loaded any more: run_prog and the flag boxes, which write to the
            // loaded program only, are hidden until one is loaded.
            lastIDUpdate = null;
            run_prog.Visible = false;
            // These boxes are created in ConfigurarBotonesEjecucion, so this method must not run
            // before that one.
            ContinuarSiErrorCheck.Visible = ForzarBorradoPrevioCheck.Visible = false;
            tipo_verificacion.Checked = false;
            ProcedimientoTextBox.Text = "";
            IntervaloNumericUpDown.Value = 15;
            HoraDesdeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
            HoraHastaDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 20, 0, 0);
            IntradiarioPanel.Visible = false;
            AddUpdateButton.Text = "Agregar";
            DeleteButton.Visible = false;

            // The volcados grid only applies to a saved program, so it stays hidden until one is
            // loaded.
            VolcadosProgramasDataGridView.Visible = false;

            NombreTextBox.Focus();
            DataGridView.ClearSelection();
        }

        /// <summary>
        /// In the shown code this is called only at the end of CargarProgramaEnDetalle, after
        /// lastIDUpdate is set. That order lets refreshTableVolcados find the program whose
        /// volcados it should list.
        /// </summary>
        private void showPanelAsEdit()
        {
            SplitContainer.Panel2Collapsed = false;
            // The "Guardar" caption makes AddUpdateButton_Click update the program in lastIDUpdate
            // instead of inserting a new one.
            AddUpdateButton.Text = "Guardar";
            DeleteButton.Visible = true;
            ContinuarSiErrorCheck.Visible = ForzarBorradoPrevioCheck.Visible = true;

            VolcadosProgramasDataGridView.Visible = true;

            NombreTextBox.Focus();
            refreshTableVolcados();
        }

        private void hidePanel()
        {
            SplitContainer.Panel2Collapsed = true;
        }

        /// <summary>
        /// Reverses Init's hiding of the host panel's controls, then disposes this control to close
        /// the screen.
        /// </summary>
        private void AtrasButton_Click(object sender, EventArgs e)
        {
            foreach (Control ctrl in MainF.MainPanel_.Controls)
            {
                ctrl.Visible = true;
            }
            this.Dispose();
        }

        /// <summary>
        /// The end date is optional. The picker is editable, and its value is saved as fh_fin, only
        /// while this box is ticked; when unticked, null is saved.
        /// </summary>
        private void FinCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            FinDateTimePicker.Enabled = FinCheckBox.Checked;
        }

        /// <summary>
        /// The box is drawn as a toggle button, so its caption shows its current state.
        /// </summary>
        private void HabilitadoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (HabilitadoCheckBox.Checked)
            {
                HabilitadoCheckBox.Text = "Habilitado";
            }
            else
            {
                HabilitadoCheckBox.Text = "No habilitado";
            }
        }

        private void NewButton_Click(object sender, EventArgs e)
        {
            showPanelAsNew();
        }

        /// <summary>
        /// The designer turns MultiSelect off, so a double-click leaves one selected row. Its Id is
        /// parsed and the program is read again from the server rather than taken from the grid
        /// cells.
        /// </summary>
        private void DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (DataGridView.SelectedRows.Count == 1)
            {
                lastRowSelected = DataGridView.SelectedRows[0].Index;
                CargarProgramaEnDetalle(int.Parse(DataGridView.SelectedRows[0].Cells["Id"].Value.ToString()));
            }
        }

        // Si con el detalle abierto se selecciona en el grid otro programa distinto
        // del que se está editando, se oculta el panel de detalle.
        private void DataGridView_SelectionChanged(object sender, EventArgs e)
        {
            // Events raised by code, and events while the panel is closed, are skipped. The panel
            // closes only when the user moves to a different program while one is open. Choosing
            // the same program, or any row in new mode where lastIDUpdate is null, leaves it open.
            if (recargandoGrid) return;
            if (SplitContainer.Panel2Collapsed) return;

            if (DataGridView.SelectedRows.Count == 1 && DataGridView.SelectedRows[0].Cells["Id"].Value != null)
            {
                int id;
                if (int.TryParse(DataGridView.SelectedRows[0].Cells["Id"].Value.ToString(), out id))
                {
                    if (lastIDUpdate.HasValue && id != lastIDUpdate.Value)
                    {
                        hidePanel();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the program row from the server and copies each stored column into the detail
        /// controls; nothing happens unless exactly one row comes back. habilitado,
        /// ejecutar_proc_siempre and is_verificacion count as true only when stored as "1".
        /// </summary>
        private void CargarProgramaEnDetalle(int idPrograma)
        {
            DataTable dt = MainF.conexionServidor.getTableBy("programas", "id_programa", idPrograma);
            if (dt.Rows.Count == 1)
            {
                IDTextBox.Text = dt.Rows[0]["id_programa"].ToString();
                if (dt.Rows[0]["habilitado"].ToString() == "1") HabilitadoCheckBox.Checked = true;
                else HabilitadoCheckBox.Checked = false;
                NombreTextBox.Text = dt.Rows[0]["nombre"].ToString();
                // fh_inicio is turned into text and parsed back with the current culture, so the
                // stored value must be readable by DateTime.Parse.
                InicioDateTimePicker.Value = DateTime.Parse(dt.Rows[0]["fh_inicio"].ToString());
                if (dt.Rows[0]["fh_fin"] != DBNull.Value)
                {
                    FinDateTimePicker.Value = DateTime.Parse(dt.Rows[0]["fh_fin"].ToString());
                    // Setting the box to false and then true makes CheckedChanged fire whatever it
                    // held before, so FinCheckBox_CheckedChanged re-enables the picker. The else
                    // branch does the reverse so the picker ends up disabled.
                    FinCheckBox.Checked = false;
                    FinCheckBox.Checked = true;
                }
                else
                {
                    FinDateTimePicker.Value = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
                    FinCheckBox.Checked = true;
                    FinCheckBox.Checked = false;
                }
                // Setting SelectedValue on the periodicity combo raises its SelectedValueChanged
                // handler, which shows IntradiarioPanel only for periodicity "1".
                ConexionComboBox.SelectedValue = dt.Rows[0]["id_conexion"];
                Utilidades.Elegir(combo_servidores, dt.Rows[0]["id_servidor_ejecucion"]);
                PeriocidadComboBox.SelectedValue = dt.Rows[0]["id_periodicidad"];
                // For periodicity "1" the stored interval must lie within the 1 to 1439 range of
                // IntervaloNumericUpDown, or setting Value throws. Both hours are parsed into full
                // dates whose time part the pickers show. For any other periodicity the
                // new-program defaults are restored, so switching to "1" later starts from 15
                // minutes, 08:00 to 20:00.
                if (dt.Rows[0]["id_periodicidad"].ToString() == "1")
                {
                    IntervaloNumericUpDown.Value = int.Parse(dt.Rows[0]["intradiario_intervalo_minutos"].ToString());
                    HoraDesdeDateTimePicker.Value = DateTime.Parse(dt.Rows[0]["intradiario_hora_desde"].ToString());
                    HoraHastaDateTimePicker.Value = DateTime.Parse(dt.Rows[0]["intradiario_hora_hasta"].ToString());
                }
                else
                {
                    IntervaloNumericUpDown.Value = 15;
                    HoraDesdeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
                    HoraHastaDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 20, 0, 0);

                }
                ProcedimientoTextBox.Text = dt.Rows[0]["procedimiento"].ToString();
                EjecutarProcSiempreCheckBox.Checked = dt.Rows[0]["ejecutar_proc_siempre"].ToString() == "1";
                tipo_verificacion.Checked = dt.Rows[0]["is_verificacion"].ToString() == "1";
                // El comportamiento de error es del programa: se carga en el detalle.
                if (ContinuarSiErrorCheck != null)
                {
                    // The flag stops the handler built in ConfigurarBotonesEjecucion from sending
                    // this loaded value back to the server as if the user had changed it.
                    cargandoPrograma = true;
                    // If the table has no continuar_si_error column, the box reads as ticked,
                    // which matches its default when it was created.
                    ContinuarSiErrorCheck.Checked = !dt.Columns.Contains("continuar_si_error") ||
                                                    Importaciones.EsVerdadero(dt.Rows[0]["continuar_si_error"]);
                    cargandoPrograma = false;
                }
                // El forzado borrado previo también es del programa.
                if (ForzarBorradoPrevioCheck != null)
                {
                    cargandoPrograma = true;
                    // If the table has no forzar_borrado_previo column, the box reads as unticked,
                    // the opposite default to the box above.
                    ForzarBorradoPrevioCheck.Checked = dt.Columns.Contains("forzar_borrado_previo") &&
                                                       Importaciones.EsVerdadero(dt.Rows[0]["forzar_borrado_previo"]);
                    cargandoPrograma = false;
                }
                // Set only after every field is filled, and before showPanelAsEdit, which needs it
                // to load the linked volcados.
                lastIDUpdate = int.Parse(dt.Rows[0]["id_programa"].ToString());
                // The manual run button is shown only for programs stored with is_verificacion
                // "1".
                if (dt.Rows[0]["is_verificacion"].ToString() == "1")
                {
                    run_prog.Visible = true;
                }
                else
                {
                    run_prog.Visible = false;
                }
                showPanelAsEdit();
            }
        }

        /// <summary>
        /// Fires for selections made by code as well as by the user. SelectedValue is null when
        /// nothing is chosen, and that hides the intraday fields.
        /// </summary>
        private void PeriocidadComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (PeriocidadComboBox.SelectedValue != null && PeriocidadComboBox.SelectedValue.ToString() == "1")
            {
                IntradiarioPanel.Visible = true;
            }
            else
            {
                IntradiarioPanel.Visible = false;
            }
        }

        /// <summary>
        /// Gathers every field into typed parameters, then validates and inserts or updates
        /// depending on AddUpdateButton's caption. A combo with nothing chosen gives 0. Connection
        /// and periodicity must both be non-zero or nothing is saved, while the execution server
        /// may stay 0.
        /// </summary>
        private void AddUpdateButton_Click(object sender, EventArgs e)
        {
            string p_nombre = NombreTextBox.Text;
            DateTime p_fh_inicio = InicioDateTimePicker.Value;
            bool p_habilitado = HabilitadoCheckBox.Checked;
            int p_id_conexion = ConexionComboBox.SelectedValue != null ? int.Parse(ConexionComboBox.SelectedValue.ToString()) : 0;
            int p_id_servidor_ejecucion = combo_servidores.SelectedValue != null ? int.Parse(combo_servidores.SelectedValue.ToString()) : 0;
            int p_id_periodicidad = PeriocidadComboBox.SelectedValue != null ? int.Parse(PeriocidadComboBox.SelectedValue.ToString()) : 0;

            string p_procedimiento = ProcedimientoTextBox.Text;
            bool p_ejecutar_proc_siempre = EjecutarProcSiempreCheckBox.Checked;
            bool p_is_verificacion = tipo_verificacion.Checked;
            DateTime? p_fh_fin = null;
            int? p_intradiario_intervalo_minutos = null;
            TimeSpan? p_intradiario_hora_desde = null;
            TimeSpan? p_intradiario_hora_hasta = null;
            int? p_id_programa = null;

            // Optional values stay null unless they apply: fh_fin only when FinCheckBox is ticked,
            // and the three intraday values only for periodicity "1". For example, periodicity "1"
            // with 15 minutes from 08:00 to 20:00 gives 15, 08:00:00 and 20:00:00, while any other
            // periodicity gives null for all three.
            if (p_id_conexion != 0 && p_id_periodicidad != 0)
            {
                p_fh_fin = FinCheckBox.Checked ? FinDateTimePicker.Value : p_fh_fin;
                p_intradiario_intervalo_minutos = PeriocidadComboBox.SelectedValue.ToString() == "1" ? int.Parse(IntervaloNumericUpDown.Value.ToString()) : p_intradiario_intervalo_minutos;
                p_intradiario_hora_desde = PeriocidadComboBox.SelectedValue.ToString() == "1" ? HoraDesdeDateTimePicker.Value.TimeOfDay : p_intradiario_hora_desde;
                p_intradiario_hora_hasta = PeriocidadComboBox.SelectedValue.ToString() == "1" ? HoraHastaDateTimePicker.Value.TimeOfDay : p_intradiario_hora_hasta;
                // A typed ID is passed on only if it parses as an integer: "42" gives 42, while ""
                // or "abc" gives null.
                p_id_programa = (IDTextBox.Text != "" && int.TryParse(IDTextBox.Text, out int id)) ? id : p_id_programa;

                // An end equal to the start also fails because the test is <=. The hour check
                // below compares the pickers' whole DateTime values, so their date parts count as
                // well as their times.
                if (FinCheckBox.Checked && FinDateTimePicker.Value <= InicioDateTimePicker.Value)
                {
                    MainF.showMsg("La fecha de finalización no puede ser inferior a la fecha de inicio", (int)MainForm.tiposMsg.Error, true);
                }
                else if (PeriocidadComboBox.SelectedValue.ToString() == "1" && HoraHastaDateTimePicker.Value <= HoraDesdeDateTimePicker.Value)
                {
                    MainF.showMsg("La hora desde la que se ejecuta una tarea intradiaria debe ser inferior a la hora hasta", (int)MainForm.tiposMsg.Error, true);
                }
                else if (AddUpdateButton.Text == "Agregar")
                {
                    // On success, the list reloads with nothing selected and the panel resets for
                    // another new program. On failure the fields are kept so the user can try
                    // again.
                    if (MainF.conexionServidor.addPrograma(p_nombre, p_fh_inicio, p_habilitado, p_id_conexion,
                                                        p_id_periodicidad, p_ejecutar_proc_siempre, p_id_servidor_ejecucion,
                                                        p_is_verificacion, p_procedimiento, p_fh_fin, p_intradiario_intervalo_minutos,
                                                        p_intradiario_hora_desde, p_intradiario_hora_hasta, p_id_programa))
                    {
                        MainF.showMsg("Programa agregado correctamente", (int)MainForm.tiposMsg.Informacion, true);
                        refreshTable(true);
                        showPanelAsNew();
                    }
                    else
                    {
                        MainF.showMsg("Error al agregar el programa", (int)MainForm.tiposMsg.Error, true);
                    }
                }
                else if (AddUpdateButton.Text == "Guardar")
                {
                    // The update targets lastIDUpdate, the program that was loaded, and also
                    // passes the ID box value as a separate parameter.
                    if (MainF.conexionServidor.updatePrograma(lastIDUpdate.Value, p_nombre, p_fh_inicio, p_habilitado, p_id_conexion,
                                                        p_id_periodicidad, p_ejecutar_proc_siempre, p_id_servidor_ejecucion, p_is_verificacion,
                                                        p_procedimiento, p_fh_fin, p_intradiario_intervalo_minutos, p_intradiario_hora_desde,
                                                        p_intradiario_hora_hasta, p_id_programa))
                    {
                        MainF.showMsg("Programa guardado correctamente", (int)MainForm.tiposMsg.Informacion, true);
                        // The id is copied before the reload so the refreshTable callback can
                        // reselect the saved program once its rows are bound.
                        // CargarProgramaEnDetalle then reads the fields again from the server,
                        // with the option boxes loaded under cargandoPrograma.
                        int idEditado = lastIDUpdate.Value;
                        refreshTable(true, () => SeleccionarProgramaPorId(idEditado));
                        CargarProgramaEnDetalle(idEditado);
                    }
                    else
                    {
                        MainF.showMsg("Error al guardar el programa", (int)MainForm.tiposMsg.Error, true);
                    }
                }
            }
            else
            {
                // Reached when either combo still has nothing chosen.
                MainF.showMsg("Se debe seleccionar una conexión y una periodicidad", (int)MainForm.tiposMsg.Error, true);
            }
        }

        // ---------------- Tooltips / helps ----------------

        private void ConfigurarTooltips()
        {
            // Delays are in milliseconds: a tip waits 0.4 s before it first appears, 0.1 s between
            // tips, and stays up to 30 s. ShowAlways shows tips even when the form is not active.
            tooltips = new ToolTip();
            tooltips.ShowAlways = true;
            tooltips.InitialDelay = 400;
            tooltips.ReshowDelay = 100;
            tooltips.AutoPopDelay = 30000;

            // Botones del listado de programas
            tooltips.SetToolTip(NewButton, "Crea un PROGRAMA: ejecuta los volcados de una conexión según una periodicidad (intradiaria/diaria/semanal/mensual).");
            tooltips.SetToolTip(AddUpdateButton, "Agrega o guarda el programa con su periodicidad, ventana de fechas y opciones.");
            tooltips.SetToolTip(DeleteButton, "Elimina este programa. No borra datos; simplemente deja de ejecutarse.");
            tooltips.SetToolTip(AtrasButton, "Vuelve a la pantalla anterior. No realiza cambios.");

            // Volcados asociados a un programa
            SeleccionarTodosToolStripMenuItem.ToolTipText = "Añade TODOS los volcados de la conexión a este programa.";
            EliminarTodosToolStripMenuItem.ToolTipText = "Quita TODOS los volcados de este programa (no borra los volcados, solo su vínculo con el programa).";

            // Procedimiento final
            string procHint = "Procedimiento SQL que se ejecuta en el DESTINO al terminar el programa (opcional). Por defecto solo se ejecuta si TODOS los volcados del programa terminaron correctamente.";
            // Label and box share the same text, so hovering over either one shows it.
            tooltips.SetToolTip(ProcedimientoTextBox, procHint);
            tooltips.SetToolTip(ProcedimientoLabel, procHint);

            string siempreHint = "Si está MARCADO: el procedimiento se ejecuta AUNQUE algún volcado del programa haya fallado.\r\n" +
                                 "Si NO está marcado (por defecto): el procedimiento solo se ejecuta cuando TODOS los volcados fueron correctos\r\n" +
                                 "(evita post-procesar datos incompletos). No afecta a si hay o no procedimiento: si no hay procedimiento, no se ejecuta nada.";
            tooltips.SetToolTip(EjecutarProcSiempreCheckBox, siempreHint);
            tooltips.SetToolTip(EjecutarProcSiempreLabel, siempreHint);
        }

        /// <summary>
        /// Ajusta el panel de edición al ancho real: el marco de tiempo intradiario (260)
        /// y la casilla "Ejec. Siempre" (120) hacían desbordar el layout por la derecha.
        /// Se colocan dentro del ancho disponible y se abrevia la casilla.
        /// </summary>
        private void ReorganizarPanelEdicion()
        {
            // Overrides positions and widths set in the designer. Init calls this after
            // ConfigurarBotonesEjecucion, so it also moves the two option boxes created there. Any
            // layout exception is swallowed so a failed move never stops the screen from opening.
            try
            {
                if (IntradiarioPanel != null)
                {
                    // Ancho compacto pero JUSTO para que quepan todos los elementos sin
                    // cortar el reloj (los pickers lucen mejor un poco más anchos).
                    if (IntradiarioPanel.Width < 260) IntradiarioPanel.Width = 260;
                    // The wider panel puts both pickers on the same row. The "desde" picker spans
                    // X 62 to 140, the "hasta" label sits at 145, and the "hasta" picker spans 180
                    // to 258, all inside the 260 width.
                    if (HoraDesdeLabel != null) HoraDesdeLabel.Location = new System.Drawing.Point(-3, 34);
                    if (HoraDesdeDateTimePicker != null)
                    {
                        HoraDesdeDateTimePicker.Location = new System.Drawing.Point(62, 31);
                        HoraDesdeDateTimePicker.Width = 78;
                    }
                    if (HoraHastaLabel != null)
                    {
                        HoraHastaLabel.Text = "hasta";
                        HoraHastaLabel.Location = new System.Drawing.Point(145, 34);
                    }
                    if (HoraHastaDateTimePicker != null)
                    {
                        HoraHastaDateTimePicker.Location = new System.Drawing.Point(180, 31);
                        HoraHastaDateTimePicker.Width = 78;
                    }
                }

                // Procedimiento y "Ejec. siempre" en una misma fila.
                if (ProcedimientoLabel != null) ProcedimientoLabel.Location = new System.Drawing.Point(4, 250);
                // The box is narrowed to 120 (X 101 to 221) so the checkbox can follow it at X 228
                // on the same row.
                if (ProcedimientoTextBox != null)
                {
                    ProcedimientoTextBox.Location = new System.Drawing.Point(101, 247);
                    ProcedimientoTextBox.Width = 120;
                }
                // The checkbox now carries its own caption, so the separate label is hidden.
                if (EjecutarProcSiempreLabel != null) EjecutarProcSiempreLabel.Visible = false; // no cabe: usamos solo la casilla
                if (EjecutarProcSiempreCheckBox != null)
                {
                    EjecutarProcSiempreCheckBox.AutoSize = true;
                    EjecutarProcSiempreCheckBox.Text = "Ejec. siempre";
                    EjecutarProcSiempreCheckBox.Location = new System.Drawing.Point(228, 249);
                }


                // Servidor ejecución y Tipo verificación: 2 filas (Y 273 y 300).
                if (label1 != null) label1.Location = new System.Drawing.Point(4, 276);
                // The server row sits at Y 273 and the verification row at Y 300, with their
                // labels moved to line up.
                if (combo_servidores != null) combo_servidores.Location = new System.Drawing.Point(101, 273);
                if (label2 != null) label2.Location = new System.Drawing.Point(4, 300);
                if (tipo_verificacion != null) tipo_verificacion.Location = new System.Drawing.Point(101, 300);

                // Continuar si error + forzar borrado previo: debajo, ancladas arriba.
                if (ContinuarSiErrorCheck != null)
                {
                    // Top anchoring replaces the Bottom anchor set in ConfigurarBotonesEjecucion.
                    // The boxes therefore stay at Y 320 and 340 under the verification row instead
                    // of following the bottom edge on resize.
                    ContinuarSiErrorCheck.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    ContinuarSiErrorCheck.Location = new System.Drawing.Point(4, 320);
                }
                if (ForzarBorradoPrevioCheck != null)
                {
                    ForzarBorradoPrevioCheck.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    ForzarBorradoPrevioCheck.Location = new System.Drawing.Point(4, 340);
                }
            }
            catch
            {
                // Ignoramos problemas de layout.
            }
        }

        /// <summary>
        /// DeleteButton is visible only in edit mode, where lastIDUpdate is set. After a delete the
        /// list reloads with nothing selected and the detail panel closes.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (MainF.conexionServidor.deletePrograma(lastIDUpdate.Value))
            {
                MainF.showMsg("Programa eliminado correctamente", (int)MainForm.tiposMsg.Informacion, true);
                refreshTable();
                hidePanel();
            }
            else
            {
                MainF.showMsg("Error al eliminar el programa", (int)MainForm.tiposMsg.Error, true);
            }
        }

        /// <summary>
        /// Both menu actions work on the loaded program and then reload its volcados grid, which is
        /// visible only in edit mode.
        /// </summary>
        private void SeleccionarTodosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MainF.conexionServidor.addAllProgramasVolcados(lastIDUpdate.Value))
            {
                MainF.showMsg("Se han agregado todos los volcados correctamente", (int)MainForm.tiposMsg.Informacion, true);
                refreshTableVolcados();
            }
            else
            {
                MainF.showMsg("Error al añadir todos los volcados", (int)MainForm.tiposMsg.Error, true);
            }
        }

        private void EliminarTodosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MainF.conexionServidor.deleteAllProgramasVolcados(lastIDUpdate.Value))
            {
                MainF.showMsg("Se han eliminado todos los volcados correctamente", (int)MainForm.tiposMsg.Informacion, true);
                refreshTableVolcados();
            }
            else
            {
                MainF.showMsg("Error al eliminar todos los volcados", (int)MainForm.tiposMsg.Error, true);
            }
        }

        /// <summary>
        /// Ticking "S" links that row's volcado to the loaded program and unticking removes the
        /// link, each with an immediate server call. The cast expects a bool in "S", and e.RowIndex
        /// gives the row whose cell changed.
        /// </summary>
        private void VolcadosProgramasDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if ((bool)VolcadosProgramasDataGridView.Rows[e.RowIndex].Cells["S"].Value)
            {
                if (MainF.conexionServidor.addProgramaVolcado(lastIDUpdate.Value, int.Parse(VolcadosProgramasDataGridView.Rows[e.RowIndex].Cells["Id"].Value.ToString())))
                {
                    MainF.showMsg("Volcado agregado", (int)MainForm.tiposMsg.Informacion, true);
                }
                else
                {
                    MainF.showMsg("Error al añadir el volcado", (int)MainForm.tiposMsg.Error, true);
                }

            }
            else
            {
                if (MainF.conexionServidor.deleteProgramaVolcado(lastIDUpdate.Value, int.Parse(VolcadosProgramasDataGridView.Rows[e.RowIndex].Cells["Id"].Value.ToString())))
                {
                    MainF.showMsg("Volcado eliminado", (int)MainForm.tiposMsg.Informacion, true);
                }
                else
                {
                    MainF.showMsg("Error al eliminar el volcado", (int)MainForm.tiposMsg.Error, true);
                }
            }
        }

        // ---------------- Ejecución de programas ----------------

        /// <summary>
        /// Añade al pie los dos botones de ejecución (programada / borrado previo), el
        /// filtro de servidor del listado y la opción de continuar si un volcado falla.
        /// </summary>
        private void ConfigurarBotonesEjecucion()
        {
            // AtrasButton ends at X 78, so the first button starts at 88 and ends at 293, and the
            // second starts at 301. Both are anchored bottom-left like AtrasButton.
            EjecProgProgramadoButton = new Button();
            EjecProgProgramadoButton.Text = "Ejecutar programa (programado)";
            EjecProgProgramadoButton.Width = 205;
            EjecProgProgramadoButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            EjecProgProgramadoButton.Location = new System.Drawing.Point(AtrasButton.Right + 10, AtrasButton.Top);
            // false runs with normal scheduling and true forces a full prior deletion, the flag
            // EjecutarProgramaSeleccionado receives.
            EjecProgProgramadoButton.Click += (s, e) => { EjecutarProgramaSeleccionado(false); };

            EjecProgBorradoButton = new Button();
            EjecProgBorradoButton.Text = "Ejecutar programa (borrado previo)";
            EjecProgBorradoButton.Width = 225;
            EjecProgBorradoButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            EjecProgBorradoButton.Location = new System.Drawing.Point(EjecProgProgramadoButton.Right + 8, AtrasButton.Top);
            EjecProgBorradoButton.Click += (s, e) => { EjecutarProgramaSeleccionado(true); };

            // AtrasButton's parent is the upper split panel; the buttons are added only when that
            // parent exists.
            if (AtrasButton.Parent != null)
            {
                AtrasButton.Parent.Controls.Add(EjecProgProgramadoButton);
                AtrasButton.Parent.Controls.Add(EjecProgBorradoButton);
            }

            // Filtro de servidor del listado de programas.
            var lblServidor = new Label() { Text = "Servidor:", AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(NewButton.Left - 235, NewButton.Top + 4) };
            // The label sits at X 287 (522 - 235) and the combo spans X 347 to 512, ending 10 px
            // left of NewButton. Right anchoring keeps both next to NewButton on resize.
            servidorFiltroCombo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(NewButton.Left - 175, NewButton.Top + 2), Width = 165 };
            // Index 0 is the unfiltered choice and stays the fallback selection.
            servidorFiltroCombo.Items.Add("TODOS");

            // Preselects the server whose host_name matches this machine's name, ignoring case.
            // With several matches the last one wins; with no match, or on any error, the filter
            // stays at index 0. Servers with an empty name are not listed, and the host_name
            // column is optional.
            int defaultIndex = 0;
            try
            {
                string host = Environment.MachineName;
                DataTable servidoresTable = MainF.conexionServidor.getTableBy("servidores");
                foreach (DataRow row in servidoresTable.Rows)
                {
                    string s = row["nombre"] == DBNull.Value ? "" : row["nombre"].ToString();
                    if (string.IsNullOrEmpty(s)) continue;
                    int idx = servidorFiltroCombo.Items.Add(s);
                    string hostRow = (row.Table.Columns.Contains("host_name") && row["host_name"] != DBNull.Value) ? row["host_name"].ToString() : "";
                    if (!string.IsNullOrEmpty(hostRow) && hostRow.Equals(host, StringComparison.OrdinalIgnoreCase))
                    {
                        defaultIndex = idx;
                    }
                }
            }
            catch
            {
                // Se conserva el filtro por defecto.
            }
            // Set before SelectedIndexChanged is subscribed, so this default does not trigger an
            // extra reload. Init's own refreshTable call then loads the list with this filter.
            servidorFiltroCombo.SelectedIndex = defaultIndex;
            servidorFiltroCombo.SelectedIndexChanged += (s, e) => { refreshTable(); };

            if (AtrasButton.Parent != null)
            {
                AtrasButton.Parent.Controls.Add(lblServidor);
                AtrasButton.Parent.Controls.Add(servidorFiltroCombo);
                lblServidor.BringToFront();
                servidorFiltroCombo.BringToFront();
            }

            // Opción: continuar si falla un volcado (por defecto activada).
            ContinuarSiErrorCheck = new CheckBox();
            // Ticked by default until a program is loaded. Its handler writes straight to the
            // server, but not while cargandoPrograma is raised or when no program is loaded.
            ContinuarSiErrorCheck.Text = "Continuar si falla un volcado";
            ContinuarSiErrorCheck.AutoSize = true;
            ContinuarSiErrorCheck.Checked = true;
            ContinuarSiErrorCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // The starting Y is 312 (DeleteButton.Top 360 - 48); ReorganizarPanelEdicion later
            // moves it to 320.
            ContinuarSiErrorCheck.Location = new System.Drawing.Point(4, DeleteButton.Top - 48);
            ContinuarSiErrorCheck.CheckedChanged += (s, e) =>
            {
                if (cargandoPrograma || !lastIDUpdate.HasValue) return;
                MainF.conexionServidor.updateProgramaContinuarSiError(lastIDUpdate.Value, ContinuarSiErrorCheck.Checked);
                MainF.showMsg(ContinuarSiErrorCheck.Checked
                    ? "El programa continuará aunque falle un volcado."
                    : "El programa se detendrá en el primer volcado que falle.", (int)MainForm.tiposMsg.Neutro, true);
            };
            // run_prog's parent is the lower split panel, so both option boxes live in the detail
            // area and are shown or hidden with edit mode.
            if (run_prog.Parent != null)
            {
                run_prog.Parent.Controls.Add(ContinuarSiErrorCheck);
                ContinuarSiErrorCheck.BringToFront();
            }

            // Opción: forzar borrado previo en TODOS los volcados del programa
            // (incluidos los programados automáticamente).
            ForzarBorradoPrevioCheck = new CheckBox();
            // Unticked by default, matching the missing-column default in CargarProgramaEnDetalle.
            // Its changes are saved immediately under the same two guards, and the box starts at Y
            // 334 before ReorganizarPanelEdicion moves it to 340.
            ForzarBorradoPrevioCheck.Text = "Forzar borrado previo en todos los volcados";
            ForzarBorradoPrevioCheck.AutoSize = true;
            ForzarBorradoPrevioCheck.Checked = false;
            ForzarBorradoPrevioCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // Alineada a la izquierda (mismo X que Continuar si error), 22px debajo.
            ForzarBorradoPrevioCheck.Location = new System.Drawing.Point(4, DeleteButton.Top - 26);
            ForzarBorradoPrevioCheck.CheckedChanged += (s, e) =>
            {
                if (cargandoPrograma || !lastIDUpdate.HasValue) return;
                MainF.conexionServidor.updateProgramaForzarBorradoPrevio(lastIDUpdate.Value, ForzarBorradoPrevioCheck.Checked);
                MainF.showMsg(ForzarBorradoPrevioCheck.Checked
                    ? "Este programa forzará BORRADO PREVIO (recarga completa) en TODOS sus volcados, incluso los programados (cada vez que se ejecute, automática o manualmente)."
                    : "Este programa respetará el borrado previo configurado en cada volcado.", (int)MainForm.tiposMsg.Neutro, true);
            };
            if (run_prog.Parent != null)
            {
                run_prog.Parent.Controls.Add(ForzarBorradoPrevioCheck);
                ForzarBorradoPrevioCheck.BringToFront();
            }
        }

        /// <summary>
        /// Ejecuta los programas COMPLETOS (lee sus volcados vinculados) seleccionados
        /// en el listado. Los programas son independientes entre sí.
        /// </summary>
        /// <param name="forzar">true = borrado previo (recarga completa).</param>
        private void EjecutarProgramaSeleccionado(bool forzar)
        {
            // Each entry pairs a program id with its connection id as {idPrograma, id_conexion},
            // read fresh from the server for every selected row. Rows with no Id, or whose program
            // no longer returns exactly one row, are skipped.
            var programasEjec = new List<int[]>();
            foreach (DataGridViewRow row in DataGridView.SelectedRows)
            {
                if (row.Cells["Id"].Value == null) continue;
                int idPrograma = int.Parse(row.Cells["Id"].Value.ToString());
                DataTable dtp = MainF.conexionServidor.getTableBy("programas", "id_programa", idPrograma);
                if (dtp.Rows.Count == 1)
                {
                    programasEjec.Add(new[] { idPrograma, int.Parse(dtp.Rows[0]["id_conexion"].ToString()) });
                }
            }
            // If nothing valid is selected, the user gets a notice only, with no confirmation and
            // no run.
            if (programasEjec.Count == 0)
            {
                MainF.showMsg("Selecciona uno o más programas en la lista.", (int)MainForm.tiposMsg.Aviso, true);
                return;
            }

            // Builds a confirmation that names the count, for example "Se ejecutarán COMPLETOS 1
            // programa(s)". Forced mode adds a warning paragraph and a warning icon, and any
            // answer other than Yes cancels.
            string confirm = "Se ejecutarán COMPLETOS " + programasEjec.Count.ToString() + " programa(s) (todos sus volcados).";
            if (forzar) confirm += "\r\n\r\nMODO BORRADO PREVIO: borra el espejo y recarga TODO en cada volcado.";
            confirm += "\r\n\r\n¿Continuar?";
            if (MessageBox.Show(confirm, "Ejecutar programas", MessageBoxButtons.YesNo,
                forzar ? MessageBoxIcon.Warning : MessageBoxIcon.Question) != DialogResult.Yes) return;

            // The main form receives the whole list together with the mode flag.
            MainF.EjecutarProgramas(programasEjec, forzar);
        }

        /// <summary>
        /// Lanza la verificación programada del PROGRAMA mostrado en el detalle
        /// (botón "Ejecutar Programa", visible solo en programas de verificación).
        /// </summary>
        private void run_prog_Click(object sender, EventArgs e)
        {
            // The program id comes from the ID box and the connection from the combo, with 0 when
            // none is chosen. The importer is built for that connection and opens both its
            // destination and ODBC connections before the scheduled verification starts for the
            // program.
            int? p_id_programa = null;
            int id;
            p_id_programa = (IDTextBox.Text != "" && int.TryParse(IDTextBox.Text, out id)) ? id : p_id_programa;
            int id_conexion = ConexionComboBox.SelectedValue != null ? int.Parse(ConexionComboBox.SelectedValue.ToString()) : 0;
            Importaciones Importar = new Importaciones(MainF.conexionServidor, id_conexion);
            Importar.ConectarDestino();
            Importar.ConectarODBC();
            if (Importar.VerificacionProgramada(p_id_programa.Value))
            {
                MainF.showMsg("Iniciando verificación ", (int)MainForm.tiposMsg.Neutro, true);
            }
            else
            {
                MainF.showMsg("Error ejecutar verificación ", (int)MainForm.tiposMsg.Error, true);
            }
        }
    }
}
