/*
 * Asks a web service, without blocking the window, which note numbers are missing in a série. The
 * service address comes from the download URL of the configuration named by apelidoConfig and is
 * completed with a scheme when it lacks one. The completion handler fills the list and the
 * message. The service object is disposed either in that handler or in the catch block when the
 * call cannot even start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NF_e.ConsultaNumerosPuladosNFe;

namespace NF_e
{
    public class frmConsultaNumeracaoAusente : Form
    {
        /// <summary>
        /// The apelido chosen by the caller, used to look up both the service URL and the subfolder
        /// sent with the query.
        /// </summary>
        string apelidoConfig;

        private IContainer components;
        private Label lblSerie;
        private TextBox txtSerie;
        private Button btnConsultar;
        private ListBox lstNumerosAusentes;
        private Label lblMensagem;

        public frmConsultaNumeracaoAusente(string apelidoConfig)
        {
            InitializeComponent();
            this.apelidoConfig = apelidoConfig;
        }

        private void btnConsultar_Click(object sender, EventArgs e)
        {
            // Old results and messages are cleared first, so a new query never shows numbers left
            // over from the previous série.
            lstNumerosAusentes.Items.Clear();
            lblMensagem.Text = string.Empty;

            string serie = txtSerie.Text.Trim();
            if (string.IsNullOrEmpty(serie))
            {
                lblMensagem.Text = "Você deve informar a série da nota fiscal.";
                return;
            }

            // The missing-numbers service lives on the same server as the download service.
            string url = Utilidades.URLDownloadNFe(apelidoConfig);
            if (string.IsNullOrEmpty(url))
            {
                lblMensagem.Text = "URL de download não encontrada na configuração " + apelidoConfig;
                return;
            }

            if (!url.StartsWith("http:") && !url.StartsWith("https:"))
            {
                if (!url.StartsWith("//"))
                    url = "http://" + url;
                else
                    url = "http:" + url;
            }

            ConsultaNumerosPuladosNFe.ConsultaNumerosPuladosNFe servico = new ConsultaNumerosPuladosNFe.ConsultaNumerosPuladosNFe();
            servico.Url = url;
            servico.ConsultarNumerosPuladosCompleted += new ConsultarNumerosPuladosCompletedEventHandler(this.servico_ConsultarNumerosPuladosCompleted);

            // The button stays disabled until the completion handler or the catch block enables it
            // again, so a second query cannot start while one is running.
            btnConsultar.Enabled = false;
            lblMensagem.Text = "Consultando...";
            try
            {
                // The série is also passed as the last argument, which comes back as e.UserState
                // and is shown in the completion message.
                servico.ConsultarNumerosPuladosAsync(Utilidades.SubpastaDownloadNFe(apelidoConfig), serie, serie);
            }
            catch (Exception ex)
            {
                // Only failures while starting the call land here. Failures during the call arrive
                // later in e.Error.
                btnConsultar.Enabled = true;
                lblMensagem.Text = "Erro na consulta: " + ex.Message;
                servico.Dispose();
            }
        }

        private void servico_ConsultarNumerosPuladosCompleted(object sender, ConsultarNumerosPuladosCompletedEventArgs e)
        {
            ((IDisposable)sender).Dispose();

            // The window may have been closed while the call was running.
            if (this.IsDisposed) return;

            // The button is enabled again before the error check, so the user can retry after a
            // failed query.
            btnConsultar.Enabled = true;

            if (e.Error != null)
            {
                lblMensagem.Text = "Erro na consulta: " + e.Error.Message;
                return;
            }

            // Numbers are listed in the order the service returned them.
            foreach (int numero in e.Result)
                lstNumerosAusentes.Items.Add(numero);

            // Example: if three numbers come back for série "1", the message reads "3 número(s)
            // ausente(s) na série 1.".
            if (lstNumerosAusentes.Items.Count == 0)
                lblMensagem.Text = "Não há números ausentes na série " + e.UserState + ".";
            else
                lblMensagem.Text = lstNumerosAusentes.Items.Count + " número(s) ausente(s) na série " + e.UserState + ".";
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
            this.lblSerie = new Label();
            this.txtSerie = new TextBox();
            this.btnConsultar = new Button();
            this.lstNumerosAusentes = new ListBox();
            this.lblMensagem = new Label();
            this.SuspendLayout();
            // 
            // lblSerie
            // 
            this.lblSerie.AutoSize = true;
            this.lblSerie.Location = new Point(12, 15);
            this.lblSerie.Name = "lblSerie";
            this.lblSerie.Size = new Size(34, 13);
            this.lblSerie.TabIndex = 0;
            this.lblSerie.Text = "Série:";
            // 
            // txtSerie
            // 
            this.txtSerie.Location = new Point(52, 12);
            this.txtSerie.Name = "txtSerie";
            this.txtSerie.Size = new Size(60, 20);
            this.txtSerie.TabIndex = 1;
            // 
            // btnConsultar
            // 
            this.btnConsultar.Location = new Point(125, 10);
            this.btnConsultar.Name = "btnConsultar";
            this.btnConsultar.Size = new Size(75, 23);
            this.btnConsultar.TabIndex = 2;
            this.btnConsultar.Text = "Consultar";
            this.btnConsultar.UseVisualStyleBackColor = true;
            this.btnConsultar.Click += new EventHandler(this.btnConsultar_Click);
            // 
            // lstNumerosAusentes
            // 
            this.lstNumerosAusentes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstNumerosAusentes.FormattingEnabled = true;
            this.lstNumerosAusentes.Location = new Point(12, 42);
            this.lstNumerosAusentes.Name = "lstNumerosAusentes";
            this.lstNumerosAusentes.Size = new Size(290, 173);
            this.lstNumerosAusentes.TabIndex = 3;
            // 
            // lblMensagem
            // 
            this.lblMensagem.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMensagem.Location = new Point(12, 222);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.Size = new Size(290, 40);
            this.lblMensagem.TabIndex = 4;
            // 
            // frmConsultaNumeracaoAusente
            // 
            this.AcceptButton = this.btnConsultar;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(314, 271);
            this.Controls.Add(this.lblSerie);
            this.Controls.Add(this.txtSerie);
            this.Controls.Add(this.btnConsultar);
            this.Controls.Add(this.lstNumerosAusentes);
            this.Controls.Add(this.lblMensagem);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConsultaNumeracaoAusente";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Consultar Números de Notas Fiscais Ausentes";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
