// Stand-in for the program's own web services (SOAP 1.1, namespace http://tempuri.org/): backup
// (BackupNFe, BackupNFeSemCaminho, ObterProtocoloAutorizacao), download (Download) and missing
// numbers (ConsultarNumerosPulados). They work on the notes kept in the folder PASTA of Servidor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Servidor
{
    /// <summary>
    /// Reads a SOAP 1.1 envelope, takes the first element in Body as the method and dispatches on
    /// its local name. Each handler reads its parameters by child name, and they all work under
    /// pasta. The backup methods write the given XML under the file-name part of the client's path,
    /// with the subfolder path where one is given. ObterProtocoloAutorizacao searches every
    /// subfolder for that file name and returns the nProt and dhRecbto of its last protNFe.
    /// Download and ConsultarNumerosPulados scan the *.xml files of one subfolder by ide nNF and
    /// serie; for example, numbers 3, 4 and 7 give the gaps 5 and 6. Any exception becomes a SOAP
    /// Fault with status 500.
    /// </summary>
    public static class ServicosNFe
    {
        private const string NamespaceSoap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string NamespaceServico = "http://tempuri.org/";

        /// <summary>
        /// Atende uma chamada SOAP 1.1 e devolve o status HTTP; a resposta é o envelope SOAP.
        /// </summary>
        public static int Responder(string soapAction, string corpo, string pasta, out string resposta)
        {
            try
            {
                XmlDocument requisicao = new XmlDocument();
                requisicao.XmlResolver = null;
                requisicao.LoadXml(corpo);

                XmlElement metodo = null;
                XmlNodeList body = requisicao.GetElementsByTagName("Body", NamespaceSoap);
                if (body.Count > 0)
                {
                    foreach (XmlNode no in body[0].ChildNodes)
                    {
                        if (no.NodeType == XmlNodeType.Element)
                        {
                            metodo = (XmlElement)no;
                            break;
                        }
                    }
                }

                if (metodo == null)
                    throw new Exception("Requisição SOAP sem método.");

                string nome = metodo.LocalName;
                string resultado;

                switch (nome)
                {
                    case "BackupNFe":
                        BackupNFe(pasta, Parametro(metodo, "path"), Parametro(metodo, "xml"));
                        resultado = null;
                        break;
                    case "BackupNFeSemCaminho":
                        BackupNFeSemCaminho(pasta, Parametro(metodo, "arquivo"), Parametro(metodo, "subpasta"), Parametro(metodo, "xml"));
                        resultado = null;
                        break;
                    case "ObterProtocoloAutorizacao":
                        resultado = SecurityElement.Escape(ObterProtocoloAutorizacao(pasta, Parametro(metodo, "arquivo")));
                        break;
                    case "Download":
                        resultado = Convert.ToBase64String(Download(pasta, Parametro(metodo, "subpasta"), Parametro(metodo, "numero"), Parametro(metodo, "serie")));
                        break;
                    case "ConsultarNumerosPulados":
                        StringBuilder numeros = new StringBuilder();
                        foreach (int numero in ConsultarNumerosPulados(pasta, Parametro(metodo, "subpasta"), Parametro(metodo, "serie")))
                            numeros.Append("<int>").Append(numero.ToString(CultureInfo.InvariantCulture)).Append("</int>");
                        resultado = numeros.ToString();
                        break;
                    default:
                        throw new Exception("Método desconhecido: " + nome + ".");
                }

                string conteudo = string.Format("<{0}Response xmlns=\"{1}\">", nome, NamespaceServico);
                if (resultado != null)
                    conteudo += string.Format("<{0}Result>{1}</{0}Result>", nome, resultado);
                conteudo += string.Format("</{0}Response>", nome);

                resposta = Envelope(conteudo);
                return 200;
            }
            catch (Exception ex)
            {
                resposta = Envelope(string.Format("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{0}</faultstring><detail /></soap:Fault>", SecurityElement.Escape(ex.Message)));
                return 500;
            }
        }

        private static string Envelope(string conteudo)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"" + NamespaceSoap + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<soap:Body>" + conteudo + "</soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// Valor do parâmetro (filho do elemento do método); vazio quando ausente.
        /// </summary>
        private static string Parametro(XmlElement metodo, string nome)
        {
            foreach (XmlNode no in metodo.ChildNodes)
            {
                if (no.NodeType == XmlNodeType.Element && no.LocalName == nome)
                    return no.InnerText;
            }
            return string.Empty;
        }

        /// <summary>
        /// Nome do arquivo de um caminho do cliente, com separadores do Windows ou do Unix.
        /// </summary>
        private static string NomeArquivo(string caminho)
        {
            return caminho.Substring(caminho.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        private static string Subpasta(string pasta, string subpasta)
        {
            string caminho = pasta;
            foreach (string parte in subpasta.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                caminho = Path.Combine(caminho, parte);
            return caminho;
        }

        private static void Gravar(string caminho, string xml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllText(caminho, xml, new UTF8Encoding(false));
        }

        private static void BackupNFe(string pasta, string path, string xml)
        {
            Gravar(Path.Combine(pasta, NomeArquivo(path)), xml);
        }

        private static void BackupNFeSemCaminho(string pasta, string arquivo, string subpasta, string xml)
        {
            Gravar(Path.Combine(Subpasta(pasta, subpasta), NomeArquivo(arquivo)), xml);
        }

        private static string ObterProtocoloAutorizacao(string pasta, string arquivo)
        {
            string nome = NomeArquivo(arquivo);
            if (!Directory.Exists(pasta))
                return string.Empty;

            foreach (string caminho in Directory.GetFiles(pasta, "*", SearchOption.AllDirectories))
            {
                if (Path.GetFileName(caminho) != nome)
                    continue;

                XmlDocument documento = Carregar(caminho);
                if (documento == null)
                    continue;

                XmlNodeList protNFe = documento.GetElementsByTagName("protNFe");
                if (protNFe.Count == 0)
                    continue;

                string nProt = Filho((XmlElement)protNFe[protNFe.Count - 1], "nProt");
                string dhRecbto = Filho((XmlElement)protNFe[protNFe.Count - 1], "dhRecbto");
                if (nProt == string.Empty || dhRecbto.Length < 19)
                    continue;

                DateTime recebimento = DateTime.ParseExact(dhRecbto.Substring(0, 19), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                return nProt + " " + recebimento.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        private static byte[] Download(string pasta, string subpasta, string numero, string serie)
        {
            int nNF, nSerie;
            if (!int.TryParse(numero.Trim(), out nNF) || !int.TryParse(serie.Trim(), out nSerie))
                throw new Exception("Número ou série inválidos.");

            foreach (KeyValuePair<string, int[]> nota in Notas(Subpasta(pasta, subpasta)))
            {
                if (nota.Value[0] == nNF && nota.Value[1] == nSerie)
                    return File.ReadAllBytes(nota.Key);
            }
            throw new Exception(string.Format("Nota fiscal número {0} série {1} não encontrada no servidor.", numero, serie));
        }

        private static int[] ConsultarNumerosPulados(string pasta, string subpasta, string serie)
        {
            int nSerie;
            if (!int.TryParse(serie.Trim(), out nSerie))
                throw new Exception("Série inválida.");

            SortedDictionary<int, bool> numeros = new SortedDictionary<int, bool>();
            foreach (KeyValuePair<string, int[]> nota in Notas(Subpasta(pasta, subpasta)))
            {
                if (nota.Value[1] == nSerie)
                    numeros[nota.Value[0]] = true;
            }

            List<int> ausentes = new List<int>();
            int anterior = -1;
            foreach (int numero in numeros.Keys)
            {
                if (anterior != -1)
                {
                    for (int i = anterior + 1; i < numero; i++)
                        ausentes.Add(i);
                }
                anterior = numero;
            }
            return ausentes.ToArray();
        }

        /// <summary>
        /// Notas (*.xml) da pasta, cada uma com { nNF, serie } do grupo ide.
        /// </summary>
        private static List<KeyValuePair<string, int[]>> Notas(string pasta)
        {
            List<KeyValuePair<string, int[]>> notas = new List<KeyValuePair<string, int[]>>();
            if (!Directory.Exists(pasta))
                return notas;

            string[] arquivos = Directory.GetFiles(pasta, "*.xml");
            Array.Sort(arquivos, StringComparer.Ordinal);
            foreach (string arquivo in arquivos)
            {
                XmlDocument documento = Carregar(arquivo);
                if (documento == null)
                    continue;

                XmlNodeList ide = documento.GetElementsByTagName("ide");
                if (ide.Count == 0)
                    continue;

                int nNF, serie;
                if (int.TryParse(Filho((XmlElement)ide[0], "nNF"), out nNF) && int.TryParse(Filho((XmlElement)ide[0], "serie"), out serie))
                    notas.Add(new KeyValuePair<string, int[]>(arquivo, new int[] { nNF, serie }));
            }
            return notas;
        }

        private static XmlDocument Carregar(string caminho)
        {
            try
            {
                XmlDocument documento = new XmlDocument();
                documento.XmlResolver = null;
                documento.Load(caminho);
                return documento;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static string Filho(XmlElement elemento, string nome)
        {
            XmlNodeList nos = elemento.GetElementsByTagName(nome);
            return nos.Count > 0 ? nos[0].InnerText.Trim() : string.Empty;
        }
    }
}
