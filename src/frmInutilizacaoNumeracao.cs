/*
 * A modal dialog that gathers the fields of a request to inutilize a range of numbers: state,
 * two-digit year, CNPJ, model, série, first and last number, and justification. Each property
 * returns trimmed text. UF maps through frmConsultaStatus.CodigosUF, and CNPJ strips mask
 * characters. Beyond the MaxLength limits, nothing is checked here. Whether the values are numeric
 * or the range is in order is left to the caller after OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    public class frmInutilizacaoNumeracao : Form
    {
        private IContainer components;
        private Label lblUF;
        private ComboBox cboUF;
        private Label lblAno;
        private TextBox txtAno;
        private Label lblCNPJ;
        private TextBox txtCNPJ;
        private Label lblModelo;
        private TextBox txtModelo;
        private Label lblSerie;
        private TextBox txtSerie;
        private Label lblNumeroInicial;
        private TextBox txtNumeroInicial;
        private Label lblNumeroFinal;
        private TextBox txtNumeroFinal;
        private Label lblJustificativa;
        private TextBox txtJustificativa;
        private Button btnOK;
        private Button btnCancelar;

        public frmInutilizacaoNumeracao()
        {
            InitializeComponent();
            // Uses the same sorted table as the status dialog, so the order and codes match.
            foreach (string sigla in frmConsultaStatus.CodigosUF.Keys)
            {
                this.cboUF.Items.Add(sigla);
            }
            // Formats the current year with two digits, matching the two-character limit of
            // txtAno. The user can still edit it.
            this.txtAno.Text = DateTime.Now.ToString("yy");
        }

        /// <summary>
        /// IBGE code of the chosen state, or an empty string when none was chosen.
        /// </summary>
        public string UF
        {
            get
            {
                if (this.cboUF.SelectedItem == null)
                {
                    return string.Empty;
                }
                // Example: choosing "RS" returns "43".
                return frmConsultaStatus.CodigosUF[this.cboUF.SelectedItem.ToString()];
            }
        }

        public string Ano
        {
            get
            {
                return this.txtAno.Text.Trim();
            }
        }

        /// <summary>
        /// Digits only: the mask characters '.', '/' and '-' are removed.
        /// </summary>
        public string CNPJ
        {
            get
            {
                // Example: "12.345.678/0001-90" becomes "12345678000190". The field's MaxLength of
                // 18 fits exactly 14 digits plus their 4 mask characters.
                return this.txtCNPJ.Text.Replace(".", string.Empty).Replace("/", string.Empty).Replace("-", string.Empty).Trim();
            }
        }

        public string Modelo
        {
            get
            {
                return this.txtModelo.Text.Trim();
            }
        }

        public string Serie
        {
            get
            {
                return this.txtSerie.Text.Trim();
            }
        }

        public string NumeroInicial
        {
            get
            {
                return this.txtNumeroInicial.Text.Trim();
            }
        }

        public string NumeroFinal
        {
            get
            {
                return this.txtNumeroFinal.Text.Trim();
            }
        }

        public string Justificativa
        {
            get
            {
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

        /// <summary>
        /// The MaxLength limits are 2 for year and model, 18 for the masked CNPJ, 3 for série, 9
        /// for each number and 255 for the justification. The model field starts filled in.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUF = new Label();
            this.cboUF = new ComboBox();
            this.lblAno = new Label();
            this.txtAno = new TextBox();
            this.lblCNPJ = new Label();
            this.txtCNPJ = new TextBox();
            this.lblModelo = new Label();
            this.txtModelo = new TextBox();
            this.lblSerie = new Label();
            this.txtSerie = new TextBox();
            this.lblNumeroInicial = new Label();
            this.txtNumeroInicial = new TextBox();
            this.lblNumeroFinal = new Label();
            this.txtNumeroFinal = new TextBox();
            this.lblJustificativa = new Label();
            this.txtJustificativa = new TextBox();
            this.btnOK = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblUF
            // 
            this.lblUF.AutoSize = true;
            this.lblUF.Location = new Point(12, 18);
            this.lblUF.Name = "lblUF";
            this.lblUF.Size = new Size(80, 13);
            this.lblUF.TabIndex = 0;
            this.lblUF.Text = "UF:";
            // 
            // cboUF
            // 
            this.cboUF.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboUF.FormattingEnabled = true;
            this.cboUF.Location = new Point(110, 15);
            this.cboUF.Name = "cboUF";
            this.cboUF.Size = new Size(60, 21);
            this.cboUF.TabIndex = 1;
            // 
            // lblAno
            // 
            this.lblAno.AutoSize = true;
            this.lblAno.Location = new Point(12, 44);
            this.lblAno.Name = "lblAno";
            this.lblAno.Size = new Size(80, 13);
            this.lblAno.TabIndex = 2;
            this.lblAno.Text = "Ano:";
            // 
            // txtAno
            // 
            this.txtAno.Location = new Point(110, 41);
            this.txtAno.MaxLength = 2;
            this.txtAno.Name = "txtAno";
            this.txtAno.Size = new Size(40, 20);
            this.txtAno.TabIndex = 3;
            // 
            // lblCNPJ
            // 
            this.lblCNPJ.AutoSize = true;
            this.lblCNPJ.Location = new Point(12, 70);
            this.lblCNPJ.Name = "lblCNPJ";
            this.lblCNPJ.Size = new Size(80, 13);
            this.lblCNPJ.TabIndex = 4;
            this.lblCNPJ.Text = "CNPJ:";
            // 
            // txtCNPJ
            // 
            this.txtCNPJ.Location = new Point(110, 67);
            this.txtCNPJ.MaxLength = 18;
            this.txtCNPJ.Name = "txtCNPJ";
            this.txtCNPJ.Size = new Size(130, 20);
            this.txtCNPJ.TabIndex = 5;
            // 
            // lblModelo
            // 
            this.lblModelo.AutoSize = true;
            this.lblModelo.Location = new Point(12, 96);
            this.lblModelo.Name = "lblModelo";
            this.lblModelo.Size = new Size(80, 13);
            this.lblModelo.TabIndex = 6;
            this.lblModelo.Text = "Modelo:";
            // 
            // txtModelo
            // 
            this.txtModelo.Location = new Point(110, 93);
            this.txtModelo.MaxLength = 2;
            this.txtModelo.Name = "txtModelo";
            this.txtModelo.Size = new Size(40, 20);
            this.txtModelo.TabIndex = 7;
            this.txtModelo.Text = "55";
            // 
            // lblSerie
            // 
            this.lblSerie.AutoSize = true;
            this.lblSerie.Location = new Point(12, 122);
            this.lblSerie.Name = "lblSerie";
            this.lblSerie.Size = new Size(80, 13);
            this.lblSerie.TabIndex = 8;
            this.lblSerie.Text = "Série:";
            // 
            // txtSerie
            // 
            this.txtSerie.Location = new Point(110, 119);
            this.txtSerie.MaxLength = 3;
            this.txtSerie.Name = "txtSerie";
            this.txtSerie.Size = new Size(40, 20);
            this.txtSerie.TabIndex = 9;
            // 
            // lblNumeroInicial
            // 
            this.lblNumeroInicial.AutoSize = true;
            this.lblNumeroInicial.Location = new Point(12, 148);
            this.lblNumeroInicial.Name = "lblNumeroInicial";
            this.lblNumeroInicial.Size = new Size(80, 13);
            this.lblNumeroInicial.TabIndex = 10;
            this.lblNumeroInicial.Text = "Número inicial:";
            // 
            // txtNumeroInicial
            // 
            this.txtNumeroInicial.Location = new Point(110, 145);
            this.txtNumeroInicial.MaxLength = 9;
            this.txtNumeroInicial.Name = "txtNumeroInicial";
            this.txtNumeroInicial.Size = new Size(90, 20);
            this.txtNumeroInicial.TabIndex = 11;
            // 
            // lblNumeroFinal
            // 
            this.lblNumeroFinal.AutoSize = true;
            this.lblNumeroFinal.Location = new Point(12, 174);
            this.lblNumeroFinal.Name = "lblNumeroFinal";
            this.lblNumeroFinal.Size = new Size(80, 13);
            this.lblNumeroFinal.TabIndex = 12;
            this.lblNumeroFinal.Text = "Número final:";
            // 
            // txtNumeroFinal
            // 
            this.txtNumeroFinal.Location = new Point(110, 171);
            this.txtNumeroFinal.MaxLength = 9;
            this.txtNumeroFinal.Name = "txtNumeroFinal";
            this.txtNumeroFinal.Size = new Size(90, 20);
            this.txtNumeroFinal.TabIndex = 13;
            // 
            // lblJustificativa
            // 
            this.lblJustificativa.AutoSize = true;
            this.lblJustificativa.Location = new Point(12, 197);
            this.lblJustificativa.Name = "lblJustificativa";
            this.lblJustificativa.Size = new Size(68, 13);
            this.lblJustificativa.TabIndex = 14;
            this.lblJustificativa.Text = "Justificativa:";
            // 
            // txtJustificativa
            // 
            this.txtJustificativa.Location = new Point(12, 214);
            this.txtJustificativa.MaxLength = 255;
            this.txtJustificativa.Multiline = true;
            this.txtJustificativa.Name = "txtJustificativa";
            this.txtJustificativa.ScrollBars = ScrollBars.Vertical;
            this.txtJustificativa.Size = new Size(360, 60);
            this.txtJustificativa.TabIndex = 15;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 284);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 16;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(297, 284);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 17;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // frmInutilizacaoNumeracao
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(384, 319);
            this.Controls.Add(this.lblUF);
            this.Controls.Add(this.cboUF);
            this.Controls.Add(this.lblAno);
            this.Controls.Add(this.txtAno);
            this.Controls.Add(this.lblCNPJ);
            this.Controls.Add(this.txtCNPJ);
            this.Controls.Add(this.lblModelo);
            this.Controls.Add(this.txtModelo);
            this.Controls.Add(this.lblSerie);
            this.Controls.Add(this.txtSerie);
            this.Controls.Add(this.lblNumeroInicial);
            this.Controls.Add(this.txtNumeroInicial);
            this.Controls.Add(this.lblNumeroFinal);
            this.Controls.Add(this.txtNumeroFinal);
            this.Controls.Add(this.lblJustificativa);
            this.Controls.Add(this.txtJustificativa);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInutilizacaoNumeracao";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Inutilização de Numeração";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
