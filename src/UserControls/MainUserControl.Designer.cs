namespace ImportadorBD.Presentacion.UserControls
{
    partial class MainUserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.MainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ConexionesCuentaPanel = new System.Windows.Forms.Panel();
            this.ConexionesRefreshButton = new System.Windows.Forms.Button();
            this.ConexionesCuentaDataGridView = new System.Windows.Forms.DataGridView();
            this.ConexionesCuentaLabel = new System.Windows.Forms.Label();
            this.UltimasImportacionesPanel = new System.Windows.Forms.Panel();
            this.UltimasImportacionesRefreshButton = new System.Windows.Forms.Button();
            this.UltimasImportacionesDataGridView = new System.Windows.Forms.DataGridView();
            this.UltimasImportacionesLabel = new System.Windows.Forms.Label();
            this.ProgramasPanel = new System.Windows.Forms.Panel();
            this.ProgramasActivosRefreshButton = new System.Windows.Forms.Button();
            this.ProgramasActivosDataGridView = new System.Windows.Forms.DataGridView();
            this.ProgramasActivosLabel = new System.Windows.Forms.Label();
            this.ServicioPanel = new System.Windows.Forms.Panel();
            this.ServicioRefreshButton = new System.Windows.Forms.Button();
            this.ServicioMachinenameLabel = new System.Windows.Forms.Label();
            this.ServicioMachinenameTextBox = new System.Windows.Forms.TextBox();
            this.ServicioIniciarButton = new System.Windows.Forms.Button();
            this.ServicioEstadoLabel = new System.Windows.Forms.Label();
            this.ServicioInstaladoLabel = new System.Windows.Forms.Label();
            this.ServicioLabel = new System.Windows.Forms.Label();
            this.ServicioInstalarButton = new System.Windows.Forms.Button();
            this.MainTableLayoutPanel.SuspendLayout();
            this.ConexionesCuentaPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConexionesCuentaDataGridView)).BeginInit();
            this.UltimasImportacionesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UltimasImportacionesDataGridView)).BeginInit();
            this.ProgramasPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ProgramasActivosDataGridView)).BeginInit();
            this.ServicioPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainTableLayoutPanel
            // 
            this.MainTableLayoutPanel.ColumnCount = 4;
            this.MainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.Controls.Add(this.ConexionesCuentaPanel, 2, 1);
            this.MainTableLayoutPanel.Controls.Add(this.UltimasImportacionesPanel, 0, 2);
            this.MainTableLayoutPanel.Controls.Add(this.ProgramasPanel, 0, 1);
            this.MainTableLayoutPanel.Controls.Add(this.ServicioPanel, 0, 0);
            this.MainTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.MainTableLayoutPanel.Name = "MainTableLayoutPanel";
            this.MainTableLayoutPanel.RowCount = 4;
            this.MainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.MainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.MainTableLayoutPanel.Size = new System.Drawing.Size(600, 450);
            this.MainTableLayoutPanel.TabIndex = 0;
            // 
            // ConexionesCuentaPanel
            // 
            this.ConexionesCuentaPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MainTableLayoutPanel.SetColumnSpan(this.ConexionesCuentaPanel, 2);
            this.ConexionesCuentaPanel.Controls.Add(this.ConexionesRefreshButton);
            this.ConexionesCuentaPanel.Controls.Add(this.ConexionesCuentaDataGridView);
            this.ConexionesCuentaPanel.Controls.Add(this.ConexionesCuentaLabel);
            this.ConexionesCuentaPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConexionesCuentaPanel.Location = new System.Drawing.Point(303, 115);
            this.ConexionesCuentaPanel.Name = "ConexionesCuentaPanel";
            this.ConexionesCuentaPanel.Size = new System.Drawing.Size(294, 106);
            this.ConexionesCuentaPanel.TabIndex = 3;
            // 
            // ConexionesRefreshButton
            // 
            this.ConexionesRefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ConexionesRefreshButton.BackgroundImage = global::ImportadorBD.Presentacion.Properties.Resources.sincronizar;
            this.ConexionesRefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ConexionesRefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ConexionesRefreshButton.Location = new System.Drawing.Point(269, 2);
            this.ConexionesRefreshButton.Name = "ConexionesRefreshButton";
            this.ConexionesRefreshButton.Size = new System.Drawing.Size(20, 20);
            this.ConexionesRefreshButton.TabIndex = 12;
            this.ConexionesRefreshButton.UseVisualStyleBackColor = true;
            this.ConexionesRefreshButton.Click += new System.EventHandler(this.ConexionesRefreshButton_Click);
            // 
            // ConexionesCuentaDataGridView
            // 
            this.ConexionesCuentaDataGridView.AllowUserToAddRows = false;
            this.ConexionesCuentaDataGridView.AllowUserToDeleteRows = false;
            this.ConexionesCuentaDataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.ConexionesCuentaDataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.ConexionesCuentaDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ConexionesCuentaDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.ConexionesCuentaDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.ConexionesCuentaDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ConexionesCuentaDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.ConexionesCuentaDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ConexionesCuentaDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.ConexionesCuentaDataGridView.Location = new System.Drawing.Point(3, 24);
            this.ConexionesCuentaDataGridView.MultiSelect = false;
            this.ConexionesCuentaDataGridView.Name = "ConexionesCuentaDataGridView";
            this.ConexionesCuentaDataGridView.ReadOnly = true;
            this.ConexionesCuentaDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.ConexionesCuentaDataGridView.RowHeadersWidth = 4;
            this.ConexionesCuentaDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ConexionesCuentaDataGridView.ShowEditingIcon = false;
            this.ConexionesCuentaDataGridView.Size = new System.Drawing.Size(286, 77);
            this.ConexionesCuentaDataGridView.TabIndex = 6;
            // 
            // ConexionesCuentaLabel
            // 
            this.ConexionesCuentaLabel.AutoSize = true;
            this.ConexionesCuentaLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ConexionesCuentaLabel.Location = new System.Drawing.Point(3, 1);
            this.ConexionesCuentaLabel.Name = "ConexionesCuentaLabel";
            this.ConexionesCuentaLabel.Size = new System.Drawing.Size(92, 20);
            this.ConexionesCuentaLabel.TabIndex = 5;
            this.ConexionesCuentaLabel.Text = "Conexiones";
            // 
            // UltimasImportacionesPanel
            // 
            this.UltimasImportacionesPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MainTableLayoutPanel.SetColumnSpan(this.UltimasImportacionesPanel, 4);
            this.UltimasImportacionesPanel.Controls.Add(this.UltimasImportacionesRefreshButton);
            this.UltimasImportacionesPanel.Controls.Add(this.UltimasImportacionesDataGridView);
            this.UltimasImportacionesPanel.Controls.Add(this.UltimasImportacionesLabel);
            this.UltimasImportacionesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UltimasImportacionesPanel.Location = new System.Drawing.Point(3, 227);
            this.UltimasImportacionesPanel.Name = "UltimasImportacionesPanel";
            this.MainTableLayoutPanel.SetRowSpan(this.UltimasImportacionesPanel, 2);
            this.UltimasImportacionesPanel.Size = new System.Drawing.Size(594, 220);
            this.UltimasImportacionesPanel.TabIndex = 4;
            // 
            // UltimasImportacionesRefreshButton
            // 
            this.UltimasImportacionesRefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UltimasImportacionesRefreshButton.BackgroundImage = global::ImportadorBD.Presentacion.Properties.Resources.sincronizar;
            this.UltimasImportacionesRefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.UltimasImportacionesRefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.UltimasImportacionesRefreshButton.Location = new System.Drawing.Point(569, 2);
            this.UltimasImportacionesRefreshButton.Name = "UltimasImportacionesRefreshButton";
            this.UltimasImportacionesRefreshButton.Size = new System.Drawing.Size(20, 20);
            this.UltimasImportacionesRefreshButton.TabIndex = 12;
            this.UltimasImportacionesRefreshButton.UseVisualStyleBackColor = true;
            this.UltimasImportacionesRefreshButton.Click += new System.EventHandler(this.UltimasImportacionesRefreshButton_Click);
            // 
            // UltimasImportacionesDataGridView
            // 
            this.UltimasImportacionesDataGridView.AllowUserToAddRows = false;
            this.UltimasImportacionesDataGridView.AllowUserToDeleteRows = false;
            this.UltimasImportacionesDataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.UltimasImportacionesDataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
            this.UltimasImportacionesDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UltimasImportacionesDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.UltimasImportacionesDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.UltimasImportacionesDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.UltimasImportacionesDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.UltimasImportacionesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.UltimasImportacionesDataGridView.DefaultCellStyle = dataGridViewCellStyle4;
            this.UltimasImportacionesDataGridView.Location = new System.Drawing.Point(3, 24);
            this.UltimasImportacionesDataGridView.MultiSelect = false;
            this.UltimasImportacionesDataGridView.Name = "UltimasImportacionesDataGridView";
            this.UltimasImportacionesDataGridView.ReadOnly = true;
            this.UltimasImportacionesDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.UltimasImportacionesDataGridView.RowHeadersWidth = 4;
            this.UltimasImportacionesDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.UltimasImportacionesDataGridView.ShowEditingIcon = false;
            this.UltimasImportacionesDataGridView.Size = new System.Drawing.Size(586, 191);
            this.UltimasImportacionesDataGridView.TabIndex = 6;
            // 
            // UltimasImportacionesLabel
            // 
            this.UltimasImportacionesLabel.AutoSize = true;
            this.UltimasImportacionesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UltimasImportacionesLabel.Location = new System.Drawing.Point(3, 1);
            this.UltimasImportacionesLabel.Name = "UltimasImportacionesLabel";
            this.UltimasImportacionesLabel.Size = new System.Drawing.Size(165, 20);
            this.UltimasImportacionesLabel.TabIndex = 5;
            this.UltimasImportacionesLabel.Text = "Últimas importaciones";
            // 
            // ProgramasPanel
            // 
            this.ProgramasPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MainTableLayoutPanel.SetColumnSpan(this.ProgramasPanel, 2);
            this.ProgramasPanel.Controls.Add(this.ProgramasActivosRefreshButton);
            this.ProgramasPanel.Controls.Add(this.ProgramasActivosDataGridView);
            this.ProgramasPanel.Controls.Add(this.ProgramasActivosLabel);
            this.ProgramasPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgramasPanel.Location = new System.Drawing.Point(3, 115);
            this.ProgramasPanel.Name = "ProgramasPanel";
            this.ProgramasPanel.Size = new System.Drawing.Size(294, 106);
            this.ProgramasPanel.TabIndex = 2;
            // 
            // ProgramasActivosRefreshButton
            // 
            this.ProgramasActivosRefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgramasActivosRefreshButton.BackgroundImage = global::ImportadorBD.Presentacion.Properties.Resources.sincronizar;
            this.ProgramasActivosRefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ProgramasActivosRefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ProgramasActivosRefreshButton.Location = new System.Drawing.Point(269, 2);
            this.ProgramasActivosRefreshButton.Name = "ProgramasActivosRefreshButton";
            this.ProgramasActivosRefreshButton.Size = new System.Drawing.Size(20, 20);
            this.ProgramasActivosRefreshButton.TabIndex = 11;
            this.ProgramasActivosRefreshButton.UseVisualStyleBackColor = true;
            this.ProgramasActivosRefreshButton.Click += new System.EventHandler(this.ProgramasActivosRefreshButton_Click);
            // 
            // ProgramasActivosDataGridView
            // 
            this.ProgramasActivosDataGridView.AllowUserToAddRows = false;
            this.ProgramasActivosDataGridView.AllowUserToDeleteRows = false;
            this.ProgramasActivosDataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.ProgramasActivosDataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle5;
            this.ProgramasActivosDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgramasActivosDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.ProgramasActivosDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.ProgramasActivosDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ProgramasActivosDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.ProgramasActivosDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ProgramasActivosDataGridView.DefaultCellStyle = dataGridViewCellStyle6;
            this.ProgramasActivosDataGridView.Location = new System.Drawing.Point(3, 24);
            this.ProgramasActivosDataGridView.MultiSelect = false;
            this.ProgramasActivosDataGridView.Name = "ProgramasActivosDataGridView";
            this.ProgramasActivosDataGridView.ReadOnly = true;
            this.ProgramasActivosDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.ProgramasActivosDataGridView.RowHeadersWidth = 4;
            this.ProgramasActivosDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ProgramasActivosDataGridView.ShowEditingIcon = false;
            this.ProgramasActivosDataGridView.Size = new System.Drawing.Size(286, 77);
            this.ProgramasActivosDataGridView.TabIndex = 6;
            // 
            // ProgramasActivosLabel
            // 
            this.ProgramasActivosLabel.AutoSize = true;
            this.ProgramasActivosLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProgramasActivosLabel.Location = new System.Drawing.Point(3, 1);
            this.ProgramasActivosLabel.Name = "ProgramasActivosLabel";
            this.ProgramasActivosLabel.Size = new System.Drawing.Size(139, 20);
            this.ProgramasActivosLabel.TabIndex = 5;
            this.ProgramasActivosLabel.Text = "Programas activos";
            // 
            // ServicioPanel
            // 
            this.ServicioPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ServicioPanel.Controls.Add(this.ServicioRefreshButton);
            this.ServicioPanel.Controls.Add(this.ServicioMachinenameLabel);
            this.ServicioPanel.Controls.Add(this.ServicioMachinenameTextBox);
            this.ServicioPanel.Controls.Add(this.ServicioIniciarButton);
            this.ServicioPanel.Controls.Add(this.ServicioEstadoLabel);
            this.ServicioPanel.Controls.Add(this.ServicioInstaladoLabel);
            this.ServicioPanel.Controls.Add(this.ServicioLabel);
            this.ServicioPanel.Controls.Add(this.ServicioInstalarButton);
            this.ServicioPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ServicioPanel.Location = new System.Drawing.Point(3, 3);
            this.ServicioPanel.Name = "ServicioPanel";
            this.ServicioPanel.Size = new System.Drawing.Size(144, 106);
            this.ServicioPanel.TabIndex = 0;
            // 
            // ServicioRefreshButton
            // 
            this.ServicioRefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ServicioRefreshButton.BackgroundImage = global::ImportadorBD.Presentacion.Properties.Resources.sincronizar;
            this.ServicioRefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ServicioRefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ServicioRefreshButton.Location = new System.Drawing.Point(119, 3);
            this.ServicioRefreshButton.Name = "ServicioRefreshButton";
            this.ServicioRefreshButton.Size = new System.Drawing.Size(20, 20);
            this.ServicioRefreshButton.TabIndex = 10;
            this.ServicioRefreshButton.UseVisualStyleBackColor = true;
            this.ServicioRefreshButton.Click += new System.EventHandler(this.ServicioRefreshButton_Click);
            // 
            // ServicioMachinenameLabel
            // 
            this.ServicioMachinenameLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioMachinenameLabel.AutoSize = true;
            this.ServicioMachinenameLabel.Location = new System.Drawing.Point(-1, 28);
            this.ServicioMachinenameLabel.Name = "ServicioMachinenameLabel";
            this.ServicioMachinenameLabel.Size = new System.Drawing.Size(29, 13);
            this.ServicioMachinenameLabel.TabIndex = 9;
            this.ServicioMachinenameLabel.Text = "Host";
            // 
            // ServicioMachinenameTextBox
            // 
            this.ServicioMachinenameTextBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioMachinenameTextBox.Location = new System.Drawing.Point(39, 25);
            this.ServicioMachinenameTextBox.Name = "ServicioMachinenameTextBox";
            this.ServicioMachinenameTextBox.Size = new System.Drawing.Size(100, 20);
            this.ServicioMachinenameTextBox.TabIndex = 8;
            this.ServicioMachinenameTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ServicioIniciarButton
            // 
            this.ServicioIniciarButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioIniciarButton.Location = new System.Drawing.Point(64, 78);
            this.ServicioIniciarButton.Name = "ServicioIniciarButton";
            this.ServicioIniciarButton.Size = new System.Drawing.Size(75, 23);
            this.ServicioIniciarButton.TabIndex = 7;
            this.ServicioIniciarButton.Text = "Iniciar";
            this.ServicioIniciarButton.UseVisualStyleBackColor = true;
            this.ServicioIniciarButton.Click += new System.EventHandler(this.ServicioIniciarButton_Click);
            // 
            // ServicioEstadoLabel
            // 
            this.ServicioEstadoLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioEstadoLabel.AutoSize = true;
            this.ServicioEstadoLabel.Location = new System.Drawing.Point(-1, 83);
            this.ServicioEstadoLabel.Name = "ServicioEstadoLabel";
            this.ServicioEstadoLabel.Size = new System.Drawing.Size(40, 13);
            this.ServicioEstadoLabel.TabIndex = 6;
            this.ServicioEstadoLabel.Text = "Estado";
            // 
            // ServicioInstaladoLabel
            // 
            this.ServicioInstaladoLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioInstaladoLabel.AutoSize = true;
            this.ServicioInstaladoLabel.Location = new System.Drawing.Point(-1, 56);
            this.ServicioInstaladoLabel.Name = "ServicioInstaladoLabel";
            this.ServicioInstaladoLabel.Size = new System.Drawing.Size(50, 13);
            this.ServicioInstaladoLabel.TabIndex = 5;
            this.ServicioInstaladoLabel.Text = "Instalado";
            // 
            // ServicioLabel
            // 
            this.ServicioLabel.AutoSize = true;
            this.ServicioLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ServicioLabel.Location = new System.Drawing.Point(3, 0);
            this.ServicioLabel.Name = "ServicioLabel";
            this.ServicioLabel.Size = new System.Drawing.Size(64, 20);
            this.ServicioLabel.TabIndex = 4;
            this.ServicioLabel.Text = "Servicio";
            // 
            // ServicioInstalarButton
            // 
            this.ServicioInstalarButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServicioInstalarButton.Location = new System.Drawing.Point(64, 51);
            this.ServicioInstalarButton.Name = "ServicioInstalarButton";
            this.ServicioInstalarButton.Size = new System.Drawing.Size(75, 23);
            this.ServicioInstalarButton.TabIndex = 3;
            this.ServicioInstalarButton.Text = "Instalar";
            this.ServicioInstalarButton.UseVisualStyleBackColor = true;
            this.ServicioInstalarButton.Click += new System.EventHandler(this.ServicioInstalarButton_Click);
            // 
            // MainUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MainTableLayoutPanel);
            this.Name = "MainUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.MainTableLayoutPanel.ResumeLayout(false);
            this.ConexionesCuentaPanel.ResumeLayout(false);
            this.ConexionesCuentaPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConexionesCuentaDataGridView)).EndInit();
            this.UltimasImportacionesPanel.ResumeLayout(false);
            this.UltimasImportacionesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UltimasImportacionesDataGridView)).EndInit();
            this.ProgramasPanel.ResumeLayout(false);
            this.ProgramasPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ProgramasActivosDataGridView)).EndInit();
            this.ServicioPanel.ResumeLayout(false);
            this.ServicioPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel MainTableLayoutPanel;
        private System.Windows.Forms.Panel ServicioPanel;
        private System.Windows.Forms.Label ServicioLabel;
        private System.Windows.Forms.Button ServicioInstalarButton;
        private System.Windows.Forms.Label ServicioEstadoLabel;
        private System.Windows.Forms.Label ServicioInstaladoLabel;
        private System.Windows.Forms.Button ServicioIniciarButton;
        private System.Windows.Forms.Panel ProgramasPanel;
        private System.Windows.Forms.Label ProgramasActivosLabel;
        private System.Windows.Forms.DataGridView ProgramasActivosDataGridView;
        private System.Windows.Forms.Panel ConexionesCuentaPanel;
        private System.Windows.Forms.DataGridView ConexionesCuentaDataGridView;
        private System.Windows.Forms.Label ConexionesCuentaLabel;
        private System.Windows.Forms.Panel UltimasImportacionesPanel;
        private System.Windows.Forms.DataGridView UltimasImportacionesDataGridView;
        private System.Windows.Forms.Label UltimasImportacionesLabel;
        private System.Windows.Forms.Label ServicioMachinenameLabel;
        private System.Windows.Forms.TextBox ServicioMachinenameTextBox;
        private System.Windows.Forms.Button ServicioRefreshButton;
        private System.Windows.Forms.Button ProgramasActivosRefreshButton;
        private System.Windows.Forms.Button ConexionesRefreshButton;
        private System.Windows.Forms.Button UltimasImportacionesRefreshButton;
    }
}
