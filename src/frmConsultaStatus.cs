/*
 * A modal dialog for choosing the state whose service status is queried. The combo box is filled
 * from the keys of CodigosUF, and UF maps the chosen abbreviation back to its code. The combo box
 * is a DropDownList, so only listed abbreviations can be chosen and the lookup in UF cannot miss a
 * key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    public class frmConsultaStatus : Form
    {
        /// <summary>
        /// IBGE code of each state, by abbreviation. Also used by frmInutilizacaoNumeracao.
        /// </summary>
        public static readonly SortedList<string, string> CodigosUF = new SortedList<string, string>
        {
            { "AC", "12" }, { "AL", "27" }, { "AM", "13" }, { "AP", "16" }, { "BA", "29" },
            { "CE", "23" }, { "DF", "53" }, { "ES", "32" }, { "GO", "52" }, { "MA", "21" },
            { "MG", "31" }, { "MS", "50" }, { "MT", "51" }, { "PA", "15" }, { "PB", "25" },
            { "PE", "26" }, { "PI", "22" }, { "PR", "41" }, { "RJ", "33" }, { "RN", "24" },
            { "RO", "11" }, { "RR", "14" }, { "RS", "43" }, { "SC", "42" }, { "SE", "28" },
            { "SP", "35" }, { "TO", "17" }
        };

        private IContainer components;
        private Label lblUF;
        private ComboBox cboUF;
        private Button btnOK;
        private Button btnCancelar;

        public frmConsultaStatus()
        {
            InitializeComponent();
            // SortedList yields its keys in sorted order, so the states appear alphabetically by
            // abbreviation.
            foreach (string sigla in CodigosUF.Keys)
            {
                this.cboUF.Items.Add(sigla);
            }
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
                // Example: choosing "SP" returns "35".
                return CodigosUF[this.cboUF.SelectedItem.ToString()];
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
        /// OK does not require a choice, so UF can be empty after the dialog returns OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUF = new Label();
            this.cboUF = new ComboBox();
            this.btnOK = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblUF
            // 
            this.lblUF.AutoSize = true;
            this.lblUF.Location = new Point(12, 18);
            this.lblUF.Name = "lblUF";
            this.lblUF.Size = new Size(24, 13);
            this.lblUF.TabIndex = 0;
            this.lblUF.Text = "UF:";
            // 
            // cboUF
            // 
            this.cboUF.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboUF.FormattingEnabled = true;
            this.cboUF.Location = new Point(50, 15);
            this.cboUF.Name = "cboUF";
            this.cboUF.Size = new Size(80, 21);
            this.cboUF.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(56, 52);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(137, 52);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // frmConsultaStatus
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(224, 87);
            this.Controls.Add(this.lblUF);
            this.Controls.Add(this.cboUF);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConsultaStatus";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Consultar o Status do Serviço";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
