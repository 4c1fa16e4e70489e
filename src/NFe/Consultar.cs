using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Consulta da situação de uma NF-e pela chave de acesso (NfeConsulta2).
    /// </summary>
    public static class Consultar
    {
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// Motivo da falha da última consulta ("" quando a SEFAZ respondeu).
        /// </summary>
        public static string MessagemErro { get; private set; }

        public static string CodigoStatus { get; private set; }

        public static string DescricaoStatus { get; private set; }

        /// <summary>
        /// Número do protocolo de autorização (protNFe), "" quando não há.
        /// </summary>
        public static string NumeroProtocolo { get; private set; }

        /// <summary>
        /// O elemento protNFe do retorno (OuterXml), "" quando não há.
        /// </summary>
        public static string xmlProtocoloAutorizada { get; private set; }

        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void ConsultarNFe(string chave, string dirSchema, string cUF)
        {
            MessagemErro = string.Empty;
            CodigoStatus = string.Empty;
            DescricaoStatus = string.Empty;
            NumeroProtocolo = string.Empty;
            xmlProtocoloAutorizada = string.Empty;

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
                consulta.LoadXml(string.Format(
                    "<consSitNFe xmlns=\"{0}\" versao=\"2.01\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chNFe>{1}</chNFe></consSitNFe>",
                    ServicoSefaz.NamespaceNFe, chave));

                XmlDocument retorno = ServicoSefaz.Enviar("NfeConsulta2", "nfeConsultaNF2", cUF, "2.01", consulta, certificado, out erro);

                if (retorno == null)
                {
                    MessagemErro = erro;
                    return;
                }

                CodigoStatus = retorno.GetElementsByTagName("cStat").Item(0).InnerText;
                DescricaoStatus = retorno.GetElementsByTagName("xMotivo").Item(0).InnerText;

                XmlNodeList protocolos = retorno.GetElementsByTagName("protNFe");

                if (protocolos.Count > 0)
                {
                    xmlProtocoloAutorizada = protocolos[0].OuterXml;

                    XmlNodeList numeros = ((XmlElement)protocolos[0]).GetElementsByTagName("nProt");

                    if (numeros.Count > 0)
                        NumeroProtocolo = numeros[0].InnerText;
                }
            }
            catch (Exception ex)
            {
                MessagemErro = "Erro ao consultar a situação da NF-e: " + ex.Message;
            }
        }
    }
}
