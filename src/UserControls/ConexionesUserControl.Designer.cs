namespace ImportadorBD.Presentacion.UserControls
{
    partial class ConexionesUserControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConexionesUserControl));
            this.SplitContainer = new System.Windows.Forms.SplitContainer();
            this.NewButton = new System.Windows.Forms.Button();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.VolcadosButton = new System.Windows.Forms.Button();
            this.ComprobarToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.ComprobarODBCButton = new System.Windows.Forms.ToolStripMenuItem();
            this.ComprobarDestinoButton = new System.Windows.Forms.ToolStripMenuItem();
            this.ParametrosDataGridView = new System.Windows.Forms.DataGridView();
            this.ConfiguracionButton = new System.Windows.Forms.Button();
            this.DriverLabel = new System.Windows.Forms.Label();
            this.DriverComboBox = new System.Windows.Forms.ComboBox();
            this.ServidorComboBox = new System.Windows.Forms.ComboBox();
            this.IDTextBox = new System.Windows.Forms.TextBox();
            this.IdLabel = new System.Windows.Forms.Label();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.AddUpdateButton = new System.Windows.Forms.Button();
            this.NombreTextBox = new System.Windows.Forms.TextBox();
            this.NombreLabel = new System.Windows.Forms.Label();
            this.ServidorLabel = new System.Windows.Forms.Label();
            this.conexiónJDBCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).BeginInit();
            this.SplitContainer.Panel1.SuspendLayout();
            this.SplitContainer.Panel2.SuspendLayout();
            this.SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            this.ComprobarToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParametrosDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // SplitContainer
            // 
            this.SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.SplitContainer.Location = new System.Drawing.Point(0, 0);
            this.SplitContainer.Name = "SplitContainer";
            this.SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitContainer.Panel1
            // 
            this.SplitContainer.Panel1.Controls.Add(this.NewButton);
            this.SplitContainer.Panel1.Controls.Add(this.DataGridView);
            this.SplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // SplitContainer.Panel2
            // 
            this.SplitContainer.Panel2.Controls.Add(this.VolcadosButton);
            this.SplitContainer.Panel2.Controls.Add(this.ComprobarToolStrip);
            this.SplitContainer.Panel2.Controls.Add(this.ParametrosDataGridView);
            this.SplitContainer.Panel2.Controls.Add(this.ConfiguracionButton);
            this.SplitContainer.Panel2.Controls.Add(this.DriverLabel);
            this.SplitContainer.Panel2.Controls.Add(this.DriverComboBox);
            this.SplitContainer.Panel2.Controls.Add(this.ServidorComboBox);
            this.SplitContainer.Panel2.Controls.Add(this.IDTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.IdLabel);
            this.SplitContainer.Panel2.Controls.Add(this.DeleteButton);
            this.SplitContainer.Panel2.Controls.Add(this.AddUpdateButton);
            this.SplitContainer.Panel2.Controls.Add(this.NombreTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.NombreLabel);
            this.SplitContainer.Panel2.Controls.Add(this.ServidorLabel);
            this.SplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SplitContainer.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.SplitterDistance = 260;
            this.SplitContainer.TabIndex = 6;
            // 
            // NewButton
            // 
            this.NewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.NewButton.Location = new System.Drawing.Point(522, 234);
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
            this.DataGridView.Size = new System.Drawing.Size(594, 225);
            this.DataGridView.TabIndex = 1;
            this.DataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellDoubleClick);
            // 
            // VolcadosButton
            // 
            this.VolcadosButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.VolcadosButton.Location = new System.Drawing.Point(413, 160);
            this.VolcadosButton.Name = "VolcadosButton";
            this.VolcadosButton.Size = new System.Drawing.Size(89, 23);
            this.VolcadosButton.TabIndex = 19;
            this.VolcadosButton.Text = "Volcados";
            this.VolcadosButton.UseVisualStyleBackColor = true;
            this.VolcadosButton.Click += new System.EventHandler(this.VolcadosButton_Click);
            // 
            // ComprobarToolStrip
            // 
            this.ComprobarToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.ComprobarToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ComprobarToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButton1});
            this.ComprobarToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.ComprobarToolStrip.Location = new System.Drawing.Point(199, 109);
            this.ComprobarToolStrip.Name = "ComprobarToolStrip";
            this.ComprobarToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ComprobarToolStrip.Size = new System.Drawing.Size(118, 25);
            this.ComprobarToolStrip.TabIndex = 18;
            this.ComprobarToolStrip.Text = "Comprobar";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ComprobarODBCButton,
            this.ComprobarDestinoButton,
            this.conexiónJDBCToolStripMenuItem});
            this.toolStripSplitButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButton1.Image")));
            this.toolStripSplitButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButton1.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            this.toolStripSplitButton1.Size = new System.Drawing.Size(84, 22);
            this.toolStripSplitButton1.Text = "Comprobar";
            // 
            // ComprobarODBCButton
            // 
            this.ComprobarODBCButton.Name = "ComprobarODBCButton";
            this.ComprobarODBCButton.Size = new System.Drawing.Size(180, 22);
            this.ComprobarODBCButton.Text = "Conexión ODBC";
            this.ComprobarODBCButton.Click += new System.EventHandler(this.ComprobarODBCButton_Click);
            // 
            // ComprobarDestinoButton
            // 
            this.ComprobarDestinoButton.Name = "ComprobarDestinoButton";
            this.ComprobarDestinoButton.Size = new System.Drawing.Size(180, 22);
            this.ComprobarDestinoButton.Text = "Conexión destino";
            this.ComprobarDestinoButton.Click += new System.EventHandler(this.ComprobarDestinoButton_Click);
            // 
            // ParametrosDataGridView
            // 
            this.ParametrosDataGridView.AllowUserToResizeRows = false;
            this.ParametrosDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ParametrosDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.ParametrosDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.ParametrosDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ParametrosDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.ParametrosDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ParametrosDataGridView.Location = new System.Drawing.Point(292, 6);
            this.ParametrosDataGridView.MultiSelect = false;
            this.ParametrosDataGridView.Name = "ParametrosDataGridView";
            this.ParametrosDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.ParametrosDataGridView.RowHeadersWidth = 20;
            this.ParametrosDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ParametrosDataGridView.Size = new System.Drawing.Size(305, 143);
            this.ParametrosDataGridView.TabIndex = 14;
            this.ParametrosDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ParametrosDataGridView_CellValueChanged);
            this.ParametrosDataGridView.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.ParametrosDataGridView_UserDeletingRow);
            // 
            // ConfiguracionButton
            // 
            this.ConfiguracionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ConfiguracionButton.Location = new System.Drawing.Point(508, 160);
            this.ConfiguracionButton.Name = "ConfiguracionButton";
            this.ConfiguracionButton.Size = new System.Drawing.Size(89, 23);
            this.ConfiguracionButton.TabIndex = 8;
            this.ConfiguracionButton.Text = "Descubrimiento";
            this.ConfiguracionButton.UseVisualStyleBackColor = true;
            this.ConfiguracionButton.Click += new System.EventHandler(this.ConfiguracionButton_Click);
            // 
            // DriverLabel
            // 
            this.DriverLabel.AutoSize = true;
            this.DriverLabel.Location = new System.Drawing.Point(4, 88);
            this.DriverLabel.Name = "DriverLabel";
            this.DriverLabel.Size = new System.Drawing.Size(35, 13);
            this.DriverLabel.TabIndex = 10;
            this.DriverLabel.Text = "Driver";
            // 
            // DriverComboBox
            // 
            this.DriverComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DriverComboBox.FormattingEnabled = true;
            this.DriverComboBox.Location = new System.Drawing.Point(101, 85);
            this.DriverComboBox.Name = "DriverComboBox";
            this.DriverComboBox.Size = new System.Drawing.Size(185, 21);
            this.DriverComboBox.TabIndex = 6;
            // 
            // ServidorComboBox
            // 
            this.ServidorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ServidorComboBox.FormattingEnabled = true;
            this.ServidorComboBox.Location = new System.Drawing.Point(101, 58);
            this.ServidorComboBox.Name = "ServidorComboBox";
            this.ServidorComboBox.Size = new System.Drawing.Size(185, 21);
            this.ServidorComboBox.TabIndex = 5;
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
            this.DeleteButton.Location = new System.Drawing.Point(130, 160);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(75, 23);
            this.DeleteButton.TabIndex = 9;
            this.DeleteButton.Text = "Eliminar";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // AddUpdateButton
            // 
            this.AddUpdateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddUpdateButton.Location = new System.Drawing.Point(211, 160);
            this.AddUpdateButton.Name = "AddUpdateButton";
            this.AddUpdateButton.Size = new System.Drawing.Size(75, 23);
            this.AddUpdateButton.TabIndex = 7;
            this.AddUpdateButton.Text = "Guardar/Add";
            this.AddUpdateButton.UseVisualStyleBackColor = true;
            this.AddUpdateButton.Click += new System.EventHandler(this.AddUpdateButton_Click);
            // 
            // NombreTextBox
            // 
            this.NombreTextBox.Location = new System.Drawing.Point(101, 32);
            this.NombreTextBox.Name = "NombreTextBox";
            this.NombreTextBox.Size = new System.Drawing.Size(185, 20);
            this.NombreTextBox.TabIndex = 4;
            // 
            // NombreLabel
            // 
            this.NombreLabel.AutoSize = true;
            this.NombreLabel.Location = new System.Drawing.Point(4, 35);
            this.NombreLabel.Name = "NombreLabel";
            this.NombreLabel.Size = new System.Drawing.Size(44, 13);
            this.NombreLabel.TabIndex = 2;
            this.NombreLabel.Text = "Nombre";
            // 
            // ServidorLabel
            // 
            this.ServidorLabel.AutoSize = true;
            this.ServidorLabel.Location = new System.Drawing.Point(4, 61);
            this.ServidorLabel.Name = "ServidorLabel";
            this.ServidorLabel.Size = new System.Drawing.Size(83, 13);
            this.ServidorLabel.TabIndex = 1;
            this.ServidorLabel.Text = "Servidor destino";
            // 
            // conexiónJDBCToolStripMenuItem
            // 
            this.conexiónJDBCToolStripMenuItem.Name = "conexiónJDBCToolStripMenuItem";
            this.conexiónJDBCToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.conexiónJDBCToolStripMenuItem.Text = "Conexión JDBC";
            this.conexiónJDBCToolStripMenuItem.Click += new System.EventHandler(this.conexiónJDBCToolStripMenuItem_Click);
            // 
            // ConexionesUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainer);
            this.Name = "ConexionesUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.Panel1.ResumeLayout(false);
            this.SplitContainer.Panel2.ResumeLayout(false);
            this.SplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).EndInit();
            this.SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            this.ComprobarToolStrip.ResumeLayout(false);
            this.ComprobarToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParametrosDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer SplitContainer;
        private System.Windows.Forms.Button NewButton;
        private System.Windows.Forms.DataGridView DataGridView;
        private System.Windows.Forms.ComboBox ServidorComboBox;
        private System.Windows.Forms.TextBox IDTextBox;
        private System.Windows.Forms.Label IdLabel;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.Button AddUpdateButton;
        private System.Windows.Forms.TextBox NombreTextBox;
        private System.Windows.Forms.Label NombreLabel;
        private System.Windows.Forms.Label ServidorLabel;
        private System.Windows.Forms.ComboBox DriverComboBox;
        private System.Windows.Forms.Label DriverLabel;
        private System.Windows.Forms.Button ConfiguracionButton;
        private System.Windows.Forms.DataGridView ParametrosDataGridView;
        private System.Windows.Forms.ToolStrip ComprobarToolStrip;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
        private System.Windows.Forms.ToolStripMenuItem ComprobarODBCButton;
        private System.Windows.Forms.ToolStripMenuItem ComprobarDestinoButton;
        private System.Windows.Forms.Button VolcadosButton;
        private System.Windows.Forms.ToolStripMenuItem conexiónJDBCToolStripMenuItem;
    }
}
