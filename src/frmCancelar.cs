/*
 * A modal dialog that shows a note's número and série read-only and collects a cancellation
 * justification. The caller sets Numero and Serie before showing it and reads Justificativa after
 * the dialog returns OK. The buttons only set the dialog result, so nothing is checked here.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    public class frmCancelar : Form
    {
        private IContainer components;
        private Label lblNumero;
        private TextBox txtNumero;
        private Label lblSerie;
        private TextBox txtSerie;
        private Label lblJustificativa;
        private TextBox txtJustificativa;
        private Button btnOK;
        private Button btnCancelar;

        public frmCancelar()
        {
            InitializeComponent();
        }

        public string Numero
        {
            get
            {
                return this.txtNumero.Text;
            }
            set
            {
                this.txtNumero.Text = value;
            }
        }

        public string Serie
        {
            get
            {
                return this.txtSerie.Text;
            }
            set
            {
                this.txtSerie.Text = value;
            }
        }

        public string Justificativa
        {
            get
            {
                // The justification comes back trimmed, so text of only spaces reads as empty.
                // Numero and Serie return exactly what was set.
                return this.txtJustificativa.Text.Trim();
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
            this.lblNumero = new Label();
            this.txtNumero = new TextBox();
            this.lblSerie = new Label();
            this.txtSerie = new TextBox();
            this.lblJustificativa = new Label();
            this.txtJustificativa = new TextBox();
            this.btnOK = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblNumero
            // 
            this.lblNumero.AutoSize = true;
            this.lblNumero.Location = new Point(12, 15);
            this.lblNumero.Name = "lblNumero";
            this.lblNumero.Size = new Size(47, 13);
            this.lblNumero.TabIndex = 0;
            this.lblNumero.Text = "Número:";
            // 
            // txtNumero
            // 
            this.txtNumero.Location = new Point(65, 12);
            this.txtNumero.Name = "txtNumero";
            this.txtNumero.ReadOnly = true;
            this.txtNumero.Size = new Size(100, 20);
            this.txtNumero.TabIndex = 1;
            this.txtNumero.TabStop = false;
            // 
            // lblSerie
            // 
            this.lblSerie.AutoSize = true;
            this.lblSerie.Location = new Point(185, 15);
            this.lblSerie.Name = "lblSerie";
            this.lblSerie.Size = new Size(34, 13);
            this.lblSerie.TabIndex = 2;
            this.lblSerie.Text = "Série:";
            // 
            // txtSerie
            // 
            this.txtSerie.Location = new Point(225, 12);
            this.txtSerie.Name = "txtSerie";
            this.txtSerie.ReadOnly = true;
            this.txtSerie.Size = new Size(60, 20);
            this.txtSerie.TabIndex = 3;
            this.txtSerie.TabStop = false;
            // 
            // lblJustificativa
            // 
            this.lblJustificativa.AutoSize = true;
            this.lblJustificativa.Location = new Point(12, 45);
            this.lblJustificativa.Name = "lblJustificativa";
            this.lblJustificativa.Size = new Size(180, 13);
            this.lblJustificativa.TabIndex = 4;
            this.lblJustificativa.Text = "Justificativa do cancelamento:";
            // 
            // txtJustificativa
            // 
            this.txtJustificativa.Location = new Point(12, 62);
            this.txtJustificativa.MaxLength = 255;
            this.txtJustificativa.Multiline = true;
            this.txtJustificativa.Name = "txtJustificativa";
            this.txtJustificativa.ScrollBars = ScrollBars.Vertical;
            this.txtJustificativa.Size = new Size(360, 80);
            this.txtJustificativa.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 152);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(297, 152);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 7;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // frmCancelar
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(384, 187);
            this.Controls.Add(this.lblNumero);
            this.Controls.Add(this.txtNumero);
            this.Controls.Add(this.lblSerie);
            this.Controls.Add(this.txtSerie);
            this.Controls.Add(this.lblJustificativa);
            this.Controls.Add(this.txtJustificativa);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCancelar";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Cancelamento de NF-e";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
