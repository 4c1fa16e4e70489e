/*
 * Handles the two steps of lot submission. Transferir wraps one NF-e in an enviNFe lot with the
 * given idLote, saves it, sends it to NfeRecepcao2 and saves the receipt. ProcessarRetorno asks
 * NfeRetRecepcao2 for the processing result of receipt number nRec and saves it. The caller passes
 * nRec in; this class does not read it from XMLResultado. Both methods share NumeroSerie and
 * MessagemErro, so MessagemErro describes only the latest call. Each method resets only its own
 * result property.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Envio do lote de NF-e (NfeRecepcao2) e consulta do seu processamento (NfeRetRecepcao2).
    /// </summary>
    public static class TransmitirXML
    {
        /// <summary>
        /// Both methods use this serial number to pick the signing certificate.
        /// </summary>
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// Motivo da falha da última chamada ("" quando a SEFAZ respondeu).
        /// </summary>
        public static string MessagemErro { get; private set; }

        /// <summary>
        /// Recibo do lote (retEnviNFe). Fica null até um Transferir ser executado.
        /// </summary>
        public static XmlDocument XMLResultado { get; private set; }

        /// <summary>
        /// Resultado do processamento do lote (retConsReciNFe).
        /// </summary>
        public static XmlDocument XMLRetorno { get; private set; }

        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void Transferir(string idLote, XmlDocument nfe, string pathEnvLot, string pathRecibo, string dirSchema, string cUF)
        {
            // Only the receipt is cleared. An earlier XMLRetorno survives this call.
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

                XmlDocument lote = new XmlDocument();
                // Both the lot root and idLote are created in the NF-e namespace, so they carry it
                // as the default namespace.
                XmlElement enviNFe = lote.CreateElement("enviNFe", ServicoSefaz.NamespaceNFe);
                enviNFe.SetAttribute("versao", "2.00");
                lote.AppendChild(enviNFe);

                XmlElement elementoIdLote = lote.CreateElement("idLote", ServicoSefaz.NamespaceNFe);
                elementoIdLote.InnerText = idLote;
                enviNFe.AppendChild(elementoIdLote);
                // ImportNode deep-copies the NF-e root into the lot's document, leaving the
                // caller's nfe untouched. idLote was appended first, so it comes first in the lot.
                enviNFe.AppendChild(lote.ImportNode(nfe.DocumentElement, true));

                // The lot is saved before sending, so pathEnvLot exists even when the transmission
                // fails.
                lote.Save(pathEnvLot);

                XmlDocument retorno = ServicoSefaz.Enviar("NfeRecepcao2", "nfeRecepcaoLote2", cUF, "2.00", lote, certificado, out erro);

                if (retorno == null)
                {
                    MessagemErro = erro;
                    return;
                }

                // If saving the receipt throws, the catch block leaves XMLResultado null.
                retorno.Save(pathRecibo);
                XMLResultado = retorno;
            }
            catch (Exception ex)
            {
                XMLResultado = null;
                MessagemErro = "Erro ao transmitir o lote da NF-e: " + ex.Message;
            }
        }

        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void ProcessarRetorno(string tpAmb, string nRec, string pathProRec, string dirSchema, string cUF)
        {
            // Only XMLRetorno is cleared. The receipt from Transferir is kept.
            XMLRetorno = null;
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

                XmlDocument consulta = new XmlDocument();
                // Unlike the other messages, tpAmb comes from the caller here. tpAmb and nRec are
                // inserted without escaping.
                consulta.LoadXml(string.Format(
                    "<consReciNFe xmlns=\"{0}\" versao=\"2.00\"><tpAmb>{1}</tpAmb><nRec>{2}</nRec></consReciNFe>",
                    ServicoSefaz.NamespaceNFe, tpAmb, nRec));

                XmlDocument retorno = ServicoSefaz.Enviar("NfeRetRecepcao2", "nfeRetRecepcao2", cUF, "2.00", consulta, certificado, out erro);

                if (retorno == null)
                {
                    MessagemErro = erro;
                    return;
                }

                // The reply is saved before it is published, so XMLRetorno is set only when
                // pathProRec was written.
                retorno.Save(pathProRec);
                XMLRetorno = retorno;
            }
            catch (Exception ex)
            {
                XMLRetorno = null;
                MessagemErro = "Erro ao consultar o processamento do lote da NF-e: " + ex.Message;
            }
        }
    }
}
