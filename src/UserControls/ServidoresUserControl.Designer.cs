namespace ImportadorBD.Presentacion.UserControls
{
    partial class ServidoresUserControl
    {
        /// <summary> 
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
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
            this.SplitContainer = new System.Windows.Forms.SplitContainer();
            this.NewButton = new System.Windows.Forms.Button();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.host_name_textbox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.UsuarioLabel = new System.Windows.Forms.Label();
            this.PuertoLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.UsuarioTextBox = new System.Windows.Forms.TextBox();
            this.PuertoNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.IDTextBox = new System.Windows.Forms.TextBox();
            this.IdLabel = new System.Windows.Forms.Label();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.AddUpdateButton = new System.Windows.Forms.Button();
            this.IpTextBox = new System.Windows.Forms.TextBox();
            this.IpLabel = new System.Windows.Forms.Label();
            this.NombreLabel = new System.Windows.Forms.Label();
            this.NombreTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).BeginInit();
            this.SplitContainer.Panel1.SuspendLayout();
            this.SplitContainer.Panel2.SuspendLayout();
            this.SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PuertoNumericUpDown)).BeginInit();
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
            this.SplitContainer.Panel2.Controls.Add(this.label1);
            this.SplitContainer.Panel2.Controls.Add(this.host_name_textbox);
            this.SplitContainer.Panel2.Controls.Add(this.PasswordLabel);
            this.SplitContainer.Panel2.Controls.Add(this.UsuarioLabel);
            this.SplitContainer.Panel2.Controls.Add(this.PuertoLabel);
            this.SplitContainer.Panel2.Controls.Add(this.PasswordTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.UsuarioTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.PuertoNumericUpDown);
            this.SplitContainer.Panel2.Controls.Add(this.IDTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.IdLabel);
            this.SplitContainer.Panel2.Controls.Add(this.DeleteButton);
            this.SplitContainer.Panel2.Controls.Add(this.AddUpdateButton);
            this.SplitContainer.Panel2.Controls.Add(this.IpTextBox);
            this.SplitContainer.Panel2.Controls.Add(this.IpLabel);
            this.SplitContainer.Panel2.Controls.Add(this.NombreLabel);
            this.SplitContainer.Panel2.Controls.Add(this.NombreTextBox);
            this.SplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SplitContainer.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.SplitterDistance = 237;
            this.SplitContainer.TabIndex = 4;
            // 
            // NewButton
            // 
            this.NewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.NewButton.Location = new System.Drawing.Point(522, 211);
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
            this.DataGridView.Size = new System.Drawing.Size(594, 202);
            this.DataGridView.TabIndex = 1;
            this.DataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellDoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 162);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Host Name";
            // 
            // host_name_textbox
            // 
            this.host_name_textbox.Location = new System.Drawing.Point(120, 159);
            this.host_name_textbox.Name = "host_name_textbox";
            this.host_name_textbox.Size = new System.Drawing.Size(151, 20);
            this.host_name_textbox.TabIndex = 14;
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(23, 138);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(61, 13);
            this.PasswordLabel.TabIndex = 13;
            this.PasswordLabel.Text = "Contraseña";
            // 
            // UsuarioLabel
            // 
            this.UsuarioLabel.AutoSize = true;
            this.UsuarioLabel.Location = new System.Drawing.Point(23, 112);
            this.UsuarioLabel.Name = "UsuarioLabel";
            this.UsuarioLabel.Size = new System.Drawing.Size(43, 13);
            this.UsuarioLabel.TabIndex = 12;
            this.UsuarioLabel.Text = "Usuario";
            // 
            // PuertoLabel
            // 
            this.PuertoLabel.AutoSize = true;
            this.PuertoLabel.Location = new System.Drawing.Point(23, 85);
            this.PuertoLabel.Name = "PuertoLabel";
            this.PuertoLabel.Size = new System.Drawing.Size(38, 13);
            this.PuertoLabel.TabIndex = 11;
            this.PuertoLabel.Text = "Puerto";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Location = new System.Drawing.Point(120, 135);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(151, 20);
            this.PasswordTextBox.TabIndex = 8;
            // 
            // UsuarioTextBox
            // 
            this.UsuarioTextBox.Location = new System.Drawing.Point(120, 109);
            this.UsuarioTextBox.Name = "UsuarioTextBox";
            this.UsuarioTextBox.Size = new System.Drawing.Size(151, 20);
            this.UsuarioTextBox.TabIndex = 7;
            // 
            // PuertoNumericUpDown
            // 
            this.PuertoNumericUpDown.Location = new System.Drawing.Point(120, 83);
            this.PuertoNumericUpDown.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.PuertoNumericUpDown.Name = "PuertoNumericUpDown";
            this.PuertoNumericUpDown.Size = new System.Drawing.Size(151, 20);
            this.PuertoNumericUpDown.TabIndex = 6;
            this.PuertoNumericUpDown.Value = new decimal(new int[] {
            3306,
            0,
            0,
            0});
            // 
            // IDTextBox
            // 
            this.IDTextBox.Location = new System.Drawing.Point(120, 5);
            this.IDTextBox.Name = "IDTextBox";
            this.IDTextBox.Size = new System.Drawing.Size(151, 20);
            this.IDTextBox.TabIndex = 3;
            // 
            // IdLabel
            // 
            this.IdLabel.AutoSize = true;
            this.IdLabel.Location = new System.Drawing.Point(23, 8);
            this.IdLabel.Name = "IdLabel";
            this.IdLabel.Size = new System.Drawing.Size(18, 13);
            this.IdLabel.TabIndex = 7;
            this.IdLabel.Text = "ID";
            // 
            // DeleteButton
            // 
            this.DeleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DeleteButton.Location = new System.Drawing.Point(115, 183);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(75, 23);
            this.DeleteButton.TabIndex = 10;
            this.DeleteButton.Text = "Eliminar";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // AddUpdateButton
            // 
            this.AddUpdateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddUpdateButton.Location = new System.Drawing.Point(196, 183);
            this.AddUpdateButton.Name = "AddUpdateButton";
            this.AddUpdateButton.Size = new System.Drawing.Size(75, 23);
            this.AddUpdateButton.TabIndex = 9;
            this.AddUpdateButton.Text = "Guardar/Add";
            this.AddUpdateButton.UseVisualStyleBackColor = true;
            this.AddUpdateButton.Click += new System.EventHandler(this.AddUpdateButton_Click);
            // 
            // IpTextBox
            // 
            this.IpTextBox.Location = new System.Drawing.Point(120, 57);
            this.IpTextBox.Name = "IpTextBox";
            this.IpTextBox.Size = new System.Drawing.Size(151, 20);
            this.IpTextBox.TabIndex = 5;
            // 
            // IpLabel
            // 
            this.IpLabel.AutoSize = true;
            this.IpLabel.Location = new System.Drawing.Point(23, 60);
            this.IpLabel.Name = "IpLabel";
            this.IpLabel.Size = new System.Drawing.Size(17, 13);
            this.IpLabel.TabIndex = 2;
            this.IpLabel.Text = "IP";
            // 
            // NombreLabel
            // 
            this.NombreLabel.AutoSize = true;
            this.NombreLabel.Location = new System.Drawing.Point(23, 34);
            this.NombreLabel.Name = "NombreLabel";
            this.NombreLabel.Size = new System.Drawing.Size(44, 13);
            this.NombreLabel.TabIndex = 1;
            this.NombreLabel.Text = "Nombre";
            // 
            // NombreTextBox
            // 
            this.NombreTextBox.Location = new System.Drawing.Point(120, 31);
            this.NombreTextBox.Name = "NombreTextBox";
            this.NombreTextBox.Size = new System.Drawing.Size(151, 20);
            this.NombreTextBox.TabIndex = 4;
            // 
            // ServidoresUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainer);
            this.Name = "ServidoresUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.Panel1.ResumeLayout(false);
            this.SplitContainer.Panel2.ResumeLayout(false);
            this.SplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).EndInit();
            this.SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PuertoNumericUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer SplitContainer;
        private System.Windows.Forms.DataGridView DataGridView;
        private System.Windows.Forms.Label NombreLabel;
        private System.Windows.Forms.TextBox NombreTextBox;
        private System.Windows.Forms.TextBox IpTextBox;
        private System.Windows.Forms.Label IpLabel;
        private System.Windows.Forms.TextBox IDTextBox;
        private System.Windows.Forms.Label IdLabel;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.Button AddUpdateButton;
        private System.Windows.Forms.Button NewButton;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.Label UsuarioLabel;
        private System.Windows.Forms.Label PuertoLabel;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.TextBox UsuarioTextBox;
        private System.Windows.Forms.NumericUpDown PuertoNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox host_name_textbox;
    }
}
