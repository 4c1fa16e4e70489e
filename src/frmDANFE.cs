/*
 * Shows a note's DANFE with one tab per page. The caller must set pathNFe before showing the form,
 * because Load reads it. Load asks DANFE for the page count, builds one DANFE object per page, and
 * turns each report into an image through Imprimir.RenderizarPagina. An exception stops the loop
 * and adds one message tab after any pages already built. Escape closes the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NF_e
{
    public class frmDANFE : Form
    {
        /// <summary>
        /// Path do arquivo da NF-e cujo DANFE será visualizado. Informado antes de ShowDialog.
        /// </summary>
        public string pathNFe;

        private IContainer components;
        private TabControl tabFolhas;

        public frmDANFE()
        {
            InitializeComponent();
        }

        private void frmDANFE_Load(object sender, EventArgs e)
        {
            // Starts with no tabs, so only pages built here appear.
            this.tabFolhas.TabPages.Clear();
            try
            {
                int paginas = DANFE.QuantidadePaginas(this.pathNFe);

                // Pages are numbered from 1, and each DANFE gets its own index and the total.
                // Example: with 2 pages this builds "Folha 1" and "Folha 2". With 0 pages the loop
                // adds no tab.
                for (int i = 1; i <= paginas; i++)
                {
                    DANFE danfe = new DANFE(this.pathNFe, i, paginas);

                    TabPage folha = new TabPage("Folha " + i);
                    // A page without a report gets a message in its tab instead of an image, and
                    // the loop goes on to the next page.
                    if (danfe.RelatorioDANFE == null)
                    {
                        folha.Controls.Add(this.CriarMensagem("O backup desta NF-e não foi encontrado. O DANFE não será visualizado."));
                    }
                    else
                    {
                        PictureBox pagina = new PictureBox();
                        pagina.BackColor = Color.Gray;
                        pagina.Dock = DockStyle.Fill;
                        // Zoom fits the page into the tab while keeping its proportions, on a gray
                        // background.
                        pagina.SizeMode = PictureBoxSizeMode.Zoom;
                        pagina.Image = Imprimir.RenderizarPagina(danfe.RelatorioDANFE);
                        folha.Controls.Add(pagina);
                    }
                    this.tabFolhas.TabPages.Add(folha);
                }
            }
            catch (Exception ex)
            {
                TabPage folha = new TabPage("DANFE");
                folha.Controls.Add(this.CriarMensagem("Não foi possível visualizar o DANFE: " + ex.Message));
                this.tabFolhas.TabPages.Add(folha);
            }
        }

        private Label CriarMensagem(string texto)
        {
            Label mensagem = new Label();
            mensagem.Dock = DockStyle.Fill;
            mensagem.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            // Dark red, so the error message stands out from the gray page background.
            mensagem.ForeColor = Color.FromArgb(192, 0, 0);
            mensagem.TextAlign = ContentAlignment.MiddleCenter;
            mensagem.Text = texto;
            return mensagem;
        }

        private void frmDANFE_KeyDown(object sender, KeyEventArgs e)
        {
            // Because KeyPreview is set in InitializeComponent, the form sees Escape before the
            // focused control does, so Escape closes the window from any tab.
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

        private void InitializeComponent()
        {
            this.tabFolhas = new TabControl();
            this.SuspendLayout();
            // 
            // tabFolhas
            // 
            this.tabFolhas.Dock = DockStyle.Fill;
            this.tabFolhas.Location = new Point(0, 0);
            this.tabFolhas.Name = "tabFolhas";
            this.tabFolhas.SelectedIndex = 0;
            this.tabFolhas.Size = new Size(640, 860);
            this.tabFolhas.TabIndex = 0;
            // 
            // frmDANFE
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 860);
            this.Controls.Add(this.tabFolhas);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "frmDANFE";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DANFE";
            this.Load += new EventHandler(this.frmDANFE_Load);
            this.KeyDown += new KeyEventHandler(this.frmDANFE_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
