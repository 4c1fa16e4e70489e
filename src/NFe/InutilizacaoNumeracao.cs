using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Pedido de inutilização de uma faixa de números de NF-e (NfeInutilizacao2).
    /// </summary>
    public static class InutilizacaoNumeracao
    {
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// Motivo da falha do último pedido ("" quando a SEFAZ respondeu).
        /// </summary>
        public static string MessagemErro { get; private set; }

        /// <summary>
        /// Retorno do último pedido (retInutNFe).
        /// </summary>
        public static XmlDocument XMLResultado { get; private set; }

        /// <summary>
        /// uf é o código IBGE do estado (2 dígitos), ano tem 2 dígitos e cnpj só os dígitos.
        /// </summary>
        // dirSchema não é usado: os schemas das mensagens não acompanham o programa.
        public static void Inutilizar(string ano, string uf, string cnpj, string modelo, string serie, string numeroInicial, string numeroFinal, string justificativa, string pathPed, string pathRet, string dirSchema)
        {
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

                string id = string.Format("ID{0}{1}{2}{3}{4}{5}{6}", uf, ano, cnpj, modelo, serie.PadLeft(3, '0'), numeroInicial.PadLeft(9, '0'), numeroFinal.PadLeft(9, '0'));

                XmlDocument pedido = new XmlDocument();
                pedido.LoadXml(string.Format(
                    "<inutNFe xmlns=\"{0}\" versao=\"2.00\"><infInut Id=\"{1}\"><tpAmb>2</tpAmb><xServ>INUTILIZAR</xServ>" +
                    "<cUF>{2}</cUF><ano>{3}</ano><CNPJ>{4}</CNPJ><mod>{5}</mod><serie>{6}</serie>" +
                    "<nNFIni>{7}</nNFIni><nNFFin>{8}</nNFFin><xJust>{9}</xJust></infInut></inutNFe>",
                    ServicoSefaz.NamespaceNFe, id, uf, ano, cnpj, modelo, serie, numeroInicial, numeroFinal, SecurityElement.Escape(justificativa)));

                AssinarXML.AssinarElemento(pedido, "infInut", certificado);
                pedido.Save(pathPed);

                XmlDocument retorno = ServicoSefaz.Enviar("NfeInutilizacao2", "nfeInutilizacaoNF2", uf, "2.00", pedido, certificado, out erro);

                if (retorno == null)
                {
                    MessagemErro = erro;
                    return;
                }

                retorno.Save(pathRet);
                XMLResultado = retorno;
            }
            catch (Exception ex)
            {
                XMLResultado = null;
                MessagemErro = "Erro ao inutilizar a numeração: " + ex.Message;
            }
        }
    }
}
