/*
 * Builds a Microsoft ReportViewer LocalReport for one page of a DANFE, the printed form of an
 * NF-e, from its XML file. The constructors resolve the backup and configuration settings and then
 * call ConstruirDANFE. If no authorization protocol was given, ConstruirDANFE looks for one in a
 * backup file or a web service. It then loads the XML and runs the Carregar methods, which fill a
 * shared dictionary of report parameters and, along the way, the dadosAdicionais array. For
 * contingency printing, that array gets a check digit and is shown as a second barcode and text
 * line. QuantidadePaginas counts the pages using the same product line rule that
 * CarregarDadosProdutos uses to decide what goes on each page.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Reporting.WinForms;
using NFe;
using System.Configuration;
using System.Drawing;
using NF_e.backup;
using System.IO;

namespace NF_e
{
    /// <summary>
    /// All state is built during construction. parametros maps report parameter names to text, and
    /// each name can be added only once because Dictionary.Add throws on a duplicate key.
    /// dadosAdicionais holds eight digit fields that concatenate to 36 characters
    /// (2+1+14+14+1+1+2+1). Index 1 is never changed here, and index 7 is the check digit. Products
    /// get 11 lines on page 1 and 104 on each later page, and description lines wrap at 30
    /// characters.
    /// </summary>
    public class DANFE
    {
        /// <summary>
        /// Número de linhas para produtos/serviços na primeira página do DANFE.
        /// </summary>
        private const int AREA_PRODUTOS_PRIMEIRA_PAGINA = 11;
        /// <summary>
        /// Número de linhas para produtos/serviços nas páginas adicionais do DANFE.
        /// </summary>
        private const int AREA_PRODUTOS_PAGINA_ADICIONAIS = 104;
        /// <summary>
        /// Número de digitos de um CPF.
        /// </summary>
        private const int NUMERO_DIGITOS_CPF = 11;
        /// <summary>
        /// Número de digitos de um CNPJ.
        /// </summary>
        private const int NUMERO_DIGITOS_CNPJ = 14;
        /// <summary>
        /// Número máximo de caracteres de uma linha de produto/serviço.
        /// </summary>
        private const int TAMANHO_MAXIMO_DESCRICAO = 30;
        /// <summary>
        /// Relatório do Microsoft ReportViewer.
        /// </summary>
        private LocalReport _report;
        /// <summary>
        /// Documento XML da NF-e.
        /// </summary>
        private XmlDocument documento;
        /// <summary>
        /// Parâmetros a serem enviados ao relatório.
        /// </summary>
        private Dictionary<string, string> parametros;
        /// <summary>
        /// Chave de acesso da NF-e, sem formatação.
        /// </summary>
        private string chaveAcesso = string.Empty;
        /// <summary>
        /// Composição dos dados adicionais usados em contingência.
        /// </summary>
        private string[] dadosAdicionais = new string[] { "00", "2", "00000000000000", "00000000000000", "0", "0", "00", "0" };

        public LocalReport RelatorioDANFE
        {
            // Null when construction stopped early because no authorization protocol was found.
            // Otherwise it holds the layout and the parameters set at the end of ConstruirDANFE.
            get { return _report; }
        }

        # region construtores

        /// <summary>
        /// Construtor, que deve ser utilizado quando a forma da emissão é normal (não contingência)
        /// e o protocolo está disponível em procNFE.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        public DANFE(string pathNFe, int pagina, int quantidadePaginas)
            : this(pathNFe, "1", pagina, quantidadePaginas)
        {
        }

        /// <summary>
        /// Construtor, que deve ser utilizado quando a forma do emissão é diferente de normal.
        /// Normalmente em contingência.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="formaEmissao">Forma emissão. Utilize 1 - Normal e 2 - Contingência</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        public DANFE(string pathNFe, string formaEmissao, int pagina, int quantidadePaginas)
            : this(pathNFe, formaEmissao, pagina, quantidadePaginas, string.Empty)
        {
        }

        /// <summary>
        /// Construtor, que deve ser utilizado quando o número do protocolo de autorização é informado.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="formaEmissao">Forma emissão. Utilize 1 - Normal e 2 - Contingência</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        /// <param name="protocoloAutorizacao">Número do protocolo de autorização</param>
        public DANFE(string pathNFe, string formaEmissao, int pagina, int quantidadePaginas, string protocoloAutorizacao)
            : this(pathNFe, formaEmissao, pagina, quantidadePaginas, protocoloAutorizacao, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Construtor que permite informar o diretório de backup e o endereço do Web Service de backup.
        /// Quando não informados, são lidos das chaves DiretorioBackup e WebServiceBackup do arquivo de configuração.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="formaEmissao">Forma emissão. Utilize 1 - Normal e 2 - Contingência</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        /// <param name="protocoloAutorizacao">Número do protocolo de autorização</param>
        /// <param name="pathBackup">Diretório onde contém os arquivos de backup</param>
        /// <param name="urlBackup">Endereço do Web Service de backup</param>
        public DANFE(string pathNFe, string formaEmissao, int pagina, int quantidadePaginas,
            string protocoloAutorizacao, string pathBackup, string urlBackup)
        {
            // The output directory comes from configuration and is passed through to
            // ConstruirDANFE.
            string pathSaida = ConfigurationManager.AppSettings["DiretorioSaida"];
            // An empty argument falls back to the configuration key, which must then exist. A null
            // pathBackup would fail at the EndsWith call below.
            if (string.IsNullOrEmpty(pathBackup))
            {
                pathBackup = ConfigurationManager.AppSettings["DiretorioBackup"];
            }
            // The web service address falls back to configuration in the same way. The scheme is
            // normalized later, in ConstruirDANFE.
            if (string.IsNullOrEmpty(urlBackup))
            {
                urlBackup = ConfigurationManager.AppSettings["WebServiceBackup"];
            }
            // This overload always turns pathBackup into a file path: the backup directory plus
            // the NF-e file name. For example, "bak" and "in\nota.xml" give "bak\nota.xml".
            string nomeArquivo = Path.GetFileName(pathNFe);
            if (!pathBackup.EndsWith("\\")) pathBackup += "\\";
            pathBackup += nomeArquivo;
            ConstruirDANFE(pathNFe, formaEmissao, pagina, quantidadePaginas, protocoloAutorizacao, pathSaida, pathBackup, urlBackup);
        }

        /// <summary>
        /// Construtor para emissão normal, informando o backup e o endereço do Web Service de backup.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        /// <param name="pathBackup">Diretório ou arquivo de backup</param>
        /// <param name="urlBackup">Endereço do Web Service de backup</param>
        public DANFE(string pathNFe, int pagina, int quantidadePaginas, string pathBackup, string urlBackup)
        {
            // Unlike the seven-argument overload, pathBackup is passed unchanged and may be a
            // directory or a file; ConstruirDANFE tries both forms. Emission is normal and the
            // protocol is empty, so the backup lookup always runs.
            string pathSaida = ConfigurationManager.AppSettings["DiretorioSaida"];
            ConstruirDANFE(pathNFe, "1", pagina, quantidadePaginas, string.Empty, pathSaida, pathBackup, urlBackup);
        }
        # endregion

        /// <summary>
        /// Método que deve ser chamado internamente após os tratamentos preliminares.
        /// </summary>
        /// <param name="pathNFe">Path do arquivo procNFe</param>
        /// <param name="formaEmissao">Forma emissão. Utilize 1 - Normal e 2 - Contingência</param>
        /// <param name="pagina">Página atual de impressão</param>
        /// <param name="quantidadePaginas">Número de páginas do DANFE</param>
        /// <param name="protocoloAutorizacao">Número do protocolo de autorização</param>
        /// <param name="pathSaida">Diretório de saída</param>
        /// <param name="pathBackup">Diretório ou arquivo de backup</param>
        /// <param name="urlBackup">Endereço do Web Service de backup</param>
        private void ConstruirDANFE(string pathNFe, string formaEmissao, int pagina, int quantidadePaginas,
            string protocoloAutorizacao, string pathSaida, string pathBackup, string urlBackup)
        {
            // The lookup runs only for normal emission with no protocol supplied. Contingency, or
            // a protocol given by the caller, goes straight to loading the XML.
            if (protocoloAutorizacao == string.Empty && formaEmissao == "1")
            {
                // Only pathSaida's trailing separator is adjusted; the lookup below works with
                // pathBackup and urlBackup.
                if (!pathSaida.EndsWith("\\")) pathSaida += "\\";

                string arquivoBackup = string.Empty;
                // pathBackup is tried first as a file, then as a directory containing a file with
                // the same name as the NF-e.
                if (File.Exists(pathBackup))
                {
                    arquivoBackup = pathBackup;
                }
                else
                {
                    string caminhoAlternativo = Path.Combine(pathBackup, Path.GetFileName(pathNFe));
                    if (File.Exists(caminhoAlternativo)) arquivoBackup = caminhoAlternativo;
                }

                // File.Exists returns false for an empty string, so when neither candidate exists,
                // control falls through to the web service branch.
                if (File.Exists(arquivoBackup))
                {
                    //Obtém o protocolo de autorização a partir do arquivo de backup
                    XmlDocument documentoBackup = new XmlDocument();
                    // A null resolver stops Load from fetching external DTDs or entities named in
                    // the backup file.
                    documentoBackup.XmlResolver = null;
                    documentoBackup.Load(arquivoBackup);
                    // dhRecbto has a "T" between date and time; replacing it with a space lets
                    // Convert.ToDateTime parse it with the current culture. The first dhRecbto and
                    // nProt elements are used, and a missing element throws
                    // NullReferenceException.
                    DateTime dataRecebimento = Convert.ToDateTime(documentoBackup.GetElementsByTagName("dhRecbto").Item(0).InnerText.Replace("T", " "));
                    protocoloAutorizacao = documentoBackup.GetElementsByTagName("nProt").Item(0).InnerText;
                    // The printed protocol is the nProt number, a space, then the receipt time as
                    // dd/MM/yyyy HH:mm:ss.
                    protocoloAutorizacao = protocoloAutorizacao + " " + dataRecebimento.ToString("dd/MM/yyyy HH:mm:ss");
                }
                else
                {
                    //Tenta obter o protocolo de autorização a partir do web service de backup
                    if (!urlBackup.StartsWith("http:") && !urlBackup.StartsWith("https:"))
                    {
                        if (!urlBackup.StartsWith("//"))
                            urlBackup = "http://" + urlBackup;
                        else
                            urlBackup = "http:" + urlBackup;
                    }
                    // The proxy's Url must be set before the call. The argument is the backup file
                    // path, built by joining the NF-e file name when pathBackup is a directory.
                    ServiceNFe servico = new ServiceNFe();
                    servico.Url = urlBackup;
                    protocoloAutorizacao = servico.ObterProtocoloAutorizacao(Directory.Exists(pathBackup) ? Path.Combine(pathBackup, Path.GetFileName(pathNFe)) : pathBackup);
                }
                // With still no protocol, construction ends here, before documento, parametros and
                // _report are created, and RelatorioDANFE returns null.
                if (string.IsNullOrEmpty(protocoloAutorizacao)) return;
            }

            documento = new XmlDocument();
            documento.XmlResolver = null;
            // The NF-e XML is loaded with external resolution disabled, as for the backup file.
            documento.Load(pathNFe);            

            // Contingency printing requires the document's first tpEmis element to be "2".
            // Otherwise construction is aborted with an exception.
            if (formaEmissao == "2" && documento.GetElementsByTagName("tpEmis").Item(0).InnerText != "2")
            {
                throw new Exception("Para imprimir DANFE em contigência, é necessária uma nota fiscal emitida em forma de contingência.");
            }

            // ProtocoloAutorizacao is always added. It is empty for contingency printing when no
            // protocol was passed.
            parametros = new Dictionary<string, string>();
            parametros.Add("ProtocoloAutorizacao", protocoloAutorizacao);
            // The order matters. CarregarChaveAcesso sets chaveAcesso for the barcode below. The
            // destinatário, identificação and totals loaders fill dadosAdicionais indices 0, 2, 3,
            // 4, 5 and 6 before GerarDigitoVerificador reads them. CarregarDadosProdutos gets the
            // page number so it adds only the items that fall on that page.
            CarregarChaveAcesso();
            CarregarDadosCobranca();
            CarregarDadosProdutos(pagina);
            CarregarInformacoesAdicionais();
            CarregarInformacoesDestinatario();
            CarregarInformacoesEmitente();
            CarregarInformacoesIdentificacao();
            CarregarInformacoesTransporte();
            CarregarValoresTotais();
            
            // The 44-digit access key is drawn as a Code128C barcode and saved as CodigoBarra.jpg
            // in the current directory. The ImagemCodigoBarra parameter below points the report at
            // this file.
            System.Drawing.Image image = NFe.Code128C.CriarImagemCodigoBarra(chaveAcesso);
            image.Save(Environment.CurrentDirectory + "\\CodigoBarra.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            image.Dispose();
            _report = new LocalReport();
            //Quantidade de parâmetros "nulos", que não estão no arquivo XML
            int quantidadeParametrosNulos = 2;

            // The emitter CNPJ is read here as raw digits because it picks the logo file and a
            // layout. An emitter identified only by CPF leaves it empty.
            string CNPJEmitente = string.Empty;
            foreach (XmlNode item in documento.GetElementsByTagName("emit"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "CNPJ":
                            CNPJEmitente = node.InnerText;
                            break;
                    }
                    // Stops scanning the emitter's children once a CNPJ has been found.
                    if (!string.IsNullOrEmpty(CNPJEmitente)) break;
                }
            }

            // Page 1 uses DANFE.rdlc and later pages use DANFE2.rdlc. Both the embedded resource
            // name and the file path are set for each layout.
            if (pagina == 1)
            {
                _report.ReportEmbeddedResource = "NF-e.DANFE.rdlc";
                _report.ReportPath = "DANFE.rdlc";

                // Chooses the contingency layout when either the caller asked for contingency or
                // the XML's tpEmis is not "1". The same condition appears for the later pages and
                // before ImagemCodigoBarraDA below and must stay identical in all three places, or
                // the array size and the parameters added will disagree.
                if (formaEmissao != "1" || documento.GetElementsByTagName("tpEmis").Item(0).InnerText != "1")
                {
                    //Incrementar a quantidade de parâmetros nulos
                    quantidadeParametrosNulos++;
                    // Must run before the concatenation below so that index 7 already holds the
                    // check digit computed from the other seven fields.
                    GerarDigitoVerificador();
                    string composicaoDA = dadosAdicionais[0] + dadosAdicionais[1] + dadosAdicionais[2] + dadosAdicionais[3] +
                        dadosAdicionais[4] + dadosAdicionais[5] + dadosAdicionais[6] + dadosAdicionais[7];

                    // On page 1 the 36 digits are shown in nine groups of four separated by
                    // spaces, taken at positions 0, 4, … 32, with a trailing space after the last
                    // group.
                    string composicaoDAFormatado = string.Empty;
                    int posicao = 0;
                    do
                    {
                        composicaoDAFormatado += composicaoDA.Substring(posicao, 4) + " ";
                        posicao += 4;
                    }
                    while (posicao < 36);

                    parametros.Add("DadosAdicionais", composicaoDAFormatado);

                    // The unspaced 36 digits are encoded as the second barcode, saved as
                    // CodigoBarraDA.jpg and referenced later by the ImagemCodigoBarraDA parameter.
                    System.Drawing.Image imagem = NFe.Code128C.CriarImagemCodigoBarra(composicaoDA);
                    imagem.Save(Environment.CurrentDirectory + "\\CodigoBarraDA.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    imagem.Dispose();

                    _report.ReportEmbeddedResource = "NF-e.DANFEContingencia.rdlc";
                    _report.ReportPath = "DANFEContingencia.rdlc";

                    // Two specific emitter CNPJ values replace the contingency layout on page 1
                    // with a dedicated one. Later pages make no such exception.
                    if (CNPJEmitente == "04766768000121" || CNPJEmitente == "04766768000202")
                    {
                        _report.ReportEmbeddedResource = "NF-e.DANFEContingenciaZENSAREN.rdlc";
                        _report.ReportPath = "DANFEContingenciaZENSAREN.rdlc";
                    }
                }
            }
            else
            {
                // Continuation pages use their own layouts, and only CarregarDadosProdutos treats
                // them differently.
                _report.ReportEmbeddedResource = "NF-e.DANFE2.rdlc";
                _report.ReportPath = "DANFE2.rdlc";

                if (formaEmissao != "1" || documento.GetElementsByTagName("tpEmis").Item(0).InnerText != "1")
                {
                    //Incrementar a quantidade de parâmetros nulos
                    quantidadeParametrosNulos++;
                    // The check digit is computed here the same way as for page 1, from the same
                    // dadosAdicionais values.
                    GerarDigitoVerificador();
                    string composicaoDA = dadosAdicionais[0] + dadosAdicionais[1] + dadosAdicionais[2] + dadosAdicionais[3] +
                        dadosAdicionais[4] + dadosAdicionais[5] + dadosAdicionais[6] + dadosAdicionais[7];

                    // Later pages pass the 36 digits without the spacing used on page 1.
                    parametros.Add("DadosAdicionais", composicaoDA);

                    System.Drawing.Image imagem = NFe.Code128C.CriarImagemCodigoBarra(composicaoDA);
                    imagem.Save(Environment.CurrentDirectory + "\\CodigoBarraDA.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    imagem.Dispose();

                    _report.ReportEmbeddedResource = "NF-e.DANFE2Contingencia.rdlc";
                    _report.ReportPath = "DANFE2Contingencia.rdlc";
                }
            }

            _report.EnableExternalImages = true;
            
            // Folha and QuantidadeFolhas go into parametros before the array is sized, so they are
            // counted in parametros.Count.
            parametros.Add("Folha", pagina.ToString());
            parametros.Add("QuantidadeFolhas", quantidadePaginas.ToString());

            // The array holds every dictionary entry plus the image parameters kept outside it:
            // the logo and access-key barcode always, and the DA barcode in contingency. cont must
            // land exactly on the array length, so quantidadeParametrosNulos has to match the
            // images added below.
            ReportParameter[] _parameters = new ReportParameter[parametros.Count + quantidadeParametrosNulos];
            int cont = 0;
            foreach (string key in parametros.Keys)
            {
                _parameters[cont++] = new ReportParameter(key, parametros[key]);
            }

            // A logo named after the emitter CNPJ in DiretorioEntrada, e.g.
            // logo11222333000144.jpg, takes priority; otherwise logo.jpg in the same directory is
            // used. With an empty CNPJ both paths are logo.jpg.
            if (File.Exists(ConfigurationManager.AppSettings["DiretorioEntrada"] + "\\logo" + CNPJEmitente + ".jpg"))
            {
                _parameters[cont++] = new ReportParameter("ImagemLogotipo", "file://" + ConfigurationManager.AppSettings["DiretorioEntrada"] + "\\logo" + CNPJEmitente + ".jpg");
            }
            else
            {
                _parameters[cont++] = new ReportParameter("ImagemLogotipo", "file://" + ConfigurationManager.AppSettings["DiretorioEntrada"] + "\\logo" + ".jpg");
            }

            _parameters[cont++] = new ReportParameter("ImagemCodigoBarra", "file://" + Environment.CurrentDirectory + "\\CodigoBarra.jpg");
            // This is the same condition under which quantidadeParametrosNulos was incremented, so
            // the array is filled exactly.
            if (formaEmissao != "1" || documento.GetElementsByTagName("tpEmis").Item(0).InnerText != "1")
            {
                _parameters[cont++] = new ReportParameter("ImagemCodigoBarraDA", "file://" + Environment.CurrentDirectory + "\\CodigoBarraDA.jpg");
            }
            // All parameters are set in a single call, after every loader and image file is ready.
            _report.SetParameters(_parameters);
        }

        /// <summary>
        /// Carrega a chave de acesso da NF-e.
        /// </summary>
        private void CarregarChaveAcesso()
        {
            // Reads the first infNFe element; a document without one throws
            // NullReferenceException.
            XmlAttributeCollection infNFEAttributes = documento.GetElementsByTagName("infNFe").Item(0).Attributes;

            foreach (XmlAttribute attribute in infNFEAttributes)
            {
                if (attribute.Name == "Id")
                {
                    // The Id attribute holds a three-character prefix followed by the key;
                    // removing the prefix leaves the raw 44-digit key used for the barcode.
                    chaveAcesso = attribute.InnerText.Remove(0, 3);

                    string chaveFormatada = string.Empty;
                    int posicao = 0;

                    //Gerando a chave de acesso formatada

                    do
                    {
                        // The key is split into groups of four at positions 0, 4, … 40, giving 11
                        // groups. Trim drops the last space. A key shorter than 44 characters
                        // makes Substring throw.
                        chaveFormatada += chaveAcesso.Substring(posicao, 4) + " ";
                        posicao += 4;
                    }
                    while (posicao < 44);
                    parametros.Add("ChaveAcesso", chaveFormatada.Trim());
                }
            }
        }

        /// <summary>
        /// Carrega todos os dados de cobrança da NF-e.
        /// </summary>
        private void CarregarDadosCobranca()
        {
            // i numbers the dup elements from 1 in document order, giving FaturaNumero1,
            // FaturaVencimento1 and FaturaValor1, then the …2 names, and so on.
            int i = 0;
            foreach (XmlNode fatura in documento.GetElementsByTagName("dup"))
            {
                i++;
                foreach (XmlNode item in fatura.ChildNodes)
                {
                    switch (item.Name)
                    {
                        case "nDup":
                            parametros.Add(string.Format("FaturaNumero{0}", i), item.InnerText);
                            break;
                        case "dVenc":
                            // Due dates become dd/MM/yyyy, and amounts are shown in the current
                            // culture's number format through FormatarValor.
                            parametros.Add(string.Format("FaturaVencimento{0}", i), FormatarData(item.InnerText));
                            break;
                        case "vDup":
                            parametros.Add(string.Format("FaturaValor{0}", i), FormatarValor(item.InnerText));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega os dados dos produtos/serviços da NF-e.
        /// </summary>
        private void CarregarDadosProdutos(int pagina)
        {
            // i is the number of printed lines for the current item. j is the running line total
            // across all items and decides which page each item belongs to.
            int i = 0;
            int j = 0;
            foreach (XmlNode item in documento.GetElementsByTagName("det"))
            {
                // jaIncluido marks an item that belongs to an earlier page. Once it is set, the
                // rest of that det, including its imposto, is ignored.
                bool jaIncluido = false;
                foreach (XmlNode node in item.ChildNodes)
                {
                    // The continue further down comes back here, so this break leaves the current
                    // det.
                    if (jaIncluido) break;
                    switch (node.Name)
                    {
                        case "prod":
                            // Reset for each prod. The imposto that follows prod inside det reuses
                            // this value to pad its columns to the same height.
                            i = 1;
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                if (node2.Name == "xProd")
                                {
                                    //Calculando a quantidade de linhas de descrição do produto.

                                    int tamanhoRestante = node2.InnerText.Length;
                                    string textoRestante = node2.InnerText;
                                    // Simulates wrapping. Each pass takes 30 characters. If
                                    // characters 29 and 30 are both non-spaces, a word would be
                                    // split, so the line is cut back to just after the last space
                                    // in those 30 (or kept whole if there is none). Example: a
                                    // 45-character description whose only space is at index 24
                                    // gives a first line of 25 characters; 20 remain, the loop
                                    // ends, and i = 2.
                                    while (tamanhoRestante > TAMANHO_MAXIMO_DESCRICAO)
                                    {
                                        i++;
                                        string linha = textoRestante.Substring(0, TAMANHO_MAXIMO_DESCRICAO);
                                        if (textoRestante.Substring(linha.Length - 1, 1) != " " &&
                                            textoRestante.Substring(linha.Length, 1) != " ")
                                        {

                                            int posicao = linha.LastIndexOf(" ");
                                            if (posicao >= 0)
                                            {
                                                linha = linha.Substring(0, posicao + 1);
                                            }
                                        }
                                        tamanhoRestante -= linha.Length;
                                        textoRestante = textoRestante.Remove(0, linha.Length);
                                    }
                                    break;
                                }
                            }

                            // j is now the last line this item occupies when all items are stacked
                            // in order; the checks below compare it with the page limits.
                            j += i;
                            //Exibição dos itens de acordo com as paginas do DANFE.
                            //O principio aqui é que a primeira página e as subsequentes têm
                            //quantidades distintas de produtos/serviços para exibição.
                            if (pagina == 1)
                            {
                                if (j > AREA_PRODUTOS_PRIMEIRA_PAGINA) return;
                            }
                            else
                            {
                                if (j <= AREA_PRODUTOS_PRIMEIRA_PAGINA || j <= (pagina - 2) * AREA_PRODUTOS_PAGINA_ADICIONAIS)
                                {
                                    jaIncluido = true;
                                    // continue resumes the child loop, whose first statement then
                                    // breaks out because jaIncluido is set.
                                    continue;
                                }
                                if (j > (pagina - 1) * AREA_PRODUTOS_PAGINA_ADICIONAIS)
                                    return;
                            }
                            // Each column is appended to its own multi-line parameter.
                            // AdicionarValorParametro pads with i−1 extra line breaks so the rows
                            // stay aligned with the wrapped description.
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "cProd":
                                        AdicionarValorParametro("PCodigo", node2.InnerText + Environment.NewLine, i);
                                        break;
                                    case "xProd":
                                        // The description is appended without padding, because its
                                        // own wrapped text produces the i lines.
                                        if (!parametros.ContainsKey("PDescricao"))
                                        {
                                            parametros.Add("PDescricao", node2.InnerText + Environment.NewLine);
                                        }
                                        else
                                        {
                                            parametros["PDescricao"] += node2.InnerText + Environment.NewLine;
                                        }
                                        break;
                                    case "NCM":
                                        AdicionarValorParametro("PNCMSH", node2.InnerText + Environment.NewLine, i);
                                        break;
                                    case "CFOP":
                                        AdicionarValorParametro("PCFOP", node2.InnerText + Environment.NewLine, i);
                                        break;
                                    case "uCom":
                                        AdicionarValorParametro("PUnidade", node2.InnerText + Environment.NewLine, i);
                                        break;
                                    case "qCom":
                                        // Quantity and unit price keep the XML digits and only
                                        // swap the decimal point for a comma. The line total goes
                                        // through FormatarValor.
                                        AdicionarValorParametro("PQuantidade",
                                            node2.InnerText.Replace('.', ',') + Environment.NewLine, i);
                                        break;
                                    case "vUnCom":
                                        AdicionarValorParametro("PValorUnitario",
                                            node2.InnerText.Replace('.', ',') + Environment.NewLine, i);
                                        break;
                                    case "vProd":
                                        AdicionarValorParametro("PValorTotal",
                                            FormatarValor(node2.InnerText) + Environment.NewLine, i);
                                        break;
                                }
                            }
                            break;
                        case "imposto":
                            //Definindo o alíquota dos impostos, 
                            //caso seja nulo, é colocado zero como valor padrão.
                            string aliquotaIPIProduto = "0,00";
                            string aliquotaValorIPIProduto = "0,00";
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "ICMS":
                                        string origem = string.Empty,
                                            cst = string.Empty;
                                        string baseCalculo = "0,00",
                                            aliquotaICMS = "0,00",
                                            valorICMS = "0,00";
                                        // Reads the first child of ICMS, the group specific to the
                                        // tax situation. Fields missing from it stay "0,00", or
                                        // empty for origin and CST.
                                        foreach (XmlNode node3 in node2.ChildNodes[0].ChildNodes)
                                        {
                                            switch (node3.Name)
                                            {
                                                case "orig":
                                                    origem = node3.InnerText;
                                                    break;
                                                case "CST":
                                                    cst = node3.InnerText;
                                                    break;
                                                case "vBC":
                                                    baseCalculo = FormatarValor(node3.InnerText);
                                                    break;
                                                case "pICMS":
                                                    aliquotaICMS = node3.InnerText.Replace('.', ',');
                                                    break;
                                                case "vICMS":
                                                    valorICMS = FormatarValor(node3.InnerText);
                                                    break;
                                            }
                                        }
                                        // PCST joins the origin and CST digits, e.g. orig "0" and
                                        // CST "00" give "000".
                                        AdicionarValorParametro("PCST", origem + cst + Environment.NewLine, i);
                                        AdicionarValorParametro("PBaseCalculoICMS", baseCalculo + Environment.NewLine, i);
                                        AdicionarValorParametro("PAliquotaICMS", aliquotaICMS + Environment.NewLine, i);
                                        AdicionarValorParametro("PValorICMS", valorICMS + Environment.NewLine, i);
                                        break;
                                    case "IPI":
                                        // Only the IPITrib group supplies a rate and value; any
                                        // other IPI content leaves both at "0,00".
                                        foreach (XmlNode node3 in node2.ChildNodes)
                                        {
                                            if (node3.Name == "IPITrib")
                                            {
                                                foreach (XmlNode node4 in node3.ChildNodes)
                                                {
                                                    switch (node4.Name)
                                                    {
                                                        case "pIPI":
                                                            aliquotaIPIProduto = node4.InnerText.Replace('.', ',');
                                                            break;
                                                        case "vIPI":
                                                            aliquotaValorIPIProduto = FormatarValor(node4.InnerText);
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                            // IPI columns are added for every item that has imposto, even without
                            // an IPI element, so they stay aligned with the other columns.
                            AdicionarValorParametro("PAliquotaIPI", aliquotaIPIProduto + Environment.NewLine, i);
                            AdicionarValorParametro("PValorIPI", aliquotaValorIPIProduto + Environment.NewLine, i);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega as informações adicionais da NF-e.
        /// </summary>
        private void CarregarInformacoesAdicionais()
        {
            // When several xJust or dhCont elements exist, the last one read wins.
            string justificativaContingencia = string.Empty;
            foreach (XmlNode item in documento.GetElementsByTagName("xJust"))
            {
                justificativaContingencia = item.InnerText;
            }

            string dataContingencia = string.Empty;
            foreach (XmlNode item in documento.GetElementsByTagName("dhCont"))
            {
                dataContingencia = item.InnerText;
            }

            string conteudoInformacoesComplementares = string.Empty;
            foreach (XmlNode item in documento.GetElementsByTagName("infAdic"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    if (node.Name == "infCpl")
                    {
                        // Each "** " gets a line break after it, so each marked segment of the
                        // complementary text starts on a new line.
                        conteudoInformacoesComplementares = node.InnerText.Replace("** ", "** " + Environment.NewLine);
                    }
                }
            }
            string informacoesComplementares = string.Empty;

            // The contingency date and justification come before the complementary text, each on
            // its own line. InformacoesComplementares is always added, even when empty.
            if (!string.IsNullOrEmpty(dataContingencia))
            {
                informacoesComplementares += "Data e hora de contingencia: " + dataContingencia + Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(justificativaContingencia))
            {
                informacoesComplementares += "Justificativa de contingencia: " + justificativaContingencia + Environment.NewLine;
            }

            informacoesComplementares += conteudoInformacoesComplementares;
            parametros.Add("InformacoesComplementares", informacoesComplementares);
        }

        /// <summary>
        /// Carrega as informações do destinatário da NF-e
        /// </summary>
        private void CarregarInformacoesDestinatario()
        {
            // CNPJ and CPF share the DRCNPJCPF key, so a dest containing both would throw on the
            // second Add.
            foreach (XmlNode item in documento.GetElementsByTagName("dest"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "CNPJ":
                            parametros.Add("DRCNPJCPF", FormatarCNPJCPF(node.InnerText));
                            // A CNPJ is stored raw in dadosAdicionais[2] and is expected to be 14
                            // digits. An empty value keeps the zero-filled default.
                            if (!string.IsNullOrEmpty(node.InnerText))
                                dadosAdicionais[2] = node.InnerText;
                            break;
                        case "CPF":
                            parametros.Add("DRCNPJCPF", FormatarCNPJCPF(node.InnerText));
                            // A CPF is padded with leading zeros to 14 digits, e.g. "12345678901"
                            // becomes "00012345678901". Non-numeric text throws.
                            dadosAdicionais[2] = Convert.ToInt64(node.InnerText).ToString("00000000000000");
                            break;
                        case "xNome":
                            parametros.Add("DRNomeRazaoSocial", node.InnerText);
                            break;
                        case "enderDest":
                            string endXLGR = string.Empty, endNRO = string.Empty, endXCPL = string.Empty,
                                endXBairro = string.Empty, endXMun = string.Empty, endUF = string.Empty,
                                endCEP = string.Empty, endFone = string.Empty;
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "xLgr":
                                        endXLGR = node2.InnerText;
                                        break;
                                    case "nro":
                                        // A house number of "0" is left blank in the printed
                                        // address.
                                        if (node2.InnerText.Trim() != "0")
                                            endNRO = node2.InnerText;
                                        break;
                                    case "xCpl":
                                        endXCPL = node2.InnerText;
                                        break;
                                    case "xBairro":
                                        endXBairro = node2.InnerText;
                                        break;
                                    case "xMun":
                                        endXMun = node2.InnerText;
                                        break;
                                    case "UF":
                                        endUF = node2.InnerText;
                                        break;
                                    case "CEP":
                                        endCEP = node2.InnerText;
                                        break;
                                    case "fone":
                                        endFone = node2.InnerText;
                                        break;
                                    case "cMun":
                                        // The first two digits of the municipality code go into
                                        // dadosAdicionais[0]; an empty code stores "99".
                                        if (!string.IsNullOrEmpty(node2.InnerText))
                                        { dadosAdicionais[0] = node2.InnerText.Substring(0, 2); }
                                        else { dadosAdicionais[0] = "99"; }
                                        break;
                                }
                            }
                            parametros.Add("DRBairroDistrito", endXBairro);
                            parametros.Add("DRCEP", FormatarCEP(endCEP));
                            // Street, number and complement are separated by single spaces;
                            // missing parts leave extra spaces behind.
                            parametros.Add("DREndereco", string.Format("{0} {1} {2}", endXLGR, endNRO, endXCPL));
                            parametros.Add("DRMunicipio", endXMun);
                            parametros.Add("DRUF", endUF);
                            parametros.Add("DRFoneFax", FormatarTelefone(endFone));
                            break;
                        case "IE":
                            parametros.Add("DRInscricaoEstadual", node.InnerText);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega as informações do emitente da NF-e.
        /// </summary>
        private void CarregarInformacoesEmitente()
        {
            // Same pattern as the destinatário, but under emitter parameter names and without
            // touching dadosAdicionais. Only CNPJ is read as a document number.
            foreach (XmlNode item in documento.GetElementsByTagName("emit"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "CNPJ":
                            parametros.Add("CNPJ", FormatarCNPJCPF(node.InnerText));
                            break;
                        case "xNome":
                            parametros.Add("NomeRazaoSocial", node.InnerText);
                            break;
                        case "enderEmit":
                            string endXLGR = string.Empty, endNRO = string.Empty, endXCPL = string.Empty,
                                endXBairro = string.Empty, endXMun = string.Empty, endUF = string.Empty,
                                endCEP = string.Empty, endFone = string.Empty;
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "xLgr":
                                        endXLGR = node2.InnerText;
                                        break;
                                    case "nro":
                                        if (node2.InnerText.Trim() != "0")
                                            endNRO = node2.InnerText;
                                        break;
                                    case "xCpl":
                                        endXCPL = node2.InnerText;
                                        break;
                                    case "xBairro":
                                        endXBairro = node2.InnerText;
                                        break;
                                    case "xMun":
                                        endXMun = node2.InnerText;
                                        break;
                                    case "UF":
                                        endUF = node2.InnerText;
                                        break;
                                    case "CEP":
                                        endCEP = node2.InnerText;
                                        break;
                                    case "fone":
                                        endFone = node2.InnerText;
                                        break;
                                }
                            }
                            // The emitter address is one line joining street, number, complement,
                            // district and the formatted CEP. City and state are shown as
                            // "City/UF".
                            parametros.Add("Endereco",
                                string.Format("{0} {1} {2} {3} {4}",
                                endXLGR, endNRO, endXCPL, endXBairro, FormatarCEP(endCEP)));
                            parametros.Add("CidadeUF", string.Format("{0}/{1}", endXMun, endUF));                            
                            parametros.Add("Telefone", FormatarTelefone(endFone));
                            break;
                        case "IE":
                            parametros.Add("InscricaoEstadual", node.InnerText);
                            break;
                        case "IEST":
                            parametros.Add("InscricaoEstadualSubstitutoTributario", node.InnerText);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega as informações de identificação da NF-e.
        /// </summary>
        private void CarregarInformacoesIdentificacao()
        {
            // Each ide child handled here adds one parameter, so a repeated element would throw on
            // Add.
            foreach (XmlNode item in documento.GetElementsByTagName("ide"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "natOp":
                            parametros.Add("NaturezaOperacao", node.InnerText);
                            break;
                        case "serie":
                            parametros.Add("Serie", node.InnerText);
                            break;
                        case "nNF":
                            parametros.Add("Numero", node.InnerText);
                            break;
                        case "dEmi":
                            // FormatarData keeps only the yyyy-MM-dd part and shows it as
                            // dd/MM/yyyy.
                            parametros.Add("DataEmissao", FormatarData(node.InnerText));
                            // Characters 8 and 9 of dEmi, the day of the month in a yyyy-MM-dd
                            // value, go into dadosAdicionais[6].
                            dadosAdicionais[6] = node.InnerText.Substring(8, 2);
                            break;
                        case "dSaiEnt":
                            parametros.Add("DataSaidaEntrada", FormatarData(node.InnerText));
                            break;
                        case "tpNF":
                            parametros.Add("TipoNotaFiscal", node.InnerText);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega as informações da transportadora da NF-e.
        /// </summary>
        private void CarregarInformacoesTransporte()
        {
            // Each transp child maps to fixed T-prefixed parameters. CNPJ and CPF share TCNPJCPF,
            // as in the destinatário.
            foreach (XmlNode item in documento.GetElementsByTagName("transp"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "modFrete":
                            parametros.Add("TFreteConta", node.InnerText);
                            break;
                        case "transporta":
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "CNPJ":
                                        parametros.Add("TCNPJCPF", FormatarCNPJCPF(node2.InnerText));
                                        break;
                                    case "CPF":
                                        parametros.Add("TCNPJCPF", FormatarCNPJCPF(node2.InnerText));
                                        break;
                                    case "xNome":
                                        parametros.Add("TNomeRazaoSocial", node2.InnerText);
                                        break;
                                    case "IE":
                                        parametros.Add("TInscricaoEstadual", node2.InnerText);
                                        break;
                                    case "xEnder":
                                        parametros.Add("TEndereco", node2.InnerText);
                                        break;
                                    case "xMun":
                                        parametros.Add("TMunicipio", node2.InnerText);
                                        break;
                                    case "UF":
                                        parametros.Add("TUF", node2.InnerText);
                                        break;
                                }
                            }
                            break;
                        case "veicTransp":
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "placa":
                                        parametros.Add("TPlacaVeiculo", node2.InnerText);
                                        break;
                                    case "UF":
                                        parametros.Add("TUFVeiculo", node2.InnerText);
                                        break;
                                    case "RNTC":
                                        parametros.Add("TCodigoANTT", node2.InnerText);
                                        break;
                                }
                            }
                            break;
                        case "vol":
                            // The DANFE has one set of volume fields: only the first vol group fills them.
                            if (node != item["vol"]) break;
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                switch (node2.Name)
                                {
                                    case "qVol":
                                        parametros.Add("TQuantidade", node2.InnerText);
                                        break;
                                    case "esp":
                                        parametros.Add("TEspecie", node2.InnerText);
                                        break;
                                    case "marca":
                                        parametros.Add("TMarca", node2.InnerText);
                                        break;
                                    case "nVol":
                                        parametros.Add("TNumeracao", node2.InnerText);
                                        break;
                                    case "pesoL":
                                        // Weights are shown with three decimals through
                                        // FormatarPeso.
                                        parametros.Add("TPesoLiquido", FormatarPeso(node2.InnerText));
                                        break;
                                    case "pesoB":
                                        parametros.Add("TPesoBruto", FormatarPeso(node2.InnerText));
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega os valores totais da NF-e.
        /// </summary>
        private void CarregarValoresTotais()
        {
            // Totals are shown through FormatarValor. Three of them also set fields of
            // dadosAdicionais.
            foreach (XmlNode item in documento.GetElementsByTagName("ICMSTot"))
            {
                foreach (XmlNode node in item.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "vBC":
                            parametros.Add("BaseCalculoICMS", FormatarValor(node.InnerText));
                            break;
                        case "vICMS":
                            parametros.Add("ValorICMS", FormatarValor(node.InnerText));
                            // dadosAdicionais[4] is "1" when total ICMS is positive and "2"
                            // otherwise; the vST case below does the same for index 5.
                            if (Convert.ToDecimal(node.InnerText) > 0)
                                dadosAdicionais[4] = "1"; else dadosAdicionais[4] = "2";
                            break;
                        case "vBCST":
                            parametros.Add("BaseCalculoICMSSubstituicao", FormatarValor(node.InnerText));
                            break;
                        case "vST":
                            parametros.Add("ValorICMSSubstituicao", FormatarValor(node.InnerText));
                            if (Convert.ToDecimal(node.InnerText) > 0)
                                dadosAdicionais[5] = "1"; else dadosAdicionais[5] = "2";
                            break;
                        case "vProd":
                            parametros.Add("ValorTotalProdutos", FormatarValor(node.InnerText));
                            break;
                        case "vFrete":
                            parametros.Add("ValorFrete", FormatarValor(node.InnerText));
                            break;
                        case "vSeg":
                            parametros.Add("ValorSeguro", FormatarValor(node.InnerText));
                            break;
                        case "vDesc":
                            parametros.Add("Desconto", FormatarValor(node.InnerText));
                            break;
                        case "vIPI":
                            parametros.Add("ValorIPI", FormatarValor(node.InnerText));
                            break;
                        case "vOutro":
                            parametros.Add("OutrasDespesasAcessorias", FormatarValor(node.InnerText));
                            break;
                        case "vNF":
                            parametros.Add("ValorTotalNota", FormatarValor(node.InnerText));

                            // Removing the dot turns a two-decimal total into whole cents:
                            // "1234.50" gives 123450, padded to "00000000123450".
                            dadosAdicionais[3] = Convert.ToInt64(node.InnerText.Replace(".", "")).ToString("00000000000000");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Valida se um número potencial é um CNPJ.
        /// </summary>
        /// <param name="cnpjPotencial">Número potencial</param>
        /// <returns></returns>
        private bool EhCNPJ(string cnpjPotencial)
        {
            // Only the length is checked, after removing ".", "-" and "/". The digits and check
            // digits are not validated.
            if (cnpjPotencial == null || cnpjPotencial == string.Empty) return false;
            //Substituindo os caracteres de CNPJ
            string aux = cnpjPotencial;
            aux = aux.Replace(".", string.Empty);
            aux = aux.Replace("-", string.Empty);
            aux = aux.Replace("/", string.Empty);
            return aux.Length == NUMERO_DIGITOS_CNPJ;
        }

        /// <summary>
        /// Valida se um número potencial é um CPF.
        /// </summary>
        /// <param name="cpfPotencial">Número potencial</param>
        /// <returns></returns>
        private bool EhCPF(string cpfPotencial)
        {
            // Same length-only check as EhCNPJ, for 11 digits. "/" is not removed here.
            if (cpfPotencial == null || cpfPotencial == string.Empty) return false;
            //Substituindo os caracteres de CPF
            string aux = cpfPotencial;
            aux = aux.Replace(".", string.Empty);
            aux = aux.Replace("-", string.Empty);
            return aux.Length == NUMERO_DIGITOS_CPF;
        }

        /// <summary>
        /// Formata o CEP para exibição no DANFE.
        /// </summary>
        /// <param name="CEP">CEP sem formatação</param>
        /// <returns></returns>
        private string FormatarCEP(string CEP)
        {
            try
            {
                if (string.IsNullOrEmpty(CEP)) return string.Empty;
                CEP = CEP.Replace(".", "");
                CEP = CEP.Replace("-", "");
                CEP = CEP.Replace("/", "");
                string CEPformatado = CEP;
                // Eight digits become "NN.NNN-NNN", e.g. "12345678" gives "12.345-678". Other
                // lengths are returned with separators removed.
                if (CEP.Length == 8)
                {
                    CEPformatado = CEP.Insert(2, ".");
                    CEPformatado = CEPformatado.Insert(6, "-");
                }
                return CEPformatado;
            }
            catch
            {
                throw new FormatException("Tentativa de formatar CEP inválido: " + CEP);
            }
        }

        /// <summary>
        /// Formata o CNPJ/CPF para exibição no DANFE.
        /// </summary>
        /// <param name="CPF_CNPJ">Número a ser formatado, em formato CPF ou CNPJ</param>
        /// <returns></returns>
        private string FormatarCNPJCPF(string CPF_CNPJ)
        {
            if (string.IsNullOrEmpty(CPF_CNPJ)) return string.Empty;
            string aux = CPF_CNPJ;
            aux = aux.Replace(".", string.Empty);
            aux = aux.Replace("-", string.Empty);
            aux = aux.Replace("/", string.Empty);
            // CPF is checked first. Eleven digits give "123.456.789-01" and fourteen give
            // "11.222.333/0001-44". Each Insert index counts the separators already inserted.
            // Anything else throws, which aborts construction.
            if (EhCPF(aux))
            {
                aux = aux.Insert(3, ".");
                aux = aux.Insert(7, ".");
                aux = aux.Insert(11, "-");
            }
            else if (EhCNPJ(aux))
            {
                aux = aux.Insert(2, ".");
                aux = aux.Insert(6, ".");
                aux = aux.Insert(10, "/");
                aux = aux.Insert(15, "-");
            }
            else
            {
                throw new FormatException("Tentativa de formatar CPF/CNPJ inválido: " + CPF_CNPJ);
            }
            return aux;
        }

        /// <summary>
        /// Formata as datas para exibição no DANFE.
        /// </summary>
        /// <param name="data">Data a ser formatada</param>
        /// <returns></returns>
        private string FormatarData(string data)
        {
            // Expects yyyy-MM-dd at the start of the value. Any time part is ignored, and a
            // shorter string makes Substring throw.
            DateTime dt = new DateTime(Convert.ToInt32(data.Substring(0, 4)),
                Convert.ToInt32(data.Substring(5, 2)), Convert.ToInt32(data.Substring(8, 2)));
            return dt.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Formata os pesos para exibição no DANFE.
        /// </summary>
        /// <param name="peso">Peso a ser formatado</param>
        /// <returns></returns>
        private string FormatarPeso(string peso)
        {
            // The XML decimal point is swapped for a comma before Convert.ToDecimal parses with
            // the current culture, so the value is read correctly only where the comma is the
            // decimal separator. In such a culture "12.5" gives "12,500".
            return Convert.ToDecimal(peso.Replace('.', ',')).ToString("#,##0.000");
        }

        /// <summary>
        /// Formata os valores monetários para exibição no DANFE.
        /// </summary>
        /// <param name="valor">Número a ser formatado</param>
        /// <returns></returns>
        private string FormatarValor(string valor)
        {
            // Parses the same way as FormatarPeso. "N" uses the culture's default of two decimals
            // with grouping, e.g. "1234.5" gives "1.234,50" in a comma-decimal culture.
            return Convert.ToDecimal(valor.Replace('.', ',')).ToString("N");
        }

        /// <summary>
        /// Formata os telefones para exibição no DANFE.
        /// </summary>
        /// <param name="telefone">Número do telefone</param>
        /// <returns></returns>
        private string FormatarTelefone(string telefone)
        {
            // Wraps the first two characters in parentheses, e.g. "1122223333" gives "(11)
            // 22223333". Values shorter than three characters are returned unchanged.
            if (string.IsNullOrEmpty(telefone)) return string.Empty;
            if (telefone.Length < 3) return telefone;            
            string tel = "(" + telefone;
            tel = tel.Insert(3, ") ");
            return tel;
        }

        /// <summary>
        /// Método auxiliar para adição de parâmetros no DANFE.
        /// </summary>
        /// <param name="key">Chave do parâmetro</param>
        /// <param name="valor">Valor</param>
        /// <param name="quantidadeLinhas">Quantidade de linhas a ser adicionada no valor</param>
        private void AdicionarValorParametro(string key, string valor, int quantidadeLinhas)
        {
            // The first call creates the key and later calls append to it, so each column builds
            // up one block per item in order.
            if (!parametros.ContainsKey(key))
            {
                parametros.Add(key, valor);
            }
            else
            {
                parametros[key] += valor;
            }
            // With quantidadeLinhas 3, the value's own line break plus two more from InserirLinhas
            // make the entry take three lines.
            InserirLinhas(quantidadeLinhas, key);
        }

        /// <summary>
        /// Método auxiliar para adição de quebras de parágrafo.
        /// </summary>
        /// <param name="quantidadeLinhas">Número de quebras de parágrafo a serem adicionadas</param>
        /// <param name="key">Chave do parâmetro a ser modificado</param>
        private void InserirLinhas(int quantidadeLinhas, string key)
        {
            // Adds quantidadeLinhas−1 line breaks, so 1 or less adds none. The key must already
            // exist in parametros.
            for (int i = 0; i < quantidadeLinhas - 1; i++)
            {
                parametros[key] += Environment.NewLine;
            }
        }

        /// <summary>
        /// Metodo que retorna a quantidade de páginas presentes no DANFE
        /// </summary>
        /// <param name="pathNFe">Caminho do arquivo de procNFe.</param>
        /// <returns>Número de páginas necessárias</returns>
        public static int QuantidadePaginas(string pathNFe)
        {
            // Static method that loads the XML on its own, so it can run before any instance is
            // built.
            int quantidadeItens = 0;
            XmlDocument documento = new XmlDocument();
            documento.XmlResolver = null;
            documento.Load(pathNFe);
            foreach (XmlNode item in documento.GetElementsByTagName("det"))
            {
                // The break after adding i means only the first child of each det is examined: its
                // line count if it is prod, otherwise 1.
                foreach (XmlNode node in item.ChildNodes)
                {
                    int i = 1;
                    switch (node.Name)
                    {
                        case "prod":
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                if (node2.Name == "xProd")
                                {
                                    //Calculando a quantidade de linhas de descrição do produto.

                                    int tamanhoRestante = node2.InnerText.Length;
                                    string textoRestante = node2.InnerText;
                                    // This wrap rule must stay identical to the one in
                                    // CarregarDadosProdutos, or the page count will not match
                                    // where items are placed.
                                    while (tamanhoRestante > TAMANHO_MAXIMO_DESCRICAO)
                                    {
                                        i++;
                                        string linha = textoRestante.Substring(0, TAMANHO_MAXIMO_DESCRICAO);
                                        if (textoRestante.Substring(linha.Length - 1, 1) != " " &&
                                            textoRestante.Substring(linha.Length, 1) != " ")
                                        {

                                            int posicao = linha.LastIndexOf(" ");
                                            if (posicao >= 0)
                                            {
                                                linha = linha.Substring(0, posicao + 1);
                                            }
                                        }
                                        tamanhoRestante -= linha.Length;
                                        textoRestante = textoRestante.Remove(0, linha.Length);
                                    }
                                    break;
                                }
                            }
                            break;
                    }
                    quantidadeItens += i;
                    break;
                }
            }
            // Up to 11 lines fit on one page. Beyond that, one page is added per started block of
            // 104 lines of the total. For example, 100 lines give 2 pages; for 120 lines the loop
            // runs for 120 and 16, giving 3.
            int quantidadePaginas = 1;
            if (quantidadeItens > AREA_PRODUTOS_PRIMEIRA_PAGINA)
            {
                for (int i = quantidadeItens; i > 0; i -= AREA_PRODUTOS_PAGINA_ADICIONAIS)
                {
                    quantidadePaginas++;
                }
            }
            return quantidadePaginas;
        }

        /// <summary>
        /// Método que gera o dígito verificador dos dados adicionais.
        /// </summary>
        private void GerarDigitoVerificador()
        {
            // All eight fields are joined into 36 digits, including the old check digit, which is
            // removed next.
            string concatenaDA = string.Empty;

            foreach (string item in dadosAdicionais)
            {
                concatenaDA += item;
            }

            //Remove o digito de segurança para gerar um novo
            concatenaDA = concatenaDA.Remove(concatenaDA.Length - 1);
            // Weights run from left to right as 4, 3, 2, then 9 down to 2, repeating over the 35
            // remaining digits. Every character must be a digit, or Convert.ToInt32 throws.
            int soma = 0;
            int peso = 4;

            foreach (char c in concatenaDA)
            {
                soma += (Convert.ToInt32(c.ToString()) * peso);
                peso--;
                if (peso == 1) peso = 9;
            }
            // A remainder of 0 or 1 gives check digit "0"; otherwise it is 11 minus the remainder.
            // For example, sum 100 gives remainder 1 and digit "0", and sum 105 gives remainder 6
            // and digit "5".
            int resto = soma % 11;
            if (resto < 2) dadosAdicionais[7] = "0"; else dadosAdicionais[7] = Convert.ToString(11 - resto);
        }
    }
}
