/*
 * Builds a cancellation request for an authorized NF-e, signs its infCanc element with the
 * certificate chosen by NumeroSerie, saves the signed request to pathPed, sends it through
 * ServicoSefaz and saves the reply to pathRet. The outcome is reported only through the static
 * properties, which every caller shares. XMLResultado is set only after the reply has been saved,
 * and MessagemErro carries the reason for any failure.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Pedido de cancelamento de uma NF-e autorizada (NfeCancelamento2).
    /// </summary>
    public static class Cancelar
    {
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// Motivo da falha do último pedido ("" quando a SEFAZ respondeu).
        /// </summary>
        public static string MessagemErro { get; private set; }

        /// <summary>
        /// Retorno do último pedido (retCancNFe).
        /// </summary>
        public static XmlDocument XMLResultado { get; private set; }

        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void CancelarNFe(string chave, string protocolo, string justificativa, string pathPed, string pathRet, string dirSchema, string cUF)
        {
            // Both results are cleared first, so a failed call never leaves the previous call's
            // result behind.
            XMLResultado = null;
            MessagemErro = string.Empty;

            try
            {
                string erro;
                X509Certificate2 certificado = ServicoSefaz.ObterCertificado(NumeroSerie, out erro);

                if (certificado == null)
                {
                    MessagemErro = erro;
                    return;
                }

                XmlDocument pedido = new XmlDocument();
                // The key fills both the Id attribute (as "ID" plus the key) and chNFe. Only the
                // justification is escaped, so characters such as & or < in it cannot break
                // LoadXml.
                pedido.LoadXml(string.Format(
                    "<cancNFe xmlns=\"{0}\" versao=\"2.00\"><infCanc Id=\"ID{1}\"><tpAmb>2</tpAmb><xServ>CANCELAR</xServ>" +
                    "<chNFe>{1}</chNFe><nProt>{2}</nProt><xJust>{3}</xJust></infCanc></cancNFe>",
                    ServicoSefaz.NamespaceNFe, chave, protocolo, SecurityElement.Escape(justificativa)));

                // Signing happens before Save and before sending, so both the file and the message
                // carry the signature.
                AssinarXML.AssinarElemento(pedido, "infCanc", certificado);
                pedido.Save(pathPed);

                XmlDocument retorno = ServicoSefaz.Enviar("NfeCancelamento2", "nfeCancelamentoNF2", cUF, "2.00", pedido, certificado, out erro);

                if (retorno == null)
                {
                    MessagemErro = erro;
                    return;
                }

                // If Save throws, the catch block runs and XMLResultado stays null.
                retorno.Save(pathRet);
                XMLResultado = retorno;
            }
            catch (Exception ex)
            {
                XMLResultado = null;
                MessagemErro = "Erro ao cancelar a NF-e: " + ex.Message;
            }
        }
    }
}
