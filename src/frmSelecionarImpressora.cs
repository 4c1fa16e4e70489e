/*
 * Lets the user choose the printer for the DANFE and keeps the choice in the ImpressoraPadrao app
 * setting. The constructor lists the installed printers and preselects the one equal to the saved
 * setting. OK requires a selection, writes it to the executable's config file, refreshes the
 * section and closes with DialogResult.OK. Cancelar closes with DialogResult.Cancel and saves
 * nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace NF_e
{
    public class frmSelecionarImpressora : Form
    {
        private IContainer components;
        private Label lblImpressoras;
        private ListBox lstImpressoras;
        private Button btnOK;
        private Button btnCancelar;

        public frmSelecionarImpressora()
        {
            InitializeComponent();
            string impressoraPadrao = ConfigurationManager.AppSettings["ImpressoraPadrao"];
            foreach (string impressora in PrinterSettings.InstalledPrinters)
            {
                lstImpressoras.Items.Add(impressora);
                // The match is an exact, case-sensitive comparison. If the saved printer is no
                // longer installed, or the setting is absent, nothing is preselected and OK asks
                // for a choice.
                if (impressora == impressoraPadrao)
                {
                    lstImpressoras.SelectedItem = impressora;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lstImpressoras.SelectedItem == null)
            {
                MessageBox.Show("Selecione uma impressora.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The ImpressoraPadrao key must already exist in the config file. The Settings indexer
            // gives null for a missing key, so this line throws instead of adding the key.
            configuration.AppSettings.Settings["ImpressoraPadrao"].Value = lstImpressoras.SelectedItem.ToString();
            configuration.Save(ConfigurationSaveMode.Modified);
            // Refreshing makes later AppSettings reads in this process see the saved value (on .NET;
            // Mono 6.8 keeps serving the old value until the program restarts).
            ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = DialogResult.OK;
            Close();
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
            this.lblImpressoras = new Label();
            this.lstImpressoras = new ListBox();
            this.btnOK = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblImpressoras
            // 
            this.lblImpressoras.AutoSize = true;
            this.lblImpressoras.Location = new Point(12, 12);
            this.lblImpressoras.Name = "lblImpressoras";
            this.lblImpressoras.Size = new Size(200, 13);
            this.lblImpressoras.TabIndex = 0;
            this.lblImpressoras.Text = "Selecione a impressora do DANFE:";
            // 
            // lstImpressoras
            // 
            this.lstImpressoras.FormattingEnabled = true;
            this.lstImpressoras.Location = new Point(12, 30);
            this.lstImpressoras.Name = "lstImpressoras";
            this.lstImpressoras.Size = new Size(320, 147);
            this.lstImpressoras.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(176, 187);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(257, 187);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // frmSelecionarImpressora
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(344, 222);
            this.Controls.Add(this.lblImpressoras);
            this.Controls.Add(this.lstImpressoras);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelecionarImpressora";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Selecionar Impressora";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
