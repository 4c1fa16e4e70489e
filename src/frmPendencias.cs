/*
 * Checks on load for two kinds of pending NF-e work and shows a panel for each kind it finds. It
 * looks for NFe elements in DANFEContingencia.xml under the DiretorioSaida setting, and it scans
 * the XML files in the folder from Utilidades.CaminhoBackup. From that folder it keeps only notes
 * carrying protNFe and nProt, splits them by tpNF into entry and exit lists, and lists the gaps in
 * each series' numbering. The check box mirrors the VerificarPendencias app setting: the
 * constructor reads it, and every change writes it back to the executable's config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace NF_e
{
    public class frmPendencias : Form
    {
        /// <summary>
        /// Passed to Utilidades.CaminhoBackup on load to locate the folder that is scanned for
        /// authorized notes.
        /// </summary>
        string apelidoConfig;

        private IContainer components;
        private Label label1;
        private Button btnVisualizar;
        private Panel panel1;
        private Label label2;
        private Panel panel3;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private ListBox lstNotaFiscalSaida;
        private Panel panel2;
        private CheckBox chkVerificarPendencias;
        private Label label3;
        private Panel panel4;
        private ListBox lstNotaFiscalEntrada;

        public frmPendencias(string apelidoConfig)
        {
            InitializeComponent();
            this.apelidoConfig = apelidoConfig;
            // Convert.ToBoolean throws on text other than a boolean literal, and the empty catch
            // then leaves the box unchecked. The handler is already wired, so a change to true
            // here runs chkVerificarPendencias_CheckedChanged and saves the same value back.
            try
            {
                chkVerificarPendencias.Checked = Convert.ToBoolean(ConfigurationManager.AppSettings["VerificarPendencias"]);
            }
            catch { }
        }

        private void btnVisualizar_Click(object sender, EventArgs e)
        {
            // Shown modally, so this form waits until the contingency list is closed.
            frmNotasFiscaisContingencia frmNotasFiscaisContingencia = new frmNotasFiscaisContingencia();
            frmNotasFiscaisContingencia.ShowDialog();
        }

        private void frmPendencias_Load(object sender, EventArgs e)
        {
            // Starts from the no-pendencies layout, with only panel3 at 150 pixels high; the
            // checks below switch panels if they find anything.
            panel1.Visible = false;
            panel2.Visible = false;
            panel3.Visible = true;
            this.Height = 150;

            string diretorioSaidaNFe = ConfigurationManager.AppSettings["DiretorioSaida"];
            // Guarantees a trailing separator so the file name can be appended directly.
            if (!diretorioSaidaNFe.EndsWith(@"\"))
            {
                diretorioSaidaNFe += @"\";
            }

            if (File.Exists(diretorioSaidaNFe + "DANFEContingencia.xml"))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(diretorioSaidaNFe + "DANFEContingencia.xml");

                // Any NFe element left in the contingency file counts as a pending note and
                // reveals panel1 at the top.
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("NFe");
                if (xmlNodeList.Count > 0)
                {
                    panel1.Visible = true;
                    panel3.Visible = false;
                }
            }

            string caminhoTodasNotasAutorizadas = Utilidades.CaminhoBackup(apelidoConfig);
            if (String.IsNullOrEmpty(caminhoTodasNotasAutorizadas))
            {
                // Close does not stop this method; an empty or null path makes Directory.Exists
                // false, so the scan below is skipped.
                this.Close();
            }

            if (Directory.Exists(caminhoTodasNotasAutorizadas))
            {
                string[] todosPedidosAutorizados = Directory.GetFiles(caminhoTodasNotasAutorizadas, "*.xml");
                if (todosPedidosAutorizados.Length > 0)
                {
                    // Keys are "series-nNF", nNF padded to nine digits so that within a series they
                    // sort as text in number order. A repeated series and nNF pair makes Add throw.
                    SortedList<string, string> todasNotasEntrada = new SortedList<string, string>();
                    SortedList<string, string> todasNotasSaida = new SortedList<string, string>();

                    // One document is reused, and each Load replaces its previous content.
                    XmlDocument xmlDocument = new XmlDocument();
                    foreach (string notaAutorizada in todosPedidosAutorizados)
                    {
                        xmlDocument.Load(notaAutorizada);

                        // Only files holding both a protNFe and an nProt element are counted; the
                        // first nNF, serie and tpNF in each file are used.
                        if (xmlDocument.GetElementsByTagName("protNFe").Count > 0 && xmlDocument.GetElementsByTagName("nProt").Count > 0)
                        {
                            string nNF = xmlDocument.GetElementsByTagName("nNF").Item(0).InnerText;
                            string serie = xmlDocument.GetElementsByTagName("serie").Item(0).InnerText;

                            string tipoOperacao = xmlDocument.GetElementsByTagName("tpNF").Item(0).InnerText;
                            // tpNF "0" goes to the entry list and any other value goes to the exit
                            // list.
                            if (tipoOperacao == "0")
                            {
                                todasNotasEntrada.Add(String.Format("{0}-{1}", serie, nNF.PadLeft(9, '0')), nNF);
                            }
                            else
                            {
                                todasNotasSaida.Add(String.Format("{0}-{1}", serie, nNF.PadLeft(9, '0')), nNF);
                            }
                        }
                    }

                    // Maps each series to the next nNF it should contain.
                    Dictionary<string, int> todasNotasEntradaCount = new Dictionary<string, int>();
                    foreach (KeyValuePair<string, string> nfeEntrada in todasNotasEntrada)
                    {
                        // A series seen for the first time starts its counter at 1.
                        int count = 1;
                        string serie = nfeEntrada.Key.Split('-')[0];
                        if (todasNotasEntradaCount.ContainsKey(serie))
                        {
                            count = todasNotasEntradaCount[serie];
                        }
                        else
                        {
                            todasNotasEntradaCount.Add(serie, count);
                        }

                        // Per series the counter holds the next expected number, starting at 1.
                        // Each number from the counter up to this nNF is listed as missing
                        // ("number-series"). For example, series 1 with nNF 1, 2, 5 lists "3-1"
                        // and "4-1" and leaves the counter at 6. Each series' nNF values arrive in
                        // ascending order.
                        while (todasNotasEntradaCount[serie] < Convert.ToInt32(nfeEntrada.Value))
                        {
                            lstNotaFiscalEntrada.Items.Add(String.Format("{0}-{1}", todasNotasEntradaCount[serie], serie));
                            todasNotasEntradaCount[serie]++;
                        }
                        // Steps past the number just found, so it is never listed as missing.
                        todasNotasEntradaCount[serie]++;
                    }

                    // Same gap search for exit notes, filling lstNotaFiscalSaida. For example,
                    // series 2 holding only nNF 3 lists "1-2" and "2-2" and leaves the counter at
                    // 4.
                    Dictionary<string, int> todasNotasSaidaCount = new Dictionary<string, int>();
                    foreach (KeyValuePair<string, string> nfeSaida in todasNotasSaida)
                    {
                        int count = 1;
                        string serie = nfeSaida.Key.Split('-')[0];
                        if (todasNotasSaidaCount.ContainsKey(serie))
                        {
                            count = todasNotasSaidaCount[serie];
                        }
                        else
                        {
                            todasNotasSaidaCount.Add(serie, count);
                        }

                        while (todasNotasSaidaCount[serie] < Convert.ToInt32(nfeSaida.Value))
                        {
                            lstNotaFiscalSaida.Items.Add(String.Format("{0}-{1}", todasNotasSaidaCount[serie], serie));
                            todasNotasSaidaCount[serie]++;
                        }
                        todasNotasSaidaCount[serie]++;
                    }

                    // Either list being non-empty swaps in panel2 and grows the form to 450, its
                    // maximum height.
                    if (lstNotaFiscalEntrada.Items.Count > 0 || lstNotaFiscalSaida.Items.Count > 0)
                    {
                        panel2.Visible = true;
                        panel3.Visible = false;
                        this.Height = 450;
                    }
                }
            }
        }

        /// <summary>
        /// The VerificarPendencias key must already exist in the config file, or the indexer yields
        /// null and setting Value throws. RefreshSection makes later AppSettings reads, such as the
        /// one in the constructor, see the saved value.
        /// </summary>
        private void chkVerificarPendencias_CheckedChanged(object sender, EventArgs e)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings["VerificarPendencias"].Value = chkVerificarPendencias.Checked.ToString();
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void frmPendencias_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so Escape reaches the form even while a
            // child control has focus.
            if (e.KeyValue == (int)Keys.Escape)
            {
                Close();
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
        /// Builds the layout: panel1 docked at the top, panel3 and panel4 docked at the bottom, and
        /// panel2 filling the rest. The minimum and maximum heights of 150 and 450 match the two
        /// heights set on load.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.btnVisualizar = new Button();
            this.panel1 = new Panel();
            this.groupBox2 = new GroupBox();
            this.lstNotaFiscalEntrada = new ListBox();
            this.groupBox1 = new GroupBox();
            this.lstNotaFiscalSaida = new ListBox();
            this.label2 = new Label();
            this.panel3 = new Panel();
            this.label3 = new Label();
            this.panel2 = new Panel();
            this.chkVerificarPendencias = new CheckBox();
            this.panel4 = new Panel();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(192, 0, 0);
            this.label1.Location = new Point(12, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(435, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "ATENÇÃO: existem NF-e em contigência NÃO transmitidas.";
            // 
            // btnVisualizar
            // 
            this.btnVisualizar.FlatAppearance.BorderColor = Color.White;
            this.btnVisualizar.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnVisualizar.Location = new Point(453, 23);
            this.btnVisualizar.Name = "btnVisualizar";
            this.btnVisualizar.Size = new Size(75, 23);
            this.btnVisualizar.TabIndex = 1;
            this.btnVisualizar.Text = "Visualizar";
            this.btnVisualizar.UseVisualStyleBackColor = true;
            this.btnVisualizar.Click += new EventHandler(this.btnVisualizar_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.btnVisualizar);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(542, 50);
            this.panel1.TabIndex = 2;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.groupBox2.Controls.Add(this.lstNotaFiscalEntrada);
            this.groupBox2.ForeColor = Color.FromArgb(192, 0, 0);
            this.groupBox2.Location = new Point(271, 64);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(253, 196);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Notas Fiscais de Entrada";
            // 
            // lstNotaFiscalEntrada
            // 
            this.lstNotaFiscalEntrada.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lstNotaFiscalEntrada.FormattingEnabled = true;
            this.lstNotaFiscalEntrada.Location = new Point(7, 20);
            this.lstNotaFiscalEntrada.Name = "lstNotaFiscalEntrada";
            this.lstNotaFiscalEntrada.Size = new Size(240, 173);
            this.lstNotaFiscalEntrada.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.groupBox1.Controls.Add(this.lstNotaFiscalSaida);
            this.groupBox1.ForeColor = Color.FromArgb(192, 0, 0);
            this.groupBox1.Location = new Point(12, 64);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(253, 196);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Notas Fiscais de Saída";
            // 
            // lstNotaFiscalSaida
            // 
            this.lstNotaFiscalSaida.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lstNotaFiscalSaida.FormattingEnabled = true;
            this.lstNotaFiscalSaida.Location = new Point(7, 20);
            this.lstNotaFiscalSaida.Name = "lstNotaFiscalSaida";
            this.lstNotaFiscalSaida.Size = new Size(240, 173);
            this.lstNotaFiscalSaida.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = Color.FromArgb(192, 0, 0);
            this.label2.Location = new Point(12, 15);
            this.label2.Name = "label2";
            this.label2.Size = new Size(517, 39);
            this.label2.TabIndex = 1;
            this.label2.Text = "ATENÇÃO: existem NF-e transmitidas que não foram salvas na pasta de backup.";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label3);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new Point(0, 316);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(542, 50);
            this.panel3.TabIndex = 4;
            this.panel3.Visible = false;
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = Color.Green;
            this.label3.Location = new Point(12, 15);
            this.label3.Name = "label3";
            this.label3.Size = new Size(189, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Não existem pendências.";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.groupBox2);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 50);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(542, 266);
            this.panel2.TabIndex = 6;
            this.panel2.Visible = false;
            // 
            // chkVerificarPendencias
            // 
            this.chkVerificarPendencias.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.chkVerificarPendencias.AutoSize = true;
            this.chkVerificarPendencias.Location = new Point(12, 18);
            this.chkVerificarPendencias.Name = "chkVerificarPendencias";
            this.chkVerificarPendencias.Size = new Size(274, 17);
            this.chkVerificarPendencias.TabIndex = 7;
            this.chkVerificarPendencias.Text = "Verificar as pendências sempre que iniciar o sistema.";
            this.chkVerificarPendencias.UseVisualStyleBackColor = true;
            this.chkVerificarPendencias.CheckedChanged += new EventHandler(this.chkVerificarPendencias_CheckedChanged);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.chkVerificarPendencias);
            this.panel4.Dock = DockStyle.Bottom;
            this.panel4.Location = new Point(0, 366);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(542, 50);
            this.panel4.TabIndex = 3;
            // 
            // frmPendencias
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(542, 416);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel1);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(550, 450);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(550, 150);
            this.Name = "frmPendencias";
            this.Text = "Pendências";
            this.Load += new EventHandler(this.frmPendencias_Load);
            this.KeyDown += new KeyEventHandler(this.frmPendencias_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
