using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NF_e.Testes
{
    /// <summary>
    /// What the tests share: the program's settings (src/App.config), the working folders under
    /// /tmp/NF-e, the test certificate, a sample NF-e 2.00, the stand-in server, the SMTP receiver
    /// and a way to answer the dialogs that the program opens.
    /// </summary>
    public static class Apoio
    {
        public const string CNPJEmitente = "11222333000181";
        public const string PastaServidor = "/tmp/NF-e-servidor";
        public const string PastaCorreio = "/tmp/NF-e-correio";
        public const string UrlServidor = "http://127.0.0.1:8790/ServiceNFe.asmx";
        private static int sequencia = new Random().Next(1000000);
        private static System.Net.HttpListener servidor;

        static Apoio()
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            // Mono's System.Web.Services puts its own configuration system in place at the first web-service
            // proxy; in the test host that one doesn't read this assembly's settings, so the first proxy is
            // made here and the usual configuration system is put back for good.
            FieldInfo campo = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            string entrada = ConfigurationManager.AppSettings["DiretorioEntrada"];
            object sistema = campo.GetValue(null);
            new NF_e.backup.ServiceNFe().Dispose();
            campo.SetValue(null, sistema);
        }

        public static string Pasta(string chave)
        {
            return ConfigurationManager.AppSettings[chave] + "/";
        }

        /// <summary>
        /// Each test starts from empty working folders, the shipped settings with the test
        /// certificate and no wait between the SEFAZ calls, no configurations and no config.xml.
        /// </summary>
        public static void Preparar()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            foreach (string chave in new[] { "DiretorioBackupLocal", "DiretorioCanceladas", "DiretorioEntrada", "DiretorioRejeitados", "DiretorioResultado", "DiretorioSaida", "DiretorioBackup" })
            {
                string pasta = chave == "DiretorioBackup" ? "/tmp/NF-e/Backup" : ConfigurationManager.AppSettings[chave];
                if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
                Directory.CreateDirectory(pasta);
            }
            if (Directory.Exists(PastaServidor))
            {
                foreach (string pasta in Directory.GetDirectories(PastaServidor)) Directory.Delete(pasta, true);
                foreach (string arquivo in Directory.GetFiles(PastaServidor)) File.Delete(arquivo);
            }
            Directory.CreateDirectory(Pasta("DiretorioSchema"));
            foreach (string xsd in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas")))
                File.Copy(xsd, Pasta("DiretorioSchema") + Path.GetFileName(xsd), true);
            foreach (string arquivo in new[] { "/config.xml", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuracao.xml") })
                if (File.Exists(arquivo)) File.Delete(arquivo);

            DefinirConfig("Certificado", NumeroSerieCertificado());
            DefinirConfig("DiretorioBackup", string.Empty);
            DefinirConfig("ImpressoraPadrao", string.Empty);
            DefinirConfig("WebServiceBackup", string.Empty);
            DefinirConfig("TempoRetorno", "0");
            DefinirConfig("VerificarPendencias", "false");
        }

        public static void DefinirConfig(string chave, string valor)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings[chave].Value = valor;
            config.Save(ConfigurationSaveMode.Modified);
            RecarregarConfig();
        }

        /// <summary>
        /// Mono's RefreshSection does nothing, so AppSettings keeps what it first read; dropping
        /// the cached configuration makes the next read see the saved file, as on .NET.
        /// </summary>
        public static void RecarregarConfig()
        {
            object sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            sistema.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sistema, null);
        }

        /// <summary>The certificate that .ci/run installs (tests/certificado.sh).</summary>
        public static string NumeroSerieCertificado()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 certificado = store.Certificates.Cast<X509Certificate2>().First(c => c.Subject.Contains("CN=NF-e Teste"));
            store.Close();
            return certificado.GetSerialNumberString();
        }

        public static frmNFe NovoFormulario()
        {
            frmNFe form = new frmNFe();
            form.Show();
            return form;
        }

        /// <summary>
        /// Assinar from the step after the licence check: the handler's calls that follow it, in
        /// its order, on the note selected as a user would.
        /// </summary>
        public static bool Assinar(frmNFe form, string path)
        {
            Campo<TextBox>(form, "txtNFeAssinar").Text = path;
            System.Xml.XmlDocument documento = new System.Xml.XmlDocument();
            documento.Load(path);
            foreach (string metodo in new[] { "RemoverTagBackup", "RemoverTagEmail", "RemoverTagEmailDestinatario", "RemoverTagEmailTransportador" })
                Chamar(form, metodo, documento);
            if (!(bool)Chamar(form, "AssinarXML")) return false;
            Chamar(form, "SalvarXML");
            return (bool)Chamar(form, "ValidarXML");
        }

        /// <summary>Transmitir from the step after the licence check, as btnTransmitir_Click goes on.</summary>
        public static void Transmitir(frmNFe form)
        {
            if ((bool)Chamar(form, "PermitidoTransferir") && (bool)Chamar(form, "ValidarXML"))
            {
                Chamar(form, "VerificarXMLRejeitados");
                Chamar(form, "TransmitirXML");
            }
        }

        public static object Chamar(object alvo, string metodo, params object[] argumentos)
        {
            MethodInfo info = alvo.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == metodo && m.GetParameters().Length == argumentos.Length);
            try
            {
                return info.Invoke(alvo, argumentos);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Campo<T>(object alvo, string nome)
        {
            return (T)alvo.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(alvo);
        }

        public static void DefinirCampo(object alvo, string nome, object valor)
        {
            alvo.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(alvo, valor);
        }

        public static string Log(frmNFe form)
        {
            return Campo<TextBox>(form, "txtLog").Text;
        }

        /// <summary>
        /// Answers the next dialog of type T that the program opens, from a timer of the test's own
        /// thread (the dialog's modal loop runs it), as a user would.
        /// </summary>
        public static void AoAbrir<T>(Action<T> acao) where T : Form
        {
            AoAbrir(f => f is T, f => acao((T)f));
        }

        public static void AoAbrir(Func<Form, bool> procurada, Action<Form> acao)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && procurada(f));
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                acao(form);
            };
            timer.Start();
        }

        /// <summary>Picks the file in the next open-file dialog (Mono draws it as a form of its own).</summary>
        public static void AoAbrirArquivo(string path)
        {
            AoAbrir(f => f.GetType().Name == "DialogForm", f =>
            {
                Controles(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Controles(f).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
        }

        public static Control[] Controles(Control pai)
        {
            return pai.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controles(c))).ToArray();
        }

        /// <summary>Closes the next message box and hands back its text.</summary>
        public static StringBuilder AoAbrirMensagem()
        {
            StringBuilder texto = new StringBuilder();
            AoAbrir(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                texto.Append(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                f.Close();
            });
            return texto;
        }

        public static void IniciarServidor()
        {
            if (servidor == null)
                servidor = Servidor.Servidor.Iniciar(8790, PastaServidor);
        }

        /// <summary>Empties the maildir of the SMTP receiver (127.0.0.1:2525, the port in App.config) that tests/executar.sh runs.</summary>
        public static string EsvaziarCorreio()
        {
            foreach (string pasta in new[] { "new", "cur" })
                if (Directory.Exists(Path.Combine(PastaCorreio, pasta)))
                    foreach (string arquivo in Directory.GetFiles(Path.Combine(PastaCorreio, pasta))) File.Delete(arquivo);
            return PastaCorreio;
        }

        /// <summary>Pumps the window's messages until the condition holds (e.g. an async mail was sent).</summary>
        public static bool Esperar(Func<bool> condicao, int segundos = 20)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (!condicao() && DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condicao();
        }

        /// <summary>
        /// Writes an unsigned NF-e 2.00 with a valid access key into DiretorioEntrada and returns
        /// its path. extras are tags for the program (pathBackup, smtp, destEmail, ...), placed
        /// under the root, that the signing step removes.
        /// </summary>
        public static string CriarNFe(int nNF, string serie = "1", string tpEmis = "1", int itens = 1, string extras = "", string tpNF = "1", string cNF = null, DateTime? dataEmissao = null)
        {
            DateTime emissao = dataEmissao ?? DateTime.Today;
            cNF = cNF ?? (++sequencia % 100000000).ToString("00000000");
            string chave = "35" + emissao.ToString("yyMM") + CNPJEmitente + "55" + serie.PadLeft(3, '0') + nNF.ToString("000000000") + tpEmis + cNF;
            chave += DigitoVerificador(chave);

            StringBuilder det = new StringBuilder();
            for (int i = 1; i <= itens; i++)
            {
                det.AppendFormat("<det nItem=\"{0}\"><prod><cProd>P{0:000}</cProd><cEAN/><xProd>Produto de teste numero {0}</xProd><NCM>84713012</NCM><CFOP>5102</CFOP>" +
                    "<uCom>UN</uCom><qCom>1.0000</qCom><vUnCom>10.00</vUnCom><vProd>10.00</vProd><cEANTrib/><uTrib>UN</uTrib><qTrib>1.0000</qTrib><vUnTrib>10.00</vUnTrib><indTot>1</indTot></prod>" +
                    "<imposto><ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>10.00</vBC><pICMS>18.00</pICMS><vICMS>1.80</vICMS></ICMS00></ICMS>" +
                    "<PIS><PISNT><CST>07</CST></PISNT></PIS><COFINS><COFINSNT><CST>07</CST></COFINSNT></COFINS></imposto></det>", i);
            }
            string total = (10 * itens).ToString("0.00", CultureInfo.InvariantCulture);
            string icms = (1.8m * itens).ToString("0.00", CultureInfo.InvariantCulture);
            string contingencia = tpEmis == "1" ? "" : "<dhCont>" + emissao.ToString("yyyy-MM-dd") + "T08:00:00</dhCont><xJust>Falha de comunicacao com a SEFAZ de origem</xJust>";

            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe versao=\"2.00\" Id=\"NFe" + chave + "\">" +
                "<ide><cUF>35</cUF><cNF>" + cNF + "</cNF><natOp>Venda de mercadoria</natOp><indPag>0</indPag><mod>55</mod><serie>" + serie + "</serie><nNF>" + nNF + "</nNF>" +
                "<dEmi>" + emissao.ToString("yyyy-MM-dd") + "</dEmi><dSaiEnt>" + emissao.ToString("yyyy-MM-dd") + "</dSaiEnt><tpNF>" + tpNF + "</tpNF><cMunFG>3550308</cMunFG><tpImp>1</tpImp>" +
                "<tpEmis>" + tpEmis + "</tpEmis><cDV>" + chave.Substring(43) + "</cDV><tpAmb>2</tpAmb><finNFe>1</finNFe><procEmi>0</procEmi><verProc>1.0</verProc>" + contingencia + "</ide>" +
                "<emit><CNPJ>" + CNPJEmitente + "</CNPJ><xNome>Emitente de Teste Ltda</xNome><enderEmit><xLgr>Rua A</xLgr><nro>10</nro><xBairro>Centro</xBairro><cMun>3550308</cMun>" +
                "<xMun>Sao Paulo</xMun><UF>SP</UF><CEP>01001000</CEP><cPais>1058</cPais><xPais>Brasil</xPais><fone>1133334444</fone></enderEmit><IE>111222333444</IE><CRT>3</CRT></emit>" +
                "<dest><CNPJ>44555666000190</CNPJ><xNome>Destinatario de Teste SA</xNome><enderDest><xLgr>Rua B</xLgr><nro>20</nro><xBairro>Centro</xBairro><cMun>3304557</cMun>" +
                "<xMun>Rio de Janeiro</xMun><UF>RJ</UF><CEP>20010000</CEP><cPais>1058</cPais><xPais>Brasil</xPais></enderDest><IE>ISENTO</IE></dest>" +
                det +
                "<total><ICMSTot><vBC>" + total + "</vBC><vICMS>" + icms + "</vICMS><vBCST>0.00</vBCST><vST>0.00</vST><vProd>" + total + "</vProd><vFrete>0.00</vFrete><vSeg>0.00</vSeg>" +
                "<vDesc>0.00</vDesc><vII>0.00</vII><vIPI>0.00</vIPI><vPIS>0.00</vPIS><vCOFINS>0.00</vCOFINS><vOutro>0.00</vOutro><vNF>" + total + "</vNF></ICMSTot></total>" +
                "<transp><modFrete>0</modFrete><transporta><CNPJ>77888999000155</CNPJ><xNome>Transportadora de Teste</xNome><IE>222333444555</IE><xEnder>Rua C, 30</xEnder>" +
                "<xMun>Sao Paulo</xMun><UF>SP</UF></transporta><vol><qVol>1</qVol><esp>CAIXA</esp><pesoL>1.500</pesoL><pesoB>2.000</pesoB></vol></transp>" +
                "<cobr><dup><nDup>" + nNF + "-1</nDup><dVenc>" + emissao.AddDays(30).ToString("yyyy-MM-dd") + "</dVenc><vDup>" + total + "</vDup></dup></cobr>" +
                "<infAdic><infCpl>Nota de teste</infCpl></infAdic></infNFe>" + extras + "</NFe>";

            string path = Pasta("DiretorioEntrada") + "nfe" + nNF + ".xml";
            File.WriteAllText(path, xml, new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// The authorised copy (nfeProc) of a note, with a protocol as the SEFAZ gives it, written
        /// to pasta under the note's file name.
        /// </summary>
        public static string CriarNFeProc(string pathNFe, string pasta)
        {
            string nfe = File.ReadAllText(pathNFe);
            nfe = nfe.Substring(nfe.IndexOf("<NFe"));
            string chave = Chave(pathNFe);
            string path = Path.Combine(pasta, Path.GetFileName(pathNFe));
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">" + nfe +
                "<protNFe versao=\"2.00\"><infProt><tpAmb>2</tpAmb><verAplic>1</verAplic><chNFe>" + chave + "</chNFe><dhRecbto>2026-12-14T10:20:30</dhRecbto>" +
                "<nProt>135260000000001</nProt><digVal>x</digVal><cStat>100</cStat><xMotivo>Autorizado o uso da NF-e</xMotivo></infProt></protNFe></nfeProc>", new UTF8Encoding(false));
            return path;
        }

        /// <summary>The access key of a note (its infNFe Id less "NFe").</summary>
        public static string Chave(string path)
        {
            string xml = File.ReadAllText(path);
            return xml.Substring(xml.IndexOf("Id=\"NFe") + 7, 44);
        }

        public static string DigitoVerificador(string chave43)
        {
            int soma = 0, peso = 2;
            for (int i = chave43.Length - 1; i >= 0; i--)
            {
                soma += (chave43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return (resto < 2 ? 0 : 11 - resto).ToString();
        }
    }
}
