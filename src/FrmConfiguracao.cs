/*
 * Edits an in-memory copy of the configuration and writes it back only when Salvar passes
 * validation. The form shows one row at a time. indiceAtual links the list selection to that row,
 * and -1 means the fields describe a configuration not yet added. Every change of selection first
 * copies the fields back into the old row and then loads the new one. carregando mutes the
 * selection event while the list is rebuilt, so a rebuild never copies fields into the wrong row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    /// <summary>
    /// Adds, edits and removes the configurations of Configuracao.xml. The fields on the right show
    /// the configuration selected in the list; with none selected they describe a new one, which
    /// Salvar adds when it has an apelido. Nothing is written until Salvar.
    /// </summary>
    public class FrmConfiguracao : Form
    {
        /// <summary>
        /// Loaded once in the constructor. Edits go straight into its rows and reach disk only
        /// through SalvarConfiguracao.
        /// </summary>
        DadosConfiguracao dados;
        /// <summary>
        /// GuardarCampos writes to this index, so it must change only after the old fields have
        /// been stored.
        /// </summary>
        int indiceAtual = -1;
        /// <summary>
        /// True while AtualizarLista refills the list. Selection events raised during the refill
        /// are ignored.
        /// </summary>
        bool carregando;

        private IContainer components;
        private ListBox lstConfiguracoes;
        private Button btnNovo;
        private Button btnRemover;
        private Label lblApelido;
        private TextBox txtApelido;
        private Label lblCaminhoBackup;
        private TextBox txtCaminhoBackup;
        private Label lblURLBackupNFe;
        private TextBox txtURLBackupNFe;
        private Label lblURLDownloadNFe;
        private TextBox txtURLDownloadNFe;
        private Label lblSubpastaDownloadNFe;
        private TextBox txtSubpastaDownloadNFe;
        private Label lblEmailRemetente;
        private TextBox txtEmailRemetente;
        private Label lblServidorSMTP;
        private TextBox txtServidorSMTP;
        private Label lblSenhaEmail;
        private TextBox txtSenhaEmail;
        private CheckBox chkUsarEmailCompletoAutenticacao;
        private CheckBox chkUsaDownloadNFe;
        private Label lblSituacao;
        private Button btnSalvar;
        private Button btnFechar;

        public FrmConfiguracao()
        {
            InitializeComponent();
            this.dados = Utilidades.CarregarConfiguracao();
            this.chkUsaDownloadNFe.Checked = this.dados.UsaDownloadNFe;
            // Selects the first entry when there is one. Otherwise the form opens with empty
            // fields for a new configuration.
            this.AtualizarLista(this.dados._DadosConfiguracao.Count > 0 ? 0 : -1);
        }

        /// <summary>
        /// Refills the list from the data and shows the entry at indice (-1: none, empty fields).
        /// </summary>
        private void AtualizarLista(int indice)
        {
            this.carregando = true;
            this.lstConfiguracoes.Items.Clear();
            foreach (DadosConfiguracao._DadosConfiguracaoRow linha in this.dados._DadosConfiguracao)
                this.lstConfiguracoes.Items.Add(linha.Apelido);
            // An index of -1 clears the selection. The event this raises is skipped because
            // carregando is still true.
            this.lstConfiguracoes.SelectedIndex = indice;
            this.carregando = false;

            // Set here rather than by the skipped event, so the fields shown match the selection.
            this.indiceAtual = indice;
            this.MostrarCampos();
        }

        private void MostrarCampos()
        {
            // With no selection, a fresh row supplies empty strings and false, which clears every
            // field.
            DadosConfiguracao._DadosConfiguracaoRow linha = this.indiceAtual >= 0 ? this.dados._DadosConfiguracao[this.indiceAtual] : new DadosConfiguracao._DadosConfiguracaoRow();

            this.txtApelido.Text = linha.Apelido;
            this.txtCaminhoBackup.Text = linha.CaminhoBackup;
            this.txtURLBackupNFe.Text = linha.URLBackupNFe;
            this.txtURLDownloadNFe.Text = linha.URLDownloadNFe;
            this.txtSubpastaDownloadNFe.Text = linha.SubpastaDownloadNFe;
            this.txtEmailRemetente.Text = linha.EmailRemetente;
            this.txtServidorSMTP.Text = linha.ServidorSMTP;
            this.txtSenhaEmail.Text = linha.SenhaEmail;
            this.chkUsarEmailCompletoAutenticacao.Checked = linha.UsarEmailCompletoAutenticacao;
        }

        /// <summary>
        /// Copies the fields into the selected entry; with none selected nothing is copied.
        /// </summary>
        private void GuardarCampos()
        {
            if (this.indiceAtual < 0)
                return;

            DadosConfiguracao._DadosConfiguracaoRow linha = this.dados._DadosConfiguracao[this.indiceAtual];
            // Only the apelido is trimmed, so "A " and "A" become the same name in the duplicate
            // check in btnSalvar_Click.
            linha.Apelido = this.txtApelido.Text.Trim();
            linha.CaminhoBackup = this.txtCaminhoBackup.Text;
            linha.URLBackupNFe = this.txtURLBackupNFe.Text;
            linha.URLDownloadNFe = this.txtURLDownloadNFe.Text;
            linha.SubpastaDownloadNFe = this.txtSubpastaDownloadNFe.Text;
            linha.EmailRemetente = this.txtEmailRemetente.Text;
            linha.ServidorSMTP = this.txtServidorSMTP.Text;
            linha.SenhaEmail = this.txtSenhaEmail.Text;
            linha.UsarEmailCompletoAutenticacao = this.chkUsarEmailCompletoAutenticacao.Checked;
        }

        private void lstConfiguracoes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.carregando)
                return;

            // Stores the fields into the row shown before the change, then moves indiceAtual.
            // Reversing these steps would copy the old fields into the newly selected row.
            this.GuardarCampos();
            this.indiceAtual = this.lstConfiguracoes.SelectedIndex;
            this.MostrarCampos();
            this.lblSituacao.Text = string.Empty;
        }

        private void btnNovo_Click(object sender, EventArgs e)
        {
            // Keeps edits to the current row, because AtualizarLista(-1) clears the fields next.
            this.GuardarCampos();
            this.AtualizarLista(-1);
            this.lblSituacao.Text = string.Empty;
            this.txtApelido.Focus();
        }

        private void btnRemover_Click(object sender, EventArgs e)
        {
            // Removes the row in memory only; the file changes on Salvar. With nothing selected,
            // the click just clears the fields.
            if (this.indiceAtual >= 0)
                this.dados._DadosConfiguracao.RemoveAt(this.indiceAtual);

            this.AtualizarLista(-1);
            this.lblSituacao.Text = string.Empty;
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            // With a row selected, this stores the fields into it. With none selected it does
            // nothing, and the branch below decides whether the fields become a new row.
            this.GuardarCampos();

            // With no entry selected, filled fields are a new configuration, which needs an apelido.
            if (this.indiceAtual < 0)
            {
                // Joins every text field except the apelido. If anything remains after Trim, the
                // user typed data that needs a name.
                string campos = this.txtCaminhoBackup.Text + this.txtURLBackupNFe.Text + this.txtURLDownloadNFe.Text + this.txtSubpastaDownloadNFe.Text
                    + this.txtEmailRemetente.Text + this.txtServidorSMTP.Text + this.txtSenhaEmail.Text;

                if (this.txtApelido.Text.Trim().Length > 0)
                {
                    // Appends an empty row and points indiceAtual at it, so the next GuardarCampos
                    // fills it from the fields. For example, with 2 rows the new one gets index 2.
                    this.dados._DadosConfiguracao.Add(new DadosConfiguracao._DadosConfiguracaoRow());
                    this.indiceAtual = this.dados._DadosConfiguracao.Count - 1;
                    this.GuardarCampos();
                }
                else if (campos.Trim().Length > 0)
                {
                    MessageBox.Show(this, "Informe o apelido da configuração.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.txtApelido.Focus();
                    return;
                }
            }

            // Rebuilds the list so an edited or new apelido appears, keeping the same row
            // selected. If no row was added, the fields are cleared.
            this.AtualizarLista(this.indiceAtual);

            // Every row, not only the edited one, needs a distinct, non-empty apelido before
            // anything is written. Contains compares ordinally and case-sensitively, so "Loja" and
            // "loja" both pass.
            List<string> apelidos = new List<string>();
            foreach (DadosConfiguracao._DadosConfiguracaoRow linha in this.dados._DadosConfiguracao)
            {
                if (string.IsNullOrEmpty(linha.Apelido))
                {
                    MessageBox.Show(this, "Informe o apelido de todas as configurações.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (apelidos.Contains(linha.Apelido))
                {
                    MessageBox.Show(this, "Existe mais de uma configuração com o apelido \"" + linha.Apelido + "\".", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                apelidos.Add(linha.Apelido);
            }

            // The global switch is copied only once validation has passed.
            this.dados.UsaDownloadNFe = this.chkUsaDownloadNFe.Checked;

            try
            {
                // A failure keeps the edited data in memory, so Salvar can be tried again.
                Utilidades.SalvarConfiguracao(this.dados);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Não foi possível salvar as configurações: " + ex.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.lblSituacao.Text = "Configurações salvas.";
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.lstConfiguracoes = new ListBox();
            this.btnNovo = new Button();
            this.btnRemover = new Button();
            this.lblApelido = new Label();
            this.txtApelido = new TextBox();
            this.lblCaminhoBackup = new Label();
            this.txtCaminhoBackup = new TextBox();
            this.lblURLBackupNFe = new Label();
            this.txtURLBackupNFe = new TextBox();
            this.lblURLDownloadNFe = new Label();
            this.txtURLDownloadNFe = new TextBox();
            this.lblSubpastaDownloadNFe = new Label();
            this.txtSubpastaDownloadNFe = new TextBox();
            this.lblEmailRemetente = new Label();
            this.txtEmailRemetente = new TextBox();
            this.lblServidorSMTP = new Label();
            this.txtServidorSMTP = new TextBox();
            this.lblSenhaEmail = new Label();
            this.txtSenhaEmail = new TextBox();
            this.chkUsarEmailCompletoAutenticacao = new CheckBox();
            this.chkUsaDownloadNFe = new CheckBox();
            this.lblSituacao = new Label();
            this.btnSalvar = new Button();
            this.btnFechar = new Button();
            this.SuspendLayout();
            // 
            // lstConfiguracoes
            // 
            this.lstConfiguracoes.FormattingEnabled = true;
            this.lstConfiguracoes.Location = new Point(12, 12);
            this.lstConfiguracoes.Name = "lstConfiguracoes";
            this.lstConfiguracoes.Size = new Size(160, 238);
            this.lstConfiguracoes.TabIndex = 0;
            this.lstConfiguracoes.SelectedIndexChanged += new EventHandler(this.lstConfiguracoes_SelectedIndexChanged);
            // 
            // btnNovo
            // 
            this.btnNovo.Location = new Point(12, 256);
            this.btnNovo.Name = "btnNovo";
            this.btnNovo.Size = new Size(75, 23);
            this.btnNovo.TabIndex = 1;
            this.btnNovo.Text = "Novo";
            this.btnNovo.UseVisualStyleBackColor = true;
            this.btnNovo.Click += new EventHandler(this.btnNovo_Click);
            // 
            // btnRemover
            // 
            this.btnRemover.Location = new Point(97, 256);
            this.btnRemover.Name = "btnRemover";
            this.btnRemover.Size = new Size(75, 23);
            this.btnRemover.TabIndex = 2;
            this.btnRemover.Text = "Remover";
            this.btnRemover.UseVisualStyleBackColor = true;
            this.btnRemover.Click += new EventHandler(this.btnRemover_Click);
            // 
            // lblApelido
            // 
            this.lblApelido.AutoSize = true;
            this.lblApelido.Location = new Point(185, 15);
            this.lblApelido.Name = "lblApelido";
            this.lblApelido.Text = "Apelido:";
            // 
            // txtApelido
            // 
            this.txtApelido.Location = new Point(350, 12);
            this.txtApelido.Name = "txtApelido";
            this.txtApelido.Size = new Size(198, 20);
            this.txtApelido.TabIndex = 3;
            // 
            // lblCaminhoBackup
            // 
            this.lblCaminhoBackup.AutoSize = true;
            this.lblCaminhoBackup.Location = new Point(185, 41);
            this.lblCaminhoBackup.Name = "lblCaminhoBackup";
            this.lblCaminhoBackup.Text = "Pasta de backup:";
            // 
            // txtCaminhoBackup
            // 
            this.txtCaminhoBackup.Location = new Point(350, 38);
            this.txtCaminhoBackup.Name = "txtCaminhoBackup";
            this.txtCaminhoBackup.Size = new Size(198, 20);
            this.txtCaminhoBackup.TabIndex = 4;
            // 
            // lblURLBackupNFe
            // 
            this.lblURLBackupNFe.AutoSize = true;
            this.lblURLBackupNFe.Location = new Point(185, 67);
            this.lblURLBackupNFe.Name = "lblURLBackupNFe";
            this.lblURLBackupNFe.Text = "Web service de backup:";
            // 
            // txtURLBackupNFe
            // 
            this.txtURLBackupNFe.Location = new Point(350, 64);
            this.txtURLBackupNFe.Name = "txtURLBackupNFe";
            this.txtURLBackupNFe.Size = new Size(198, 20);
            this.txtURLBackupNFe.TabIndex = 5;
            // 
            // lblURLDownloadNFe
            // 
            this.lblURLDownloadNFe.AutoSize = true;
            this.lblURLDownloadNFe.Location = new Point(185, 93);
            this.lblURLDownloadNFe.Name = "lblURLDownloadNFe";
            this.lblURLDownloadNFe.Text = "Web service de download:";
            // 
            // txtURLDownloadNFe
            // 
            this.txtURLDownloadNFe.Location = new Point(350, 90);
            this.txtURLDownloadNFe.Name = "txtURLDownloadNFe";
            this.txtURLDownloadNFe.Size = new Size(198, 20);
            this.txtURLDownloadNFe.TabIndex = 6;
            // 
            // lblSubpastaDownloadNFe
            // 
            this.lblSubpastaDownloadNFe.AutoSize = true;
            this.lblSubpastaDownloadNFe.Location = new Point(185, 119);
            this.lblSubpastaDownloadNFe.Name = "lblSubpastaDownloadNFe";
            this.lblSubpastaDownloadNFe.Text = "Subpasta de download (CNPJ):";
            // 
            // txtSubpastaDownloadNFe
            // 
            this.txtSubpastaDownloadNFe.Location = new Point(350, 116);
            this.txtSubpastaDownloadNFe.Name = "txtSubpastaDownloadNFe";
            this.txtSubpastaDownloadNFe.Size = new Size(198, 20);
            this.txtSubpastaDownloadNFe.TabIndex = 7;
            // 
            // lblEmailRemetente
            // 
            this.lblEmailRemetente.AutoSize = true;
            this.lblEmailRemetente.Location = new Point(185, 145);
            this.lblEmailRemetente.Name = "lblEmailRemetente";
            this.lblEmailRemetente.Text = "E-mail do remetente:";
            // 
            // txtEmailRemetente
            // 
            this.txtEmailRemetente.Location = new Point(350, 142);
            this.txtEmailRemetente.Name = "txtEmailRemetente";
            this.txtEmailRemetente.Size = new Size(198, 20);
            this.txtEmailRemetente.TabIndex = 8;
            // 
            // lblServidorSMTP
            // 
            this.lblServidorSMTP.AutoSize = true;
            this.lblServidorSMTP.Location = new Point(185, 171);
            this.lblServidorSMTP.Name = "lblServidorSMTP";
            this.lblServidorSMTP.Text = "Servidor SMTP:";
            // 
            // txtServidorSMTP
            // 
            this.txtServidorSMTP.Location = new Point(350, 168);
            this.txtServidorSMTP.Name = "txtServidorSMTP";
            this.txtServidorSMTP.Size = new Size(198, 20);
            this.txtServidorSMTP.TabIndex = 9;
            // 
            // lblSenhaEmail
            // 
            this.lblSenhaEmail.AutoSize = true;
            this.lblSenhaEmail.Location = new Point(185, 197);
            this.lblSenhaEmail.Name = "lblSenhaEmail";
            this.lblSenhaEmail.Text = "Senha do e-mail:";
            // 
            // txtSenhaEmail
            // 
            this.txtSenhaEmail.Location = new Point(350, 194);
            this.txtSenhaEmail.Name = "txtSenhaEmail";
            this.txtSenhaEmail.PasswordChar = '*';
            this.txtSenhaEmail.Size = new Size(198, 20);
            this.txtSenhaEmail.TabIndex = 10;
            // 
            // chkUsarEmailCompletoAutenticacao
            // 
            this.chkUsarEmailCompletoAutenticacao.AutoSize = true;
            this.chkUsarEmailCompletoAutenticacao.Location = new Point(350, 222);
            this.chkUsarEmailCompletoAutenticacao.Name = "chkUsarEmailCompletoAutenticacao";
            this.chkUsarEmailCompletoAutenticacao.TabIndex = 11;
            this.chkUsarEmailCompletoAutenticacao.Text = "Usar e-mail completo na autenticação";
            this.chkUsarEmailCompletoAutenticacao.UseVisualStyleBackColor = true;
            // 
            // chkUsaDownloadNFe
            // 
            this.chkUsaDownloadNFe.AutoSize = true;
            this.chkUsaDownloadNFe.Location = new Point(12, 295);
            this.chkUsaDownloadNFe.Name = "chkUsaDownloadNFe";
            this.chkUsaDownloadNFe.TabIndex = 12;
            this.chkUsaDownloadNFe.Text = "Usar download de NF-e";
            this.chkUsaDownloadNFe.UseVisualStyleBackColor = true;
            // 
            // lblSituacao
            // 
            this.lblSituacao.AutoSize = true;
            this.lblSituacao.ForeColor = Color.Green;
            this.lblSituacao.Location = new Point(185, 261);
            this.lblSituacao.Name = "lblSituacao";
            // 
            // btnSalvar
            // 
            this.btnSalvar.Location = new Point(392, 291);
            this.btnSalvar.Name = "btnSalvar";
            this.btnSalvar.Size = new Size(75, 23);
            this.btnSalvar.TabIndex = 13;
            this.btnSalvar.Text = "Salvar";
            this.btnSalvar.UseVisualStyleBackColor = true;
            this.btnSalvar.Click += new EventHandler(this.btnSalvar_Click);
            // 
            // btnFechar
            // 
            this.btnFechar.Location = new Point(473, 291);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new Size(75, 23);
            this.btnFechar.TabIndex = 14;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            // 
            // FrmConfiguracao
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnFechar;
            this.ClientSize = new Size(560, 326);
            this.Controls.Add(this.lstConfiguracoes);
            this.Controls.Add(this.btnNovo);
            this.Controls.Add(this.btnRemover);
            this.Controls.Add(this.lblApelido);
            this.Controls.Add(this.txtApelido);
            this.Controls.Add(this.lblCaminhoBackup);
            this.Controls.Add(this.txtCaminhoBackup);
            this.Controls.Add(this.lblURLBackupNFe);
            this.Controls.Add(this.txtURLBackupNFe);
            this.Controls.Add(this.lblURLDownloadNFe);
            this.Controls.Add(this.txtURLDownloadNFe);
            this.Controls.Add(this.lblSubpastaDownloadNFe);
            this.Controls.Add(this.txtSubpastaDownloadNFe);
            this.Controls.Add(this.lblEmailRemetente);
            this.Controls.Add(this.txtEmailRemetente);
            this.Controls.Add(this.lblServidorSMTP);
            this.Controls.Add(this.txtServidorSMTP);
            this.Controls.Add(this.lblSenhaEmail);
            this.Controls.Add(this.txtSenhaEmail);
            this.Controls.Add(this.chkUsarEmailCompletoAutenticacao);
            this.Controls.Add(this.chkUsaDownloadNFe);
            this.Controls.Add(this.lblSituacao);
            this.Controls.Add(this.btnSalvar);
            this.Controls.Add(this.btnFechar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfiguracao";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Configuração";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
