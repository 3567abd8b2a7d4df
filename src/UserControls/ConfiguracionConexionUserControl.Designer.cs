using ImportadorBD.Logica;
namespace ImportadorBD.Presentacion.UserControls
{
    partial class ConfiguracionConexionUserControl
    {
        /// <summary> 
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfiguracionConexionUserControl));
            this.EsquemasTablasImageList = new System.Windows.Forms.ImageList(this.components);
            this.SplitContainer = new System.Windows.Forms.SplitContainer();
            this.EsquemasTablasTreeView = new System.Windows.Forms.TreeView();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.DescubrimientoGroupBox = new System.Windows.Forms.GroupBox();
            this.CancelarDescubrimientoParcialButton = new System.Windows.Forms.Button();
            this.DescubrirTablasButton = new System.Windows.Forms.Button();
            this.DescubrirEsquemasButton = new System.Windows.Forms.Button();
            this.DescubrirCamposButton = new System.Windows.Forms.Button();
            this.DescubrirTodoButton = new System.Windows.Forms.Button();
            this.AtrasButton = new System.Windows.Forms.Button();
            this.EliminarButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).BeginInit();
            this.SplitContainer.Panel1.SuspendLayout();
            this.SplitContainer.Panel2.SuspendLayout();
            this.SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            this.DescubrimientoGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // EsquemasTablasImageList
            // 
            this.EsquemasTablasImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("EsquemasTablasImageList.ImageStream")));
            this.EsquemasTablasImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.EsquemasTablasImageList.Images.SetKeyName(0, "database.png");
            this.EsquemasTablasImageList.Images.SetKeyName(1, "table.png");
            this.EsquemasTablasImageList.Images.SetKeyName(2, "none.png");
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
            this.SplitContainer.Panel1.Controls.Add(this.EsquemasTablasTreeView);
            this.SplitContainer.Panel1.Controls.Add(this.DataGridView);
            this.SplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // SplitContainer.Panel2
            // 
            this.SplitContainer.Panel2.Controls.Add(this.DescubrimientoGroupBox);
            this.SplitContainer.Panel2.Controls.Add(this.DescubrirTodoButton);
            this.SplitContainer.Panel2.Controls.Add(this.AtrasButton);
            this.SplitContainer.Panel2.Controls.Add(this.EliminarButton);
            this.SplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SplitContainer.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.SplitterDistance = 389;
            this.SplitContainer.TabIndex = 7;
            // 
            // EsquemasTablasTreeView
            // 
            this.EsquemasTablasTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.EsquemasTablasTreeView.CheckBoxes = true;
            this.EsquemasTablasTreeView.FullRowSelect = true;
            this.EsquemasTablasTreeView.ImageIndex = 0;
            this.EsquemasTablasTreeView.ImageList = this.EsquemasTablasImageList;
            this.EsquemasTablasTreeView.Location = new System.Drawing.Point(3, 3);
            this.EsquemasTablasTreeView.Name = "EsquemasTablasTreeView";
            this.EsquemasTablasTreeView.SelectedImageIndex = 2;
            this.EsquemasTablasTreeView.Size = new System.Drawing.Size(280, 383);
            this.EsquemasTablasTreeView.TabIndex = 1;
            this.EsquemasTablasTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.EsquemasTablasTreeView_AfterCheck);
            this.EsquemasTablasTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.EsquemasTablasTreeView_BeforeSelect);
            this.EsquemasTablasTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.EsquemasTablasTreeView_AfterSelect);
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
            this.DataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.RaisedHorizontal;
            this.DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridView.Location = new System.Drawing.Point(289, 3);
            this.DataGridView.MultiSelect = false;
            this.DataGridView.Name = "DataGridView";
            this.DataGridView.ReadOnly = true;
            this.DataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridView.Size = new System.Drawing.Size(311, 383);
            this.DataGridView.TabIndex = 2;
            // 
            // DescubrimientoGroupBox
            //
            this.DescubrimientoGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DescubrimientoGroupBox.Controls.Add(this.CancelarDescubrimientoParcialButton);
            this.DescubrimientoGroupBox.Controls.Add(this.DescubrirTablasButton);
            this.DescubrimientoGroupBox.Controls.Add(this.DescubrirEsquemasButton);
            this.DescubrimientoGroupBox.Controls.Add(this.DescubrirCamposButton);
            this.DescubrimientoGroupBox.Location = new System.Drawing.Point(427, 6);
            this.DescubrimientoGroupBox.Name = "DescubrimientoGroupBox";
            this.DescubrimientoGroupBox.Size = new System.Drawing.Size(170, 48);
            this.DescubrimientoGroupBox.TabIndex = 3;
            this.DescubrimientoGroupBox.TabStop = false;
            this.DescubrimientoGroupBox.Text = "Descubrimiento parcial";
            // 
            // CancelarDescubrimientoParcialButton
            //
            this.CancelarDescubrimientoParcialButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelarDescubrimientoParcialButton.Location = new System.Drawing.Point(8, 19);
            this.CancelarDescubrimientoParcialButton.Name = "CancelarDescubrimientoParcialButton";
            this.CancelarDescubrimientoParcialButton.Size = new System.Drawing.Size(75, 23);
            this.CancelarDescubrimientoParcialButton.TabIndex = 9;
            this.CancelarDescubrimientoParcialButton.Text = "Cancelar";
            this.CancelarDescubrimientoParcialButton.UseVisualStyleBackColor = true;
            this.CancelarDescubrimientoParcialButton.Visible = false;
            this.CancelarDescubrimientoParcialButton.Click += new System.EventHandler(this.CancelarDescubrimientoParcialButton_Click);
            // 
            // DescubrirTablasButton
            //
            this.DescubrirTablasButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DescubrirTablasButton.Location = new System.Drawing.Point(89, 19);
            this.DescubrirTablasButton.Name = "DescubrirTablasButton";
            this.DescubrirTablasButton.Size = new System.Drawing.Size(75, 23);
            this.DescubrirTablasButton.TabIndex = 5;
            this.DescubrirTablasButton.Text = "Siguiente";
            this.DescubrirTablasButton.UseVisualStyleBackColor = true;
            this.DescubrirTablasButton.Visible = false;
            this.DescubrirTablasButton.VisibleChanged += new System.EventHandler(this.DescubrirTablasButton_VisibleChanged);
            this.DescubrirTablasButton.Click += new System.EventHandler(this.DescubrirTablasButton_Click);
            // 
            // DescubrirEsquemasButton
            //
            this.DescubrirEsquemasButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DescubrirEsquemasButton.Location = new System.Drawing.Point(89, 19);
            this.DescubrirEsquemasButton.Name = "DescubrirEsquemasButton";
            this.DescubrirEsquemasButton.Size = new System.Drawing.Size(75, 23);
            this.DescubrirEsquemasButton.TabIndex = 4;
            this.DescubrirEsquemasButton.Text = "Iniciar";
            this.DescubrirEsquemasButton.UseVisualStyleBackColor = true;
            this.DescubrirEsquemasButton.VisibleChanged += new System.EventHandler(this.DescubrirEsquemasButton_VisibleChanged);
            this.DescubrirEsquemasButton.Click += new System.EventHandler(this.DescubrirEsquemasButton_Click);
            // 
            // DescubrirCamposButton
            //
            this.DescubrirCamposButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DescubrirCamposButton.Location = new System.Drawing.Point(89, 19);
            this.DescubrirCamposButton.Name = "DescubrirCamposButton";
            this.DescubrirCamposButton.Size = new System.Drawing.Size(75, 23);
            this.DescubrirCamposButton.TabIndex = 6;
            this.DescubrirCamposButton.Text = "Finalizar";
            this.DescubrirCamposButton.UseVisualStyleBackColor = true;
            this.DescubrirCamposButton.Visible = false;
            this.DescubrirCamposButton.VisibleChanged += new System.EventHandler(this.DescubrirCamposButton_VisibleChanged);
            this.DescubrirCamposButton.Click += new System.EventHandler(this.DescubrirCamposButton_Click);
            // 
            // DescubrirTodoButton
            //
            this.DescubrirTodoButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DescubrirTodoButton.Location = new System.Drawing.Point(289, 25);
            this.DescubrirTodoButton.Name = "DescubrirTodoButton";
            this.DescubrirTodoButton.Size = new System.Drawing.Size(99, 23);
            this.DescubrirTodoButton.TabIndex = 7;
            this.DescubrirTodoButton.Text = "Descubrir todo";
            this.DescubrirTodoButton.UseVisualStyleBackColor = true;
            this.DescubrirTodoButton.Click += new System.EventHandler(this.DescubrirTodoButton_Click);
            // 
            // AtrasButton
            // 
            this.AtrasButton.Location = new System.Drawing.Point(3, 6);
            this.AtrasButton.Name = "AtrasButton";
            this.AtrasButton.Size = new System.Drawing.Size(75, 23);
            this.AtrasButton.TabIndex = 9;
            this.AtrasButton.Text = "Atras";
            this.AtrasButton.UseVisualStyleBackColor = true;
            this.AtrasButton.Click += new System.EventHandler(this.AtrasButton_Click);
            // 
            // EliminarButton
            // 
            this.EliminarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.EliminarButton.Location = new System.Drawing.Point(208, 25);
            this.EliminarButton.Name = "EliminarButton";
            this.EliminarButton.Size = new System.Drawing.Size(75, 23);
            this.EliminarButton.TabIndex = 8;
            this.EliminarButton.Text = "Eliminar";
            this.EliminarButton.UseVisualStyleBackColor = true;
            this.EliminarButton.Click += new System.EventHandler(this.EliminarButton_Click);
            // 
            // ConfiguracionConexionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainer);
            this.Name = "ConfiguracionConexionUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.SplitContainer.Panel1.ResumeLayout(false);
            this.SplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).EndInit();
            this.SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            this.DescubrimientoGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer SplitContainer;
        private System.Windows.Forms.DataGridView DataGridView;
        private System.Windows.Forms.Button DescubrirCamposButton;
        private System.Windows.Forms.Button AtrasButton;
        private System.Windows.Forms.Button EliminarButton;
        private System.Windows.Forms.Button DescubrirTablasButton;
        private System.Windows.Forms.TreeView EsquemasTablasTreeView;
        private System.Windows.Forms.Button DescubrirEsquemasButton;
        private System.Windows.Forms.Button DescubrirTodoButton;
        private System.Windows.Forms.ImageList EsquemasTablasImageList;
        private System.Windows.Forms.GroupBox DescubrimientoGroupBox;
        private System.Windows.Forms.Button CancelarDescubrimientoParcialButton;
    }
}
