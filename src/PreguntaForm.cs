/*
 * Asks a yes/no question in a borderless dialog placed over the main form. The constructor shows
 * the question text and positions the dialog from MainF's size, splitter and location. The Si and
 * No buttons set DialogResult to Yes or No and dispose the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion
{
    /// <summary>
    /// Summary description for PreguntaForm.
    /// </summary>
    public class PreguntaForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel PreguntaPanel;
        private System.Windows.Forms.Label PreguntaLabel;
        private System.Windows.Forms.Button SiButton;
        private System.Windows.Forms.Button NoButton;
        /// <summary>
        /// Used only in the constructor, to position the dialog.
        /// </summary>
        private MainForm MainF = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public PreguntaForm(MainForm MainF, string pregunta)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.MainF = MainF;

            PreguntaLabel.Text = pregunta;

            //Ubicamos al formulario.
            int x = (this.MainF.Width + MainF.MainSplitContainer.SplitterDistance) / 2 - this.Width / 2 + MainF.DesktopLocation.X;
            int y = this.MainF.Height / 2 - this.Height / 2 + MainF.DesktopLocation.Y;
            // The horizontal centre is the midpoint between the splitter and the right edge. For a
            // main form 1000 wide with the splitter at 200 and this form 420 wide, x is 600 - 210
            // = 390 plus the main form's X; y centres vertically on the whole main form.
            this.DesktopLocation = new Point(x, y);

            RelocationControls();
        }

        private void RelocationControls()
        {
            // Centres the panel inside its parent using half the difference of the two sizes.
            PreguntaPanel.Location = new Point(PreguntaPanel.Parent.Size.Width / 2 - PreguntaPanel.Width / 2, PreguntaPanel.Parent.Size.Height / 2 - PreguntaPanel.Height / 2);
        }

        private void SiButton_Click(object sender, System.EventArgs e)
        {
            // ShowDialog returns Yes to the caller; Enter triggers this too, through AcceptButton.
            this.DialogResult = DialogResult.Yes;
            this.Dispose();
        }

        private void NoButton_Click(object sender, System.EventArgs e)
        {
            // The button's designer result of Cancel is applied before this handler runs and is
            // replaced by No, so a click and Escape (via CancelButton) both end with No.
            this.DialogResult = DialogResult.No;
            this.Dispose();
        }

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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.PreguntaPanel = new System.Windows.Forms.Panel();
            this.PreguntaLabel = new System.Windows.Forms.Label();
            this.SiButton = new System.Windows.Forms.Button();
            this.NoButton = new System.Windows.Forms.Button();
            this.PreguntaPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // PreguntaPanel
            // 
            this.PreguntaPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PreguntaPanel.Controls.Add(this.PreguntaLabel);
            this.PreguntaPanel.Controls.Add(this.SiButton);
            this.PreguntaPanel.Controls.Add(this.NoButton);
            this.PreguntaPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreguntaPanel.Location = new System.Drawing.Point(0, 0);
            this.PreguntaPanel.Name = "PreguntaPanel";
            this.PreguntaPanel.Size = new System.Drawing.Size(420, 169);
            this.PreguntaPanel.TabIndex = 1;
            // 
            // PreguntaLabel
            // 
            this.PreguntaLabel.Location = new System.Drawing.Point(0, 0);
            this.PreguntaLabel.Name = "PreguntaLabel";
            this.PreguntaLabel.Size = new System.Drawing.Size(419, 130);
            this.PreguntaLabel.TabIndex = 2;
            this.PreguntaLabel.Text = "¿Esta es la pregunta que quieres hacer?";
            this.PreguntaLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SiButton
            // 
            this.SiButton.Location = new System.Drawing.Point(118, 133);
            this.SiButton.Name = "SiButton";
            this.SiButton.Size = new System.Drawing.Size(75, 23);
            this.SiButton.TabIndex = 1;
            this.SiButton.Text = "Si";
            this.SiButton.UseVisualStyleBackColor = true;
            this.SiButton.Click += new System.EventHandler(this.SiButton_Click);
            // 
            // NoButton
            // 
            this.NoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.NoButton.Location = new System.Drawing.Point(199, 133);
            this.NoButton.Name = "NoButton";
            this.NoButton.Size = new System.Drawing.Size(75, 23);
            this.NoButton.TabIndex = 0;
            this.NoButton.Text = "No";
            this.NoButton.UseVisualStyleBackColor = true;
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
            // 
            // PreguntaForm
            // 
            this.AcceptButton = this.SiButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.NoButton;
            this.ClientSize = new System.Drawing.Size(420, 169);
            this.Controls.Add(this.PreguntaPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PreguntaForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PreguntaForm";
            this.PreguntaPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
