/*
 * Tests of the dialogs behind frmNFe's menu actions. Apoio.AoAbrir runs a callback when a given
 * dialog opens, so the test can fill the dialog or close it with a DialogResult. The form's
 * private handlers are then invoked through Apoio.Chamar, and the outcome is checked in the form's
 * log or in the exe's appSettings. The settings are read again with
 * ConfigurationManager.OpenExeConfiguration, so the value that was saved to disk is what gets
 * checked.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NF_e.Testes
{
    public class DialogosTestes
    {
        [Fact]
        public void CancelamentoSemJustificativaEInutilizacaoComCampoVazioNaoProsseguem()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string path = Apoio.CriarNFe(50);
            File.Move(path, "/tmp/NF-e/Saida/nfe50.xml");
            Apoio.Campo<TextBox>(form, "txtNFeAssinada").Text = "/tmp/NF-e/Saida/nfe50.xml";
            string numero = null;
            // The dialog is opened with the note's number and is confirmed with the justification
            // left empty.
            Apoio.AoAbrir<frmCancelar>(f => { numero = f.Numero; f.DialogResult = DialogResult.OK; });
            Apoio.Chamar(form, "Cancelar");
            // The number comes from the signed note in /tmp/NF-e/Saida/nfe50.xml.
            Assert.Equal("50", numero);
            Assert.Contains("A justificativa do cancelamento não foi informado.", Apoio.Log(form));

            Apoio.AoAbrir<frmInutilizacaoNumeracao>(f =>
            {
                Apoio.Campo<ComboBox>(f, "cboUF").SelectedItem = "SP";
                Apoio.Campo<TextBox>(f, "txtCNPJ").Text = "11.222.333/0001-81";
                Apoio.Campo<TextBox>(f, "txtSerie").Text = "1";
                Apoio.Campo<TextBox>(f, "txtNumeroInicial").Text = "10";
                Apoio.Campo<TextBox>(f, "txtNumeroFinal").Text = "12";
                // The UF property returns the numeric state code for the chosen state, 35 for SP.
                // CNPJ returns Apoio.CNPJEmitente for the masked text typed in.
                Assert.Equal("35", f.UF);
                Assert.Equal(Apoio.CNPJEmitente, f.CNPJ);
                // The dialog is confirmed while one of its fields is still empty, so the form
                // refuses to go on.
                f.DialogResult = DialogResult.OK;
            });
            Apoio.Chamar(form, "InutilizacaoNumeracao");
            Assert.Contains("Todos os campos do formulário de Inutilização de Numeração deverão ser preenchidos.", Apoio.Log(form));
            form.Close();
        }

        [Fact]
        public void StatusCanceladoNadaFazESemUFAvisa()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            string log = Apoio.Log(form);
            // Cancelling the status dialog must leave the log exactly as it was.
            Apoio.AoAbrir<frmConsultaStatus>(f => f.DialogResult = DialogResult.Cancel);
            Apoio.Chamar(form, "mnuConsultarStatusServico_Click", null, null);
            Assert.Equal(log, Apoio.Log(form));

            // Confirming without choosing a UF logs a warning instead of querying the service.
            Apoio.AoAbrir<frmConsultaStatus>(f => f.DialogResult = DialogResult.OK);
            Apoio.Chamar(form, "mnuConsultarStatusServico_Click", null, null);
            Assert.Contains("Para consultar o status do serviço é necessário selecionar uma UF.", Apoio.Log(form));
            form.Close();
        }

        [Fact]
        public void ListaDeContingenciaEImpressoraEscolhida()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            // DANFEContingencia.xml lists the file names of the contingency notes; the dialog
            // shows them in the same order.
            File.WriteAllText("/tmp/NF-e/Saida/DANFEContingencia.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><NotasFiscais><NFe>nfe60.xml</NFe><NFe>nfe61.xml</NFe></NotasFiscais>");
            object[] notas = null;
            Apoio.AoAbrir<frmNotasFiscaisContingencia>(f => { notas = Apoio.Campo<ListBox>(f, "lstNotasFiscais").Items.Cast<object>().ToArray(); f.Close(); });
            Apoio.Chamar(form, "mnuNotasFiscaisImpressasContingencia_Click", null, null);
            Assert.Equal(new object[] { "nfe60.xml", "nfe61.xml" }, notas);

            Apoio.AoAbrir<frmSelecionarImpressora>(f =>
            {
                // Choosing a printer and pressing OK saves it as ImpressoraPadrao in the exe's
                // appSettings.
                Apoio.Campo<ListBox>(f, "lstImpressoras").SelectedItem = "PDF";
                Apoio.Campo<Button>(f, "btnOK").PerformClick();
            });
            Apoio.Chamar(form, "mnuSelecionarImpressora_Click", null, null);
            Assert.Equal("PDF", ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ImpressoraPadrao"].Value);
            form.Close();
        }

        [Fact]
        public void CertificadoEscolhidoGravaONumeroDeSerieECancelarNadaMuda()
        {
            Apoio.Preparar();
            // The setting is cleared so that both outcomes can be told apart: Cancel leaves it
            // empty, and OK fills it.
            Apoio.DefinirConfig("Certificado", string.Empty);
            frmNFe form = Apoio.NovoFormulario();
            // The certificate selection window is found by its title, since it is not one of the
            // program's own form types.
            Func<Form, bool> seletor = f => f.Text == "Certificado(s) Digital(is) disponível(is)";
            Apoio.AoAbrir(seletor, f => Apoio.Controles(f).OfType<Button>().First(b => b.Text == "Cancelar").PerformClick());
            Apoio.Chamar(form, "mnuSelecionarCertificado_Click", null, null);
            Assert.Equal(string.Empty, Certificado());

            Apoio.AoAbrir(seletor, f =>
            {
                // The test certificate is picked from the list by its display text "NF-e Teste".
                Apoio.Controles(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "NF-e Teste").Selected = true;
                Apoio.Controles(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            Apoio.Chamar(form, "mnuSelecionarCertificado_Click", null, null);
            Assert.Equal(Apoio.NumeroSerieCertificado(), Certificado());
            form.Close();
        }

        private static string Certificado()
        {
            // The exe configuration is opened again on each call, so it reflects what was saved to
            // disk.
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["Certificado"].Value;
        }
    }
}
