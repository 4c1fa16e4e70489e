/*
 * Tests of saved configurations and the Pendências report. Apoio.AoAbrir registers a callback for
 * a form before the menu click that opens it, so the callback can fill or read that form's
 * controls. The saved data is read back through Utilidades, which looks up each setting by its
 * nickname (apelido). A second test shows that pending notes are worked out from the procNFe files
 * found in the configured backup folder.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NF_e.Testes
{
    public class ConfiguracaoTestes
    {
        [Fact]
        public void ConfiguracaoSalvaVoltaPorUtilidadesEMostraOsCamposDeDownload()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            // The NF number field stays hidden until a configuration with NF-e download is saved.
            Assert.False(Apoio.Campo<TextBox>(form, "cpoNumeroNF").Visible);
            // The callback must be registered before mnuConfiguracao_Click, because the dialog
            // opens inside that handler.
            Apoio.AoAbrir<FrmConfiguracao>(f =>
            {
                Apoio.Campo<TextBox>(f, "txtApelido").Text = "Filial";
                Apoio.Campo<TextBox>(f, "txtCaminhoBackup").Text = "/tmp/NF-e/Backup";
                Apoio.Campo<TextBox>(f, "txtURLBackupNFe").Text = Apoio.UrlServidor;
                Apoio.Campo<TextBox>(f, "txtSubpastaDownloadNFe").Text = Apoio.CNPJEmitente;
                Apoio.Campo<TextBox>(f, "txtEmailRemetente").Text = "nfe@emitente.com.br";
                Apoio.Campo<CheckBox>(f, "chkUsaDownloadNFe").Checked = true;
                Apoio.Chamar(f, "btnSalvar_Click", null, null);
                f.Close();
            });

            Apoio.Chamar(form, "mnuConfiguracao_Click", null, null);

            Assert.Equal(new[] { "Filial" }, Utilidades.ApelidosConfiguracoesExistentes);
            Assert.Equal("/tmp/NF-e/Backup", Utilidades.CaminhoBackup("Filial"));
            Assert.Equal(Apoio.UrlServidor, Utilidades.URLBackupNFe("Filial"));
            Assert.Equal(Apoio.CNPJEmitente, Utilidades.SubpastaDownloadNFe("Filial"));
            Assert.Equal("nfe@emitente.com.br", Utilidades.CarregarConfiguracao()._DadosConfiguracao[0].EmailRemetente);
            // A setting that was never filled reads back as "". An unknown nickname such as
            // "Outra" also gives "" instead of failing.
            Assert.Equal("", Utilidades.URLDownloadNFe("Filial"));
            Assert.Equal("", Utilidades.CaminhoBackup("Outra"));
            // Once a saved configuration enables download, the form shows the NF number field and
            // offers that nickname in the selector.
            Assert.True(Apoio.Campo<TextBox>(form, "cpoNumeroNF").Visible);
            Assert.Equal(new object[] { "Filial" }, Apoio.Campo<ComboBox>(form, "cpoSelecaoConfiguracao").Items.Cast<object>().ToArray());
            form.Close();
        }

        [Fact]
        public void PendenciasSemBackupAvisaEComBackupListaAsNotasQueFaltam()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            // The returned object captures the text of the next message box; ToString() gives that
            // text.
            var mensagem = Apoio.AoAbrirMensagem();
            Apoio.Chamar(form, "mnuPendencias_Click", null, null);
            // With no backup folder configured, the report only warns and lists nothing.
            Assert.Contains("Não foi configurado o backup dos arquivos eletrônicos", mensagem.ToString());
            form.Close();

            Directory.CreateDirectory("/tmp/NF-e/Backup");
            // The random cNF does not follow nNF.
            foreach (int numero in new[] { 1, 2, 5, 10 })
                Apoio.CriarNFeProc(Apoio.CriarNFe(numero, cNF: (90 - numero).ToString("00000000")), "/tmp/NF-e/Backup");
            // The configuration is saved before a new form is created, because the form fills its
            // selector from the saved file when it starts.
            Utilidades.SalvarConfiguracao(new DadosConfiguracao { _DadosConfiguracao = { new DadosConfiguracao._DadosConfiguracaoRow { Apelido = "Matriz", CaminhoBackup = "/tmp/NF-e/Backup" } } });
            form = Apoio.NovoFormulario();
            // Selecting the nickname makes the report use that configuration's backup folder.
            Apoio.Campo<ComboBox>(form, "cpoSelecaoConfiguracao").SelectedItem = "Matriz";
            object[] faltam = null;
            Apoio.AoAbrir<frmPendencias>(f =>
            {
                faltam = Apoio.Campo<ListBox>(f, "lstNotaFiscalSaida").Items.Cast<object>().ToArray();
                f.Close();
            });

            Apoio.Chamar(form, "mnuPendencias_Click", null, null);

            // The notes present are 1, 2, 5 and 10, so the report lists the gaps between 1 and 10,
            // that is 3, 4, 6, 7, 8 and 9. Each is shown as number-series, with series 1.
            Assert.Equal(new object[] { "3-1", "4-1", "6-1", "7-1", "8-1", "9-1" }, faltam);
            form.Close();
        }
    }
}
