/*
 * Tests of DANFE printing. The report is printed or saved as PDF, and the results are checked with
 * the poppler tools pdftotext, pdfinfo and pdfimages, run as external processes. NotaComBackup
 * builds a form whose signed note also has a procNFe in the backup folder. Impresso detects the
 * PDF that the printer drops into ~/PDF. The printed page is an image, so the text assertions
 * render the same report to PDF separately through Texto(LocalReport).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Xunit;

namespace NF_e.Testes
{
    public class DanfeTestes
    {
        /// <summary>
        /// This is the folder where the PDF printer writes its output. Impresso finds a new file by
        /// comparing this folder before and after a print.
        /// </summary>
        private static readonly string PastaPDF = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        private static string Executar(string programa, string argumentos)
        {
            // Standard output is read to the end before WaitForExit; waiting first could block
            // once the pipe buffer fills.
            Process processo = Process.Start(new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true });
            string saida = processo.StandardOutput.ReadToEnd();
            processo.WaitForExit();
            return saida;
        }

        private static string Texto(string pdf)
        {
            // The "-" argument sends the text to standard output. Runs of whitespace are collapsed
            // so that assertions do not depend on the column spacing of the layout.
            return Regex.Replace(Executar("pdftotext", "-layout \"" + pdf + "\" -"), @"\s+", " ");
        }

        /// <summary>The text of the report's page rendered as PDF, as the e-mailed DANFE is.</summary>
        internal static string Texto(LocalReport relatorio)
        {
            string mimeType, encoding, extensao, pdf = Path.GetTempFileName();
            string[] streams;
            Warning[] avisos;
            // The report is written to a temporary file because pdftotext reads from a path.
            File.WriteAllBytes(pdf, relatorio.Render("PDF", null, out mimeType, out encoding, out extensao, out streams, out avisos));
            return Texto(pdf);
        }

        /// <summary>The printed PDF is one A4 page holding the report's page as a 300 dpi image.</summary>
        private static void FolhaA4ComAPagina(string pdf)
        {
            // pdfinfo must report exactly one page, with a page size it names as A4.
            Assert.Matches(@"Pages:\s+1\n(.*\n)*Page size:.*\(A4\)", Executar("pdfinfo", "\"" + pdf + "\""));
            // pdfimages must list one image on page 1 of 2479×3508 pixels at 300×300 dpi, which
            // fills an A4 sheet at that resolution.
            Assert.Matches(@"\n\s+1\s+0\s+image\s+2479\s+3508\s.*\s300\s+300\s", Executar("pdfimages", "-list \"" + pdf + "\""));
        }

        /// <summary>Runs the print and returns the PDF that the CUPS-PDF printer wrote.</summary>
        private static string Impresso(Action imprimir)
        {
            Directory.CreateDirectory(PastaPDF);
            string[] antes = Directory.GetFiles(PastaPDF);
            imprimir();
            string pdf = null;
            // The wait requires a new file that is not empty; the limit 30 is passed to
            // Apoio.Esperar.
            Assert.True(Apoio.Esperar(() => (pdf = Directory.GetFiles(PastaPDF).Except(antes).FirstOrDefault()) != null && new FileInfo(pdf).Length > 0, 30));
            // A file that is not empty may still be being written, so the pause gives the writer
            // time before the PDF tools read it.
            System.Threading.Thread.Sleep(1000);
            return pdf;
        }

        private static frmNFe NotaComBackup(int numero, int itens = 1)
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string path = "/tmp/NF-e/Saida/nfe" + numero + ".xml";
            // The note is moved into Saida because the print and save paths expect a note that has
            // already been signed there.
            File.Move(Apoio.CriarNFe(numero, itens: itens), path);
            Apoio.CriarNFeProc(path, "/tmp/NF-e/Backup");
            Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text = path;
            // The backup path is set both on the form field and in the program's settings, since
            // DANFE creation here reads the backup folder from them.
            Apoio.DefinirCampo(form, "pathBackup", "/tmp/NF-e/Backup");
            Apoio.DefinirConfig("DiretorioBackup", "/tmp/NF-e/Backup");
            return form;
        }

        [Fact]
        public void ImprimirDanfeAutorizadaGeraPdfComChaveCNPJETotais()
        {
            frmNFe form = NotaComBackup(70);
            // A second volume group: the DANFE's one set of volume fields shows the first.
            File.WriteAllText("/tmp/NF-e/Saida/nfe70.xml", File.ReadAllText("/tmp/NF-e/Saida/nfe70.xml").Replace("</vol>", "</vol><vol><qVol>3</qVol><esp>PALETE</esp></vol>"));
            FolhaA4ComAPagina(Impresso(() => Apoio.Chamar(form, "btnImprimir_Click", null, null)));
            // The printed PDF contains only an image, so the text is taken from the same report
            // rendered directly to PDF.
            string texto = Texto(new DANFE("/tmp/NF-e/Saida/nfe70.xml", 1, 1, Apoio.Campo<string>(form, "pathBackup"), Apoio.Campo<string>(form, "urlBackup")).RelatorioDANFE);

            string chaveNFe = Apoio.Chave("/tmp/NF-e/Saida/nfe70.xml");
            // The 44-digit access key is printed as 11 groups of four digits separated by spaces.
            Assert.Contains(string.Join(" ", Enumerable.Range(0, 11).Select(i => chaveNFe.Substring(i * 4, 4))), texto);
            Assert.Contains("11.222.333/0001-81", texto);
            Assert.Contains("ValorTotalNota: 10,00", texto);
            // The protocol number and the date and time of authorization, as they appear on the
            // DANFE.
            Assert.Contains("135260000000001 14/12/2026 10:20:30", texto);
            Assert.Contains("CAIXA", texto);
            Assert.DoesNotContain("PALETE", texto);
            form.Close();
        }

        [Fact]
        public void ContingenciaImprimeDadosAdicionaisENotaNormalERecusada()
        {
            Apoio.Preparar();
            string path = Apoio.CriarNFe(71, tpEmis: "2", dataEmissao: new DateTime(2026, 12, 14));

            // Passing "2" builds the contingency DANFE. It needs a note issued with tpEmis 2, as
            // the call for note 72 shows.
            LocalReport relatorio = new DANFE(path, "2", 1, 1).RelatorioDANFE;
            FolhaA4ComAPagina(Impresso(() =>
            {
                using (Imprimir imprimir = new Imprimir())
                    imprimir.ImprimirDANFE(relatorio, false);
            }));

            // cUF of the recipient, tpEmis, recipient CNPJ, total in centavos, ICMS and ST flags, day, check digit.
            Assert.Contains("3324 4555 6660 0019 0000 0000 0001 0001 2149", Texto(relatorio));
            // Note 72 uses the default tpEmis, so building a contingency DANFE from it throws.
            Exception erro = Assert.ThrowsAny<Exception>(() => new DANFE(Apoio.CriarNFe(72), "2", 1, 1));
            Assert.Contains("é necessária uma nota fiscal emitida em forma de contingência", erro.Message);
        }

        [Fact]
        public void DozeItensDaoDuasFolhasEmPdfsSeparadosEVisualizacao()
        {
            frmNFe form = NotaComBackup(73, 12);
            // With 12 items the DANFE takes two sheets.
            Assert.Equal(2, DANFE.QuantidadePaginas("/tmp/NF-e/Saida/nfe73.xml"));

            // SalvarDANFE writes one PDF per sheet; the test sees the first 11 items on sheet one
            // and item 12 on sheet two.
            string[] pdfs = (string[])Apoio.Chamar(form, "SalvarDANFE", "/tmp/NF-e/Saida/nfe73.xml", "1");

            Assert.Equal(2, pdfs.Length);
            string folha1 = Texto(pdfs[0]), folha2 = Texto(pdfs[1]);
            Assert.Contains("Produto de teste numero 11", folha1);
            Assert.DoesNotContain("numero 12", folha1);
            Assert.Contains("Produto de teste numero 12", folha2);
            Assert.DoesNotContain("numero 11", folha2);

            int folhas = 0;
            // The preview form shows one PictureBox with an image per sheet.
            Apoio.AoAbrir<frmDANFE>(f => { folhas = Apoio.Controles(f).OfType<PictureBox>().Count(p => p.Image != null); f.Close(); });
            Apoio.Chamar(form, "mnuVisualizarDANFE_Click", null, null);
            Assert.Equal(2, folhas);
            form.Close();
        }

    }
}
