namespace ImportadorBD.Presentacion.UserControls
{
    partial class ProgramacionUserControl
    {
        /// <summary> 
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes

        /// <summary> 
        /// Método necesario para admitir el Diseñador. No se puede modificar 
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SplitContainer = new System.Windows.Forms.SplitContainer();
            this.AtrasButton = new System.Windows.Forms.Button();
            this.NewButton = new System.Windows.Forms.Button();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.tipo_verificacion = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.run_prog = new System.Windows.Forms.Button();
            this.combo_servidores = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ProcedimientoTextBox = new System.Windows.Forms.TextBox();
            this.ProcedimientoLabel = new System.Windows.Forms.Label();
            this.EjecutarProcSiempreCheckBox = new System.Windows.Forms.CheckBox();
            this.EjecutarProcSiempreLabel = new System.Windows.Forms.Label();
            this.IntradiarioPanel = new System.Windows.Forms.Panel();
            this.HoraHastaLabel = new System.Windows.Forms.Label();
            this.HoraDesdeLabel = new System.Windows.Forms.Label();
            this.IntervaloLabel = new System.Windows.Forms.Label();
            this.HoraHastaDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.HoraDesdeDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.IntervaloNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.ConexionComboBox = new System.Windows.Forms.ComboBox();
            this.ConexionLabel = new System.Windows.Forms.Label();
            this.HabilitadoCheckBox = new System.Windows.Forms.CheckBox();
            this.FinCheckBox = new System.Windows.Forms.CheckBox();
            this.FinDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.FinLabel = new System.Windows.Forms.Label();
            this.InicioDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.InicioLabel = new System.Windows.Forms.Label();
            this.NombreTextBox = new System.Windows.Forms.TextBox();
            this.NombreLabel = new System.Windows.Forms.Label();
            this.VolcadosProgramasDataGridView = new System.Windows.Forms.DataGridView();
            this.ProgramasVolcadosContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SeleccionarTodosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EliminarTodosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PeriocidadComboBox = new System.Windows.Forms.ComboBox();
            this.IDTextBox = new System.Windows.Forms.TextBox();
            this.IdLabel = new System.Windows.Forms.Label();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.AddUpdateButton = new System.Windows.Forms.Button();
            this.PeriocidadLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).BeginInit();
            this.SplitContainer.Panel1.SuspendLayout();
            this.SplitContainer.Panel2.SuspendLayout();
            this.SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            this.IntradiarioPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IntervaloNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VolcadosProgramasDataGridView)).BeginInit();
            this.ProgramasVolcadosContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // SplitContainer
            // 
            this.SplitContainer.BackColor = System.Drawing.SystemColors.Control;
            this.SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.SplitContainer.Location = new System.Drawing.Point(0, 0);
            this.SplitContainer.Name = "SplitContainer";
            this.SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitContainer.Panel1
            // 
            this.SplitContainer.Panel1.Controls.Add(this.AtrasButton);
            this.SplitContainer.Panel1.Controls.Add(this.NewButton);
            this.SplitContainer.Panel1.Controls.Add(this.DataGridView);
            this.SplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // SplitContainer.Panel2
            // 
            this.SplitContainer.Panel2.Controls.Add(this.tipo_verificacion);
            this.SplitContainer.Panel2.Controls.Add(this.label2);
            this.SplitContainer.Panel2.Controls.Add(this.run_prog);
            this.SplitContainer.Panel2.Controls.Add(this.combo_servidores);
            this.SplitContainer.Panel2.Controls.Add(this.label1);
            this.SplitContainer.Panel2.Controls.Add(this.ProcedimientoTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.ProcedimientoLabel);
            this.SplitContainer.Panel2.Controls.Add(this.EjecutarProcSiempreCheckBox);
            this.SplitContainer.Panel2.Controls.Add(this.EjecutarProcSiempreLabel);
            this.SplitContainer.Panel2.Controls.Add(this.IntradiarioPanel);
            this.SplitContainer.Panel2.Controls.Add(this.ConexionComboBox);
            this.SplitContainer.Panel2.Controls.Add(this.ConexionLabel);
            this.SplitContainer.Panel2.Controls.Add(this.HabilitadoCheckBox);
            this.SplitContainer.Panel2.Controls.Add(this.FinCheckBox);
            this.SplitContainer.Panel2.Controls.Add(this.FinDateTimePicker);
            this.SplitContainer.Panel2.Controls.Add(this.FinLabel);
            this.SplitContainer.Panel2.Controls.Add(this.InicioDateTimePicker);
            this.SplitContainer.Panel2.Controls.Add(this.InicioLabel);
            this.SplitContainer.Panel2.Controls.Add(this.NombreTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.NombreLabel);
            this.SplitContainer.Panel2.Controls.Add(this.VolcadosProgramasDataGridView);
            this.SplitContainer.Panel2.Controls.Add(this.PeriocidadComboBox);
            this.SplitContainer.Panel2.Controls.Add(this.IDTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.IdLabel);
            this.SplitContainer.Panel2.Controls.Add(this.DeleteButton);
            this.SplitContainer.Panel2.Controls.Add(this.AddUpdateButton);
            this.SplitContainer.Panel2.Controls.Add(this.PeriocidadLabel);
            this.SplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SplitContainer.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.SplitterDistance = 49;
            this.SplitContainer.TabIndex = 8;
            // 
            // AtrasButton
            // 
            this.AtrasButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AtrasButton.Location = new System.Drawing.Point(3, 23);
            this.AtrasButton.Name = "AtrasButton";
            this.AtrasButton.Size = new System.Drawing.Size(75, 23);
            this.AtrasButton.TabIndex = 1;
            this.AtrasButton.Text = "Atrás";
            this.AtrasButton.UseVisualStyleBackColor = true;
            this.AtrasButton.Click += new System.EventHandler(this.AtrasButton_Click);
            // 
            // NewButton
            // 
            this.NewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.NewButton.Location = new System.Drawing.Point(522, 23);
            this.NewButton.Name = "NewButton";
            this.NewButton.Size = new System.Drawing.Size(75, 23);
            this.NewButton.TabIndex = 2;
            this.NewButton.Text = "Nuevo";
            this.NewButton.UseVisualStyleBackColor = true;
            this.NewButton.Click += new System.EventHandler(this.NewButton_Click);
            // 
            // DataGridView
            // 
            this.DataGridView.AllowUserToAddRows = false;
            this.DataGridView.AllowUserToDeleteRows = false;
            this.DataGridView.AllowUserToResizeRows = false;
            this.DataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.DataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.DataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridView.Location = new System.Drawing.Point(3, 3);
            this.DataGridView.MultiSelect = false;
            this.DataGridView.Name = "DataGridView";
            this.DataGridView.ReadOnly = true;
            this.DataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridView.Size = new System.Drawing.Size(594, 14);
            this.DataGridView.TabIndex = 1;
            this.DataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellDoubleClick);
            // 
            // tipo_verificacion
            // 
            this.tipo_verificacion.AutoSize = true;
            this.tipo_verificacion.Location = new System.Drawing.Point(91, 327);
            this.tipo_verificacion.Name = "tipo_verificacion";
            this.tipo_verificacion.Size = new System.Drawing.Size(15, 14);
            this.tipo_verificacion.TabIndex = 108;
            this.tipo_verificacion.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 327);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 109;
            this.label2.Text = "Tipo Verificación";
            // 
            // run_prog
            // 
            this.run_prog.Location = new System.Drawing.Point(112, 322);
            this.run_prog.Name = "run_prog";
            this.run_prog.Size = new System.Drawing.Size(123, 23);
            this.run_prog.TabIndex = 107;
            this.run_prog.Text = "Ejecutar Programa";
            this.run_prog.UseVisualStyleBackColor = true;
            this.run_prog.Visible = false;
            this.run_prog.Click += new System.EventHandler(this.run_prog_Click);
            // 
            // combo_servidores
            // 
            this.combo_servidores.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_servidores.FormattingEnabled = true;
            this.combo_servidores.Location = new System.Drawing.Point(101, 295);
            this.combo_servidores.Name = "combo_servidores";
            this.combo_servidores.Size = new System.Drawing.Size(185, 21);
            this.combo_servidores.TabIndex = 105;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 298);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 106;
            this.label1.Text = "Servidor Ejecución";
            // 
            // ProcedimientoTextBox
            // 
            this.ProcedimientoTextBox.Location = new System.Drawing.Point(101, 251);
            this.ProcedimientoTextBox.Name = "ProcedimientoTextBox";
            this.ProcedimientoTextBox.Size = new System.Drawing.Size(185, 20);
            this.ProcedimientoTextBox.TabIndex = 103;
            // 
            // ProcedimientoLabel
            // 
            this.ProcedimientoLabel.AutoSize = true;
            this.ProcedimientoLabel.Location = new System.Drawing.Point(4, 254);
            this.ProcedimientoLabel.Name = "ProcedimientoLabel";
            this.ProcedimientoLabel.Size = new System.Drawing.Size(74, 13);
            this.ProcedimientoLabel.TabIndex = 104;
            this.ProcedimientoLabel.Text = "Procedimiento";
            // 
            // EjecutarProcSiempreCheckBox
            // 
            this.EjecutarProcSiempreCheckBox.AutoSize = true;
            this.EjecutarProcSiempreCheckBox.Location = new System.Drawing.Point(100, 275);
            this.EjecutarProcSiempreCheckBox.Name = "EjecutarProcSiempreCheckBox";
            this.EjecutarProcSiempreCheckBox.Size = new System.Drawing.Size(15, 14);
            this.EjecutarProcSiempreCheckBox.TabIndex = 101;
            this.EjecutarProcSiempreCheckBox.UseVisualStyleBackColor = true;
            // 
            // EjecutarProcSiempreLabel
            // 
            this.EjecutarProcSiempreLabel.AutoSize = true;
            this.EjecutarProcSiempreLabel.Location = new System.Drawing.Point(4, 275);
            this.EjecutarProcSiempreLabel.Name = "EjecutarProcSiempreLabel";
            this.EjecutarProcSiempreLabel.Size = new System.Drawing.Size(100, 13);
            this.EjecutarProcSiempreLabel.TabIndex = 102;
            this.EjecutarProcSiempreLabel.Text = "Ejec. Proc. Siempre";
            // 
            // IntradiarioPanel
            // 
            this.IntradiarioPanel.Controls.Add(this.HoraHastaLabel);
            this.IntradiarioPanel.Controls.Add(this.HoraDesdeLabel);
            this.IntradiarioPanel.Controls.Add(this.IntervaloLabel);
            this.IntradiarioPanel.Controls.Add(this.HoraHastaDateTimePicker);
            this.IntradiarioPanel.Controls.Add(this.HoraDesdeDateTimePicker);
            this.IntradiarioPanel.Controls.Add(this.IntervaloNumericUpDown);
            this.IntradiarioPanel.Location = new System.Drawing.Point(101, 164);
            this.IntradiarioPanel.Name = "IntradiarioPanel";
            this.IntradiarioPanel.Size = new System.Drawing.Size(185, 77);
            this.IntradiarioPanel.TabIndex = 11;
            // 
            // HoraHastaLabel
            // 
            this.HoraHastaLabel.AutoSize = true;
            this.HoraHastaLabel.Location = new System.Drawing.Point(-3, 60);
            this.HoraHastaLabel.Name = "HoraHastaLabel";
            this.HoraHastaLabel.Size = new System.Drawing.Size(59, 13);
            this.HoraHastaLabel.TabIndex = 39;
            this.HoraHastaLabel.Text = "Hora hasta";
            // 
            // HoraDesdeLabel
            // 
            this.HoraDesdeLabel.AutoSize = true;
            this.HoraDesdeLabel.Location = new System.Drawing.Point(-3, 34);
            this.HoraDesdeLabel.Name = "HoraDesdeLabel";
            this.HoraDesdeLabel.Size = new System.Drawing.Size(62, 13);
            this.HoraDesdeLabel.TabIndex = 38;
            this.HoraDesdeLabel.Text = "Hora desde";
            // 
            // IntervaloLabel
            // 
            this.IntervaloLabel.AutoSize = true;
            this.IntervaloLabel.Location = new System.Drawing.Point(-3, 4);
            this.IntervaloLabel.Name = "IntervaloLabel";
            this.IntervaloLabel.Size = new System.Drawing.Size(48, 13);
            this.IntervaloLabel.TabIndex = 37;
            this.IntervaloLabel.Text = "Intervalo";
            // 
            // HoraHastaDateTimePicker
            // 
            this.HoraHastaDateTimePicker.CustomFormat = "HH:mm:ss";
            this.HoraHastaDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.HoraHastaDateTimePicker.ShowUpDown = true;
            this.HoraHastaDateTimePicker.Location = new System.Drawing.Point(80, 54);
            this.HoraHastaDateTimePicker.Name = "HoraHastaDateTimePicker";
            this.HoraHastaDateTimePicker.Size = new System.Drawing.Size(102, 20);
            this.HoraHastaDateTimePicker.TabIndex = 2;
            // 
            // HoraDesdeDateTimePicker
            // 
            this.HoraDesdeDateTimePicker.CustomFormat = "HH:mm:ss";
            this.HoraDesdeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.HoraDesdeDateTimePicker.ShowUpDown = true;
            this.HoraDesdeDateTimePicker.Location = new System.Drawing.Point(80, 27);
            this.HoraDesdeDateTimePicker.Name = "HoraDesdeDateTimePicker";
            this.HoraDesdeDateTimePicker.Size = new System.Drawing.Size(102, 20);
            this.HoraDesdeDateTimePicker.TabIndex = 1;
            // 
            // IntervaloNumericUpDown
            // 
            this.IntervaloNumericUpDown.Location = new System.Drawing.Point(80, 2);
            this.IntervaloNumericUpDown.Maximum = new decimal(new int[] {
            1439,
            0,
            0,
            0});
            this.IntervaloNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.IntervaloNumericUpDown.Name = "IntervaloNumericUpDown";
            this.IntervaloNumericUpDown.Size = new System.Drawing.Size(102, 20);
            this.IntervaloNumericUpDown.TabIndex = 0;
            this.IntervaloNumericUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // ConexionComboBox
            // 
            this.ConexionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConexionComboBox.FormattingEnabled = true;
            this.ConexionComboBox.Location = new System.Drawing.Point(101, 110);
            this.ConexionComboBox.Name = "ConexionComboBox";
            this.ConexionComboBox.Size = new System.Drawing.Size(185, 21);
            this.ConexionComboBox.TabIndex = 9;
            // 
            // ConexionLabel
            // 
            this.ConexionLabel.AutoSize = true;
            this.ConexionLabel.Location = new System.Drawing.Point(4, 113);
            this.ConexionLabel.Name = "ConexionLabel";
            this.ConexionLabel.Size = new System.Drawing.Size(51, 13);
            this.ConexionLabel.TabIndex = 39;
            this.ConexionLabel.Text = "Conexión";
            // 
            // HabilitadoCheckBox
            // 
            this.HabilitadoCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.HabilitadoCheckBox.Checked = true;
            this.HabilitadoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.HabilitadoCheckBox.Location = new System.Drawing.Point(195, 4);
            this.HabilitadoCheckBox.Name = "HabilitadoCheckBox";
            this.HabilitadoCheckBox.Size = new System.Drawing.Size(91, 22);
            this.HabilitadoCheckBox.TabIndex = 4;
            this.HabilitadoCheckBox.Text = "Habilitado";
            this.HabilitadoCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.HabilitadoCheckBox.UseVisualStyleBackColor = true;
            this.HabilitadoCheckBox.CheckedChanged += new System.EventHandler(this.HabilitadoCheckBox_CheckedChanged);
            // 
            // FinCheckBox
            // 
            this.FinCheckBox.AutoSize = true;
            this.FinCheckBox.Location = new System.Drawing.Point(258, 89);
            this.FinCheckBox.Name = "FinCheckBox";
            this.FinCheckBox.Size = new System.Drawing.Size(15, 14);
            this.FinCheckBox.TabIndex = 8;
            this.FinCheckBox.UseVisualStyleBackColor = true;
            this.FinCheckBox.CheckedChanged += new System.EventHandler(this.FinCheckBox_CheckedChanged);
            // 
            // FinDateTimePicker
            // 
            this.FinDateTimePicker.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this.FinDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.FinDateTimePicker.Location = new System.Drawing.Point(101, 84);
            this.FinDateTimePicker.Name = "FinDateTimePicker";
            this.FinDateTimePicker.Size = new System.Drawing.Size(151, 20);
            this.FinDateTimePicker.TabIndex = 7;
            // 
            // FinLabel
            // 
            this.FinLabel.AutoSize = true;
            this.FinLabel.Location = new System.Drawing.Point(4, 90);
            this.FinLabel.Name = "FinLabel";
            this.FinLabel.Size = new System.Drawing.Size(21, 13);
            this.FinLabel.TabIndex = 35;
            this.FinLabel.Text = "Fin";
            // 
            // InicioDateTimePicker
            // 
            this.InicioDateTimePicker.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this.InicioDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.InicioDateTimePicker.Location = new System.Drawing.Point(101, 58);
            this.InicioDateTimePicker.Name = "InicioDateTimePicker";
            this.InicioDateTimePicker.Size = new System.Drawing.Size(151, 20);
            this.InicioDateTimePicker.TabIndex = 6;
            // 
            // InicioLabel
            // 
            this.InicioLabel.AutoSize = true;
            this.InicioLabel.Location = new System.Drawing.Point(4, 64);
            this.InicioLabel.Name = "InicioLabel";
            this.InicioLabel.Size = new System.Drawing.Size(32, 13);
            this.InicioLabel.TabIndex = 33;
            this.InicioLabel.Text = "Inicio";
            // 
            // NombreTextBox
            // 
            this.NombreTextBox.Location = new System.Drawing.Point(101, 32);
            this.NombreTextBox.Name = "NombreTextBox";
            this.NombreTextBox.Size = new System.Drawing.Size(185, 20);
            this.NombreTextBox.TabIndex = 5;
            // 
            // NombreLabel
            // 
            this.NombreLabel.AutoSize = true;
            this.NombreLabel.Location = new System.Drawing.Point(4, 35);
            this.NombreLabel.Name = "NombreLabel";
            this.NombreLabel.Size = new System.Drawing.Size(44, 13);
            this.NombreLabel.TabIndex = 32;
            this.NombreLabel.Text = "Nombre";
            // 
            // VolcadosProgramasDataGridView
            // 
            this.VolcadosProgramasDataGridView.AllowUserToAddRows = false;
            this.VolcadosProgramasDataGridView.AllowUserToDeleteRows = false;
            this.VolcadosProgramasDataGridView.AllowUserToResizeRows = false;
            this.VolcadosProgramasDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.VolcadosProgramasDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.VolcadosProgramasDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.VolcadosProgramasDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.VolcadosProgramasDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.VolcadosProgramasDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.VolcadosProgramasDataGridView.ContextMenuStrip = this.ProgramasVolcadosContextMenuStrip;
            this.VolcadosProgramasDataGridView.Location = new System.Drawing.Point(292, 6);
            this.VolcadosProgramasDataGridView.MultiSelect = false;
            this.VolcadosProgramasDataGridView.Name = "VolcadosProgramasDataGridView";
            this.VolcadosProgramasDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.VolcadosProgramasDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.VolcadosProgramasDataGridView.Size = new System.Drawing.Size(305, 358);
            this.VolcadosProgramasDataGridView.TabIndex = 28;
            this.VolcadosProgramasDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.VolcadosProgramasDataGridView_CellValueChanged);
            // 
            // ProgramasVolcadosContextMenuStrip
            // 
            this.ProgramasVolcadosContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SeleccionarTodosToolStripMenuItem,
            this.EliminarTodosToolStripMenuItem});
            this.ProgramasVolcadosContextMenuStrip.Name = "VolcadosCamposContextMenuStrip";
            this.ProgramasVolcadosContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.ProgramasVolcadosContextMenuStrip.ShowImageMargin = false;
            this.ProgramasVolcadosContextMenuStrip.Size = new System.Drawing.Size(126, 48);
            // 
            // SeleccionarTodosToolStripMenuItem
            // 
            this.SeleccionarTodosToolStripMenuItem.Name = "SeleccionarTodosToolStripMenuItem";
            this.SeleccionarTodosToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.SeleccionarTodosToolStripMenuItem.Text = "Agregar todos";
            this.SeleccionarTodosToolStripMenuItem.Click += new System.EventHandler(this.SeleccionarTodosToolStripMenuItem_Click);
            // 
            // EliminarTodosToolStripMenuItem
            // 
            this.EliminarTodosToolStripMenuItem.Name = "EliminarTodosToolStripMenuItem";
            this.EliminarTodosToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.EliminarTodosToolStripMenuItem.Text = "Eliminar todos";
            this.EliminarTodosToolStripMenuItem.Click += new System.EventHandler(this.EliminarTodosToolStripMenuItem_Click);
            // 
            // PeriocidadComboBox
            // 
            this.PeriocidadComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PeriocidadComboBox.FormattingEnabled = true;
            this.PeriocidadComboBox.Location = new System.Drawing.Point(101, 137);
            this.PeriocidadComboBox.Name = "PeriocidadComboBox";
            this.PeriocidadComboBox.Size = new System.Drawing.Size(185, 21);
            this.PeriocidadComboBox.TabIndex = 10;
            this.PeriocidadComboBox.SelectedValueChanged += new System.EventHandler(this.PeriocidadComboBox_SelectedValueChanged);
            // 
            // IDTextBox
            // 
            this.IDTextBox.Location = new System.Drawing.Point(101, 6);
            this.IDTextBox.Name = "IDTextBox";
            this.IDTextBox.Size = new System.Drawing.Size(86, 20);
            this.IDTextBox.TabIndex = 3;
            // 
            // IdLabel
            // 
            this.IdLabel.AutoSize = true;
            this.IdLabel.Location = new System.Drawing.Point(4, 9);
            this.IdLabel.Name = "IdLabel";
            this.IdLabel.Size = new System.Drawing.Size(18, 13);
            this.IdLabel.TabIndex = 7;
            this.IdLabel.Text = "ID";
            // 
            // DeleteButton
            // 
            this.DeleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DeleteButton.Location = new System.Drawing.Point(96, 360);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(75, 23);
            this.DeleteButton.TabIndex = 100;
            this.DeleteButton.Text = "Eliminar";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // AddUpdateButton
            // 
            this.AddUpdateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddUpdateButton.Location = new System.Drawing.Point(177, 360);
            this.AddUpdateButton.Name = "AddUpdateButton";
            this.AddUpdateButton.Size = new System.Drawing.Size(75, 23);
            this.AddUpdateButton.TabIndex = 99;
            this.AddUpdateButton.Text = "Guardar/Add";
            this.AddUpdateButton.UseVisualStyleBackColor = true;
            this.AddUpdateButton.Click += new System.EventHandler(this.AddUpdateButton_Click);
            // 
            // PeriocidadLabel
            // 
            this.PeriocidadLabel.AutoSize = true;
            this.PeriocidadLabel.Location = new System.Drawing.Point(4, 140);
            this.PeriocidadLabel.Name = "PeriocidadLabel";
            this.PeriocidadLabel.Size = new System.Drawing.Size(57, 13);
            this.PeriocidadLabel.TabIndex = 1;
            this.PeriocidadLabel.Text = "Periocidad";
            // 
            // ProgramacionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainer);
            this.Name = "ProgramacionUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.Panel1.ResumeLayout(false);
            this.SplitContainer.Panel2.ResumeLayout(false);
            this.SplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).EndInit();
            this.SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            this.IntradiarioPanel.ResumeLayout(false);
            this.IntradiarioPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IntervaloNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VolcadosProgramasDataGridView)).EndInit();
            this.ProgramasVolcadosContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer SplitContainer;
        private System.Windows.Forms.Button AtrasButton;
        private System.Windows.Forms.Button NewButton;
        private System.Windows.Forms.DataGridView DataGridView;
        private System.Windows.Forms.DataGridView VolcadosProgramasDataGridView;
        private System.Windows.Forms.ComboBox PeriocidadComboBox;
        private System.Windows.Forms.TextBox IDTextBox;
        private System.Windows.Forms.Label IdLabel;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.Button AddUpdateButton;
        private System.Windows.Forms.Label PeriocidadLabel;
        private System.Windows.Forms.DateTimePicker FinDateTimePicker;
        private System.Windows.Forms.Label FinLabel;
        private System.Windows.Forms.DateTimePicker InicioDateTimePicker;
        private System.Windows.Forms.Label InicioLabel;
        private System.Windows.Forms.TextBox NombreTextBox;
        private System.Windows.Forms.Label NombreLabel;
        private System.Windows.Forms.CheckBox FinCheckBox;
        private System.Windows.Forms.CheckBox HabilitadoCheckBox;
        private System.Windows.Forms.ComboBox ConexionComboBox;
        private System.Windows.Forms.Label ConexionLabel;
        private System.Windows.Forms.Panel IntradiarioPanel;
        private System.Windows.Forms.NumericUpDown IntervaloNumericUpDown;
        private System.Windows.Forms.DateTimePicker HoraDesdeDateTimePicker;
        private System.Windows.Forms.DateTimePicker HoraHastaDateTimePicker;
        private System.Windows.Forms.Label HoraHastaLabel;
        private System.Windows.Forms.Label HoraDesdeLabel;
        private System.Windows.Forms.Label IntervaloLabel;
        private System.Windows.Forms.ContextMenuStrip ProgramasVolcadosContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem SeleccionarTodosToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EliminarTodosToolStripMenuItem;
        private System.Windows.Forms.TextBox ProcedimientoTextBox;
        private System.Windows.Forms.Label ProcedimientoLabel;
        private System.Windows.Forms.CheckBox EjecutarProcSiempreCheckBox;
        private System.Windows.Forms.Label EjecutarProcSiempreLabel;
        private System.Windows.Forms.ComboBox combo_servidores;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox tipo_verificacion;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button run_prog;
    }
}
