/*
 * Tests for sending the backup to the local server, downloading a note from it and listing missing
 * numbers of a series. The shared helper copies generated notes into the server folder under the
 * emitter CNPJ, saves a configuration named Matriz with download enabled and selects it on a new
 * form. Download tests then type a number and series and call the handlers by name, while dialogs
 * are filled through callbacks registered before the handler runs.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NF_e.Testes
{
    public class ServicosTestes
    {
        /// <summary>
        /// Each numero becomes notaN.xml on the server; the configuration is saved before the form
        /// is created, and then that new form is set to the Matriz entry.
        /// </summary>
        private static frmNFe ComConfiguracaoDeDownload(params int[] notasNoServidor)
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            string pasta = Path.Combine(Apoio.PastaServidor, Apoio.CNPJEmitente);
            Directory.CreateDirectory(pasta);
            foreach (int numero in notasNoServidor)
                File.Move(Apoio.CriarNFe(numero), Path.Combine(pasta, "nota" + numero + ".xml"));
            Utilidades.SalvarConfiguracao(new DadosConfiguracao
            {
                UsaDownloadNFe = true,
                _DadosConfiguracao = { new DadosConfiguracao._DadosConfiguracaoRow { Apelido = "Matriz", URLDownloadNFe = Apoio.UrlServidor, SubpastaDownloadNFe = Apoio.CNPJEmitente } }
            });
            frmNFe form = Apoio.NovoFormulario();
            Apoio.Campo<ComboBox>(form, "cpoSelecaoConfiguracao").SelectedItem = "Matriz";
            return form;
        }

        [Fact]
        public void BackupNoServidorEProtocoloDoDanfeVindoDele()
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            frmNFe form = Apoio.NovoFormulario();
            // Adds urlBackup pointing at the test server, so the backup goes there instead of the
            // local folder.
            Assert.True(Apoio.Assinar(form, Apoio.CriarNFe(30, extras: "<pathBackup>/tmp/NF-e/Backup</pathBackup><urlBackup>127.0.0.1:8790/ServiceNFe.asmx</urlBackup>")));
            Apoio.Transmitir(form);

            Assert.False(File.Exists("/tmp/NF-e/Backup/nfe30.xml"));
            string copia = File.ReadAllText(Path.Combine(Apoio.PastaServidor, "nfe30.xml"));
            Assert.Contains("<nfeProc", copia);

            // DANFE gets the signed path and the form's private backup folder and URL.
            DANFE danfe = new DANFE(Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text, 1, 1, Apoio.Campo<string>(form, "pathBackup"), Apoio.Campo<string>(form, "urlBackup"));
            // Takes the 15 characters after the first nProt tag in the server copy; finding them
            // in the DANFE text shows the protocol came from that copy.
            string nProt = copia.Split(new[] { "<nProt>" }, 0)[1].Substring(0, 15);
            Assert.Contains("ProtocoloAutorizacao: " + nProt + " ", DanfeTestes.Texto(danfe.RelatorioDANFE));
            form.Close();
        }

        [Fact]
        public void DownloadGravaANotaNaEntradaENumeroDesconhecidoAvisa()
        {
            frmNFe form = ComConfiguracaoDeDownload(31);
            Apoio.Campo<TextBox>(form, "cpoNumeroNF").Text = "31";
            Apoio.Campo<TextBox>(form, "cpoSerieNF").Text = "1";

            Apoio.Chamar(form, "btnDownloadNFe_Click", null, null);

            string path = Apoio.Campo<TextBox>(form, "txtNFeAssinar").Text;
            // The downloaded note lands in /tmp/NF-e/Entrada, its path is shown in txtNFeAssinar
            // and its content equals the server's file byte for byte.
            Assert.Equal("/tmp/NF-e/Entrada", Path.GetDirectoryName(path));
            Assert.Equal(File.ReadAllText(Path.Combine(Apoio.PastaServidor, Apoio.CNPJEmitente, "nota31.xml")), File.ReadAllText(path));

            Apoio.Campo<TextBox>(form, "cpoNumeroNF").Text = "32";
            // Captures the next message box before the click; number 32 is not on the server, so
            // the call warns and writes Erro.txt.
            var mensagem = Apoio.AoAbrirMensagem();
            Apoio.Chamar(form, "btnDownloadNFe_Click", null, null);
            Assert.Contains("Não foi possível encontrar uma nota fiscal no servidor", mensagem.ToString());
            Assert.Contains("Número: 32", mensagem.ToString());
            Assert.True(File.Exists("/tmp/NF-e/Entrada/Erro.txt"));
            form.Close();
        }

        [Fact]
        public void ConsultaDeNumerosAusentesListaAsLacunasDaSerie()
        {
            // The server holds 41, 42 and 45, so the gaps in the series are 43 and 44.
            frmNFe form = ComConfiguracaoDeDownload(41, 42, 45);
            object[] ausentes = null;
            Apoio.AoAbrir<frmConsultaNumeracaoAusente>(f =>
            {
                Apoio.Campo<TextBox>(f, "txtSerie").Text = "1";
                Apoio.Campo<Button>(f, "btnConsultar").PerformClick();
                ListBox lista = Apoio.Campo<ListBox>(f, "lstNumerosAusentes");
                // Waits until the list is filled, then copies its items as strings before the
                // dialog closes, so the assertion after the call can use them.
                Apoio.Esperar(() => lista.Items.Count > 0);
                ausentes = lista.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                f.Close();
            });

            Apoio.Chamar(form, "mnuConsultarNumerosAusentes_Click", null, null);

            Assert.Equal(new object[] { "43", "44" }, ausentes);
            form.Close();
        }
    }
}
