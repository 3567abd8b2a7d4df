/*
 * Edits a piece of text in a resizable dialog. The constructor shows the given text, and Aceptar
 * copies the box's content into texto_ and closes with OK. Texto returns texto_, which stays null
 * unless Aceptar was pressed or Texto was set by the caller.
 */
using System;
using System.ComponentModel;
using System.Drawing;


using System.Windows.Forms;

namespace ImportadorBD.Presentacion
{
    public class EditarTextoForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the accepted text; not filled from the constructor argument.
        /// </summary>
        public string texto_;
        private System.Windows.Forms.TextBox EditarTextBox;
        private System.Windows.Forms.Button AceptarButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public EditarTextoForm(string texto)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Shows the starting text; only the box receives it.
            EditarTextBox.Text = texto;

        }

        public string Texto
        {
            get
            {
                return texto_;
            }
            set
            {
                texto_ = value;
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
            this.SuspendLayout();
            // 
            // EditarTextBox
            // 
            this.EditarTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EditarTextBox.Location = new System.Drawing.Point(12, 12);
            this.EditarTextBox.Multiline = true;
            this.EditarTextBox.Name = "EditarTextBox";
            this.EditarTextBox.Size = new System.Drawing.Size(342, 204);
            this.EditarTextBox.TabIndex = 0;
            // 
            // AceptarButton
            // 
            this.AceptarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.AceptarButton.Location = new System.Drawing.Point(279, 222);
            this.AceptarButton.Name = "AceptarButton";
            this.AceptarButton.Size = new System.Drawing.Size(75, 23);
            this.AceptarButton.TabIndex = 1;
            this.AceptarButton.Text = "Aceptar";
            this.AceptarButton.UseVisualStyleBackColor = true;
            this.AceptarButton.Click += new System.EventHandler(this.AceptarButton_Click);
            // 
            // EditarTextoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 254);
            this.Controls.Add(this.AceptarButton);
            this.Controls.Add(this.EditarTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "EditarTextoForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Editar texto";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void AceptarButton_Click(object sender, System.EventArgs e)
        {
            // The result is copied only here, so closing the window any other way leaves Texto
            // unchanged.
            texto_ = EditarTextBox.Text;
            DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
