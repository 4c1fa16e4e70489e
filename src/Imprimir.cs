using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Microsoft.Reporting.WinForms;

namespace NF_e
{
    /// <summary>
    /// Imprime uma página do DANFE na impressora configurada em ImpressoraPadrao (ou na impressora padrão).
    /// </summary>
    public class Imprimir : IDisposable
    {
        private PrintDocument documento;
        private Image pagina;

        /// <summary>
        /// Página do relatório como imagem PNG de 300 dpi (formato "Image" do Report Viewer), para
        /// impressão e visualização.
        /// </summary>
        public static Image RenderizarPagina(LocalReport relatorio)
        {
            string mimeType, encoding, extensao;
            string[] streams;
            Warning[] avisos;
            byte[] png = relatorio.Render("Image", "<DeviceInfo><OutputFormat>PNG</OutputFormat><DpiX>300</DpiX><DpiY>300</DpiY></DeviceInfo>",
                out mimeType, out encoding, out extensao, out streams, out avisos);
            return new Bitmap(new MemoryStream(png));
        }

        /// <summary>
        /// Imprime a página do relatório.
        /// </summary>
        /// <param name="relatorio">Relatório da página do DANFE</param>
        /// <param name="continuacao">Verdadeiro da segunda página em diante</param>
        public void ImprimirDANFE(LocalReport relatorio, bool continuacao)
        {
            if (relatorio == null)
            {
                throw new Exception("O DANFE não foi gerado e não será impresso.");
            }

            this.pagina = RenderizarPagina(relatorio);
            this.documento = new PrintDocument();

            // Read from the saved settings: Mono's RefreshSection does not reload AppSettings, so a
            // printer chosen in Selecionar Impressora would otherwise apply only after a restart.
            string impressora = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ImpressoraPadrao"].Value;
            if (!string.IsNullOrEmpty(impressora))
            {
                // Under Mono, naming a printer that is not installed throws NullReferenceException,
                // so the installed list is checked first.
                bool instalada = false;
                foreach (string nome in PrinterSettings.InstalledPrinters)
                {
                    if (nome == impressora) instalada = true;
                }
                if (instalada) this.documento.PrinterSettings.PrinterName = impressora;
                if (!instalada || !this.documento.PrinterSettings.IsValid)
                {
                    throw new Exception("A impressora \"" + impressora + "\" não está instalada. Selecione outra impressora.");
                }
            }
            else if (PrinterSettings.InstalledPrinters.Count == 0 || !this.documento.PrinterSettings.IsValid)
            {
                throw new Exception("Nenhuma impressora está instalada. O DANFE não foi impresso.");
            }

            this.documento.DocumentName = continuacao ? "DANFE - continuação" : "DANFE";
            this.documento.PrintController = new StandardPrintController();
            this.documento.PrintPage += new PrintPageEventHandler(this.documento_PrintPage);
            this.documento.Print();
        }

        private void documento_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.Graphics.DrawImage(this.pagina, e.PageBounds);
            e.HasMorePages = false;
        }

        public void Dispose()
        {
            if (this.documento != null)
            {
                this.documento.Dispose();
                this.documento = null;
            }
            if (this.pagina != null)
            {
                this.pagina.Dispose();
                this.pagina = null;
            }
        }
    }
}
