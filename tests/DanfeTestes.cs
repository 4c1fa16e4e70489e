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
        private static readonly string PastaPDF = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        private static string Texto(string pdf)
        {
            Process processo = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string texto = processo.StandardOutput.ReadToEnd();
            processo.WaitForExit();
            return Regex.Replace(texto, @"\s+", " ");
        }

        /// <summary>Runs the print and returns the text of the PDF that the CUPS-PDF printer wrote.</summary>
        private static string TextoImpresso(Action imprimir)
        {
            Directory.CreateDirectory(PastaPDF);
            string[] antes = Directory.GetFiles(PastaPDF);
            imprimir();
            string pdf = null;
            Assert.True(Apoio.Esperar(() => (pdf = Directory.GetFiles(PastaPDF).Except(antes).FirstOrDefault()) != null && new FileInfo(pdf).Length > 0, 30));
            System.Threading.Thread.Sleep(1000);
            return Texto(pdf);
        }

        private static frmNFe NotaComBackup(int numero, int itens = 1)
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string path = "/tmp/NF-e/Saida/nfe" + numero + ".xml";
            File.Move(Apoio.CriarNFe(numero, itens: itens), path);
            Apoio.CriarNFeProc(path, "/tmp/NF-e/Backup");
            Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text = path;
            Apoio.DefinirCampo(form, "pathBackup", "/tmp/NF-e/Backup");
            Apoio.DefinirConfig("DiretorioBackup", "/tmp/NF-e/Backup");
            return form;
        }

        [Fact]
        public void ImprimirDanfeAutorizadaGeraPdfComChaveCNPJETotais()
        {
            frmNFe form = NotaComBackup(70);
            string texto = TextoImpresso(() => Apoio.Chamar(form, "btnImprimir_Click", null, null));

            string chaveNFe = Apoio.Chave("/tmp/NF-e/Saida/nfe70.xml");
            Assert.Contains(string.Join(" ", Enumerable.Range(0, 11).Select(i => chaveNFe.Substring(i * 4, 4))), texto);
            Assert.Contains("11.222.333/0001-81", texto);
            Assert.Contains("ValorTotalNota: 10,00", texto);
            Assert.Contains("135260000000001 14/12/2026 10:20:30", texto);
            form.Close();
        }

        [Fact]
        public void ContingenciaImprimeDadosAdicionaisENotaNormalERecusada()
        {
            Apoio.Preparar();
            string path = Apoio.CriarNFe(71, tpEmis: "2", dataEmissao: new DateTime(2026, 12, 14));

            string texto = TextoImpresso(() =>
            {
                using (Imprimir imprimir = new Imprimir())
                    imprimir.ImprimirDANFE(new DANFE(path, "2", 1, 1).RelatorioDANFE, false);
            });

            // cUF of the recipient, tpEmis, recipient CNPJ, total in centavos, ICMS and ST flags, day, check digit.
            Assert.Contains("3324 4555 6660 0019 0000 0000 0001 0001 2149", texto);
            Exception erro = Assert.ThrowsAny<Exception>(() => new DANFE(Apoio.CriarNFe(72), "2", 1, 1));
            Assert.Contains("é necessária uma nota fiscal emitida em forma de contingência", erro.Message);
        }

        [Fact]
        public void DozeItensDaoDuasFolhasEmPdfsSeparadosEVisualizacao()
        {
            frmNFe form = NotaComBackup(73, 12);
            Assert.Equal(2, DANFE.QuantidadePaginas("/tmp/NF-e/Saida/nfe73.xml"));

            string[] pdfs = (string[])Apoio.Chamar(form, "SalvarDANFE", "/tmp/NF-e/Saida/nfe73.xml", "1");

            Assert.Equal(2, pdfs.Length);
            string folha1 = Texto(pdfs[0]), folha2 = Texto(pdfs[1]);
            Assert.Contains("Produto de teste numero 11", folha1);
            Assert.DoesNotContain("numero 12", folha1);
            Assert.Contains("Produto de teste numero 12", folha2);
            Assert.DoesNotContain("numero 11", folha2);

            int folhas = 0;
            Apoio.AoAbrir<frmDANFE>(f => { folhas = Apoio.Controles(f).OfType<ReportViewer>().Count(v => v.LocalReport.ObterParametros().Length > 0); f.Close(); });
            Apoio.Chamar(form, "mnuVisualizarDANFE_Click", null, null);
            Assert.Equal(2, folhas);
            form.Close();
        }

    }
}
