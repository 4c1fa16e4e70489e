/*
 * xUnit tests that run the NF-e form against a local test server, which each test starts first
 * through the helper. A generated note is signed and then transmitted, and the tests check the log
 * text, the files under /tmp/NF-e and whether the print button is enabled. Separate tests cover
 * rejection after tampering, cancellation with a backup of the cancelled note, voiding a number
 * range and a service status query. Forms and dialogs are driven through helper calls that set
 * private fields and invoke handlers by name. Each test that opens a form closes it at the end.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace NF_e.Testes
{
    public class SefazTestes
    {
        /// <summary>
        /// XML fragment passed as extras to CriarNFe so the generated note carries a backup folder;
        /// the tests then look for nfeN.xml in /tmp/NF-e/Backup.
        /// </summary>
        private const string Backup = "<pathBackup>/tmp/NF-e/Backup</pathBackup>";

        /// <summary>
        /// Prepares, starts the server, signs note numero with the backup folder, asserts signing
        /// succeeded and transmits; the caller owns the returned form and must Close it.
        /// </summary>
        private static frmNFe Autorizar(int numero)
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            frmNFe form = Apoio.NovoFormulario();
            Assert.True(Apoio.Assinar(form, Apoio.CriarNFe(numero, extras: Backup)));
            Apoio.Transmitir(form);
            return form;
        }

        [Fact]
        public void TransmitirAutorizaGravaArquivosEBackupEReenvioSoProcessaRetorno()
        {
            frmNFe form = Autorizar(20);

            // Lot id is the emitter CNPJ plus a fixed 15-digit suffix, which here ends in 20, the
            // note number; it names the -env-lot and -rec files checked below.
            string idLote = Apoio.CNPJEmitente + "100000000000020";
            Assert.Contains("Autorizado o uso da NF-e", Apoio.Log(form));
            Assert.True(File.Exists("/tmp/NF-e/Saida/" + idLote + "-env-lot.xml"));
            Assert.True(File.Exists("/tmp/NF-e/Resultado/" + idLote + "-rec.xml"));
            // Single() also asserts that exactly one processed receipt exists at this point.
            string proRec = Directory.GetFiles("/tmp/NF-e/Resultado", "*-pro-rec.xml").Single();
            XmlDocument backup = new XmlDocument();
            backup.Load("/tmp/NF-e/Backup/nfe20.xml");
            // An nfeProc root with cStat 100 shows that the backup holds the note wrapped with its
            // authorisation, not the bare signed note.
            Assert.Equal("nfeProc", backup.DocumentElement.Name);
            Assert.Equal("100", backup.GetElementsByTagName("cStat").Item(0).InnerText);
            Assert.True(Apoio.Campo<Button>(form, "btnImprimir").Enabled);

            // After another note is sent in the same session, this one with its receipt saved asks
            // only for its own return.
            File.Delete(proRec);
            Assert.True(Apoio.Assinar(form, Apoio.CriarNFe(23, extras: Backup)));
            Apoio.Transmitir(form);
            // Points the signed-note field back at the already authorised nfe20; because proRec
            // was deleted first, its reappearance proves the return-only path rewrote it.
            Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text = "/tmp/NF-e/Saida/nfe20.xml";
            Apoio.Chamar(form, "TransmitirXML");
            Assert.Contains("Apenas o processamento de retorno será realizado.", Apoio.Log(form));
            Assert.True(File.Exists(proRec));
            form.Close();
        }

        [Fact]
        public void NotaAlteradaDepoisDeAssinadaERejeitada()
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            frmNFe form = Apoio.NovoFormulario();
            Assert.True(Apoio.Assinar(form, Apoio.CriarNFe(21, extras: Backup)));
            // Lowers vNF after signing, so the digest no longer matches the content and the server
            // must reject the note.
            File.WriteAllText("/tmp/NF-e/Saida/nfe21.xml", File.ReadAllText("/tmp/NF-e/Saida/nfe21.xml").Replace("<vNF>10.00</vNF>", "<vNF>1.00</vNF>"));

            Apoio.Transmitir(form);

            Assert.Contains("Rejeição: Assinatura difere do calculado", Apoio.Log(form));
            // A rejected note leaves no backup copy and printing stays disabled.
            Assert.False(File.Exists("/tmp/NF-e/Backup/nfe21.xml"));
            Assert.False(Apoio.Campo<Button>(form, "btnImprimir").Enabled);
            form.Close();
        }

        [Fact]
        public void CancelarNotaAutorizadaGravaProcCancNFe()
        {
            frmNFe form = Autorizar(22);
            // Registered before Cancelar is called so that the dialog, once opened, gets a
            // justification and closes with OK.
            Apoio.AoAbrir<frmCancelar>(f =>
            {
                Apoio.Campo<TextBox>(f, "txtJustificativa").Text = "Pedido cancelado pelo cliente";
                f.DialogResult = DialogResult.OK;
            });

            Apoio.Chamar(form, "Cancelar");

            Assert.Contains("Cancelamento de NF-e homologado", Apoio.Log(form));
            XmlDocument procCanc = new XmlDocument();
            procCanc.Load("/tmp/NF-e/Backup/NFE22-CANCELADA.XML");
            Assert.Equal("procCancNFe", procCanc.DocumentElement.Name);
            // Exactly one Signature element is expected in the cancellation record.
            Assert.Equal(1, procCanc.GetElementsByTagName("Signature").Count);
            Assert.Equal("101", procCanc.GetElementsByTagName("cStat").Item(0).InnerText);

            // Backup NF-e > Cancelada, from the step after the licence check: the note is now 101.
            string chave = Apoio.Chave("/tmp/NF-e/Saida/nfe22.xml");
            NFe.Consultar.ConsultarNFe(chave, "/tmp/NF-e/Schemas/", "35");
            // The query leaves its result in the static CodigoStatus, which BackupCancelada's path
            // depends on.
            Assert.Equal("101", NFe.Consultar.CodigoStatus);
            Directory.CreateDirectory("/tmp/NF-e/Backup/Canceladas");
            // Redirects the form's private pathBackup to a subfolder, created first, so the copy
            // made by BackupCancelada can be found there.
            Apoio.DefinirCampo(form, "pathBackup", "/tmp/NF-e/Backup/Canceladas");
            Apoio.Chamar(form, "BackupCancelada", chave, "NFE22-CANCELADA.XML");
            Assert.True(File.Exists("/tmp/NF-e/Backup/Canceladas/NFE22-CANCELADA.XML"));
            form.Close();
        }

        [Fact]
        public void InutilizacaoHomologaFaixaERejeitaARepeticao()
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            NFe.InutilizacaoNumeracao.NumeroSerie = Apoio.NumeroSerieCertificado();
            // Built from the same values passed to Inutilizar: 35 and 26 first, then CNPJ, model
            // 55, series 9 padded to 009 and numbers 100 and 110 padded to nine digits.
            string id = "3526" + Apoio.CNPJEmitente + "55" + "009" + "000000100" + "000000110";

            NFe.InutilizacaoNumeracao.Inutilizar("26", "35", Apoio.CNPJEmitente, "55", "9", "100", "110", "Numeracao pulada pelo sistema", "/tmp/NF-e/Resultado/" + id + "-ped-inu.xml", "/tmp/NF-e/Resultado/" + id + "-inu.xml", "/tmp/NF-e/Schemas/");
            // The result is read from the static XMLResultado, which holds only the last call's
            // answer.
            Assert.Equal("102", NFe.InutilizacaoNumeracao.XMLResultado.GetElementsByTagName("cStat").Item(0).InnerText);
            Assert.True(File.Exists("/tmp/NF-e/Resultado/" + id + "-ped-inu.xml"));

            // Range 105–120 overlaps the range 100–110 voided above; the server answers 256, the
            // repetition the test name refers to.
            NFe.InutilizacaoNumeracao.Inutilizar("26", "35", Apoio.CNPJEmitente, "55", "9", "105", "120", "Numeracao pulada pelo sistema", "/tmp/NF-e/Resultado/x-ped-inu.xml", "/tmp/NF-e/Resultado/x-inu.xml", "/tmp/NF-e/Schemas/");
            Assert.Equal("256", NFe.InutilizacaoNumeracao.XMLResultado.GetElementsByTagName("cStat").Item(0).InnerText);
        }

        [Fact]
        public void ConsultaDoStatusDoServicoRegistra107()
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            frmNFe form = Apoio.NovoFormulario();
            // Picks SP and confirms, so that the menu handler, called with null sender and
            // arguments, goes on to query.
            Apoio.AoAbrir<frmConsultaStatus>(f =>
            {
                Apoio.Campo<ComboBox>(f, "cboUF").SelectedItem = "SP";
                f.DialogResult = DialogResult.OK;
            });

            Apoio.Chamar(form, "mnuConsultarStatusServico_Click", null, null);

            Assert.Contains("107 - Serviço em Operação", Apoio.Log(form));
            form.Close();
        }
    }
}
