/*
 * Shared transport for the operation classes. ObterCertificado turns a lookup exception or a
 * missing certificate into an error text. Enviar finds the service URL in appSettings under the
 * service name, wraps the message's root element in a SOAP 1.2 envelope with an nfeCabecMsg
 * header, and posts it with the certificate attached as client certificate. It then returns the
 * first element inside the <metodo>Result node as a new document. Expected failures (no URL,
 * connection, HTTP status, SOAP fault, non-XML reply, missing result) return null with the reason
 * in erro. Anything else propagates to the callers' catch blocks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Chamada SOAP 1.2 aos web services da SEFAZ (NF-e 2.00). O endereço de cada serviço vem do
    /// appSettings com o nome do serviço (ex.: NfeRecepcao2).
    /// </summary>
    internal static class ServicoSefaz
    {
        internal const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// The service name is appended to this namespace for the header, the body and the action.
        /// For example, NfeCancelamento2 gives ".../nfe/wsdl/NfeCancelamento2".
        /// </summary>
        private const string NamespaceWsdl = "http://www.portalfiscal.inf.br/nfe/wsdl/";
        /// <summary>
        /// Used to build the envelope and to detect Fault and Text elements in replies.
        /// </summary>
        private const string NamespaceSoap = "http://www.w3.org/2003/05/soap-envelope";

        /// <summary>
        /// Certificado com o número de série informado; null (e o motivo em erro) quando não há.
        /// </summary>
        internal static X509Certificate2 ObterCertificado(string numeroSerie, out string erro)
        {
            // erro is set up front, so a successful return leaves it empty.
            erro = string.Empty;
            X509Certificate2 certificado = null;

            try
            {
                certificado = AssinarXML.ObterCertificado(numeroSerie);
            }
            catch (Exception ex)
            {
                // An exception while opening the certificate store becomes a null result with a
                // reason, not an exception.
                erro = string.Format("Não foi possível abrir o repositório de certificados: {0}", ex.Message);
                return null;
            }

            // A null result without an exception means no certificate has that serial number.
            if (certificado == null)
                erro = string.Format("Certificado digital (número de série: {0}) não encontrado.", numeroSerie);

            return certificado;
        }

        /// <summary>
        /// Envia a mensagem ao serviço e devolve a mensagem de retorno; null (e o motivo em erro) em
        /// caso de falha.
        /// </summary>
        internal static XmlDocument Enviar(string servico, string metodo, string cUF, string versaoDados, XmlDocument mensagem, X509Certificate2 certificado, out string erro)
        {
            erro = string.Empty;

            string endereco = ConfigurationManager.AppSettings[servico];

            if (string.IsNullOrEmpty(endereco))
            {
                erro = string.Format("O endereço do serviço {0} da SEFAZ não foi configurado.", servico);
                return null;
            }

            // Only DocumentElement.OuterXml is embedded, so any XML declaration in the message is
            // left out and the signed element is inserted as text.
            string envelope = string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap12:Envelope xmlns:soap12=\"{0}\"><soap12:Header>" +
                "<nfeCabecMsg xmlns=\"{1}{2}\"><cUF>{3}</cUF><versaoDados>{4}</versaoDados></nfeCabecMsg>" +
                "</soap12:Header><soap12:Body><nfeDadosMsg xmlns=\"{1}{2}\">{5}</nfeDadosMsg></soap12:Body></soap12:Envelope>",
                NamespaceSoap, NamespaceWsdl, servico, cUF, versaoDados, mensagem.DocumentElement.OuterXml);

            // The bytes are computed before the request so that ContentLength is the UTF-8 byte
            // count, which exceeds the character count when the text has accented characters.
            byte[] dados = Encoding.UTF8.GetBytes(envelope);
            string resposta;

            try
            {
                HttpWebRequest requisicao = (HttpWebRequest)WebRequest.Create(endereco);
                requisicao.Method = "POST";
                // The SOAP 1.2 action goes in the content type. For example,
                // ".../nfe/wsdl/NfeRecepcao2/nfeRecepcaoLote2".
                requisicao.ContentType = string.Format("application/soap+xml; charset=utf-8; action=\"{0}{1}/{2}\"", NamespaceWsdl, servico, metodo);
                requisicao.ContentLength = dados.Length;
                requisicao.ClientCertificates.Add(certificado);

                using (Stream fluxo = requisicao.GetRequestStream())
                    fluxo.Write(dados, 0, dados.Length);

                using (HttpWebResponse retorno = (HttpWebResponse)requisicao.GetResponse())
                using (StreamReader leitor = new StreamReader(retorno.GetResponseStream(), Encoding.UTF8))
                    resposta = leitor.ReadToEnd();
            }
            catch (WebException ex)
            {
                // A WebException without a response means the server was never reached. With a
                // response, GetResponse threw on an HTTP error status, and its body may hold a
                // SOAP fault.
                HttpWebResponse retorno = ex.Response as HttpWebResponse;

                if (retorno == null)
                {
                    erro = string.Format("Não foi possível conectar ao serviço {0} da SEFAZ ({1}): {2}", servico, endereco, ex.Message);
                    return null;
                }

                string corpo;

                using (StreamReader leitor = new StreamReader(retorno.GetResponseStream(), Encoding.UTF8))
                    corpo = leitor.ReadToEnd();

                string falha = LerFalha(corpo);

                if (falha != null)
                    erro = string.Format("O serviço {0} da SEFAZ retornou uma falha SOAP: {1}", servico, falha);
                else
                    erro = string.Format("O serviço {0} da SEFAZ retornou o erro HTTP {1} ({2}).", servico, (int)retorno.StatusCode, retorno.StatusDescription);

                // Closing the error response releases the connection.
                retorno.Close();
                return null;
            }

            XmlDocument documento = new XmlDocument();

            try
            {
                documento.LoadXml(resposta);
            }
            catch (XmlException ex)
            {
                erro = string.Format("A resposta do serviço {0} da SEFAZ não é um XML válido: {1}", servico, ex.Message);
                return null;
            }

            // Even a successful HTTP reply may carry a SOAP Fault. LerFalha parses the string
            // again to find it.
            string falhaSoap = LerFalha(resposta);

            if (falhaSoap != null)
            {
                erro = string.Format("O serviço {0} da SEFAZ retornou uma falha SOAP: {1}", servico, falhaSoap);
                return null;
            }

            // The lookup uses local name plus namespace, for example nfeCancelamentoNF2Result.
            // Text and whitespace children are skipped, and the first element is imported so that
            // the returned document's root is the SEFAZ reply itself, detached from the envelope.
            XmlNodeList resultados = documento.GetElementsByTagName(metodo + "Result", NamespaceWsdl + servico);

            if (resultados.Count > 0)
            {
                foreach (XmlNode node in resultados[0].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        XmlDocument retorno = new XmlDocument();
                        retorno.AppendChild(retorno.ImportNode(node, true));
                        return retorno;
                    }
                }
            }

            erro = string.Format("A resposta do serviço {0} da SEFAZ não contém a mensagem de retorno.", servico);
            return null;
        }

        /// <summary>
        /// Texto da falha SOAP 1.2 (Reason/Text) contida no corpo; null quando não há falha.
        /// </summary>
        private static string LerFalha(string corpo)
        {
            // If the body cannot be parsed, the result is null, so Enviar falls back to reporting
            // the HTTP status.
            try
            {
                XmlDocument documento = new XmlDocument();
                documento.LoadXml(corpo);

                if (documento.GetElementsByTagName("Fault", NamespaceSoap).Count == 0)
                    return null;

                XmlNodeList textos = documento.GetElementsByTagName("Text", NamespaceSoap);

                // The first Text element in the SOAP namespace is used. A Fault without one gets a
                // fixed description.
                return textos.Count > 0 ? textos[0].InnerText : "falha sem descrição";
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
