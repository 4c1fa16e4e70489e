// Stand-in for Windows' certificate picker (System.Security.Cryptography.X509Certificates.
// X509Certificate2UI), which Mono does not implement: a plain modal dialog that lists the
// certificates handed to it and lets one be chosen. Being the program's own type, it is the one
// used in place of the imported one (warning CS0436).
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        /// <summary>
        /// Mostra os certificados e devolve o escolhido, ou uma coleção vazia se nenhum foi escolhido.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            // selectionFlag is ignored, so at most one certificate comes back even for
            // X509SelectionFlag.MultiSelection, which Windows' picker honours by letting several
            // be chosen.
            X509Certificate2Collection escolhidos = new X509Certificate2Collection();
            using (frmSelecionarCertificado form = new frmSelecionarCertificado(certificates, title, message))
            {
                if (form.ShowDialog() == DialogResult.OK && form.Certificado != null)
                {
                    escolhidos.Add(form.Certificado);
                }
            }
            return escolhidos;
        }
    }

    internal class frmSelecionarCertificado : Form
    {
        private Label lblMensagem;
        private ListView lstCertificados;
        private ColumnHeader colEmitidoPara;
        private ColumnHeader colEmitidoPor;
        private ColumnHeader colValidoAte;
        private ColumnHeader colNumeroSerie;
        private Button btnOK;
        private Button btnCancelar;

        public frmSelecionarCertificado(X509Certificate2Collection certificados, string titulo, string mensagem)
        {
            InitializeComponent();
            this.Text = titulo;
            this.lblMensagem.Text = mensagem;
            foreach (X509Certificate2 certificado in certificados)
            {
                ListViewItem item = new ListViewItem(new string[]
                {
                    certificado.GetNameInfo(X509NameType.SimpleName, false),
                    certificado.GetNameInfo(X509NameType.SimpleName, true),
                    certificado.NotAfter.ToShortDateString(),
                    certificado.GetSerialNumberString()
                });
                item.Tag = certificado;
                this.lstCertificados.Items.Add(item);
            }
        }

        public X509Certificate2 Certificado
        {
            get
            {
                return this.lstCertificados.SelectedItems.Count > 0 ? (X509Certificate2)this.lstCertificados.SelectedItems[0].Tag : null;
            }
        }

        private void InitializeComponent()
        {
            this.lblMensagem = new Label();
            this.lstCertificados = new ListView();
            this.colEmitidoPara = new ColumnHeader();
            this.colEmitidoPor = new ColumnHeader();
            this.colValidoAte = new ColumnHeader();
            this.colNumeroSerie = new ColumnHeader();
            this.btnOK = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblMensagem
            // 
            this.lblMensagem.AutoSize = true;
            this.lblMensagem.Location = new Point(12, 12);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.TabIndex = 0;
            // 
            // lstCertificados
            // 
            this.colEmitidoPara.Text = "Emitido para";
            this.colEmitidoPara.Width = 150;
            this.colEmitidoPor.Text = "Emitido por";
            this.colEmitidoPor.Width = 150;
            this.colValidoAte.Text = "Válido até";
            this.colValidoAte.Width = 80;
            this.colNumeroSerie.Text = "Número de série";
            this.colNumeroSerie.Width = 150;
            this.lstCertificados.Columns.AddRange(new ColumnHeader[] { this.colEmitidoPara, this.colEmitidoPor, this.colValidoAte, this.colNumeroSerie });
            this.lstCertificados.FullRowSelect = true;
            this.lstCertificados.HideSelection = false;
            this.lstCertificados.Location = new Point(12, 32);
            this.lstCertificados.MultiSelect = false;
            this.lstCertificados.Name = "lstCertificados";
            this.lstCertificados.Size = new Size(560, 160);
            this.lstCertificados.TabIndex = 1;
            this.lstCertificados.View = View.Details;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(416, 202);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(497, 202);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // frmSelecionarCertificado
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(584, 237);
            this.Controls.Add(this.lblMensagem);
            this.Controls.Add(this.lstCertificados);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelecionarCertificado";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
