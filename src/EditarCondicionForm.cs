/*
 * Runs a dialog for editing a condition's text, with helpers that insert text at the caret.
 * Variables are loaded from the server's "variables" table into VariableComboBox and into a
 * name-to-row map. When the typed name matches a stored variable, the form shows its value,
 * switches the add button to "G" (save by id) and shows the delete button. Otherwise the button
 * stays "+" to add a new variable. A second group, built in code, offers source-field names
 * (filled through CargarCamposOrigen) and operator buttons that insert SQL fragments. The
 * constructor must call InitializeComponent before the other setup, because both later steps use
 * designer controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;


using System.Windows.Forms;

namespace ImportadorBD.Presentacion
{
    public class EditarCondicionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the server connection (conexionServidor) used for every variable read and
        /// write, and showMsg for result messages.
        /// </summary>
        MainForm MainF;

        /// <summary>
        /// Keyed by each variable's "nombre", holding its DataRow, and rebuilt on every refresh;
        /// Hashtable.Add throws if two rows share a name, so names must be unique in the table.
        /// </summary>
        Hashtable variablesPorNombre;

        /// <summary>
        /// Built in ConfigurarCamposYOperadores rather than by the designer, so it is null until
        /// that method runs.
        /// </summary>
        private System.Windows.Forms.ComboBox CamposComboBox;
        private System.Windows.Forms.Button AceptarButton;
        private System.Windows.Forms.GroupBox VariableGroupBox;
        private System.Windows.Forms.Button AgregarGuardarVariableButton;
        private System.Windows.Forms.TextBox VariableTextBox;
        private System.Windows.Forms.Button EliminarVariableButton;
        private System.Windows.Forms.Button NuevaVariableButton;
        private System.Windows.Forms.Button InsertarVariableButton;
        /// <summary>
        /// Public so the caller can read the edited condition after the dialog returns OK.
        /// </summary>
        public System.Windows.Forms.TextBox EditarTextBox;
        public System.Windows.Forms.ComboBox VariableComboBox;
        private System.ComponentModel.Container components = null;

        public EditarCondicionForm(MainForm MainF_)
        {
            MainF = MainF_;
            variablesPorNombre = new Hashtable();
            
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Fills the variable list first; the field group is then laid out around the designer
            // controls.
            loadControlsValues();
            ConfigurarCamposYOperadores();
        }

        private void ConfigurarCamposYOperadores()
        {
            // Makes room for the new group. With the designer's client height of 374 the form
            // grows to 520, the minimum height grows to 433, and the text box below the group
            // starts at 330.
            int extraHeight = 146;
            this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + extraHeight);
            this.MinimumSize = new Size(this.MinimumSize.Width, this.MinimumSize.Height + extraHeight);

            // Grupo de campos y operadores posicionados DEBAJO del grupo de variables
            // y con los controles existentes desplazados otra fila hacia abajo.
            GroupBox grupoCampos = new GroupBox();
            grupoCampos.Text = "Campos del origen y operadores";
            // (12, 188) is where the designer places EditarTextBox, so the group takes that spot
            // and the text box is moved below it further down.
            grupoCampos.Location = new Point(12, 188);
            grupoCampos.Size = new Size(509, 136);
            grupoCampos.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            CamposComboBox = new ComboBox();
            CamposComboBox.Location = new Point(6, 19);
            CamposComboBox.Size = new Size(271, 21);
            // DropDownList allows only listed field names to be chosen, never free text.
            CamposComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            CamposComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            Button insertarCampoButton = new Button();
            insertarCampoButton.Text = "Insertar campo";
            insertarCampoButton.Location = new Point(283, 17);
            insertarCampoButton.Size = new Size(110, 23);
            insertarCampoButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Inserts the field name exactly as listed, with no quoting, and does nothing while no
            // field is selected.
            insertarCampoButton.Click += (s, e) =>
            {
                if (CamposComboBox.SelectedItem != null)
                {
                    InsertarEnCondicion(CamposComboBox.SelectedItem.ToString());
                }
            };

            grupoCampos.Controls.Add(CamposComboBox);
            grupoCampos.Controls.Add(insertarCampoButton);

            FlowLayoutPanel panelOperadores = new FlowLayoutPanel();
            panelOperadores.Location = new Point(6, 46);
            // Three rows of 28 px: the 14 buttons wrap six to a row.
            panelOperadores.Size = new Size(497, 84);
            panelOperadores.FlowDirection = FlowDirection.LeftToRight;
            panelOperadores.WrapContents = true;
            panelOperadores.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // Botones de operadores: etiqueta visible y texto a insertar (con espacios
            // pensados para expresiones SQL / de concatenación).
            string[][] operadores =
            {
                new[] {"AND", " AND "},
                new[] {"OR", " OR "},
                new[] {"NOT", " NOT "},
                new[] {"( )", "()"},
                new[] {"=", " = "},
                new[] {"<>", " <> "},
                new[] {">", " > "},
                new[] {"<", " < "},
                new[] {">=", " >= "},
                new[] {"<=", " <= "},
                new[] {"IN", " IN ()"},
                new[] {"LIKE", " LIKE '%%'"},
                new[] {"IS NULL", " IS NULL"},
                new[] {"IS NOT NULL", " IS NOT NULL"}
            };

            // Each pair is the button label and the fragment it inserts; the caret lands after the
            // whole fragment, so "LIKE" leaves it after the closing quote of " LIKE '%%'" rather
            // than between the percent signs.
            foreach (var op in operadores)
            {
                Button b = new Button();
                b.Text = op[0];
                b.AutoSize = true;
                b.Margin = new Padding(2);
                b.Height = 24;
                // Each lambda captures its own local, so every button inserts its own fragment
                // rather than a shared one.
                string insertar = op[1];
                b.Click += (s, e) => InsertarEnCondicion(insertar);
                panelOperadores.Controls.Add(b);
            }

            grupoCampos.Controls.Add(panelOperadores);

            this.Controls.Add(grupoCampos);

            // Mover el cuadro de texto para que quede debajo del nuevo grupo
            EditarTextBox.Location = new Point(12, grupoCampos.Bottom + 6);
            // Leaves 48 px for the bottom-anchored Aceptar button, so the height is 520 - 330 - 48
            // = 142.
            EditarTextBox.Size = new Size(509, (ClientSize.Height - EditarTextBox.Top) - 48);
            // Puts the moved text box at the top of the z-order over any control it may overlap.
            EditarTextBox.BringToFront();
        }

        /// <summary>
        /// Inserta un texto en la posición del cursor dentro del cuadro de edición.
        /// </summary>
        private void InsertarEnCondicion(string texto)
        {
            // Null or empty text changes nothing, not even focus.
            if (string.IsNullOrEmpty(texto)) return;

            // Text goes in at the selection start and any selected text is kept, not replaced.
            // Example: "a" with the caret at 1, then "=" gives "a = " with the caret at 4.
            int pos = EditarTextBox.SelectionStart;
            EditarTextBox.Text = EditarTextBox.Text.Insert(pos, texto);
            EditarTextBox.Focus();
            // Assigning Text resets the caret, so it is put back right after the inserted text.
            EditarTextBox.SelectionStart = pos + texto.Length;
            EditarTextBox.SelectionLength = 0;
        }

        /// <summary>
        /// Carga los campos del origen disponibles.
        /// </summary>
        public void CargarCamposOrigen(IEnumerable<string> campos)
        {
            // Returns without change until the field group has been created.
            if (CamposComboBox == null) return;

            // The list is cleared first, so a null argument leaves it empty.
            CamposComboBox.Items.Clear();
            if (campos == null) return;

            foreach (string campo in campos)
            {
                // Blank names are skipped and repeats kept once in first-seen order: {"id", "",
                // "id", "nombre"} lists "id" and "nombre".
                if (string.IsNullOrWhiteSpace(campo)) continue;
                if (!CamposComboBox.Items.Contains(campo))
                {
                    CamposComboBox.Items.Add(campo);
                }
            }
        }

        private void loadControlsValues()
        {
            refreshVariablesComboBox(false);
        }

        /// <summary>
        /// With mantener_seleccion true, the typed name is kept across the reload and checked
        /// again, so a name just saved or added shows up as existing.
        /// </summary>
        private void refreshVariablesComboBox(bool mantener_seleccion = false)
        {
            string txtVariable="";
            if (mantener_seleccion)
            {
                txtVariable = VariableComboBox.Text;
            }

            // Reloads the whole table on each call; rows must carry the columns "nombre",
            // "id_variable", "valor" and "is_sql" that this form reads.
            DataTable variablesDS=MainF.conexionServidor.getTableBy("variables", null, null);

            VariableComboBox.DisplayMember = "nombre";
            VariableComboBox.ValueMember = "id_variable";
            VariableComboBox.DataSource = variablesDS;

            // Binding a DataSource selects its first row; -1 clears it so no variable appears
            // chosen after a reload.
            VariableComboBox.SelectedIndex = -1;

            variablesPorNombre.Clear();
            foreach (DataRow dr in variablesDS.Rows)
            {
                variablesPorNombre.Add(dr["nombre"].ToString(), dr);
            }

            if (mantener_seleccion)
            {
                VariableComboBox.Text = txtVariable;
                VerificarVariable();
            }
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EditarTextBox = new System.Windows.Forms.TextBox();
            this.AceptarButton = new System.Windows.Forms.Button();
            this.VariableComboBox = new System.Windows.Forms.ComboBox();
            this.VariableGroupBox = new System.Windows.Forms.GroupBox();
            this.InsertarVariableButton = new System.Windows.Forms.Button();
            this.NuevaVariableButton = new System.Windows.Forms.Button();
            this.EliminarVariableButton = new System.Windows.Forms.Button();
            this.AgregarGuardarVariableButton = new System.Windows.Forms.Button();
            this.VariableTextBox = new System.Windows.Forms.TextBox();
            this.VariableGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // EditarTextBox
            // 
            this.EditarTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EditarTextBox.Location = new System.Drawing.Point(12, 188);
            this.EditarTextBox.Multiline = true;
            this.EditarTextBox.Name = "EditarTextBox";
            this.EditarTextBox.Size = new System.Drawing.Size(509, 145);
            this.EditarTextBox.TabIndex = 1;
            // 
            // AceptarButton
            // 
            this.AceptarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.AceptarButton.Location = new System.Drawing.Point(446, 339);
            this.AceptarButton.Name = "AceptarButton";
            this.AceptarButton.Size = new System.Drawing.Size(75, 23);
            this.AceptarButton.TabIndex = 2;
            this.AceptarButton.Text = "Aceptar";
            this.AceptarButton.UseVisualStyleBackColor = true;
            this.AceptarButton.Click += new System.EventHandler(this.AceptarButton_Click);
            // 
            // VariableComboBox
            // 
            this.VariableComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.VariableComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.VariableComboBox.FormattingEnabled = true;
            this.VariableComboBox.Location = new System.Drawing.Point(6, 19);
            this.VariableComboBox.Name = "VariableComboBox";
            this.VariableComboBox.Size = new System.Drawing.Size(271, 21);
            this.VariableComboBox.TabIndex = 3;
            this.VariableComboBox.TextChanged += new System.EventHandler(this.VariableComboBox_TextChanged);
            this.VariableComboBox.SelectedIndexChanged += new System.EventHandler(this.VariableComboBox_TextChanged);
            // 
            // VariableGroupBox
            // 
            this.VariableGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.VariableGroupBox.Controls.Add(this.InsertarVariableButton);
            this.VariableGroupBox.Controls.Add(this.NuevaVariableButton);
            this.VariableGroupBox.Controls.Add(this.EliminarVariableButton);
            this.VariableGroupBox.Controls.Add(this.AgregarGuardarVariableButton);
            this.VariableGroupBox.Controls.Add(this.VariableTextBox);
            this.VariableGroupBox.Controls.Add(this.VariableComboBox);
            this.VariableGroupBox.Location = new System.Drawing.Point(12, 12);
            this.VariableGroupBox.Name = "VariableGroupBox";
            this.VariableGroupBox.Size = new System.Drawing.Size(509, 170);
            this.VariableGroupBox.TabIndex = 4;
            this.VariableGroupBox.TabStop = false;
            this.VariableGroupBox.Text = "Variables";
            // 
            // InsertarVariableButton
            // 
            this.InsertarVariableButton.Location = new System.Drawing.Point(283, 17);
            this.InsertarVariableButton.Name = "InsertarVariableButton";
            this.InsertarVariableButton.Size = new System.Drawing.Size(59, 23);
            this.InsertarVariableButton.TabIndex = 5;
            this.InsertarVariableButton.Text = "Insertar";
            this.InsertarVariableButton.UseVisualStyleBackColor = true;
            this.InsertarVariableButton.Click += new System.EventHandler(this.InsertarVariableButton_Click);
            // 
            // NuevaVariableButton
            // 
            this.NuevaVariableButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NuevaVariableButton.Location = new System.Drawing.Point(422, 17);
            this.NuevaVariableButton.Name = "NuevaVariableButton";
            this.NuevaVariableButton.Size = new System.Drawing.Size(23, 23);
            this.NuevaVariableButton.TabIndex = 8;
            this.NuevaVariableButton.Text = "N";
            this.NuevaVariableButton.UseVisualStyleBackColor = true;
            this.NuevaVariableButton.Click += new System.EventHandler(this.NuevaVariableButton_Click);
            // 
            // EliminarVariableButton
            // 
            this.EliminarVariableButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.EliminarVariableButton.Location = new System.Drawing.Point(451, 17);
            this.EliminarVariableButton.Name = "EliminarVariableButton";
            this.EliminarVariableButton.Size = new System.Drawing.Size(23, 23);
            this.EliminarVariableButton.TabIndex = 7;
            this.EliminarVariableButton.Text = "-";
            this.EliminarVariableButton.UseVisualStyleBackColor = true;
            this.EliminarVariableButton.Visible = false;
            this.EliminarVariableButton.Click += new System.EventHandler(this.EliminarVariableButton_Click);
            // 
            // AgregarGuardarVariableButton
            // 
            this.AgregarGuardarVariableButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.AgregarGuardarVariableButton.Location = new System.Drawing.Point(480, 17);
            this.AgregarGuardarVariableButton.Name = "AgregarGuardarVariableButton";
            this.AgregarGuardarVariableButton.Size = new System.Drawing.Size(23, 23);
            this.AgregarGuardarVariableButton.TabIndex = 6;
            this.AgregarGuardarVariableButton.Text = "+";
            this.AgregarGuardarVariableButton.UseVisualStyleBackColor = true;
            this.AgregarGuardarVariableButton.Click += new System.EventHandler(this.AgregarGuardarVariableButton_Click);
            // 
            // VariableTextBox
            // 
            this.VariableTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.VariableTextBox.Location = new System.Drawing.Point(6, 46);
            this.VariableTextBox.Multiline = true;
            this.VariableTextBox.Name = "VariableTextBox";
            this.VariableTextBox.Size = new System.Drawing.Size(497, 118);
            this.VariableTextBox.TabIndex = 4;
            // 
            // EditarCondicionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(533, 374);
            this.Controls.Add(this.VariableGroupBox);
            this.Controls.Add(this.AceptarButton);
            this.Controls.Add(this.EditarTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(473, 287);
            this.Name = "EditarCondicionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Editar Condición";
            this.Load += new System.EventHandler(this.EditarCondicionForm_Load);
            this.VariableGroupBox.ResumeLayout(false);
            this.VariableGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Clears any selection and value left from construction when the form first shows.
        /// </summary>
        private void EditarCondicionForm_Load(object sender, System.EventArgs e)
        {
            VariableComboBox.SelectedIndex = -1;
            VariableTextBox.Text = "";
        }

        private void AceptarButton_Click(object sender, System.EventArgs e)
        {
            // Hides instead of closing; the caller reads EditarTextBox afterwards.
            this.DialogResult = DialogResult.OK;
            this.Hide();
        }

        private void InsertarVariableButton_Click(object sender, EventArgs e)
        {
            if (VariableComboBox.SelectedItem != null)
            {
                // Wraps the name in dollar signs, so variable "fecha" inserts "$fecha$".
                InsertarEnCondicion("$"+VariableComboBox.Text+"$");
            }
        }

        /// <summary>
        /// Handles both TextChanged and SelectedIndexChanged, so typing and picking from the list
        /// both re-check the name.
        /// </summary>
        private void VariableComboBox_TextChanged(object sender, EventArgs e)
        {
            VerificarVariable();
        }

        /// <summary>
        /// In "G" mode with a selection it updates the existing variable by id. Otherwise it adds
        /// the typed name as a new variable, and an empty name only shows an error. Each success
        /// reloads the list while keeping the typed name.
        /// </summary>
        private void AgregarGuardarVariableButton_Click(object sender, EventArgs e)
        {
            string nombreVariable = VariableComboBox.Text;
            string valorVariable = VariableTextBox.Text;
            if (VariableComboBox.SelectedItem != null && AgregarGuardarVariableButton.Text=="G")
            {
                // SelectedValue is the row's "id_variable" because ValueMember names that column.
                int id_Variable = int.Parse(VariableComboBox.SelectedValue.ToString());
                if (MainF.conexionServidor.updateVariable(id_Variable, nombreVariable,valorVariable))
                {
                    MainF.showMsg("Variable guardada correctamente", (int)MainForm.tiposMsg.Informacion,true);
                    refreshVariablesComboBox(true);
                }
                else
                {
                    MainF.showMsg("Error al guardar la variable", (int)MainForm.tiposMsg.Error,true);
                }
            }
            else
            {
                if (nombreVariable != "")
                {
                    if (MainF.conexionServidor.addVariable(nombreVariable, valorVariable))
                    {
                        MainF.showMsg("Variable agregada correctamente", (int)MainForm.tiposMsg.Informacion,true);
                        refreshVariablesComboBox(true);
                    }
                    else
                    {
                        MainF.showMsg("Error al agregar la variable", (int)MainForm.tiposMsg.Error,true);
                    }
                }
                else
                {
                    MainF.showMsg("Se debe definir un nombre para la variable", (int)MainForm.tiposMsg.Error,true);
                }
            }
        }


        /// <summary>
        /// Looks the typed text up in variablesPorNombre with the default case-sensitive string
        /// comparison, so "Fecha" does not match a stored "fecha" and leaves the form in "+" mode.
        /// </summary>
        private void VerificarVariable()
        {
            if (variablesPorNombre.ContainsKey(VariableComboBox.Text))
            {
                // Setting SelectedValue rewrites the combo text and moves the caret, so the
                // position is saved and restored to let typing go on.
                int posicionCursor = VariableComboBox.SelectionStart;

                VariableComboBox.SelectedValue=((DataRow)variablesPorNombre[VariableComboBox.Text])["id_variable"];
                VariableComboBox.SelectionStart=posicionCursor;

                AgregarGuardarVariableButton.Text = "G";
                EliminarVariableButton.Visible = true;

                VariableTextBox.Text = ((DataRow)variablesPorNombre[VariableComboBox.Text])["valor"].ToString();

                // An "is_sql" of 0 disables the value box and both buttons, so such a variable can
                // be inserted but not saved or deleted here; any other integer allows editing.
                if (int.Parse(((DataRow)variablesPorNombre[VariableComboBox.Text])["is_sql"].ToString())==0)
                {
                    cambiarEdicion(false);
                }
                else
                {
                    cambiarEdicion(true);
                }
            }
            else
            {
                // An unknown name re-enables editing and clears the value box, ready for adding a
                // new variable.
                cambiarEdicion(true);

                AgregarGuardarVariableButton.Text = "+";
                EliminarVariableButton.Visible = false;

                VariableTextBox.Text = "";
            }
        }

        /// <summary>
        /// Enables or disables the save/add button, the delete button and the value box together.
        /// </summary>
        private void cambiarEdicion(bool enable)
        {
            AgregarGuardarVariableButton.Enabled=enable;
            EliminarVariableButton.Enabled=enable;
            VariableTextBox.Enabled=enable;
        }

        private void EliminarVariableButton_Click(object sender, EventArgs e)
        {
            // Acts only in "G" mode, meaning the typed name matched an existing variable.
            if (VariableComboBox.SelectedItem != null && AgregarGuardarVariableButton.Text=="G")
            {
                int id_Variable = int.Parse(VariableComboBox.SelectedValue.ToString());
                if (MainF.conexionServidor.deleteVariable(id_Variable))
                {
                    MainF.showMsg("Variable eliminada correctamente", (int)MainForm.tiposMsg.Informacion,true);
                    // Reloads without keeping the selection, since the deleted name no longer
                    // exists.
                    refreshVariablesComboBox();
                }
                else
                {
                    MainF.showMsg("Error al eliminar la variable", (int)MainForm.tiposMsg.Error,true);
                }
            }
        }

        private void NuevaVariableButton_Click(object sender, EventArgs e)
        {
            Utilidades.SinElegir(VariableComboBox);
            // Moves focus to the combo so a new name can be typed at once.
            VariableComboBox.Focus();
        }

    }
}
