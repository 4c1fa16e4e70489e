using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Consulta do status do serviço da SEFAZ de um estado (NfeStatusServico2).
    /// </summary>
    public static class ConsultarStatusServico
    {
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// "cStat - xMotivo" da última consulta, ou o motivo da falha.
        /// </summary>
        public static string MessagemStatus { get; private set; }

        /// <summary>
        /// uf é o código IBGE do estado (2 dígitos).
        /// </summary>
        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void Consultar(string uf, string dirSchema)
        {
            MessagemStatus = string.Empty;

            try
            {
                string erro;
                X509Certificate2 certificado = ServicoSefaz.ObterCertificado(NumeroSerie, out erro);

                if (certificado == null)
                {
                    MessagemStatus = erro;
                    return;
                }

                XmlDocument consulta = new XmlDocument();
                consulta.LoadXml(string.Format(
                    "<consStatServ xmlns=\"{0}\" versao=\"2.00\"><tpAmb>2</tpAmb><cUF>{1}</cUF><xServ>STATUS</xServ></consStatServ>",
                    ServicoSefaz.NamespaceNFe, uf));

                XmlDocument retorno = ServicoSefaz.Enviar("NfeStatusServico2", "nfeStatusServicoNF2", uf, "2.00", consulta, certificado, out erro);

                if (retorno == null)
                {
                    MessagemStatus = erro;
                    return;
                }

                MessagemStatus = string.Format("{0} - {1}",
                    retorno.GetElementsByTagName("cStat").Item(0).InnerText,
                    retorno.GetElementsByTagName("xMotivo").Item(0).InnerText);
            }
            catch (Exception ex)
            {
                MessagemStatus = "Erro ao consultar o status do serviço: " + ex.Message;
            }
        }
    }
}
