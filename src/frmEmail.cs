/*
 * A modal dialog asking for the e-mail address of the note's recipient, read through Email once
 * the dialog closes. It offers only OK and does no format check on the address.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    public class frmEmail : Form
    {
        private IContainer components;
        private Label lblEmail;
        private TextBox txtEmail;
        private Button btnOK;

        public frmEmail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address typed by the user. Empty is a valid answer.
        /// </summary>
        public string Email
        {
            get
            {
                // Surrounding spaces are trimmed, so an address made only of spaces comes back
                // empty.
                return this.txtEmail.Text.Trim();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblEmail = new Label();
            this.txtEmail = new TextBox();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new Point(12, 15);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new Size(200, 13);
            this.lblEmail.TabIndex = 0;
            this.lblEmail.Text = "Informe o e-mail do destinatário da NF-e:";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new Point(12, 33);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new Size(320, 20);
            this.txtEmail.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(257, 65);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // frmEmail
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(344, 100);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEmail";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "E-mail";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
