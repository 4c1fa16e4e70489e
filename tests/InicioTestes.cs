/*
 * Tests of frmNFe's start and close. On start, the form recreates the missing work folders and
 * fills the selector from the saved configurations. On close, it writes its settings to
 * /config.xml, and a later start copies any empty setting back from that file. Other tests pick a
 * note through the file dialog and check that each action stops with its own log message.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace NF_e.Testes
{
    public class InicioTestes
    {
        [Fact]
        public void InicioCriaPastasPreencheSeletorEFechamentoGuardaConfigXml()
        {
            Apoio.Preparar();
            // The input folder is deleted so the test can see that the form's start creates it
            // again.
            Directory.Delete("/tmp/NF-e/Entrada", true);
            Utilidades.SalvarConfiguracao(new DadosConfiguracao { _DadosConfiguracao = { new DadosConfiguracao._DadosConfiguracaoRow { Apelido = "Matriz" } } });

            frmNFe form = Apoio.NovoFormulario();

            Assert.True(Directory.Exists("/tmp/NF-e/Entrada"));
            Assert.Equal(new object[] { "Matriz" }, Apoio.Campo<ComboBox>(form, "cpoSelecaoConfiguracao").Items.Cast<object>().ToArray());
            float tamanho = Apoio.Campo<TextBox>(form, "txtLog").Font.Size;
            Apoio.Chamar(form, "mnuAumentar_Click", null, null);
            // mnuAumentar and mnuDiminuir change the log font by one point each, so one click of
            // each returns to the starting size.
            Assert.Equal(tamanho + 1, Apoio.Campo<TextBox>(form, "txtLog").Font.Size);
            Apoio.Chamar(form, "mnuDiminuir_Click", null, null);
            Assert.Equal(tamanho, Apoio.Campo<TextBox>(form, "txtLog").Font.Size);

            form.Close();
            XmlDocument config = new XmlDocument();
            config.Load("/config.xml");
            // Closing the form writes the current certificate serial number and the listed keys to
            // /config.xml.
            Assert.Equal(Apoio.NumeroSerieCertificado(), config.GetElementsByTagName("Certificado").Item(0).InnerText);
            foreach (string chave in new[] { "DiretorioBackup", "ImpressoraPadrao", "WebServiceBackup" })
                Assert.Equal(1, config.GetElementsByTagName(chave).Count);

            // The next start fills an empty key from config.xml into the program's settings, and with
            // VerificarPendencias it opens Pendências, which says no backup is configured.
            Apoio.DefinirConfig("Certificado", string.Empty);
            Apoio.DefinirConfig("VerificarPendencias", "true");
            var mensagem = Apoio.AoAbrirMensagem();
            Apoio.NovoFormulario().Close();
            Assert.Contains("A verificação de pendências foi cancelada.", mensagem.ToString());
            Assert.Equal(Apoio.NumeroSerieCertificado(), ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["Certificado"].Value);
        }

        [Fact]
        public void AbrirNFeSelecionaONotaParaAssinar()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string path = Apoio.CriarNFe(1);
            // The next open-file dialog returns this path, so the handler selects it without user
            // input.
            Apoio.AoAbrirArquivo(path);

            Apoio.Chamar(form, "btnAbrirNFe_Click", null, null);

            Assert.Equal(path, Apoio.Campo<TextBox>(form, "txtNFeAssinar").Text);
            Assert.Contains("NF-e a assinar selecionada.", Apoio.Log(form));
            form.Close();
        }

        [Fact]
        public void CadaTarefaParaNaVerificacaoDeLicencaComSuaMensagem()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string path = Apoio.CriarNFe(2);
            // The note is placed in the field directly; signing still refuses, the input file
            // stays, and nothing is written to Saida.
            Apoio.Campo<TextBox>(form, "txtNFeAssinar").Text = path;
            Apoio.Chamar(form, "btnAssinar_Click", null, null);
            Assert.Contains("NF-e não foi assinada.", Apoio.Log(form));
            Assert.True(File.Exists(path));
            Assert.Empty(Directory.GetFiles("/tmp/NF-e/Saida"));

            File.Copy(path, "/tmp/NF-e/Saida/nfe2.xml");
            Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text = "/tmp/NF-e/Saida/nfe2.xml";
            // The backup, SMTP and e-mail fields are filled so that these settings are present
            // when each action runs.
            Apoio.DefinirCampo(form, "pathBackup", "/tmp/NF-e/Backup");
            Apoio.DefinirCampo(form, "smtp", "127.0.0.1");
            Apoio.DefinirCampo(form, "email", "nfe@emitente.com.br");
            Apoio.Chamar(form, "btnTransmitir_Click", null, null);
            Assert.Contains("A transferência não foi concluída.", Apoio.Log(form));
            Apoio.Chamar(form, "mnuCancelar_Click", null, null);
            Assert.Contains("O cancelamento da NF-e não foi realizado.", Apoio.Log(form));
            Apoio.Chamar(form, "mnuBackupNFeAutorizada_Click", null, null);
            Assert.Contains("O backup da NF-e não será realizado.", Apoio.Log(form));
            Apoio.Chamar(form, "mnuBackupNFeCancelada_Click", null, null);
            Assert.Contains("O backup da NF-e cancelada não será realizado.", Apoio.Log(form));
            Apoio.Chamar(form, "mnuImprimirDANFEContingencia_Click", null, null);
            Assert.Contains("A impressão do DANFE de contingência não será realizada.", Apoio.Log(form));
            // None of the refused actions writes anything to Resultado.
            Assert.Empty(Directory.GetFiles("/tmp/NF-e/Resultado"));

            Apoio.DefinirConfig("DiretorioBackup", "/tmp/NF-e/Backup");
            // The file dialog returns a procNFe in the configured backup folder, and reprinting
            // still stops with its own message.
            Apoio.AoAbrirArquivo(Apoio.CriarNFeProc(path, "/tmp/NF-e/Backup"));
            Apoio.Chamar(form, "mnuReimprimirDANFE_Click", null, null);
            Assert.Contains("A reimpressão do DANFE não será realizada.", Apoio.Log(form));
            form.Close();
        }
    }
}
