/*
 * Runs the NF-e workflow of the main window. An input XML is picked or downloaded, then signed,
 * validated against a schema and sent as a batch, and the batch result is fetched. An authorized
 * document is then wrapped with its protocol, backed up to a folder or a web service, and e-mailed
 * with DANFE PDF pages. The static classes under NFe return data through properties such as
 * MessagemErro and XMLResultado, which are read right after each call. Files named from the access
 * key, the batch id or the receipt number let a later run skip steps that already finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Deployment.Application;
using System.Net.Mail;
using NF_e.DownloadNFe;

namespace NF_e
{
    public partial class frmNFe : Form
    {
        /// <summary>
        /// Raised with one message string for each progress or status line. The constructor
        /// subscribes frmNFe_AmbienteAlterado before any method raises it, and callers invoke it
        /// without a null check.
        /// </summary>
        public event AmbienteAlterado AmbienteAlterado;
        /// <summary>
        /// True when the backup URL came from the selected configuration rather than from the
        /// signed file. Backup then also writes the local copy, and calls BackupNFeSemCaminho with
        /// the configuration's subfolder instead of BackupNFe.
        /// </summary>
        private bool fazerBackupLocalERemoto;

        /// <summary>
        /// Creates every working folder named in appSettings before anything reads or writes there.
        /// It then restores settings from config.xml and may open the pending-items dialog before
        /// the configuration controls are set up.
        /// </summary>
        public frmNFe()
        {
            InitializeComponent();
            
            // The label text is fixed here and is not changed anywhere else in this class.
            this.lblAmbiente.Text = "AMBIENTE DE HOMOLOGAÇÃO";
            this.AmbienteAlterado += new AmbienteAlterado(frmNFe_AmbienteAlterado);

            this.txtNFeAssinar.BackColor = Color.White;
            this.txtNFeAssinada.BackColor = Color.White;

            // Printing stays disabled until HabilitarImpressao() gets status 100 for the signed
            // NF-e.
            this.HabilitarImpressao(false);

            // Only a ClickOnce network-deployed run shows its version in the title; otherwise the
            // designer title "NF-e" stays.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                this.Text = string.Format("NF-e {0}", ApplicationDeployment.CurrentDeployment.CurrentVersion);

            // Each Diretorio* property passes its appSettings value to ObterPath. A missing key
            // yields null, and ObterPath then throws NullReferenceException, so all seven folder
            // keys must be configured before the form is built.
            if (!Directory.Exists(DiretorioBackupLocal))
                Directory.CreateDirectory(DiretorioBackupLocal);

            if (!Directory.Exists(DiretorioCanceladas))
                Directory.CreateDirectory(DiretorioCanceladas);

            if (!Directory.Exists(DiretorioEntrada))
                Directory.CreateDirectory(DiretorioEntrada);

            if (!Directory.Exists(DiretorioRejeitados))
                Directory.CreateDirectory(DiretorioRejeitados);

            if (!Directory.Exists(DiretorioResultado))
                Directory.CreateDirectory(DiretorioResultado);

            if (!Directory.Exists(DiretorioSaida))
                Directory.CreateDirectory(DiretorioSaida);

            if (!Directory.Exists(DiretorioSchema))
                Directory.CreateDirectory(DiretorioSchema);

            // Copies Certificado, DiretorioBackup, ImpressoraPadrao and WebServiceBackup from
            // config.xml into the executable's configuration wherever they are empty there. This
            // makes them readable before the pending check and any signing.
            this.Reconfigurar();

            // The configuration combo box is filled only afterwards by IniciarSelecaoConfiguracao.
            // At startup, mnuPendencias_Click therefore reads an empty configuration name.
            if (this.VerificarPendencias) this.mnuPendencias_Click(null, null);

            this.ConfigurarModoSelecaoNFe();

            this.IniciarSelecaoConfiguracao();
        }

        /// <summary>
        /// False when the VerificarPendencias key is missing, because Convert.ToBoolean returns
        /// false for null. Also false when the key holds text that is not a boolean, because the
        /// FormatException is swallowed.
        /// </summary>
        private bool VerificarPendencias
        {
            get
            {
                bool retorno = false;

                try
                {
                    retorno = Convert.ToBoolean(ConfigurationManager.AppSettings["VerificarPendencias"]);
                }
                catch { }

                return retorno;
            }
        }

        /// <summary>
        /// config.xml in the Windows system folder mirrors four appSettings keys. Reconfigurar
        /// reads it at startup and frmNFe_FormClosing rewrites it on exit.
        /// </summary>
        private string ArquivoConfig
        {
            get
            {
                return this.ObterPath(Environment.SystemDirectory, "config.xml");
            }
        }

        /// <summary>
        /// Lists, as NFe elements under a NotasFiscais root, the file names of signed notes whose
        /// DANFE was printed in contingency. CriarXMLContingencia creates the file on demand.
        /// </summary>
        private string ArquivoDANFEContingencia
        {
            get
            {
                return this.ObterPath(this.DiretorioSaida, "DANFEContingencia.xml");
            }
        }

        /// <summary>
        /// Log overwrites this file with the latest exception. Many operations delete it before
        /// they start, so it holds only the failure of the most recent one, if any.
        /// </summary>
        private string ArquivoErro
        {
            get
            {
                return this.ObterPath(this.DiretorioEntrada, "Erro.txt");
            }
        }

        /// <summary>
        /// Each folder property re-reads appSettings on every access. The returned path always ends
        /// with a backslash, and the string concatenations with file names below depend on that.
        /// </summary>
        private string DiretorioBackupLocal
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioBackupLocal"], string.Empty);
            }
        }

        private string DiretorioCanceladas
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioCanceladas"], string.Empty);
            }
        }

        private string DiretorioEntrada
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioEntrada"], string.Empty);
            }
        }

        private string DiretorioRejeitados
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioRejeitados"], string.Empty);
            }
        }

        private string DiretorioResultado
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioResultado"], string.Empty);
            }
        }

        private string DiretorioSaida
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioSaida"], string.Empty);
            }
        }

        private string DiretorioSchema
        {
            get
            {
                return this.ObterPath(ConfigurationManager.AppSettings["DiretorioSchema"], string.Empty);
            }
        }

        /// <summary>
        /// Loads the signed file and returns its tpEmis on every access, so callers such as
        /// PermitidoTransferir read it from disk more than once. It throws when no signed file is
        /// set.
        /// </summary>
        private string FormaEmissao
        {
            get
            {
                if (string.IsNullOrEmpty(this.txtNFeAssinada.Text))
                    throw new Exception("NF-e assinada não informada.");

                XmlDocument documento = new XmlDocument();
                documento.Load(this.txtNFeAssinada.Text);
                return this.ObterFormaEmissao(documento);
            }
        }

        /// <summary>
        /// Signing goes through the static NFe.AssinarXML. The certificate serial number from the
        /// Certificado setting is set first, and an empty MessagemErro means success. The signed
        /// document stays in XMLAssinado, which SalvarXML reads, so SalvarXML has to follow a
        /// successful call.
        /// </summary>
        private bool AssinarXML()
        {
            NFe.AssinarXML.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
            NFe.AssinarXML.Assinar(this.txtNFeAssinar.Text);

            if (string.IsNullOrEmpty(NFe.AssinarXML.MessagemErro))
            {
                AmbienteAlterado("NF-e foi assinada com sucesso.");
                return true;
            }
            else
            {
                AmbienteAlterado(NFe.AssinarXML.MessagemErro);
                return false;
            }
        }

        /// <summary>
        /// Reads the emitter's CPF or CNPJ and asks Clientes whether that number is enabled. An
        /// empty or non-numeric value makes Convert.ToInt64 throw FormatException, which is not
        /// caught here.
        /// </summary>
        private bool ClienteHabilitado(string path)
        {
            XmlDocument documento = new XmlDocument();
            documento.Load(path);

            string CNPJCPF = this.CPFCNPJEmitente(documento);

            Clientes Clientes = new Clientes();

            if (!Clientes.ClienteHabilitado(Convert.ToInt64(CNPJCPF)))
                return false;

            return true;
        }

        /// <summary>
        /// Starts from whether tpEmis is "1", then looks up the signed file's name in the
        /// contingency list. The cases are: tpEmis "1" and not listed gives true. tpEmis "1" and
        /// listed gives false, with a message that a DANFE was already printed. Any other tpEmis
        /// gives false unless the name is listed, and true when it is.
        /// </summary>
        private bool PermitidoTransferir()
        {
            bool ehPermitido = this.FormaEmissao == "1";

            // The lookup key is the signed path minus DiretorioSaida, the same key that
            // mnuImprimirDANFEContingencia stores. It assumes the signed file sits directly in
            // DiretorioSaida, which is where SalvarXML puts it.
            string numero = this.txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);

            if (File.Exists(this.ArquivoDANFEContingencia))
            {
                XmlDocument documento = new XmlDocument();
                documento.Load(this.ArquivoDANFEContingencia);

                foreach (XmlNode node in documento.GetElementsByTagName("NFe"))
                {
                    if (node.InnerText == numero)
                    {
                        ehPermitido = true;

                        if (this.FormaEmissao != "1")
                            break;

                        AmbienteAlterado("Esta NF-e já foi impressa, a forma de emissão deste NF-e deverá ser contingência.");
                        ehPermitido = false;
                        break;
                    }
                }
            }

            return ehPermitido;
        }

        /// <summary>
        /// Looks for the first file in DiretorioSchema whose name starts with "nfe_v" and ends with
        /// ".xsd". Because the folder path ends with a backslash, removing its length from a full
        /// path returned by GetFiles leaves the bare file name.
        /// </summary>
        private bool ValidarXML()
        {
            string xsd = this.DiretorioSchema;

            string[] arquivos = Directory.GetFiles(xsd);

            foreach (string s in arquivos)
            {
                if (s.Remove(0, xsd.Length).StartsWith("nfe_v") && s.EndsWith(".xsd"))
                {
                    xsd = s;
                    break;
                }
            }

            // If no file matched, xsd still holds the folder path, and that is what Validar
            // receives.
            NFe.ValidarXML.Validar(this.txtNFeAssinada.Text, xsd);

            if (string.IsNullOrEmpty(NFe.ValidarXML.MessagemErro))
            {
                AmbienteAlterado("NF-e assinada foi validada com sucesso.");
                return true;
            }
            else
            {
                AmbienteAlterado(NFe.ValidarXML.MessagemErro);
                return false;
            }
        }

        /// <summary>
        /// Returns the Id attribute of the first infNFe element with every "NFe" substring removed.
        /// An Id of "NFe" followed by the key digits therefore yields just the digits. A missing Id
        /// gives an empty string, and a document without infNFe throws NullReferenceException.
        /// </summary>
        private string ChaveAcesso(XmlDocument documento)
        {
            XmlAttributeCollection atributos = documento.GetElementsByTagName("infNFe").Item(0).Attributes;
            string retorno = string.Empty;

            foreach (XmlAttribute attribute in atributos)
            {
                if (attribute.Name == "Id")
                {
                    retorno = attribute.InnerText;
                    break;
                }
            }

            return retorno.Replace("NFe", string.Empty);
        }

        /// <summary>
        /// Returns the text of the first CPF or CNPJ child found under emit, or an empty string
        /// when there is none.
        /// </summary>
        private string CPFCNPJEmitente(XmlDocument documento)
        {
            string retorno = string.Empty;

            foreach (XmlNode node in documento.GetElementsByTagName("emit"))
            {
                foreach (XmlNode node2 in node.ChildNodes)
                {
                    switch (node2.Name)
                    {
                        case "CPF":
                        case "CNPJ":
                            retorno = node2.InnerText;
                            break;
                    }
                    
                    if(!string.IsNullOrEmpty(retorno))
                        break;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Throws NullReferenceException when the document has no tpEmis element.
        /// </summary>
        private string ObterFormaEmissao(XmlDocument documento)
        {
            return documento.GetElementsByTagName("tpEmis").Item(0).InnerText;
        }

        /// <summary>
        /// Adds a backslash only when it is missing, then appends the file name. For example,
        /// "C:\nfe\saida" with an empty file name becomes "C:\nfe\saida\". A null folder throws
        /// NullReferenceException.
        /// </summary>
        private string ObterPath(string diretorio, string arquivo)
        {
            if (!diretorio.EndsWith(@"\"))
                diretorio += @"\";

            return string.Format(@"{0}{1}", diretorio, arquivo);
        }

        /// <summary>
        /// Builds the nfeProc document from the signed NFe and the protNFe of the batch result. It
        /// writes the document to the backup folder, or sends it to the backup web service, or does
        /// both, and e-mails it. What runs depends on pathBackup, urlBackup and
        /// fazerBackupLocalERemoto.
        /// </summary>
        private void Backup(XmlDocument documento, XmlDocument documentoRetorno)
        {
            // {0} receives the signed NFe element and {1} the protNFe protocol.
            string retorno = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">{0}{1}</nfeProc>";

            string protocolo = string.Empty;

            // When the result holds several protNFe elements, the last one is kept.
            foreach (XmlNode node in documentoRetorno.GetElementsByTagName("protNFe"))
                protocolo = node.OuterXml;

            // Cutting the signed XML at "<NFe" drops its XML declaration, which would not be
            // allowed inside the wrapper.
            retorno = string.Format(retorno,
                documento.InnerXml.Remove(0, documento.InnerXml.IndexOf("<NFe")),
                protocolo
            );

            // Parsing the assembled text checks that it is well-formed before any file is written;
            // malformed text throws here.
            XmlDocument temp = new XmlDocument();
            temp.LoadXml(retorno);

            // The backup file name is the signed path minus DiretorioSaida; for example,
            // "...\saida\nota.xml" gives "nota.xml".
            string arquivo = txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);

            // Stops before writing anything when pathBackup is empty.
            if (string.IsNullOrEmpty(this.pathBackup))
            {
                AmbienteAlterado("O backup da NF-e autorizada NÃO foi realizado. Por favor, comunicar a área de suporte.");
                return;
            }

            if (!pathBackup.EndsWith(@"\"))
                pathBackup += @"\";

            string path = pathBackup + arquivo;

            // The local copy is written when there is no backup URL, or when the URL came from the
            // configuration. An existing file is left untouched, and in that case this branch
            // sends no e-mail.
            if (string.IsNullOrEmpty(this.urlBackup) || this.fazerBackupLocalERemoto)
            {
                if (!File.Exists(path))
                {
                    XmlTextWriter textWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);

                    temp.WriteTo(textWriter);

                    textWriter.Formatting = Formatting.None;

                    textWriter.Close();

                    // EnviarEmail clears smtp, email and senha after queuing a message. When this
                    // call sends, the later call for the remote copy returns at its first check.
                    this.EnviarEmail(temp, path, false);
                }
            }

            if (string.IsNullOrEmpty(this.urlBackup)) return;

            if (!this.urlBackup.StartsWith("http:"))
            {
                if (!this.urlBackup.StartsWith("//"))
                    this.urlBackup = "http://" + this.urlBackup;
                else
                    this.urlBackup = "http:" + this.urlBackup;
            }

            NF_e.backup.ServiceNFe wsBackup = new backup.ServiceNFe();
            wsBackup.Url = this.urlBackup;

            // The web service branch writes its own copy to the temp folder. That copy is the one
            // e-mailed and rendered into DANFE pages below.
            string path2 = System.IO.Path.Combine(Path.GetTempPath(), arquivo);

            XmlTextWriter textWriter2 = new XmlTextWriter(path2, System.Text.Encoding.UTF8);

            temp.WriteTo(textWriter2);

            textWriter2.Close();

            // With a URL taken from the signed file, BackupNFe receives the backup folder path and
            // the XML text. With a URL from the configuration, BackupNFeSemCaminho receives the
            // bare file name, the configuration's subfolder and the XML text.
            if (!this.fazerBackupLocalERemoto)
                wsBackup.BackupNFe(path, retorno);
            else
            {
                string nomeConfig = cpoSelecaoConfiguracao.Text;
                wsBackup.BackupNFeSemCaminho(arquivo, Utilidades.SubpastaDownloadNFe(nomeConfig), retorno);
            }

            this.EnviarEmail(temp, path2, false);
        }

        /// <summary>
        /// Overload that derives the backup file name from the signed path.
        /// </summary>
        private void BackupCancelada(string idNFe)
        {
            this.BackupCancelada(idNFe, string.Empty);
        }

        /// <summary>
        /// Joins the saved cancellation request and response for the access key into a procCancNFe
        /// document, writes it into pathBackup and e-mails it. It then clears pathBackup, so
        /// another backup or cancellation needs a new signing first.
        /// </summary>
        private void BackupCancelada(string idNFe, String nomeArquivo)
        {
            string retorno = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><procCancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">{0}{1}</procCancNFe>";

            // These are the same paths that Cancelar passes to NFe.Cancelar. Only cancellations
            // made from this machine leave these files behind.
            string pathPedRec = string.Format(@"{0}{1}-ped-can.xml", this.DiretorioCanceladas, idNFe);
            string pathRetRec = string.Format(@"{0}{1}-can.xml", this.DiretorioCanceladas, idNFe);

            if (!File.Exists(pathRetRec))
            {
                AmbienteAlterado("Backup desta NF-e cancelada NÃO será realizado, porque esta NF-e não foi cancelada desta máquina.");
                return;
            }

            XmlDocument pedRec = new XmlDocument();
            pedRec.Load(pathPedRec);

            XmlDocument retRec = new XmlDocument();
            retRec.Load(pathRetRec);

            // Each part is cut at its root element to drop its XML declaration before it goes into
            // the wrapper.
            retorno = string.Format(retorno, pedRec.InnerXml.Remove(0, pedRec.InnerXml.IndexOf("<cancNFe")), retRec.InnerXml.Remove(0, retRec.InnerXml.IndexOf("<retCancNFe")));

            XmlDocument temp = new XmlDocument();
            temp.LoadXml(retorno);

            // Derived name example: "nota.xml" becomes "NOTA-CANCELADA.XML". The whole name is
            // upper-cased first, so the ".XML" replacement matches whatever casing the file had.
            if (nomeArquivo == string.Empty)
            {
                nomeArquivo = txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);
                nomeArquivo = nomeArquivo.ToUpper();
                nomeArquivo = nomeArquivo.Replace(@".XML", @"-CANCELADA.XML");
            }

            // Path.Combine does not need the trailing backslash, but other methods concatenate
            // pathBackup directly and rely on it.
            if (!pathBackup.EndsWith(@"\"))
                pathBackup += @"\";

            string path = Path.Combine(pathBackup, nomeArquivo);

            XmlTextWriter textWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);

            temp.WriteTo(textWriter);

            textWriter.Formatting = Formatting.None;

            textWriter.Close();

            AmbienteAlterado("Backup da NF-e cancelada realizado com sucesso.");

            // Logged right after EnviarEmail returns. The real send outcome is reported later by
            // frmNFe_SendCompletedCallback.
            this.EnviarEmail(temp, path, true);
            AmbienteAlterado("E-mail da NF-e cancelada enviado.");

            this.pathBackup = string.Empty;
        }

        /// <summary>
        /// Cancels the signed NF-e in two service calls. First comes a status query by access key
        /// and cUF. Then, only when the query reports status 100, the cancellation is sent with the
        /// returned protocol number and the typed justification. Exceptions from either call go to
        /// Erro.txt, and the outcome is then judged only from MessagemErro and the result
        /// properties.
        /// </summary>
        private void Cancelar()
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);

            string numero = documento.GetElementsByTagName("nNF").Item(0).InnerText;
            string serie = documento.GetElementsByTagName("serie").Item(0).InnerText;

            frmCancelar form = new frmCancelar();
            form.Numero = numero;
            form.Serie = serie;

            if (form.ShowDialog() == DialogResult.OK)
            {
                // An empty justification stops here, before any service is contacted.
                if (form.Justificativa == string.Empty)
                {
                    this.AmbienteAlterado("A justificativa do cancelamento não foi informado.");
                    this.AmbienteAlterado("Esta nota fiscal NÃO foi cancelada.");
                    return;
                }

                string chave = this.ChaveAcesso(documento);
                string cuf = documento.GetElementsByTagName("cUF").Item(0).InnerText;

                try
                {
                    NFe.Consultar.NumeroSerie = System.Configuration.ConfigurationManager.AppSettings["Certificado"];
                    NFe.Consultar.ConsultarNFe(chave, this.DiretorioSchema, cuf);
                }
                catch (Exception ex)
                {
                    this.Log(ex);
                }

                if (string.IsNullOrEmpty(NFe.Consultar.MessagemErro))
                {
                    string codigoStatus = NFe.Consultar.CodigoStatus;

                    // Any status other than 100 from the query is logged with its description, and
                    // nothing is cancelled.
                    if (codigoStatus == "100")
                    {
                        string protocolo = NFe.Consultar.NumeroProtocolo;
                        string pathPedRec = string.Format(@"{0}{1}-ped-can.xml", this.DiretorioCanceladas, chave);
                        string pathRetRec = string.Format(@"{0}{1}-can.xml", this.DiretorioCanceladas, chave);
                        // Waits TempoRetorno milliseconds between the query and the cancellation.
                        // A missing key converts to 0 (no wait); non-numeric text throws
                        // FormatException.
                        Thread.Sleep(Convert.ToInt32(ConfigurationManager.AppSettings["TempoRetorno"]));

                        try
                        {
                            NFe.Cancelar.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
                            NFe.Cancelar.CancelarNFe(chave, protocolo, form.Justificativa, pathPedRec, pathRetRec, this.DiretorioSchema, cuf);
                        }
                        catch (Exception ex)
                        {
                            this.Log(ex);
                        }

                        if (string.IsNullOrEmpty(NFe.Cancelar.MessagemErro))
                        {
                            // Only cStat 101 in the cancellation result leads to BackupCancelada;
                            // any other code is only logged through xMotivo.
                            codigoStatus = NFe.Cancelar.XMLResultado.GetElementsByTagName("cStat").Item(0).InnerText;
                            string descricaoStatus = NFe.Cancelar.XMLResultado.GetElementsByTagName("xMotivo").Item(0).InnerText;

                            this.AmbienteAlterado(descricaoStatus);

                            if (codigoStatus == "101")
                                this.BackupCancelada(chave);
                        }
                        else
                        {
                            this.AmbienteAlterado(NFe.Cancelar.MessagemErro);
                            return;
                        }
                    }
                    else
                    {
                        string descricaoStatus = NFe.Consultar.DescricaoStatus;
                        this.AmbienteAlterado(descricaoStatus);
                        return;
                    }
                }
                else
                {
                    this.AmbienteAlterado(NFe.Consultar.MessagemErro);
                }
            }
        }

        /// <summary>
        /// The download controls are visible only when Utilidades.UsaDownloadNFe is true. This runs
        /// at startup and again after the configuration dialog closes.
        /// </summary>
        private void ConfigurarModoSelecaoNFe()
        {
            bool usaDownload = Utilidades.UsaDownloadNFe;

            cpoNumeroNF.Visible = usaDownload;
            cpoSerieNF.Visible = usaDownload;
            lblNumeroNF.Visible = usaDownload;
            lblSerieNF.Visible = usaDownload;
            btnDownloadNFe.Visible = usaDownload;
            cpoSelecaoConfiguracao.Visible = usaDownload;
        }

        /// <summary>
        /// Copies the appSettings value for identificador into the first element of that name,
        /// creating the element under the root when it is absent.
        /// </summary>
        private void ConfigurarValor(XmlDocument documento, string identificador)
        {
            if (documento.GetElementsByTagName(identificador).Count == 0)
            {
                XmlElement element = documento.CreateElement(identificador);
                XmlText text = documento.CreateTextNode(ConfigurationManager.AppSettings[identificador]);

                documento.DocumentElement.AppendChild(element);
                documento.DocumentElement.LastChild.AppendChild(text);
            }
            else
                documento.GetElementsByTagName(identificador).Item(0).InnerText = ConfigurationManager.AppSettings[identificador];
        }

        /// <summary>
        /// Creates the contingency list with an empty NotasFiscais root only when the file does not
        /// exist yet, so it can be called before any read of the list.
        /// </summary>
        private void CriarXMLContingencia()
        {
            string path = this.ArquivoDANFEContingencia;

            if (!File.Exists(path))
            {
                XmlDocument documento = new XmlDocument();
                documento.AppendChild(documento.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement element = documento.CreateElement("NotasFiscais");
                documento.AppendChild(element);
                documento.Save(path);
            }
        }

        /// <summary>
        /// Creates a mail recipient file with an empty Destinatarios root only when it does not
        /// exist yet.
        /// </summary>
        private void CriarXMLEmail(string pathEmail)
        {
            if (!File.Exists(pathEmail))
            {
                XmlDocument documento = new XmlDocument();
                documento.AppendChild(documento.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement element = documento.CreateElement("Destinatarios");
                documento.AppendChild(element);
                documento.Save(pathEmail);
            }
        }

        /// <summary>
        /// The mail settings come from tags removed from the input file by RemoverTagEmail, or from
        /// the first saved configuration when the file had no sender.
        /// </summary>
        private string email = string.Empty;
        private bool usarEmailCompletoAutenticacao = true;
        /// <summary>
        /// emailDestinatario and emailTransportador are one-shot values: EnviarEmail clears each
        /// one after using it.
        /// </summary>
        private string emailDestinatario = string.Empty;
        private string emailTransportador = string.Empty;
        /// <summary>
        /// pathBackup and urlBackup are set during signing, from the input file's tags or from the
        /// selected configuration.
        /// </summary>
        private string pathBackup = string.Empty;
        private string senha = string.Empty;
        private string smtp = string.Empty;
        private string urlBackup = string.Empty;
        /// <summary>
        /// Tells frmNFe_SendCompletedCallback whether the last queued mail went to a recipient or
        /// fell back to the sender's own address.
        /// </summary>
        private bool emailEnviadoParaDestinatario = true;
        /// <summary>
        /// Builds and queues one asynchronous mail with the processed XML and the DANFE PDFs
        /// attached. Nothing happens unless both smtp and email are set.
        /// </summary>
        private void EnviarEmail(XmlDocument documentoProcessado, string caminhoXML, bool cancelada)
        {
            if (string.IsNullOrEmpty(this.smtp) || string.IsNullOrEmpty(this.email))
                return;
            this.emailEnviadoParaDestinatario = true;
            // With no recipient from the file, frmEmail asks for one. Leaving it blank sends the
            // mail to the sender's own address, and the flag makes the callback report that the
            // recipient did not get it.
            if (string.IsNullOrEmpty(this.emailDestinatario))
            {
                frmEmail form = new frmEmail();
                form.ShowDialog();
                if (!string.IsNullOrEmpty(form.Email))
                    this.emailDestinatario = form.Email;
                else
                {
                    this.emailDestinatario = this.email;
                    this.emailEnviadoParaDestinatario = false;
                }
                form.Close();
            }

            bool SSL = false;

            // A server string containing ";SLL" in any letter case turns on SSL on port 587. The
            // host is the text before the first semicolon, so "server;sll" gives "server", and the
            // smtp field keeps this shortened value.
            if (smtp.ToUpper().IndexOf(";SLL") != -1)
            {
                smtp = smtp.Substring(0, smtp.IndexOf(@";"));
                SSL = true;
            }

            SmtpClient clienteSmtp = new SmtpClient(this.smtp);

            if (SSL)
            {
                clienteSmtp.EnableSsl = true;
                clienteSmtp.Port = 587;
            }

            // Credentials are set only when a password exists. With usarEmailCompletoAutenticacao
            // false, the user name is the part of the sender address before "@". The address must
            // then contain "@", or Substring throws ArgumentOutOfRangeException.
            if (!string.IsNullOrEmpty(this.senha))
            {
                string userEmail = this.email;

                if (!this.usarEmailCompletoAutenticacao)
                    userEmail = userEmail.Substring(0, userEmail.IndexOf("@"));

                clienteSmtp.Credentials = new System.Net.NetworkCredential(userEmail, this.senha);
            }

            MailAddress from = new MailAddress(this.email);
            MailAddress to = new MailAddress(this.emailDestinatario);
            // Cleared as soon as it is used, so the next document does not get this recipient.
            this.emailDestinatario = string.Empty;

            string nomeEmitente = string.Empty;
            // The subject uses the first xNome found under emit.
            foreach (XmlNode nodo in documentoProcessado.GetElementsByTagName("emit"))
            {
                foreach (XmlNode nodo2 in nodo.ChildNodes)
                {
                    if (nodo2.Name == "xNome")
                    {
                        nomeEmitente = nodo2.InnerText;
                        break;
                    }
                }
            }

            string numeroNF = documentoProcessado.GetElementsByTagName("nNF").Item(0).InnerText;
            string serie = documentoProcessado.GetElementsByTagName("serie").Item(0).InnerText;

            // dEmi must be year-month-day separated by hyphens; any other form throws in the
            // conversions or in the DateTime constructor.
            string[] data = documentoProcessado.GetElementsByTagName("dEmi").Item(0).InnerText.Split('-');
            DateTime dataEmissao = new DateTime(Convert.ToInt32(data[0]), Convert.ToInt32(data[1]), Convert.ToInt32(data[2]));

            MailMessage message = new MailMessage(from, to);
            if (emailTransportador != string.Empty)
            {
                message.CC.Add(emailTransportador);
                emailTransportador = string.Empty;
            }
            // The sender gets a blind copy of every message queued here.
            message.Bcc.Add(@from);

            // The subject reads number-series, then "emitida" or "cancelada", the emitter's name,
            // and the emission date as dd/MM/yyyy.
            message.Subject = string.Format("Nota Fiscal Eletrônica {0}-{1} {4} pela {2} em {3:dd/MM/yyyy}", numeroNF, serie, nomeEmitente, dataEmissao, cancelada ? "cancelada" : "emitida");
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            // Mono's SmtpClient cannot send attachments with a null body (.NET reads it as empty).
            message.Body = string.Empty;

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // The XML attachment is built from the in-memory document, not read from caminhoXML.
            // It is named after the access key, as the key digits followed by "-procNFe.xml".
            Byte[] msgBytes = encoding.GetBytes(documentoProcessado.InnerXml);
            MemoryStream msgStream = new MemoryStream(msgBytes, 0, msgBytes.Length);

            string chaveNFe = this.ChaveAcesso(documentoProcessado);
            string nomeArquivoXML = string.Format("{0}-procNFe.xml", chaveNFe);

            message.Attachments.Add(new Attachment(msgStream, nomeArquivoXML, "text/xml"));

            // caminhoXML is used only to render the DANFE pages, and those PDFs are written to the
            // temp folder.
            string[] danfeFiles = this.SalvarDANFE(caminhoXML, this.ObterFormaEmissao(documentoProcessado));

            foreach (string nomeArquivo in danfeFiles)
                message.Attachments.Add(new Attachment(nomeArquivo));

            // The disposal handler is added after the reporting callback, so both run on
            // completion. The message and its attachment streams stay alive until the asynchronous
            // send has finished.
            clienteSmtp.SendCompleted += new SendCompletedEventHandler(frmNFe_SendCompletedCallback);
            clienteSmtp.SendCompleted += delegate { message.Dispose(); clienteSmtp.Dispose(); };
            // The token "number-series" comes back as e.UserState for the log lines.
            clienteSmtp.SendAsync(message, string.Format("{0}-{1}", numeroNF, serie));
            this.AmbienteAlterado("Enviando NF-e para o destinatário...");

            // Clearing these makes any later EnviarEmail call return at once. btnTransmitir_Click
            // then refuses to send until the next signing fills them again.
            this.smtp = string.Empty;
            this.email = string.Empty;
            this.senha = string.Empty;
        }

        /// <summary>
        /// Renders each DANFE page to a PDF in the temp folder and returns the paths in page order.
        /// For example, a two-page "nota.xml" yields nota_pagina1.pdf and nota_pagina2.pdf,
        /// replacing any files with those names.
        /// </summary>
        private string[] SalvarDANFE(string nfeFilePath, string formaEmissao)
        {
            int paginas = DANFE.QuantidadePaginas(nfeFilePath);
            string[] retorno = new string[paginas];

            for (int i = 1; i <= paginas; i++)
            {
                // DANFE receives the emission form, the page number, the total page count, an
                // empty string, pathBackup and urlBackup.
                DANFE danfe = new DANFE(nfeFilePath, formaEmissao, i, paginas, string.Empty, this.pathBackup, this.urlBackup);

                Microsoft.Reporting.WinForms.Warning[] warnings;
                string[] streamids;
                string mimeType, encoding, filenameExtension;

                // The report is rendered in the "PDF" format; the out parameters are not used
                // afterwards.
                byte[] bytes = danfe.RelatorioDANFE.Render("PDF",
                    null,
                    out mimeType,
                    out encoding,
                    out filenameExtension,
                    out streamids,
                    out warnings);

                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(nfeFilePath) + "_pagina" + i + ".pdf");

                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }

                retorno[i - 1] = path;
            }

            return retorno;
        }

        /// <summary>
        /// Enables the print actions only when a fresh status query for the signed NF-e returns
        /// 100; any other code or an error is only logged.
        /// </summary>
        private void HabilitarImpressao()
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);
            string chave = this.ChaveAcesso(documento);
            string cuf = documento.GetElementsByTagName("cUF").Item(0).InnerText;

            try
            {
                NFe.Consultar.NumeroSerie = System.Configuration.ConfigurationManager.AppSettings["Certificado"];
                NFe.Consultar.ConsultarNFe(chave, this.DiretorioSchema, cuf);
            }
            catch (Exception ex)
            {
                this.Log(ex);
            }

            if (string.IsNullOrEmpty(NFe.Consultar.MessagemErro))
            {
                string codigoStatus = NFe.Consultar.CodigoStatus;

                if (codigoStatus == "100")
                    this.HabilitarImpressao(true);
                else
                {
                    string descricaoStatus = NFe.Consultar.DescricaoStatus;
                    this.AmbienteAlterado(descricaoStatus);
                }
            }
            else
                this.AmbienteAlterado(NFe.Consultar.MessagemErro);
        }

        /// <summary>
        /// Switches the print button and the two DANFE menu items together.
        /// </summary>
        private void HabilitarImpressao(bool habilitar)
        {
            this.btnImprimir.Enabled = habilitar;
            this.mnuImprimir.Enabled = habilitar;
            this.mnuVisualizarDANFE.Enabled = habilitar;
        }

        /// <summary>
        /// Rebuilds the combo box from the saved configuration nicknames; the control sorts them
        /// itself.
        /// </summary>
        private void IniciarSelecaoConfiguracao()
        {
            cpoSelecaoConfiguracao.Items.Clear();

            foreach (string apelido in Utilidades.ApelidosConfiguracoesExistentes)
                cpoSelecaoConfiguracao.Items.Add(apelido);
        }

        /// <summary>
        /// Adds a dashed separator at the top of the log unless the newest line already is one, so
        /// repeated calls leave a single separator.
        /// </summary>
        private void InserirLinha()
        {
            if (!this.txtLog.Text.StartsWith("------------------------------"))
                this.txtLog.Text = string.Format("{0}{1}{2}", "------------------------------", Environment.NewLine, this.txtLog.Text);
        }

        /// <summary>
        /// Sends a number-range voiding request built from frmInutilizacaoNumeracao. It first
        /// checks that every field is filled and that the CNPJ belongs to an enabled client. The
        /// request and the response are saved in DiretorioResultado under a key made from the form
        /// fields.
        /// </summary>
        private void InutilizacaoNumeracao()
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            frmInutilizacaoNumeracao form = new frmInutilizacaoNumeracao();

            if (form.ShowDialog() == DialogResult.OK)
            {
                if (form.Ano == string.Empty || form.CNPJ == string.Empty || form.Modelo == string.Empty ||
                    form.Serie == string.Empty || form.NumeroInicial == string.Empty || form.NumeroFinal == string.Empty ||
                    form.Justificativa == string.Empty || form.UF == string.Empty)
                {
                    this.AmbienteAlterado("Todos os campos do formulário de Inutilização de Numeração deverão ser preenchidos.");
                    this.AmbienteAlterado("Solicitação de inutilização de numeração cancelada.");
                    return;
                }

                // A non-numeric CNPJ makes Convert.ToInt64 throw FormatException, which is not
                // caught here.
                Clientes Clientes = new Clientes();

                if (!Clientes.ClienteHabilitado(Convert.ToInt64(form.CNPJ)))
                {
                    this.AmbienteAlterado("Solicitação de inutilização de numeração cancelada.");
                    return;
                }

                // The file key for a number-range voiding request is built from the form fields,
                // with the series padded to 3 digits and the first and last numbers padded to 9.
                string idInut = string.Format("{0}{1}{2}{3}{4}{5}{6}", form.UF, form.Ano, form.CNPJ, form.Modelo, form.Serie.PadLeft(3, '0'), form.NumeroInicial.PadLeft(9, '0'), form.NumeroFinal.PadLeft(9, '0'));
                // Key example: series "1" becomes "001", and numbers "15" to "20" become
                // "000000015" and "000000020".
                string pathInutNF = string.Format("{0}{1}-ped-inu.xml", this.DiretorioResultado, idInut);
                string pathRetInutNF = string.Format("{0}{1}-inu.xml", this.DiretorioResultado, idInut);

                try
                {
                    NFe.InutilizacaoNumeracao.NumeroSerie = System.Configuration.ConfigurationManager.AppSettings["Certificado"];
                    NFe.InutilizacaoNumeracao.Inutilizar(form.Ano, form.UF, form.CNPJ, form.Modelo, form.Serie, form.NumeroInicial, form.NumeroFinal, form.Justificativa, pathInutNF, pathRetInutNF, this.DiretorioSchema);
                }
                catch (Exception ex)
                {
                    this.Log(ex);
                }

                if (string.IsNullOrEmpty(NFe.InutilizacaoNumeracao.MessagemErro))
                {
                    string codigoStatus = NFe.InutilizacaoNumeracao.XMLResultado.GetElementsByTagName("cStat").Item(0).InnerText;
                    string descricaoStatus = NFe.InutilizacaoNumeracao.XMLResultado.GetElementsByTagName("xMotivo").Item(0).InnerText;

                    this.AmbienteAlterado(descricaoStatus);

                    // Any cStat other than 102 is reported as not completed.
                    if (codigoStatus != "102")
                    {
                        this.AmbienteAlterado("Solicitação de inutilização de numeração NÃO foi concluída com sucesso.");
                        return;
                    }
                }
                else
                {
                    this.AmbienteAlterado(NFe.InutilizacaoNumeracao.MessagemErro);
                }
            }
        }

        /// <summary>
        /// Overwrites Erro.txt with the exception's message and stack trace, so only the last
        /// logged exception is kept.
        /// </summary>
        private void Log(Exception ex)
        {
            using (FileStream fs = File.Create(this.ArquivoErro))
            {
                string conteudo = string.Format("Message: {1}{0}StackTrace: {2}", Environment.NewLine, ex.Message, ex.StackTrace);
                Byte[] info = new UTF8Encoding(true).GetBytes(conteudo);
                fs.Write(info, 0, info.Length);
            }
        }

        /// <summary>
        /// Moves a batch result file from DiretorioResultado to DiretorioRejeitados, replacing a
        /// file of the same name there. The destination path is formed by swapping the folder text
        /// inside the path.
        /// </summary>
        private void MoverProcessamentoRecibo(string pathRetorno)
        {
            string pathProRec = pathRetorno.Replace(this.DiretorioResultado, this.DiretorioRejeitados);
            
            if (File.Exists(pathProRec))
                File.Delete(pathProRec);
            
            File.Move(pathRetorno, pathProRec);
        }

        /// <summary>
        /// Does the same move for a receipt file. Once the receipt is gone, TransmitirXML no longer
        /// finds it and sends the batch again.
        /// </summary>
        private void MoverRecibo(string pathResultado)
        {
            string pathRec = pathResultado.Replace(this.DiretorioResultado, this.DiretorioRejeitados);

            if (File.Exists(pathRec))
                File.Delete(pathRec);

            File.Move(pathResultado, pathRec);
        }

        /// <summary>
        /// Acts only when config.xml exists. The file is saved back because ReconfigurarValor may
        /// add missing elements to it.
        /// </summary>
        private void Reconfigurar()
        {
            if (System.IO.File.Exists(this.ArquivoConfig))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(this.ArquivoConfig);

                this.ReconfigurarValor(xmlDoc, "Certificado");
                this.ReconfigurarValor(xmlDoc, "DiretorioBackup");
                this.ReconfigurarValor(xmlDoc, "ImpressoraPadrao");
                this.ReconfigurarValor(xmlDoc, "WebServiceBackup");

                xmlDoc.Save(this.ArquivoConfig);
            }
        }

        /// <summary>
        /// Replaces only an empty or missing appSettings value. The value from config.xml is
        /// written into the executable's configuration, and it is empty when the element had to be
        /// created. The key is added if it is not there, and appSettings is refreshed so later
        /// reads see the new value.
        /// </summary>
        private void ReconfigurarValor(XmlDocument documento, string identificador)
        {
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings[identificador]))
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                if (documento.GetElementsByTagName(identificador).Count == 0)
                {
                    XmlElement element = documento.CreateElement(identificador);
                    XmlText text = documento.CreateTextNode(string.Empty);

                    documento.DocumentElement.AppendChild(element);
                    documento.DocumentElement.LastChild.AppendChild(text);
                }

                string valor = documento.GetElementsByTagName(identificador).Item(0).InnerText;

                if (Array.Exists(config.AppSettings.Settings.AllKeys, s => s == identificador))
                    config.AppSettings.Settings[identificador].Value = valor == null ? string.Empty : valor;
                else
                    config.AppSettings.Settings.Add(identificador, valor == null ? string.Empty : valor);

                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        /// <summary>
        /// After a contingency note is authorized, its file name is removed from the contingency
        /// list, which is then saved. Only the first matching entry is removed. The file exists
        /// here because PermitidoTransferir admits such a note only when it is listed.
        /// </summary>
        private void RemoverNFeContingencia()
        {
            string numero = this.txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);

            XmlDocument documento = new XmlDocument();
            documento.Load(this.ArquivoDANFEContingencia);
            
            foreach (XmlNode node in documento.GetElementsByTagName("NFe"))
            {
                if (node.InnerText == numero)
                {
                    node.ParentNode.RemoveChild(node);
                    documento.Save(this.ArquivoDANFEContingencia);
                    break;
                }
            }
        }

        /// <summary>
        /// Takes pathBackup out of the input file, and urlBackup only when pathBackup was present.
        /// It then stores pathBackup as DiretorioBackup, even when empty. A non-empty urlBackup
        /// that differs from the stored one is saved as WebServiceBackup.
        /// </summary>
        private void RemoverTagBackup(XmlDocument documento)
        {
            pathBackup = string.Empty;
            urlBackup = string.Empty;

            XmlNodeList backup = documento.GetElementsByTagName("pathBackup");

            if (backup.Count != 0)
            {
                pathBackup = backup.Item(0).InnerText;
                backup.Item(0).ParentNode.RemoveChild(backup.Item(0));

                // The input path is saved after each removal, because AssinarXML reads the file
                // from that path, not from this in-memory document.
                documento.Save(this.txtNFeAssinar.Text);
            }

            if (pathBackup != string.Empty)
            {
                backup = documento.GetElementsByTagName("urlBackup");

                if (backup.Count != 0)
                {
                    urlBackup = backup.Item(0).InnerText;
                    backup.Item(0).ParentNode.RemoveChild(backup.Item(0));

                    documento.Save(this.txtNFeAssinar.Text);
                }
            }

            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (config == null)
                MessageBox.Show(this, this.Text, "Configuração não encontrada. Contacte o suporte.", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // The DiretorioBackup key must already exist in the executable's appSettings for this
            // assignment to work.
            if (pathBackup != ConfigurationManager.AppSettings["DiretorioBackup"])
                config.AppSettings.Settings["DiretorioBackup"].Value = pathBackup;

            if (urlBackup != ConfigurationManager.AppSettings["WebServiceBackup"] && !string.IsNullOrEmpty(urlBackup))
                config.AppSettings.Settings["WebServiceBackup"].Value = urlBackup;

            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Reads smtp first, then email only when smtp was found, then ids as the password only
        /// when email was found. Each tag is removed and the input file is saved, as with the
        /// backup tags.
        /// </summary>
        private void RemoverTagEmail(XmlDocument documento)
        {
            smtp = string.Empty;
            email = string.Empty;
            senha = string.Empty;
            
            XmlNodeList nodoEmail = documento.GetElementsByTagName("smtp");

            if (nodoEmail.Count != 0)
            {
                this.smtp = nodoEmail.Item(0).InnerText;
                nodoEmail.Item(0).ParentNode.RemoveChild(nodoEmail.Item(0));

                documento.Save(this.txtNFeAssinar.Text);
            }

            if (this.smtp != string.Empty)
            {
                nodoEmail = documento.GetElementsByTagName("email");

                if (nodoEmail.Count != 0)
                {
                    this.email = nodoEmail.Item(0).InnerText;
                    nodoEmail.Item(0).ParentNode.RemoveChild(nodoEmail.Item(0));

                    documento.Save(this.txtNFeAssinar.Text);
                }

                if (this.email != string.Empty)
                {
                    nodoEmail = documento.GetElementsByTagName("ids");

                    if (nodoEmail.Count != 0)
                    {
                        this.senha = nodoEmail.Item(0).InnerText;
                        nodoEmail.Item(0).ParentNode.RemoveChild(nodoEmail.Item(0));

                        documento.Save(this.txtNFeAssinar.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Reads and removes destEmail; when it is empty, EnviarEmail asks the user for a
        /// recipient.
        /// </summary>
        private void RemoverTagEmailDestinatario(XmlDocument documento)
        {
            emailDestinatario = string.Empty;

            XmlNodeList nodoDestinatarioEmail = documento.GetElementsByTagName("destEmail");

            if (nodoDestinatarioEmail.Count != 0)
            {
                emailDestinatario = nodoDestinatarioEmail.Item(0).InnerText;
                nodoDestinatarioEmail.Item(0).ParentNode.RemoveChild(nodoDestinatarioEmail.Item(0));

                documento.Save(this.txtNFeAssinar.Text);
            }
        }

        /// <summary>
        /// Reads and removes transpEmail, which EnviarEmail adds as a CC address.
        /// </summary>
        private void RemoverTagEmailTransportador(XmlDocument documento)
        {
            this.emailTransportador = string.Empty;

            XmlNodeList nodoTransportadorEmail = documento.GetElementsByTagName("transpEmail");

            if (nodoTransportadorEmail.Count != 0)
            {
                this.emailTransportador = nodoTransportadorEmail.Item(0).InnerText;
                nodoTransportadorEmail.Item(0).ParentNode.RemoveChild(nodoTransportadorEmail.Item(0));

                documento.Save(this.txtNFeAssinar.Text);
            }
        }

        /// <summary>
        /// Writes NFe.AssinarXML.XMLAssinado into DiretorioSaida under the input's relative name,
        /// so "...\entrada\nota.xml" becomes "...\saida\nota.xml". It then points txtNFeAssinada at
        /// the new file and deletes the input, so after a failed validation only the signed copy
        /// remains.
        /// </summary>
        private void SalvarXML()
        {
            string path = this.DiretorioSaida;
            path += this.txtNFeAssinar.Text.Remove(0, this.DiretorioEntrada.Length);

            if (File.Exists(path))
                File.Delete(path);

            XmlTextWriter textWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);

            XmlDocument documento = NFe.AssinarXML.XMLAssinado;
            documento.WriteTo(textWriter);

            textWriter.Formatting = Formatting.None;

            textWriter.Close();

            AmbienteAlterado(string.Format("NF-e assinada foi salva com sucesso. ({0})", path));

            this.txtNFeAssinada.Text = path;
            File.Delete(this.txtNFeAssinar.Text);
            this.txtNFeAssinar.Text = string.Empty;
        }

        /// <summary>
        /// Sends the signed NF-e as a batch of one note, then fetches the batch result by receipt
        /// number. A saved receipt (-rec.xml) skips the send, and a saved result (-pro-rec.xml)
        /// skips the query. Running it again after a partial failure therefore resumes where it
        /// stopped.
        /// </summary>
        private void TransmitirXML()
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);

            string cuf = documento.GetElementsByTagName("cUF").Item(0).InnerText;

            string numero = documento.GetElementsByTagName("nNF").Item(0).InnerText;
            string tipoNF = documento.GetElementsByTagName("tpNF").Item(0).InnerText;
            // The batch id is tpNF followed by nNF padded to 14 digits; tpNF "1" and nNF "123"
            // give "100000000000123".
            string idLote = tipoNF + numero.PadLeft(14, '0');
            string CPFCNPJ = this.CPFCNPJEmitente(documento);
            // Both file names are the emitter's CPF or CNPJ followed by the batch id, the same key
            // that VerificarXMLRejeitados uses to find them.
            string pathEnvLot = this.DiretorioSaida + CPFCNPJ + idLote + "-env-lot.xml";
            string pathRecibo = this.DiretorioResultado + CPFCNPJ + idLote + "-rec.xml";
            bool processar = false;
            bool reciboSalvo = File.Exists(pathRecibo);

            if (reciboSalvo)
            {
                AmbienteAlterado("Esta NF-e já foi enviada para a SEFAZ. Apenas o processamento de retorno será realizado.");
                processar = true;
            }
            else
            {
                try
                {
                    NFe.TransmitirXML.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
                    NFe.TransmitirXML.Transferir(idLote, documento, pathEnvLot, pathRecibo, this.DiretorioSchema, cuf);
                }
                catch (Exception ex)
                {
                    this.Log(ex);
                }

                if (string.IsNullOrEmpty(NFe.TransmitirXML.MessagemErro))
                {
                    string codigoStatus = NFe.TransmitirXML.XMLResultado.GetElementsByTagName("cStat").Item(0).InnerText;
                    string descricaoStatus = NFe.TransmitirXML.XMLResultado.GetElementsByTagName("xMotivo").Item(0).InnerText;

                    this.AmbienteAlterado(descricaoStatus);

                    // Only cStat 103 from the send moves on to fetching the result; anything else
                    // stops after xMotivo is logged.
                    if (codigoStatus == "103")
                        processar = true;
                }
                else
                {
                    this.AmbienteAlterado(NFe.TransmitirXML.MessagemErro);
                }
            }

            if (processar)
            {
                this.AmbienteAlterado("Aguardando retorno ...");
                string tempoRetorno = ConfigurationManager.AppSettings["TempoRetorno"];
                // Waits TempoRetorno milliseconds before asking for the result; a missing key
                // converts to 0.
                Thread.Sleep(Convert.ToInt32(tempoRetorno));

                XmlDocument XMLResultado = new XmlDocument();

                // When the send step was skipped because a receipt file already existed,
                // XMLResultado is null or holds another NF-e's receipt, so the receipt is
                // reloaded from pathRecibo for nRec and tpAmb.
                if (reciboSalvo)
                    XMLResultado.Load(pathRecibo);
                else
                    XMLResultado = NFe.TransmitirXML.XMLResultado;

                string ambiente = XMLResultado.GetElementsByTagName("tpAmb").Item(0).InnerText;
                string idRecibo = XMLResultado.GetElementsByTagName("nRec").Item(0).InnerText;
                // The result file is keyed by the receipt number, not by the batch id.
                string pathProRec = this.DiretorioResultado + idRecibo + "-pro-rec.xml";

                // A saved result is evaluated again without contacting the service. In this branch
                // the contingency entry is not removed, and there is no extra wait before the
                // status query that enables printing.
                if (File.Exists(pathProRec))
                {
                    this.AmbienteAlterado("Esta NF-e já foi processada pela SEFAZ.");
                    XmlDocument documentoProcRec = new XmlDocument();
                    documentoProcRec.Load(pathProRec);

                    string codigoStatus = documentoProcRec.GetElementsByTagName("cStat").Item(0).InnerText;
                    string descricaoStatus = documentoProcRec.GetElementsByTagName("xMotivo").Item(0).InnerText;

                    this.AmbienteAlterado(descricaoStatus);

                    if (codigoStatus == "104")
                    {
                        // Lote processado
                        codigoStatus = documentoProcRec.GetElementsByTagName("cStat").Item(1).InnerText;
                        descricaoStatus = documentoProcRec.GetElementsByTagName("xMotivo").Item(1).InnerText;

                        this.AmbienteAlterado(descricaoStatus);

                        // cStat 100 on the note enables printing when tpEmis is "1", and writes
                        // the backup with the saved result as the protocol source.
                        if (codigoStatus == "100")
                        {
                            if (this.FormaEmissao == "1")
                                this.HabilitarImpressao();

                            this.Backup(documento, documentoProcRec);
                        }
                    }
                }
                else
                {
                    try
                    {
                        NFe.TransmitirXML.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
                        NFe.TransmitirXML.ProcessarRetorno(ambiente, idRecibo, pathProRec, this.DiretorioSchema, cuf);
                    }
                    catch (Exception ex)
                    {
                        this.Log(ex);
                    }

                    if (string.IsNullOrEmpty(NFe.TransmitirXML.MessagemErro))
                    {
                        string codigoStatus = NFe.TransmitirXML.XMLRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                        string descricaoStatus = NFe.TransmitirXML.XMLRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;

                        this.AmbienteAlterado(descricaoStatus);

                        if (codigoStatus == "104")
                        {
                            // Lote processado
                            codigoStatus = NFe.TransmitirXML.XMLRetorno.GetElementsByTagName("cStat").Item(1).InnerText;
                            descricaoStatus = NFe.TransmitirXML.XMLRetorno.GetElementsByTagName("xMotivo").Item(1).InnerText;

                            this.AmbienteAlterado(descricaoStatus);

                            if (codigoStatus == "100")
                            {
                                // For tpEmis "1", a second TempoRetorno wait comes before the
                                // status query that enables printing. Any other tpEmis removes the
                                // note from the contingency list instead.
                                if (this.FormaEmissao == "1")
                                {
                                    Thread.Sleep(Convert.ToInt32(tempoRetorno));
                                    this.HabilitarImpressao();
                                }
                                else
                                    this.RemoverNFeContingencia();

                                // Backup takes its protNFe from the freshly fetched result
                                // document.
                                this.Backup(documento, NFe.TransmitirXML.XMLRetorno);
                            }
                        }
                    }
                    else
                    {
                        this.AmbienteAlterado(NFe.TransmitirXML.MessagemErro);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the way for a new send when saved files show an earlier attempt was not accepted.
        /// It moves receipt and result files to DiretorioRejeitados, so TransmitirXML no longer
        /// finds them.
        /// </summary>
        private void VerificarXMLRejeitados()
        {
            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);

            string numero = documento.GetElementsByTagName("nNF").Item(0).InnerText;
            string tipoNF = documento.GetElementsByTagName("tpNF").Item(0).InnerText;
            string idLote = tipoNF + numero.PadLeft(14, '0');
            string CPFCNPJ = this.CPFCNPJEmitente(documento);
            string pathRecibo = this.DiretorioResultado + CPFCNPJ + idLote + "-rec.xml";

            if (!File.Exists(pathRecibo)) return;

            XmlDocument documentoRecibo = new XmlDocument();
            documentoRecibo.Load(pathRecibo);

            // A receipt without nRec is moved away, so the next TransmitirXML call sends the batch
            // again.
            if (documentoRecibo.GetElementsByTagName("nRec").Count == 0)
            {
                this.MoverRecibo(pathRecibo);
                return;
            }

            string recibo = documentoRecibo.GetElementsByTagName("nRec").Item(0).InnerText;
            string pathProRec = this.DiretorioResultado + recibo + "-pro-rec.xml";

            // With a receipt but no result file nothing is moved, so TransmitirXML will only fetch
            // the result.
            if (!File.Exists(pathProRec)) return;

            XmlDocument documentoProcessamentoRecibo = new XmlDocument();
            documentoProcessamentoRecibo.Load(pathProRec);

            string codigoStatus = documentoProcessamentoRecibo.GetElementsByTagName("cStat").Item(0).InnerText;

            // The cases are: batch cStat 104 whose second cStat does not start with "1" moves both
            // files. 105 moves only the result, so the receipt is queried again. Any other batch
            // code moves both. A 104 whose second cStat starts with "1" keeps both.
            if (codigoStatus == "104")
            {
                codigoStatus = documentoProcessamentoRecibo.GetElementsByTagName("cStat").Item(1).InnerText;

                if (!codigoStatus.StartsWith("1"))
                {
                    this.MoverRecibo(pathRecibo);
                    this.MoverProcessamentoRecibo(pathProRec);
                }
            }
            else if (codigoStatus == "105")
            {
                this.MoverProcessamentoRecibo(pathProRec);
            }
            else
            {
                this.MoverRecibo(pathRecibo);
                this.MoverProcessamentoRecibo(pathProRec);
            }
        }

        /// <summary>
        /// Choosing a new input clears the signed path and disables printing, so later actions work
        /// on the new file only after it is signed.
        /// </summary>
        private void btnAbrirNFe_Click(object sender, EventArgs e)
        {
            this.HabilitarImpressao(false);
            
            OpenFileDialog theDialog = new OpenFileDialog();
            theDialog.InitialDirectory = this.DiretorioEntrada;
            theDialog.Filter = "xml files (*.xml)|*.xml";
            theDialog.FilterIndex = 2;
            theDialog.RestoreDirectory = true;

            if (theDialog.ShowDialog() == DialogResult.OK)
            {
                this.txtNFeAssinar.Text = theDialog.FileName;
                this.txtNFeAssinada.Text = string.Empty;
                this.InserirLinha();
                AmbienteAlterado(String.Format("NF-e a assinar selecionada. ({0})", this.txtNFeAssinar.Text));
            }
        }

        /// <summary>
        /// The signing steps run in this order: client check, removal of the backup and mail tags
        /// from the input file, filling of missing settings from the selected configuration,
        /// signing, saving to DiretorioSaida, and validation. A failed validation clears the signed
        /// path, and transmission then refuses to run.
        /// </summary>
        private void btnAssinar_Click(object sender, EventArgs e)
        {
            this.HabilitarImpressao(false);

            if (string.IsNullOrEmpty(this.txtNFeAssinar.Text))
            {
                MessageBox.Show("Selecione uma NF-e.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!this.ClienteHabilitado(this.txtNFeAssinar.Text))
            {
                this.AmbienteAlterado("NF-e não foi assinada.");
                return;
            }

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinar.Text);
            // Reset before the tags are read, so values from a previous note do not carry over.
            this.pathBackup = string.Empty;
            this.urlBackup = string.Empty;
            this.fazerBackupLocalERemoto = false;
            this.RemoverTagBackup(documento);
            this.RemoverTagEmail(documento);
            this.RemoverTagEmailDestinatario(documento);
            this.RemoverTagEmailTransportador(documento);

            // Configuration values only fill gaps. The backup folder and URL come from the named
            // configuration when the file had none. Mail settings come from the first saved
            // configuration when the file had no sender. A URL found this way also turns on
            // fazerBackupLocalERemoto.
            DadosConfiguracao config = Utilidades.CarregarConfiguracao();

            if (config != null && config._DadosConfiguracao.Count > 0)
            {
                string nomeConfig = cpoSelecaoConfiguracao.Text;
                if (string.IsNullOrEmpty(this.pathBackup))
                    this.pathBackup = Utilidades.CaminhoBackup(nomeConfig);
                if (string.IsNullOrEmpty(this.urlBackup))
                {
                    this.urlBackup = Utilidades.URLBackupNFe(nomeConfig);
                    if (!string.IsNullOrEmpty(this.urlBackup)) this.fazerBackupLocalERemoto = true;
                }
                if (string.IsNullOrEmpty(this.email))
                {
                    this.email = config._DadosConfiguracao[0].EmailRemetente;
                    this.smtp = config._DadosConfiguracao[0].ServidorSMTP;
                    this.senha = config._DadosConfiguracao[0].SenhaEmail;
                    this.usarEmailCompletoAutenticacao = config._DadosConfiguracao[0].UsarEmailCompletoAutenticacao;
                }
            }

            if (this.AssinarXML())
            {
                this.SalvarXML();

                if (!this.ValidarXML())
                {
                    this.txtNFeAssinada.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Prints one DANFE page per pass, passing i &gt; 1 as the second argument to
        /// ImprimirDANFE. A null report for any page stops printing at that page.
        /// </summary>
        private void btnImprimir_Click(object sender, EventArgs e)
        {
            int paginas = DANFE.QuantidadePaginas(this.txtNFeAssinada.Text);

            for (int i = 1; i <= paginas; i++)
            {
                DANFE danfe = new DANFE(this.txtNFeAssinada.Text, i, paginas, this.pathBackup, this.urlBackup);

                if (danfe.RelatorioDANFE == null)
                {
                    AmbienteAlterado("O backup desta NF-e não foi encontrado. A NF-e não será impressa.");
                    this.InserirLinha();
                    return;
                }

                Imprimir imprimir = new Imprimir();
                imprimir.ImprimirDANFE(danfe.RelatorioDANFE, i > 1);
                imprimir.Dispose();
            }
        }

        /// <summary>
        /// Checks run in order: a signed file, an existing backup folder, and mail settings.
        /// EnviarEmail clears the mail settings after a send, so a second transmission needs a new
        /// signing. After that come the client check, PermitidoTransferir, schema validation,
        /// cleanup of rejected results, and finally TransmitirXML.
        /// </summary>
        private void btnTransmitir_Click(object sender, EventArgs e)
        {
            this.HabilitarImpressao(false);

            if (string.IsNullOrEmpty(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("NF-e assinada não foi transmitida. Informe a NF-e assinada que será transmitida.");
                return;
            }

            if (string.IsNullOrEmpty(this.pathBackup) || !Directory.Exists(this.pathBackup))
            {
                this.AmbienteAlterado("NF-e não foi transmitida porque o backup de NF-e autorizadas não foi configurado.");
                return;
            }

            if (string.IsNullOrEmpty(this.smtp) || string.IsNullOrEmpty(this.email))
            {
                this.AmbienteAlterado("NF-e não foi transmitida porque as configurações de e-mail não foram realizadas.");
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            this.AmbienteAlterado("Iniciando o processo de transferência ...");

            if (!this.ClienteHabilitado(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("A transferência não foi concluída.");
                this.InserirLinha();
                this.Cursor = Cursors.Default;
                return;
            }

            if (this.PermitidoTransferir())
            {
                if (this.ValidarXML())
                {
                    // Runs before TransmitirXML, so receipt or result files from a rejected
                    // earlier attempt do not prevent a new send.
                    this.VerificarXMLRejeitados();
                    this.TransmitirXML();
                }
            }
            else
            {
                this.AmbienteAlterado("A transferência não foi concluída, verifique a forma de emissão desta nota fiscal.");
            }

            this.InserirLinha();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Prepends the time in 12-hour "hh:mm:ss" form and the message, so the newest line is on
        /// top. Refresh repaints the log while the long synchronous service calls keep the UI
        /// thread busy.
        /// </summary>
        private void frmNFe_AmbienteAlterado(string mensagem)
        {
            this.txtLog.Text = string.Format("{0}:   {1}{2}{3}", DateTime.Now.ToString("hh:mm:ss"), mensagem, Environment.NewLine, this.txtLog.Text);
            this.Refresh();
        }

        /// <summary>
        /// Writes the four settings back to config.xml on every close, creating a Config root when
        /// the file does not exist. Reconfigurar reads this file at the next start.
        /// </summary>
        private void frmNFe_FormClosing(object sender, FormClosingEventArgs e)
        {
            XmlDocument xmlDoc = new XmlDocument();
            
            if (!System.IO.File.Exists(this.ArquivoConfig))
            {
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement element = xmlDoc.CreateElement("Config");
                xmlDoc.AppendChild(element);
            }
            else
                xmlDoc.Load(this.ArquivoConfig);

            this.ConfigurarValor(xmlDoc, "Certificado");
            this.ConfigurarValor(xmlDoc, "DiretorioBackup");
            this.ConfigurarValor(xmlDoc, "ImpressoraPadrao");
            this.ConfigurarValor(xmlDoc, "WebServiceBackup");

            xmlDoc.Save(this.ArquivoConfig);
        }

        /// <summary>
        /// Runs when SendAsync finishes; the token is the "number-series" string that was passed to
        /// it. emailEnviadoParaDestinatario holds the value from the most recent EnviarEmail call.
        /// </summary>
        private void frmNFe_SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            string token = (string)e.UserState;

            if (e.Cancelled)
                this.AmbienteAlterado(string.Format("O envio da NF-e para o destinatário foi cancelado. ({0})", token));

            if (e.Error != null)
            {
                this.AmbienteAlterado(e.Error.Message);
                this.AmbienteAlterado(string.Format("A NF-e NÂO foi enviada para o destinatário. ({0})", token));
            }
            else
            {
                if (this.emailEnviadoParaDestinatario)
                    this.AmbienteAlterado(string.Format("A NF-e foi enviada para o destinatário. ({0})", token));
                else
                    this.AmbienteAlterado(string.Format("A NF-e NÂO foi enviada para o destinatário. Backup para o e-mail configurado foi realizado. ({0})", token));
            }

            this.InserirLinha();
        }

        /// <summary>
        /// Grows the log font by one point; the Exibir menu that holds this item is hidden in the
        /// designer.
        /// </summary>
        private void mnuAumentar_Click(object sender, EventArgs e)
        {
            txtLog.Font = new Font(txtLog.Font.FontFamily, txtLog.Font.Size + 1);
        }

        /// <summary>
        /// Writes the authorized-note backup when it is missing, taking the protocol from a fresh
        /// status query instead of a batch result. An existing backup file stops it, and only
        /// status 100 writes and e-mails the file.
        /// </summary>
        private void mnuBackupNFeAutorizada_Click(object sender, EventArgs e)
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            if (txtNFeAssinada.Text == string.Empty)
            {
                MessageBox.Show("Informe a NF-e assinada.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!this.ClienteHabilitado(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("O backup da NF-e não será realizado.");
                this.InserirLinha();
                return;
            }

            if (string.IsNullOrEmpty(this.pathBackup))
            {
                MessageBox.Show("Não foi configurado o backup dos arquivos eletrônicos. O backup da NF-e não será realizado.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!pathBackup.EndsWith(@"\"))
                pathBackup += @"\";

            string arquivo = this.txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);

            if (File.Exists(this.pathBackup + arquivo))
            {
                this.AmbienteAlterado("Backup desta NF-e já foi realizado.");
                this.InserirLinha();
                return;
            }

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);
            string chave = this.ChaveAcesso(documento);
            string cuf = documento.GetElementsByTagName("cUF").Item(0).InnerText;

            try
            {
                NFe.Consultar.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
                NFe.Consultar.ConsultarNFe(chave, this.DiretorioSchema, cuf);
            }
            catch (Exception ex)
            {
                this.Log(ex);
            }

            if (string.IsNullOrEmpty(NFe.Consultar.MessagemErro))
            {
                string codigoStatus = NFe.Consultar.CodigoStatus;

                if (codigoStatus == "100")
                {
                    string retorno = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\">{0}{1}</nfeProc>";
                    string xml = NFe.Consultar.xmlProtocoloAutorizada;

                    retorno = string.Format(retorno,
                        documento.InnerXml.Remove(0, documento.InnerXml.IndexOf("<NFe")),
                        xml
                    );

                    XmlDocument temp = new XmlDocument();
                    temp.LoadXml(retorno);

                    string path = pathBackup + arquivo;

                    XmlTextWriter textWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);

                    temp.WriteTo(textWriter);

                    textWriter.Formatting = Formatting.None;

                    textWriter.Close();

                    this.EnviarEmail(temp, path, false);

                    AmbienteAlterado("Backup da NF-e realizado com sucesso.");
                }
                else
                {
                    string descricaoStatus = NFe.Consultar.DescricaoStatus;
                    this.AmbienteAlterado(descricaoStatus);
                }
            }
            else
            {
                this.AmbienteAlterado(NFe.Consultar.MessagemErro);
            }

            this.InserirLinha();
        }

        /// <summary>
        /// Does the same for a cancelled note. The upper-cased "-CANCELADA.XML" name must not exist
        /// yet, and a status query must return 101 before BackupCancelada combines the saved
        /// request and response files.
        /// </summary>
        private void mnuBackupNFeCancelada_Click(object sender, EventArgs e)
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            if (txtNFeAssinada.Text == string.Empty)
            {
                MessageBox.Show("Informe a NF-e assinada.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!this.ClienteHabilitado(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("O backup da NF-e cancelada não será realizado.");
                this.InserirLinha();
                return;
            }

            if (string.IsNullOrEmpty(this.pathBackup))
            {
                MessageBox.Show("Não foi configurado o backup dos arquivos eletrônicos. O backup da NF-e não será realizado.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!pathBackup.EndsWith(@"\"))
                pathBackup += @"\";

            string arquivo = this.txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);
            arquivo = arquivo.ToUpper();
            arquivo = arquivo.Replace(@".XML", @"-CANCELADA.XML");

            if (File.Exists(this.pathBackup + arquivo))
            {
                this.AmbienteAlterado("O backup desta NF-e cancelada já foi realizado.");
                this.InserirLinha();
                return;
            }

            XmlDocument documento = new XmlDocument();
            documento.Load(this.txtNFeAssinada.Text);
            string chave = this.ChaveAcesso(documento);
            string cuf = documento.GetElementsByTagName("cUF").Item(0).InnerText;

            try
            {
                NFe.Consultar.NumeroSerie = ConfigurationManager.AppSettings["Certificado"];
                NFe.Consultar.ConsultarNFe(chave, this.DiretorioSchema, cuf);
            }
            catch (Exception ex)
            {
                this.Log(ex);
            }

            if (string.IsNullOrEmpty(NFe.Consultar.MessagemErro))
            {
                string codigoStatus = NFe.Consultar.CodigoStatus;

                if (codigoStatus == "101")
                    this.BackupCancelada(chave, arquivo);
                else
                {
                    string descricaoStatus = NFe.Consultar.DescricaoStatus;
                    this.AmbienteAlterado(descricaoStatus);
                }
            }
            else
            {
                this.AmbienteAlterado(NFe.Consultar.MessagemErro);
            }

            this.InserirLinha();
        }

        /// <summary>
        /// Requires a signed file, an enabled client and a backup folder, because BackupCancelada
        /// writes to that folder after a successful cancellation.
        /// </summary>
        private void mnuCancelar_Click(object sender, EventArgs e)
        {
            if (this.txtNFeAssinada.Text == string.Empty)
            {
                MessageBox.Show("Informe a NF-e assinada.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!this.ClienteHabilitado(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("O cancelamento da NF-e não foi realizado.");
                this.InserirLinha();
                return;
            }

            if (string.IsNullOrEmpty(this.pathBackup))
            {
                MessageBox.Show("Não foi configurado o backup dos arquivos eletrônicos. O cancelamento da NF-e não será realizado.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            this.AmbienteAlterado("Iniciando o processo de cancelamento ...");
            this.Cancelar();
            this.InserirLinha();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Asks frmConsultaStatus for a UF and logs MessagemStatus from the service status query.
        /// Closing the dialog with Cancel aborts, and an empty UF stops with a log line.
        /// </summary>
        private void mnuConsultarStatusServico_Click(object sender, EventArgs e)
        {
            if (File.Exists(this.ArquivoErro))
                File.Delete(this.ArquivoErro);

            string uf = string.Empty;

            frmConsultaStatus form = new frmConsultaStatus();

            if (form.ShowDialog() == DialogResult.Cancel)
                return;

            if (string.IsNullOrEmpty(form.UF))
            {
                this.AmbienteAlterado("Para consultar o status do serviço é necessário selecionar uma UF.");
                this.InserirLinha();
                return;
            }

            uf = form.UF;

            this.Cursor = Cursors.WaitCursor;

            try
            {
                NFe.ConsultarStatusServico.NumeroSerie = System.Configuration.ConfigurationManager.AppSettings["Certificado"];
                NFe.ConsultarStatusServico.Consultar(uf, this.DiretorioSchema);
            }
            catch (Exception ex)
            {
                this.Log(ex);
            }

            this.AmbienteAlterado(NFe.ConsultarStatusServico.MessagemStatus);
            this.InserirLinha();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Shrinks the log font by one point; Font throws ArgumentException once the size would
        /// reach zero or below.
        /// </summary>
        private void mnuDiminuir_Click(object sender, EventArgs e)
        {
            txtLog.Font = new Font(txtLog.Font.FontFamily, txtLog.Font.Size - 1);
        }

        /// <summary>
        /// Records the signed file's name in the contingency list, then prints every page with "2"
        /// as the emission form. After that, PermitidoTransferir refuses to send this note while
        /// its tpEmis is "1".
        /// </summary>
        private void mnuImprimirDANFEContingencia_Click(object sender, EventArgs e)
        {
            if (txtNFeAssinada.Text == string.Empty)
            {
                MessageBox.Show("Informe a NF-e assinada.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!this.ClienteHabilitado(this.txtNFeAssinada.Text))
            {
                this.AmbienteAlterado("A impressão do DANFE de contingência não será realizada.");
                this.InserirLinha();
                return;
            }

            string numero = this.txtNFeAssinada.Text.Remove(0, this.DiretorioSaida.Length);
            this.CriarXMLContingencia();

            XmlDocument documento = new XmlDocument();
            documento.Load(this.ArquivoDANFEContingencia);

            bool imprimir = true;

            foreach (XmlNode node in documento.GetElementsByTagName("NFe"))
            {
                if (node.InnerText == numero)
                {
                    imprimir = false;
                    break;
                }
            }

            // The name is added only once, so printing again keeps a single entry.
            if (imprimir)
            {
                XmlElement element = documento.CreateElement("NFe");
                element.InnerText = numero;
                documento.DocumentElement.AppendChild(element);
                documento.Save(this.ArquivoDANFEContingencia);
            }

            int paginas = DANFE.QuantidadePaginas(this.txtNFeAssinada.Text);

            try
            {
                for (int i = 1; i <= paginas; i++)
                {
                    DANFE danfe = new DANFE(this.txtNFeAssinada.Text, "2", i, paginas);

                    Imprimir imprimir2 = new Imprimir();
                    imprimir2.ImprimirDANFE(danfe.RelatorioDANFE, i > 1);
                    imprimir2.Dispose();
                }
            }
            catch (Exception ex)
            {
                AmbienteAlterado("Não foi possível imprimir o DANFE em contingência: " + ex.Message);
                this.Log(ex);
            }

            this.InserirLinha();
        }

        private void mnuInutilizacaoNumeracao_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            AmbienteAlterado("Iniciando a solicitação de inutilização de numeração ...");
            this.InutilizacaoNumeracao();
            this.InserirLinha();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Makes sure the list file exists before the dialog opens.
        /// </summary>
        private void mnuNotasFiscaisImpressasContingencia_Click(object sender, EventArgs e)
        {
            this.CriarXMLContingencia();
            frmNotasFiscaisContingencia form = new frmNotasFiscaisContingencia();
            form.ShowDialog();
        }

        /// <summary>
        /// Opens the pending-items dialog for the selected configuration, but only when that
        /// configuration has a backup path.
        /// </summary>
        private void mnuPendencias_Click(object sender, EventArgs e)
        {
            string nomeConfig = cpoSelecaoConfiguracao.Text;
            string backup = Utilidades.CaminhoBackup(nomeConfig);

            if (string.IsNullOrEmpty(backup))
            {
                MessageBox.Show("Não foi configurado o backup dos arquivos eletrônicos. A verificação de pendências foi cancelada.", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            frmPendencias form = new frmPendencias(nomeConfig);
            form.ShowDialog();
        }

        /// <summary>
        /// Reprints from a backup file, which must contain protNFe. The dialog starts in the
        /// configuration's backup path, or else in the DiretorioBackup setting.
        /// </summary>
        private void mnuReimprimirDANFE_Click(object sender, EventArgs e)
        {
            string backup = Utilidades.CaminhoBackup(cpoSelecaoConfiguracao.Text);

            if (string.IsNullOrEmpty(backup))
                backup = ConfigurationManager.AppSettings["DiretorioBackup"];

            if (string.IsNullOrEmpty(backup))
            {
                MessageBox.Show("Não foi configurado o backup dos arquivos eletrônicos. A reimpressão da nota fiscal eletrônica só será possível a partir dos arquivos de backup. (Notas Fiscais Eletrônicas Autorizadas)", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            OpenFileDialog theDialog = new OpenFileDialog();
            theDialog.InitialDirectory = backup;
            theDialog.Filter = "xml files (*.xml)|*.xml";
            theDialog.FilterIndex = 2;
            theDialog.RestoreDirectory = true;

            if (theDialog.ShowDialog() == DialogResult.OK)
            {
                if (!this.ClienteHabilitado(theDialog.FileName))
                {
                    this.AmbienteAlterado("A reimpressão do DANFE não será realizada.");
                    this.InserirLinha();
                    return;
                }

                XmlDocument documento = new XmlDocument();
                documento.Load(theDialog.FileName);

                if (documento.GetElementsByTagName("protNFe").Count == 0)
                {
                    this.AmbienteAlterado("Somente é permitido a reimpressão de NF-e autorizadas.");
                    return;
                }

                int paginas = DANFE.QuantidadePaginas(theDialog.FileName);

                for (int i = 1; i <= paginas; i++)
                {
                    // The "T" in dhRecbto is replaced by a space so Convert.ToDateTime can parse
                    // it. The time is appended to nProt as dd/MM/yyyy HH:mm:ss. Both values are
                    // read again on each page but do not change between pages.
                    DateTime dhRecbto = Convert.ToDateTime(
                        documento.GetElementsByTagName("dhRecbto").Item(0).InnerText.Replace("T", " ")
                    );

                    string protocolo = documento.GetElementsByTagName("nProt").Item(0).InnerText;
                    protocolo = protocolo + " " + dhRecbto.ToString("dd/MM/yyyy HH:mm:ss");

                    DANFE danfe = new DANFE(theDialog.FileName, "1", i, paginas, protocolo);

                    Imprimir imprimir = new Imprimir();
                    imprimir.ImprimirDANFE(danfe.RelatorioDANFE, i > 1);
                    imprimir.Dispose();
                }
            }
        }

        /// <summary>
        /// Lets the user pick one certificate with the digital-signature key usage from the current
        /// user's personal store. Its serial number is saved as Certificado, which every service
        /// call above reads as NumeroSerie. Closing the picker without a choice leaves the setting
        /// unchanged.
        /// </summary>
        private void mnuSelecionarCertificado_Click(object sender, EventArgs e)
        {
            System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection coll = store.Certificates;
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection fcoll = coll.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByKeyUsage, System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature, false);
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection scoll = System.Security.Cryptography.X509Certificates.X509Certificate2UI.SelectFromCollection(fcoll, "Certificado(s) Digital(is) disponível(is)", "Selecione o Certificado Digital", System.Security.Cryptography.X509Certificates.X509SelectionFlag.SingleSelection);

            if (scoll.Count > 0)
            {
                string _nSerie = scoll[0].GetSerialNumberString();
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                config.AppSettings.Settings["Certificado"].Value = _nSerie;
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private void mnuSelecionarImpressora_Click(object sender, EventArgs e)
        {
            frmSelecionarImpressora frmSeleImp = new frmSelecionarImpressora();
            frmSeleImp.ShowDialog();
        }

        /// <summary>
        /// Shows the DANFE of the signed file; this menu item is enabled only through
        /// HabilitarImpressao(true).
        /// </summary>
        private void mnuVisualizarDANFE_Click(object sender, EventArgs e)
        {
            frmDANFE form = new frmDANFE();
            form.pathNFe = this.txtNFeAssinada.Text;
            form.ShowDialog(this);
        }

        /// <summary>
        /// After the configuration dialog closes, the download controls and the configuration list
        /// are refreshed to match what was saved.
        /// </summary>
        private void mnuConfiguracao_Click(object sender, EventArgs e)
        {
            NF_e.FrmConfiguracao form = new NF_e.FrmConfiguracao();
            form.ShowDialog(this);

            ConfigurarModoSelecaoNFe();

            this.IniciarSelecaoConfiguracao();
        }

        private void mnuConsultarNumerosAusentes_Click(object sender, EventArgs e)
        {
            frmConsultaNumeracaoAusente form = new frmConsultaNumeracaoAusente(cpoSelecaoConfiguracao.Text);
            form.ShowDialog(this);
        }

        /// <summary>
        /// Fetches a note's XML by number and series from the selected configuration's download web
        /// service, and saves it in the input folder as the next file to sign.
        /// </summary>
        private void btnDownloadNFe_Click(object sender, EventArgs e)
        {
            txtNFeAssinar.Clear();

            string numeroNF = cpoNumeroNF.Text;
            string serieNF = cpoSerieNF.Text;
            string nomeConfig = cpoSelecaoConfiguracao.Text;

            if (string.IsNullOrEmpty(numeroNF))
            {
                MessageBox.Show(this, "Você deve informar o número da nota fiscal.");
                return;
            }

            if (string.IsNullOrEmpty(serieNF))
            {
                MessageBox.Show(this, "Você deve informar a série da nota fiscal.");
                return;
            }

            try
            {
                NF_e.DownloadNFe.DownloadNFe wsDownload = new NF_e.DownloadNFe.DownloadNFe();
                wsDownload.Url = Utilidades.URLDownloadNFe(nomeConfig);

                if (string.IsNullOrEmpty(wsDownload.Url))
                {
                    MessageBox.Show(this, "URL de download não encontrada na configuração " + nomeConfig);
                    return;
                }

                byte[] conteudo = wsDownload.Download(Utilidades.SubpastaDownloadNFe(nomeConfig), numeroNF, serieNF);

                XmlDocument documento = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the downloaded XML.
                documento.XmlResolver = null;
                documento.Load(new MemoryStream(conteudo));

                // The file name is the access key plus ".xml", and the bytes are written exactly
                // as received. The folder is the raw DiretorioEntrada setting joined with
                // Path.Combine.
                string nomeArquivo = this.ChaveAcesso(documento) + ".xml";
                string diretorio = ConfigurationManager.AppSettings["DiretorioEntrada"];
                string path = Path.Combine(diretorio, nomeArquivo);

                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(conteudo, 0, conteudo.Length);
                }

                txtNFeAssinar.Text = path;
            }
            catch (Exception ex)
            {
                // Every failure in the block lands here with one generic message, including a
                // service error and a document without infNFe; the details go to Erro.txt.
                string mensagem = "Não foi possível encontrar uma nota fiscal no servidor com o número e a série dadas. " + Environment.NewLine + Environment.NewLine +
                    "Por favor, confira o número e a série. Se estiverem corretos, confira também o CNPJ na configuração do programa. Se tudo estiver correto, solicite que o administrador da rede verifique se o arquivo dessa nota existe no servidor. Se existir mesmo, verifique o log do aplicativo ou contacte o suporte, informando os dados utilizados. " + Environment.NewLine + Environment.NewLine +
                    "Número: " + numeroNF + Environment.NewLine +
                    "Série: " + serieNF;

                MessageBox.Show(this, mensagem, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Log(ex);
            }
        }
    }
}
