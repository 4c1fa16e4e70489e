namespace NF_e
{
    partial class frmNFe
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem serviçosToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuConsultarStatusServico;
        private System.Windows.Forms.ToolStripMenuItem mnuAssinar;
        private System.Windows.Forms.ToolStripMenuItem mnuTransmitir;
        private System.Windows.Forms.ToolStripMenuItem mnuImprimir;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnAssinar;
        private System.Windows.Forms.Button btnTransmitir;
        private System.Windows.Forms.Button btnImprimir;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnAbrirNFe;
        private System.Windows.Forms.TextBox txtNFeAssinar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtNFeAssinada;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripMenuItem arquivoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuVisualizarDANFE;
        private System.Windows.Forms.ToolStripMenuItem mnuSelecionarImpressora;
        private System.Windows.Forms.ToolStripMenuItem mnuImprimirDANFEContingencia;
        private System.Windows.Forms.ToolStripMenuItem mnuNotasFiscaisImpressasContingencia;
        private System.Windows.Forms.ToolStripMenuItem mnuSelecionarCertificado;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mnuCancelar;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mnuInutilizacaoNumeracao;
        private System.Windows.Forms.ToolStripMenuItem mnuReimprimirDANFE;
        private System.Windows.Forms.ToolStripMenuItem exibirToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tamanhoDoTextoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuAumentar;
        private System.Windows.Forms.ToolStripMenuItem mnuDiminuir;
        private System.Windows.Forms.ToolStripMenuItem backupNFeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupNFeAutorizada;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupNFeCancelada;
        private System.Windows.Forms.ToolStripSeparator pendênciasToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuPendencias;
        private System.Windows.Forms.Label lblAmbiente;
        private System.Windows.Forms.ToolStripMenuItem configuraçãoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuConfiguracao;
        private System.Windows.Forms.Label lblSerieNF;
        private System.Windows.Forms.Label lblNumeroNF;
        private System.Windows.Forms.TextBox cpoSerieNF;
        private System.Windows.Forms.TextBox cpoNumeroNF;
        private System.Windows.Forms.Button btnDownloadNFe;
        private System.Windows.Forms.ComboBox cpoSelecaoConfiguracao;
        private System.Windows.Forms.ToolStripMenuItem mnuConsultarNumerosAusentes;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.arquivoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVisualizarDANFE = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImprimir = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImprimirDANFEContingencia = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReimprimirDANFE = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuNotasFiscaisImpressasContingencia = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSelecionarCertificado = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSelecionarImpressora = new System.Windows.Forms.ToolStripMenuItem();
            this.pendênciasToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPendencias = new System.Windows.Forms.ToolStripMenuItem();
            this.exibirToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tamanhoDoTextoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAumentar = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDiminuir = new System.Windows.Forms.ToolStripMenuItem();
            this.serviçosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssinar = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTransmitir = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCancelar = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInutilizacaoNumeracao = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuConsultarStatusServico = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.backupNFeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupNFeAutorizada = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupNFeCancelada = new System.Windows.Forms.ToolStripMenuItem();
            this.configuraçãoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuConfiguracao = new System.Windows.Forms.ToolStripMenuItem();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnAssinar = new System.Windows.Forms.Button();
            this.btnTransmitir = new System.Windows.Forms.Button();
            this.btnImprimir = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblAmbiente = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnAbrirNFe = new System.Windows.Forms.Button();
            this.txtNFeAssinar = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtNFeAssinada = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cpoSelecaoConfiguracao = new System.Windows.Forms.ComboBox();
            this.lblSerieNF = new System.Windows.Forms.Label();
            this.lblNumeroNF = new System.Windows.Forms.Label();
            this.cpoSerieNF = new System.Windows.Forms.TextBox();
            this.cpoNumeroNF = new System.Windows.Forms.TextBox();
            this.btnDownloadNFe = new System.Windows.Forms.Button();
            this.mnuConsultarNumerosAusentes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.arquivoToolStripMenuItem,
            this.exibirToolStripMenuItem,
            this.serviçosToolStripMenuItem,
            this.configuraçãoToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.menuStrip1.Size = new System.Drawing.Size(392, 24);
            this.menuStrip1.TabIndex = 11;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // arquivoToolStripMenuItem
            // 
            this.arquivoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuVisualizarDANFE,
            this.mnuImprimir,
            this.mnuImprimirDANFEContingencia,
            this.mnuReimprimirDANFE,
            this.toolStripMenuItem4,
            this.mnuNotasFiscaisImpressasContingencia,
            this.toolStripMenuItem3,
            this.mnuSelecionarCertificado,
            this.mnuSelecionarImpressora,
            this.pendênciasToolStripMenuItem,
            this.mnuPendencias,
            this.mnuConsultarNumerosAusentes});
            this.arquivoToolStripMenuItem.Name = "arquivoToolStripMenuItem";
            this.arquivoToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.arquivoToolStripMenuItem.Text = "Arquivo";
            // 
            // mnuVisualizarDANFE
            // 
            this.mnuVisualizarDANFE.Name = "mnuVisualizarDANFE";
            this.mnuVisualizarDANFE.Size = new System.Drawing.Size(291, 22);
            this.mnuVisualizarDANFE.Text = "Visualizar DANFE...";
            this.mnuVisualizarDANFE.Click += new System.EventHandler(this.mnuVisualizarDANFE_Click);
            // 
            // mnuImprimir
            // 
            this.mnuImprimir.Name = "mnuImprimir";
            this.mnuImprimir.Size = new System.Drawing.Size(291, 22);
            this.mnuImprimir.Text = "Imprimir DANFE";
            this.mnuImprimir.Click += new System.EventHandler(this.btnImprimir_Click);
            // 
            // mnuImprimirDANFEContingencia
            // 
            this.mnuImprimirDANFEContingencia.Name = "mnuImprimirDANFEContingencia";
            this.mnuImprimirDANFEContingencia.Size = new System.Drawing.Size(291, 22);
            this.mnuImprimirDANFEContingencia.Text = "Imprimir DANFE Contingência";
            this.mnuImprimirDANFEContingencia.Click += new System.EventHandler(this.mnuImprimirDANFEContingencia_Click);
            // 
            // mnuReimprimirDANFE
            // 
            this.mnuReimprimirDANFE.Name = "mnuReimprimirDANFE";
            this.mnuReimprimirDANFE.Size = new System.Drawing.Size(291, 22);
            this.mnuReimprimirDANFE.Text = "Reimprimir DANFE...";
            this.mnuReimprimirDANFE.Click += new System.EventHandler(this.mnuReimprimirDANFE_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(288, 6);
            // 
            // mnuNotasFiscaisImpressasContingencia
            // 
            this.mnuNotasFiscaisImpressasContingencia.Name = "mnuNotasFiscaisImpressasContingencia";
            this.mnuNotasFiscaisImpressasContingencia.Size = new System.Drawing.Size(291, 22);
            this.mnuNotasFiscaisImpressasContingencia.Text = "Notas Fiscais Impressas em Contingência...";
            this.mnuNotasFiscaisImpressasContingencia.Click += new System.EventHandler(this.mnuNotasFiscaisImpressasContingencia_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(288, 6);
            // 
            // mnuSelecionarCertificado
            // 
            this.mnuSelecionarCertificado.Name = "mnuSelecionarCertificado";
            this.mnuSelecionarCertificado.Size = new System.Drawing.Size(291, 22);
            this.mnuSelecionarCertificado.Text = "Selecionar Certificado...";
            this.mnuSelecionarCertificado.Click += new System.EventHandler(this.mnuSelecionarCertificado_Click);
            // 
            // mnuSelecionarImpressora
            // 
            this.mnuSelecionarImpressora.Name = "mnuSelecionarImpressora";
            this.mnuSelecionarImpressora.Size = new System.Drawing.Size(291, 22);
            this.mnuSelecionarImpressora.Text = "Selecionar Impressora...";
            this.mnuSelecionarImpressora.Click += new System.EventHandler(this.mnuSelecionarImpressora_Click);
            // 
            // pendênciasToolStripMenuItem
            // 
            this.pendênciasToolStripMenuItem.Name = "pendênciasToolStripMenuItem";
            this.pendênciasToolStripMenuItem.Size = new System.Drawing.Size(288, 6);
            // 
            // mnuPendencias
            // 
            this.mnuPendencias.Name = "mnuPendencias";
            this.mnuPendencias.Size = new System.Drawing.Size(291, 22);
            this.mnuPendencias.Text = "Verificar Pendências...";
            this.mnuPendencias.Click += new System.EventHandler(this.mnuPendencias_Click);
            // 
            // exibirToolStripMenuItem
            // 
            this.exibirToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tamanhoDoTextoToolStripMenuItem});
            this.exibirToolStripMenuItem.Name = "exibirToolStripMenuItem";
            this.exibirToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.exibirToolStripMenuItem.Text = "Exibir";
            this.exibirToolStripMenuItem.Visible = false;
            // 
            // tamanhoDoTextoToolStripMenuItem
            // 
            this.tamanhoDoTextoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAumentar,
            this.mnuDiminuir});
            this.tamanhoDoTextoToolStripMenuItem.Name = "tamanhoDoTextoToolStripMenuItem";
            this.tamanhoDoTextoToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.tamanhoDoTextoToolStripMenuItem.Text = "Tamanho do Texto";
            // 
            // mnuAumentar
            // 
            this.mnuAumentar.Name = "mnuAumentar";
            this.mnuAumentar.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Up)));
            this.mnuAumentar.Size = new System.Drawing.Size(167, 22);
            this.mnuAumentar.Text = "Aumentar";
            this.mnuAumentar.Click += new System.EventHandler(this.mnuAumentar_Click);
            // 
            // mnuDiminuir
            // 
            this.mnuDiminuir.Name = "mnuDiminuir";
            this.mnuDiminuir.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Down)));
            this.mnuDiminuir.Size = new System.Drawing.Size(167, 22);
            this.mnuDiminuir.Text = "Diminuir";
            this.mnuDiminuir.Click += new System.EventHandler(this.mnuDiminuir_Click);
            // 
            // serviçosToolStripMenuItem
            // 
            this.serviçosToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAssinar,
            this.mnuTransmitir,
            this.toolStripMenuItem2,
            this.mnuCancelar,
            this.mnuInutilizacaoNumeracao,
            this.toolStripMenuItem1,
            this.mnuConsultarStatusServico,
            this.toolStripMenuItem5,
            this.backupNFeToolStripMenuItem});
            this.serviçosToolStripMenuItem.Name = "serviçosToolStripMenuItem";
            this.serviçosToolStripMenuItem.Size = new System.Drawing.Size(60, 20);
            this.serviçosToolStripMenuItem.Text = "Serviços";
            // 
            // mnuAssinar
            // 
            this.mnuAssinar.Name = "mnuAssinar";
            this.mnuAssinar.Size = new System.Drawing.Size(214, 22);
            this.mnuAssinar.Text = "Assinar";
            this.mnuAssinar.Click += new System.EventHandler(this.btnAssinar_Click);
            // 
            // mnuTransmitir
            // 
            this.mnuTransmitir.Name = "mnuTransmitir";
            this.mnuTransmitir.Size = new System.Drawing.Size(214, 22);
            this.mnuTransmitir.Text = "Transmitir";
            this.mnuTransmitir.Click += new System.EventHandler(this.btnTransmitir_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(211, 6);
            // 
            // mnuCancelar
            // 
            this.mnuCancelar.Name = "mnuCancelar";
            this.mnuCancelar.Size = new System.Drawing.Size(214, 22);
            this.mnuCancelar.Text = "Cancelar...";
            this.mnuCancelar.Click += new System.EventHandler(this.mnuCancelar_Click);
            // 
            // mnuInutilizacaoNumeracao
            // 
            this.mnuInutilizacaoNumeracao.Name = "mnuInutilizacaoNumeracao";
            this.mnuInutilizacaoNumeracao.Size = new System.Drawing.Size(214, 22);
            this.mnuInutilizacaoNumeracao.Text = "Inutilização de Numeração...";
            this.mnuInutilizacaoNumeracao.Click += new System.EventHandler(this.mnuInutilizacaoNumeracao_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(211, 6);
            // 
            // mnuConsultarStatusServico
            // 
            this.mnuConsultarStatusServico.Name = "mnuConsultarStatusServico";
            this.mnuConsultarStatusServico.Size = new System.Drawing.Size(214, 22);
            this.mnuConsultarStatusServico.Text = "Consultar o Status do Serviço";
            this.mnuConsultarStatusServico.Click += new System.EventHandler(this.mnuConsultarStatusServico_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(211, 6);
            // 
            // backupNFeToolStripMenuItem
            // 
            this.backupNFeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuBackupNFeAutorizada,
            this.mnuBackupNFeCancelada});
            this.backupNFeToolStripMenuItem.Name = "backupNFeToolStripMenuItem";
            this.backupNFeToolStripMenuItem.Size = new System.Drawing.Size(214, 22);
            this.backupNFeToolStripMenuItem.Text = "Backup NF-e";
            // 
            // mnuBackupNFeAutorizada
            // 
            this.mnuBackupNFeAutorizada.Name = "mnuBackupNFeAutorizada";
            this.mnuBackupNFeAutorizada.Size = new System.Drawing.Size(125, 22);
            this.mnuBackupNFeAutorizada.Text = "Autorizada";
            this.mnuBackupNFeAutorizada.Click += new System.EventHandler(this.mnuBackupNFeAutorizada_Click);
            // 
            // mnuBackupNFeCancelada
            // 
            this.mnuBackupNFeCancelada.Name = "mnuBackupNFeCancelada";
            this.mnuBackupNFeCancelada.Size = new System.Drawing.Size(125, 22);
            this.mnuBackupNFeCancelada.Text = "Cancelada";
            this.mnuBackupNFeCancelada.Click += new System.EventHandler(this.mnuBackupNFeCancelada_Click);
            // 
            // configuraçãoToolStripMenuItem
            // 
            this.configuraçãoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuConfiguracao});
            this.configuraçãoToolStripMenuItem.Name = "configuraçãoToolStripMenuItem";
            this.configuraçãoToolStripMenuItem.Size = new System.Drawing.Size(82, 20);
            this.configuraçãoToolStripMenuItem.Text = "Configuração";
            // 
            // mnuConfiguracao
            // 
            this.mnuConfiguracao.Name = "mnuConfiguracao";
            this.mnuConfiguracao.Size = new System.Drawing.Size(137, 22);
            this.mnuConfiguracao.Text = "Configuração";
            this.mnuConfiguracao.Click += new System.EventHandler(this.mnuConfiguracao_Click);
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(0, 0);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(392, 235);
            this.txtLog.TabIndex = 11;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtLog);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 165);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(392, 235);
            this.panel3.TabIndex = 10;
            // 
            // btnAssinar
            // 
            this.btnAssinar.Location = new System.Drawing.Point(9, 4);
            this.btnAssinar.Name = "btnAssinar";
            this.btnAssinar.Size = new System.Drawing.Size(75, 23);
            this.btnAssinar.TabIndex = 8;
            this.btnAssinar.Text = "Assinar";
            this.btnAssinar.UseVisualStyleBackColor = true;
            this.btnAssinar.Click += new System.EventHandler(this.btnAssinar_Click);
            // 
            // btnTransmitir
            // 
            this.btnTransmitir.Location = new System.Drawing.Point(90, 4);
            this.btnTransmitir.Name = "btnTransmitir";
            this.btnTransmitir.Size = new System.Drawing.Size(75, 23);
            this.btnTransmitir.TabIndex = 9;
            this.btnTransmitir.Text = "Transmitir";
            this.btnTransmitir.UseVisualStyleBackColor = true;
            this.btnTransmitir.Click += new System.EventHandler(this.btnTransmitir_Click);
            // 
            // btnImprimir
            // 
            this.btnImprimir.Location = new System.Drawing.Point(171, 4);
            this.btnImprimir.Name = "btnImprimir";
            this.btnImprimir.Size = new System.Drawing.Size(75, 23);
            this.btnImprimir.TabIndex = 10;
            this.btnImprimir.Text = "Imprimir";
            this.btnImprimir.UseVisualStyleBackColor = true;
            this.btnImprimir.Click += new System.EventHandler(this.btnImprimir_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.lblAmbiente);
            this.panel2.Controls.Add(this.btnImprimir);
            this.panel2.Controls.Add(this.btnTransmitir);
            this.panel2.Controls.Add(this.btnAssinar);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 125);
            this.panel2.MaximumSize = new System.Drawing.Size(0, 40);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(392, 40);
            this.panel2.TabIndex = 8;
            // 
            // lblAmbiente
            // 
            this.lblAmbiente.AutoSize = true;
            this.lblAmbiente.Location = new System.Drawing.Point(253, 4);
            this.lblAmbiente.Name = "lblAmbiente";
            this.lblAmbiente.Size = new System.Drawing.Size(35, 13);
            this.lblAmbiente.TabIndex = 8;
            this.lblAmbiente.Text = "label3";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "NF-e a Assinar";
            // 
            // btnAbrirNFe
            // 
            this.btnAbrirNFe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAbrirNFe.Location = new System.Drawing.Point(356, 25);
            this.btnAbrirNFe.Name = "btnAbrirNFe";
            this.btnAbrirNFe.Size = new System.Drawing.Size(24, 20);
            this.btnAbrirNFe.TabIndex = 2;
            this.btnAbrirNFe.Text = "...";
            this.btnAbrirNFe.UseVisualStyleBackColor = true;
            this.btnAbrirNFe.Click += new System.EventHandler(this.btnAbrirNFe_Click);
            // 
            // txtNFeAssinar
            // 
            this.txtNFeAssinar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNFeAssinar.Enabled = false;
            this.txtNFeAssinar.Location = new System.Drawing.Point(9, 25);
            this.txtNFeAssinar.Name = "txtNFeAssinar";
            this.txtNFeAssinar.Size = new System.Drawing.Size(341, 20);
            this.txtNFeAssinar.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "NF-e Assinada";
            // 
            // txtNFeAssinada
            // 
            this.txtNFeAssinada.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNFeAssinada.Enabled = false;
            this.txtNFeAssinada.Location = new System.Drawing.Point(9, 71);
            this.txtNFeAssinada.Name = "txtNFeAssinada";
            this.txtNFeAssinada.Size = new System.Drawing.Size(341, 20);
            this.txtNFeAssinada.TabIndex = 7;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cpoSelecaoConfiguracao);
            this.panel1.Controls.Add(this.lblSerieNF);
            this.panel1.Controls.Add(this.lblNumeroNF);
            this.panel1.Controls.Add(this.cpoSerieNF);
            this.panel1.Controls.Add(this.cpoNumeroNF);
            this.panel1.Controls.Add(this.btnDownloadNFe);
            this.panel1.Controls.Add(this.txtNFeAssinada);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.txtNFeAssinar);
            this.panel1.Controls.Add(this.btnAbrirNFe);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(392, 101);
            this.panel1.TabIndex = 7;
            // 
            // cpoSelecaoConfiguracao
            // 
            this.cpoSelecaoConfiguracao.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cpoSelecaoConfiguracao.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cpoSelecaoConfiguracao.FormattingEnabled = true;
            this.cpoSelecaoConfiguracao.Location = new System.Drawing.Point(90, 44);
            this.cpoSelecaoConfiguracao.Name = "cpoSelecaoConfiguracao";
            this.cpoSelecaoConfiguracao.Size = new System.Drawing.Size(87, 21);
            this.cpoSelecaoConfiguracao.Sorted = true;
            this.cpoSelecaoConfiguracao.TabIndex = 3;
            // 
            // lblSerieNF
            // 
            this.lblSerieNF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSerieNF.AutoSize = true;
            this.lblSerieNF.Location = new System.Drawing.Point(286, 48);
            this.lblSerieNF.Name = "lblSerieNF";
            this.lblSerieNF.Size = new System.Drawing.Size(31, 13);
            this.lblSerieNF.TabIndex = 14;
            this.lblSerieNF.Text = "Série";
            // 
            // lblNumeroNF
            // 
            this.lblNumeroNF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNumeroNF.AutoSize = true;
            this.lblNumeroNF.Location = new System.Drawing.Point(178, 48);
            this.lblNumeroNF.Name = "lblNumeroNF";
            this.lblNumeroNF.Size = new System.Drawing.Size(41, 13);
            this.lblNumeroNF.TabIndex = 13;
            this.lblNumeroNF.Text = "No. NF";
            // 
            // cpoSerieNF
            // 
            this.cpoSerieNF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cpoSerieNF.Location = new System.Drawing.Point(319, 45);
            this.cpoSerieNF.Name = "cpoSerieNF";
            this.cpoSerieNF.Size = new System.Drawing.Size(31, 20);
            this.cpoSerieNF.TabIndex = 5;
            // 
            // cpoNumeroNF
            // 
            this.cpoNumeroNF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cpoNumeroNF.Location = new System.Drawing.Point(220, 45);
            this.cpoNumeroNF.Name = "cpoNumeroNF";
            this.cpoNumeroNF.Size = new System.Drawing.Size(63, 20);
            this.cpoNumeroNF.TabIndex = 4;
            // 
            // btnDownloadNFe
            // 
            this.btnDownloadNFe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDownloadNFe.Location = new System.Drawing.Point(356, 45);
            this.btnDownloadNFe.Name = "btnDownloadNFe";
            this.btnDownloadNFe.Size = new System.Drawing.Size(24, 23);
            this.btnDownloadNFe.TabIndex = 6;
            this.btnDownloadNFe.Text = "...";
            this.btnDownloadNFe.UseVisualStyleBackColor = true;
            this.btnDownloadNFe.Click += new System.EventHandler(this.btnDownloadNFe_Click);
            // 
            // mnuConsultarNumerosAusentes
            // 
            this.mnuConsultarNumerosAusentes.Name = "mnuConsultarNumerosAusentes";
            this.mnuConsultarNumerosAusentes.Size = new System.Drawing.Size(291, 22);
            this.mnuConsultarNumerosAusentes.Text = "Consultar Números de Notas Fiscais Ausentes";
            this.mnuConsultarNumerosAusentes.Click += new System.EventHandler(this.mnuConsultarNumerosAusentes_Click);
            // 
            // frmNFe
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 400);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "frmNFe";
            this.Text = "NF-e";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmNFe_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
