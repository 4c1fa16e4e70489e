/*
 * Lists the notes whose DANFE was printed in contingency. On load it reads the DiretorioSaida
 * setting and, if DANFEContingencia.xml exists in that folder, adds the text of each NFe element
 * to the list box. Fechar, or Escape through CancelButton, closes the form.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace NF_e
{
    public class frmNotasFiscaisContingencia : Form
    {
        private IContainer components;
        private Label lblNotasFiscais;
        private ListBox lstNotasFiscais;
        private Button btnFechar;

        public frmNotasFiscaisContingencia()
        {
            InitializeComponent();
        }

        private void frmNotasFiscaisContingencia_Load(object sender, EventArgs e)
        {
            string diretorioSaidaNFe = ConfigurationManager.AppSettings["DiretorioSaida"];
            // The DiretorioSaida setting must be present. The backslash is added so that both
            // "C:\NFe" and "C:\NFe\" lead to "C:\NFe\DANFEContingencia.xml".
            if (!diretorioSaidaNFe.EndsWith(@"\"))
            {
                diretorioSaidaNFe += @"\";
            }

            // Each NFe element of the contingency file holds the name of a printed file.
            if (File.Exists(diretorioSaidaNFe + "DANFEContingencia.xml"))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(diretorioSaidaNFe + "DANFEContingencia.xml");

                // GetElementsByTagName finds NFe elements at any depth, in document order. A
                // missing file leaves the list empty with no message.
                foreach (XmlNode xmlNode in xmlDocument.GetElementsByTagName("NFe"))
                {
                    lstNotasFiscais.Items.Add(xmlNode.InnerText);
                }
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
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
            this.lblNotasFiscais = new Label();
            this.lstNotasFiscais = new ListBox();
            this.btnFechar = new Button();
            this.SuspendLayout();
            // 
            // lblNotasFiscais
            // 
            this.lblNotasFiscais.AutoSize = true;
            this.lblNotasFiscais.Location = new Point(12, 12);
            this.lblNotasFiscais.Name = "lblNotasFiscais";
            this.lblNotasFiscais.Size = new Size(260, 13);
            this.lblNotasFiscais.TabIndex = 0;
            this.lblNotasFiscais.Text = "NF-e com DANFE impresso em contingência:";
            // 
            // lstNotasFiscais
            // 
            this.lstNotasFiscais.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstNotasFiscais.FormattingEnabled = true;
            this.lstNotasFiscais.Location = new Point(12, 30);
            this.lstNotasFiscais.Name = "lstNotasFiscais";
            this.lstNotasFiscais.Size = new Size(360, 186);
            this.lstNotasFiscais.TabIndex = 1;
            // 
            // btnFechar
            // 
            this.btnFechar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnFechar.DialogResult = DialogResult.Cancel;
            this.btnFechar.Location = new Point(297, 226);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new Size(75, 23);
            this.btnFechar.TabIndex = 2;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            // 
            // frmNotasFiscaisContingencia
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnFechar;
            this.ClientSize = new Size(384, 261);
            this.Controls.Add(this.lblNotasFiscais);
            this.Controls.Add(this.lstNotasFiscais);
            this.Controls.Add(this.btnFechar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNotasFiscaisContingencia";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Notas Fiscais Impressas em Contingência";
            this.Load += new EventHandler(this.frmNotasFiscaisContingencia_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
