/*
 * Login screen that takes over the main form's content area. Building it collapses the split
 * container's first panel, empties MainPanel_ and docks itself there, then adds an environment
 * selector, credential checkboxes and tooltips around the designer-built fields. Field values are
 * written in layers, each overwriting the last: environment defaults from EntornoConfig, then
 * optional constructor arguments, then credentials saved by CredencialesLocales. The button, Enter
 * in the password box, or a one-time auto-connect call MainForm.ConectarServidor. On success the
 * saved credentials are stored or deleted according to the Recordar checkbox, and the control
 * disposes itself.
 */
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls {
    public class LoginUserControl:UserControl {
        /// <summary>
        /// Set once saved credentials are in the fields; IntentarAutoConectar refuses to
        /// auto-connect without it, so a screen with no saved file never logs in on its own.
        /// </summary>
        bool credencialesCargadas;
        ToolTip tooltips;
        ComboBox EntornoComboBox;
        CheckBox RecordarCheckBox;
        CheckBox AutoConectarCheckBox;
        /// <summary>Cuando está a true el próximo login no auto-conecta.</summary>
        public static bool SuprimirAutoConectar;
        TextBox UserTextBox, PasswordTextBox, ServerTextBox;
        Button LoginButton;
        Label UserLabel, PasswordLabel, ServerLabel;
        Panel LoginPanel;
        Label SchemaLabel;
        TextBox SchemaTextBox;
        Label PortLabel;
        NumericUpDown PortNumericUpDown;
        MainForm MainF = null;
        /// <summary>
        /// Limits the posted login to at most once per instance, although IntentarAutoConectar is
        /// reached from both CargarCredencialesGuardadas and the Load handler.
        /// </summary>
        bool _autoConectarIntentado = false;
        System.ComponentModel.IContainer components = null;

        public LoginUserControl(MainForm MainF) {
           Init(MainF);
           CargarCredencialesGuardadas();
        }

        /// <summary>
        /// Arguments are written after Init, so they replace the environment defaults
        /// AplicarEntorno put in; saved credentials loaded next replace them again where present.
        /// </summary>
        public LoginUserControl(MainForm MainF, string user, string password, string server, int port, string schema) {
           Init(MainF);
           UserTextBox.Text     = user;
           PasswordTextBox.Text = password;
           ServerTextBox.Text   = server;
           // Unlike saved and environment ports, this one is not range-checked, so port must lie
           // within 1..65535 or the NumericUpDown throws.
           PortNumericUpDown.Value = port;
           SchemaTextBox.Text   = schema;
           CargarCredencialesGuardadas();
        }

        /// <summary>
        /// Order matters: ConfigurarTooltips runs after AnadirSelectorEntorno so EntornoComboBox
        /// exists, and the selector builds the checkboxes that CargarCredencialesGuardadas later
        /// fills.
        /// </summary>
        private void Init(MainForm MainF) {
           InitializeComponent();
           this.MainF = MainF;
           this.MainF.MainSplitContainer.Panel1Collapsed = true;
           Utilidades.Vaciar(this.MainF.MainPanel_);
           this.MainF.MainPanel_.Controls.Add(this);
           this.Dock = DockStyle.Fill;
           PasswordTextBox.KeyDown += PasswordTextBox_KeyDown;
           AnadirSelectorEntorno();
           ConfigurarTooltips();
        }

        /// <summary>Tooltips de los controles de la pantalla de login, para saber qué parámetro va en cada sitio.</summary>
        private void ConfigurarTooltips() {
           tooltips = new ToolTip {
              ShowAlways   = true,
              InitialDelay = 400,
              ReshowDelay  = 100,
              AutoPopDelay = 30000
           };
           tooltips.SetToolTip(LoginButton, "Conecta a la base de datos del importador con el servidor, puerto, usuario y contraseña indicados.");
           if (EntornoComboBox != null) {
              tooltips.SetToolTip(EntornoComboBox, "Entorno de conexión: PRODUCCION (PRO) o PRE / pruebas. Al cambiarlo rellena automáticamente el servidor y el puerto.");
           }
        }

        /// <summary>Selector de entorno PRO/PRE. Al cambiarlo rellena servidor y puerto con los valores por defecto del entorno.</summary>
        private void AnadirSelectorEntorno() {
           Panel entornoPanel = new Panel();
           entornoPanel.Dock = DockStyle.Top;
           entornoPanel.Height = 30;
           entornoPanel.BackColor = Color.FromArgb(238, 238, 238);
           Label entornoLabel = new Label();
           entornoLabel.Text = "Entorno:";
           entornoLabel.AutoSize = true;
           entornoLabel.Location = new Point(8, 8);
           EntornoComboBox = new ComboBox();
           EntornoComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
           EntornoComboBox.Location = new Point(64, 5);
           EntornoComboBox.Width = 220;
           EntornoComboBox.Items.Add("PRODUCCION (PRO)");
           EntornoComboBox.Items.Add("PRE / pruebas");
           // PRE is preselected only when it is both active and configured, so the initial index
           // never leads to the PRE warning.
           EntornoComboBox.SelectedIndex = (EntornoConfig.Activo == "PRE" && EntornoConfig.PreConfigurado) ? 1 : 0;
           // Attached after the initial index is set so that assignment does not fire
           // AplicarEntorno; it is called explicitly at the end instead.
           EntornoComboBox.SelectedIndexChanged += EntornoComboBox_SelectedIndexChanged;
           entornoPanel.Controls.Add(EntornoComboBox);
           entornoPanel.Controls.Add(entornoLabel);
           this.Controls.Add(entornoPanel);
           entornoPanel.BringToFront();
           /* checkboxes de credenciales en el panel de login */
           ConfigurarChecksCredenciales();
           AplicarEntorno();
        }

        /// <summary>Checkboxes "Recordar credenciales" y "Auto-conectar al abrir" a la derecha de los campos de login.</summary>
        private void ConfigurarChecksCredenciales() {
           // The checkboxes sit at x=285, beyond the designer width of 278, which is why the panel
           // is widened first.
           if (LoginPanel.Width < 470) {
              LoginPanel.Width = 470; // ampliar para dar sitio a los controles extra
           }
           RecordarCheckBox = new CheckBox {
              Text = "Recordar credenciales",
              AutoSize = true,
              Location = new Point(285, 6)
           };
           AutoConectarCheckBox = new CheckBox {
              Text = "Auto-conectar al abrir",
              AutoSize = true,
              Location = new Point(285, 30)
           };
           // Auto-connect works only from saved credentials, so ticking it also ticks Recordar;
           // unticking it leaves Recordar unchanged.
           AutoConectarCheckBox.CheckedChanged += (c, e) => {
              if (AutoConectarCheckBox.Checked) {
                 RecordarCheckBox.Checked = true;
              }
           };
           // Enabled reflects whether a saved file existed when the screen was built and is not
           // re-evaluated after a later save.
           Button borrarCredBtn = new Button {
              Text = "Borrar credenciales guardadas",
              AutoSize = true,
              Location = new Point(285, 54),
              Enabled = CredencialesLocales.Existe()
           };
           // Clears the stored file, both checkboxes and the password so nothing from this screen
           // is re-saved or auto-connected; user name, server and schema stay.
           borrarCredBtn.Click += (c, e) => {
              CredencialesLocales.Borrar();
              RecordarCheckBox.Checked = false;
              AutoConectarCheckBox.Checked = false;
              PasswordTextBox.Text = "";
              borrarCredBtn.Enabled = false;
              // If showMsg throws, a plain MessageBox shows the same confirmation.
              try {
                 MainF.showMsg("Credenciales guardadas borradas de este equipo.", (int)MainForm.tiposMsg.Informacion, true);
              } catch {
                 MessageBox.Show("Credenciales guardadas borradas de este equipo.", "BBDD_Sync");
              }
           };
           LoginPanel.Controls.Add(RecordarCheckBox);
           LoginPanel.Controls.Add(AutoConectarCheckBox);
           LoginPanel.Controls.Add(borrarCredBtn);
        }

        /// <summary>Carga las credenciales guardadas en disco (si las hay) y rellena la pantalla de login.</summary>
        private void CargarCredencialesGuardadas() {
           // A null result means nothing saved, leaving the current values untouched.
           CredencialesLocales guardadas = CredencialesLocales.Cargar();
           if (guardadas == null) {
              return;
           }
           // Changing the index fires AplicarEntorno, which overwrites server and port with the
           // environment defaults; the saved server and port are applied after this, so they win
           // when present. A saved index of 1 with PRE unconfigured shows the warning and falls
           // back to PRO.
           if (EntornoComboBox != null && guardadas.EntornoIndex >= 0 && guardadas.EntornoIndex < EntornoComboBox.Items.Count) {
              EntornoComboBox.SelectedIndex = guardadas.EntornoIndex;
           }
           if (!string.IsNullOrEmpty(guardadas.Servidor)) {
              ServerTextBox.Text = guardadas.Servidor;
           }
           // Checked against the control's own bounds (1..65535) because NumericUpDown.Value
           // throws outside them; a saved 0, for example, keeps the current port.
           if (guardadas.Puerto >= (int)PortNumericUpDown.Minimum && guardadas.Puerto <= (int)PortNumericUpDown.Maximum) {
              PortNumericUpDown.Value = guardadas.Puerto;
           }
           // User and password are copied even when empty, unlike server and schema.
           UserTextBox.Text = guardadas.Usuario;
           PasswordTextBox.Text = guardadas.Password;
           if (!string.IsNullOrEmpty(guardadas.Schema)) {
              SchemaTextBox.Text = guardadas.Schema;
           }
           RecordarCheckBox.Checked = true;
           if (AutoConectarCheckBox != null) {
              AutoConectarCheckBox.Checked = guardadas.AutoConectar;
           }
           /* diferimos la auto-conexión hasta que la pantalla sea visible (la conexión llama a controles más adelante) */
           credencialesCargadas = true;
           // BeginInvoke in IntentarAutoConectar needs a window handle; without one the attempt is
           // left to the Load handler.
           if (IsHandleCreated) {
              IntentarAutoConectar();
           }
        }

        /// <summary>Dispara el login automático una sola vez si procede (marca + credenciales completas + no suprimido).</summary>
        private void IntentarAutoConectar() {
           if (_autoConectarIntentado) {
              return;
           }
           // The static flag is consumed here: it is cleared and this instance marked as tried, so
           // one screen skips auto-connect and later ones behave normally.
           if (SuprimirAutoConectar) {
              SuprimirAutoConectar = false;
              _autoConectarIntentado = true;
              return;
           }
           // Needs the loaded flag, a ticked auto-connect box and non-blank user and password; if
           // any is missing the instance is not marked, so a later call may still try.
           if (credencialesCargadas && AutoConectarCheckBox != null && AutoConectarCheckBox.Checked
                 && !string.IsNullOrWhiteSpace(UserTextBox.Text) && !string.IsNullOrWhiteSpace(PasswordTextBox.Text)) {
              _autoConectarIntentado = true;
              // Posted rather than called so the login runs after the current constructor or Load
              // work completes, since LoginButton_Click may dispose this control.
              BeginInvoke((Action)(() => LoginButton_Click(LoginButton, EventArgs.Empty)));
           }
        }

        private void EntornoComboBox_SelectedIndexChanged(object sender, EventArgs e) {
           AplicarEntorno();
        }

        /// <summary>
        /// Rellena el servidor (y puerto) con los valores por defecto del entorno seleccionado.
        /// PRE avisa y vuelve a PRO si todavía no está configurado en el app.config.
        /// </summary>
        private void AplicarEntorno() {
           // Index 1 is PRE; anything else, including a missing combo, counts as PRO.
           bool pre = EntornoComboBox != null && EntornoComboBox.SelectedIndex == 1;
           if (pre && !EntornoConfig.PreConfigurado) {
              MessageBox.Show("El entorno PRE no está configurado.\r\n\r\nDefine Entorno.PRE.Servidor (y puerto) en el app.config.",
                    "Entorno PRE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
              // Setting index 0 fires SelectedIndexChanged again, and that nested call fills in
              // the PRO server and port before this one returns.
              EntornoComboBox.SelectedIndex = 0;
              return;
           }
           ServerTextBox.Text = pre ? EntornoConfig.PreServidor : EntornoConfig.ProServidor;
           int puerto = pre ? EntornoConfig.PrePuerto : EntornoConfig.ProPuerto;
           // Same range guard as for saved ports, so an out-of-range configured port keeps the
           // current value instead of throwing.
           if (puerto >= (int)PortNumericUpDown.Minimum && puerto <= (int)PortNumericUpDown.Maximum) {
              PortNumericUpDown.Value = puerto;
           }
        }

        private void PasswordTextBox_KeyDown(object sender, KeyEventArgs e) {
           if (e.KeyCode == Keys.Return) {
              e.Handled = true;
              // SuppressKeyPress stops the Enter character from reaching the text box, so Enter
              // acts only as a login trigger.
              e.SuppressKeyPress = true;
              LoginButton_Click(LoginButton, EventArgs.Empty);
           }
        }

        private void LoginUserControl_Load(object sender, EventArgs e) {
           // Runs once the parent size is known; the auto-connect attempt follows for screens
           // whose handle was not ready while loading credentials.
           RelocationControls();
           IntentarAutoConectar();
        }

        private void RelocationControls() {
            // Centers the panel in its parent: a 600x450 parent and the widened 470x162 panel give
            // (65, 144).
            LoginPanel.Location = new System.Drawing.Point((LoginPanel.Parent.Size.Width / 2) - (LoginPanel.Width / 2),
                                                (LoginPanel.Parent.Size.Height / 2) - (LoginPanel.Height / 2));
        }

        private void LoginButton_Click(object sender, EventArgs e) {
           // A false result leaves the screen in place with the fields as typed.
           if (MainF.ConectarServidor(UserTextBox.Text, PasswordTextBox.Text,
                                      ServerTextBox.Text, (int)PortNumericUpDown.Value, SchemaTextBox.Text)) {
              /* conexión OK: recordar / borrar credenciales según los checkboxes */
              try {
                 // Saves the current field values including the password; with Recordar off, any
                 // previously saved file is deleted instead.
                 if (RecordarCheckBox != null && RecordarCheckBox.Checked) {
                    CredencialesLocales.Guardar(new CredencialesLocales {
                       Servidor  = ServerTextBox.Text,
                       Puerto    = (int)PortNumericUpDown.Value,
                       Usuario   = UserTextBox.Text,
                       Password  = PasswordTextBox.Text,
                       Schema    = SchemaTextBox.Text,
                       EntornoIndex = EntornoComboBox != null ? EntornoComboBox.SelectedIndex : 0,
                       AutoConectar = AutoConectarCheckBox != null && AutoConectarCheckBox.Checked
                    });
                 } else {
                    CredencialesLocales.Borrar();
                 }
              } catch {
                 /* guardar credenciales es secundario respecto a la conexión: si falla seguimos */
              }
              // Reached only after a successful connection; disposing ends the login screen.
              this.Dispose();
           }
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Tab order runs user, password, server, schema, button, then the port box (TabIndex 11).
        /// The port control is bounded to 1..65535 and starts at 1, the bounds every port
        /// assignment above checks against.
        /// </summary>
        private void InitializeComponent() {
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.ServerTextBox = new System.Windows.Forms.TextBox();
            this.LoginButton = new System.Windows.Forms.Button();
            this.UserLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.ServerLabel = new System.Windows.Forms.Label();
            this.LoginPanel = new System.Windows.Forms.Panel();
            this.PortNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.PortLabel = new System.Windows.Forms.Label();
            this.SchemaLabel = new System.Windows.Forms.Label();
            this.SchemaTextBox = new System.Windows.Forms.TextBox();
            this.UserTextBox = new System.Windows.Forms.TextBox();
            this.LoginPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PortNumericUpDown)).BeginInit();
            this.SuspendLayout();
            //
            // PasswordTextBox
            //
            this.PasswordTextBox.Location = new System.Drawing.Point(73, 29);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(200, 20);
            this.PasswordTextBox.TabIndex = 1;
            //
            // ServerTextBox
            //
            this.ServerTextBox.Location = new System.Drawing.Point(73, 55);
            this.ServerTextBox.Name = "ServerTextBox";
            this.ServerTextBox.Size = new System.Drawing.Size(200, 20);
            this.ServerTextBox.TabIndex = 2;
            //
            // LoginButton
            //
            this.LoginButton.Location = new System.Drawing.Point(73, 133);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(200, 23);
            this.LoginButton.TabIndex = 4;
            this.LoginButton.Text = "Conectar";
            this.LoginButton.UseVisualStyleBackColor = true;
            this.LoginButton.Click += new System.EventHandler(this.LoginButton_Click);
            //
            // UserLabel
            //
            this.UserLabel.AutoSize = true;
            this.UserLabel.Location = new System.Drawing.Point(4, 6);
            this.UserLabel.Name = "UserLabel";
            this.UserLabel.Size = new System.Drawing.Size(46, 13);
            this.UserLabel.TabIndex = 4;
            this.UserLabel.Text = "Usuario:";
            //
            // PasswordLabel
            //
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(4, 32);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(64, 13);
            this.PasswordLabel.TabIndex = 5;
            this.PasswordLabel.Text = "Contraseña:";
            //
            // ServerLabel
            //
            this.ServerLabel.AutoSize = true;
            this.ServerLabel.Location = new System.Drawing.Point(4, 58);
            this.ServerLabel.Name = "ServerLabel";
            this.ServerLabel.Size = new System.Drawing.Size(49, 13);
            this.ServerLabel.TabIndex = 6;
            this.ServerLabel.Text = "Servidor:";
            //
            // LoginPanel
            //
            this.LoginPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LoginPanel.Controls.Add(this.PortNumericUpDown);
            this.LoginPanel.Controls.Add(this.PortLabel);
            this.LoginPanel.Controls.Add(this.SchemaLabel);
            this.LoginPanel.Controls.Add(this.SchemaTextBox);
            this.LoginPanel.Controls.Add(this.PasswordTextBox);
            this.LoginPanel.Controls.Add(this.ServerLabel);
            this.LoginPanel.Controls.Add(this.UserTextBox);
            this.LoginPanel.Controls.Add(this.PasswordLabel);
            this.LoginPanel.Controls.Add(this.ServerTextBox);
            this.LoginPanel.Controls.Add(this.UserLabel);
            this.LoginPanel.Controls.Add(this.LoginButton);
            this.LoginPanel.Location = new System.Drawing.Point(161, 128);
            this.LoginPanel.Name = "LoginPanel";
            this.LoginPanel.Size = new System.Drawing.Size(278, 162);
            this.LoginPanel.TabIndex = 7;
            //
            // PortNumericUpDown
            //
            this.PortNumericUpDown.Location = new System.Drawing.Point(73, 82);
            this.PortNumericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.PortNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.PortNumericUpDown.Name = "PortNumericUpDown";
            this.PortNumericUpDown.Size = new System.Drawing.Size(200, 20);
            this.PortNumericUpDown.TabIndex = 11;
            this.PortNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            //
            // PortLabel
            //
            this.PortLabel.AutoSize = true;
            this.PortLabel.Location = new System.Drawing.Point(4, 84);
            this.PortLabel.Name = "PortLabel";
            this.PortLabel.Size = new System.Drawing.Size(41, 13);
            this.PortLabel.TabIndex = 10;
            this.PortLabel.Text = "Puerto:";
            //
            // SchemaLabel
            //
            this.SchemaLabel.AutoSize = true;
            this.SchemaLabel.Location = new System.Drawing.Point(4, 110);
            this.SchemaLabel.Name = "SchemaLabel";
            this.SchemaLabel.Size = new System.Drawing.Size(40, 13);
            this.SchemaLabel.TabIndex = 8;
            this.SchemaLabel.Text = "BBDD:";
            //
            // SchemaTextBox
            //
            this.SchemaTextBox.Location = new System.Drawing.Point(73, 107);
            this.SchemaTextBox.Name = "SchemaTextBox";
            this.SchemaTextBox.Size = new System.Drawing.Size(200, 20);
            this.SchemaTextBox.TabIndex = 3;
            //
            // UserTextBox
            //
            this.UserTextBox.Location = new System.Drawing.Point(73, 3);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.Size = new System.Drawing.Size(200, 20);
            this.UserTextBox.TabIndex = 0;
            //
            // LoginUserControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.LoginPanel);
            this.Name = "LoginUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.Load += new System.EventHandler(this.LoginUserControl_Load);
            this.LoginPanel.ResumeLayout(false);
            this.LoginPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PortNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
