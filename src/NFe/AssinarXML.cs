/*
 * Signs an NF-e XML file in memory. Assinar loads the file and finds the certificate through
 * ObterCertificado. It then passes the document to AssinarElemento, which builds an enveloped
 * RSA-SHA1 signature over infNFe. Results come back through static properties instead of return
 * values. NumeroSerie must be set before the call. Afterwards, either XMLAssinado holds the signed
 * document or MessagemErro holds the reason, and each call replaces the previous results.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace NFe
{
    /// <summary>
    /// Assina o elemento infNFe de uma NF-e 2.00 com o certificado do emitente (XML-DSig envelopado).
    /// </summary>
    public static class AssinarXML
    {
        /// <summary>
        /// Número de série do certificado, em hexadecimal.
        /// </summary>
        public static string NumeroSerie { get; set; }

        /// <summary>
        /// Mensagem de erro da última assinatura ("" quando assinou).
        /// </summary>
        public static string MessagemErro { get; private set; }

        /// <summary>
        /// Documento assinado da última assinatura (null quando falhou).
        /// </summary>
        public static XmlDocument XMLAssinado { get; private set; }

        public static void Assinar(string path)
        {
            // Reset first, so a failed call never leaves the previous call's document or message
            // behind.
            XMLAssinado = null;
            MessagemErro = string.Empty;

            // Any exception, including those from the store or from signing, ends up in
            // MessagemErro instead of propagating.
            try
            {
                X509Certificate2 certificado = ObterCertificado(NumeroSerie);

                if (certificado == null)
                {
                    MessagemErro = string.Format("Certificado digital não encontrado (número de série: {0}).", NumeroSerie);
                    return;
                }

                if (!certificado.HasPrivateKey)
                {
                    MessagemErro = string.Format("O certificado digital (número de série: {0}) não possui chave privada.", NumeroSerie);
                    return;
                }

                XmlDocument documento = new XmlDocument();
                // Whitespace-only text between elements is dropped on load, so the digest is
                // computed over the document without it.
                documento.PreserveWhitespace = false;

                try
                {
                    documento.Load(path);
                }
                catch (Exception ex)
                {
                    MessagemErro = string.Format("Não foi possível ler o XML da NF-e ({0}): {1}", path, ex.Message);
                    return;
                }

                // Checked here to give a specific message. Otherwise AssinarElemento would throw
                // and the message would carry the generic "Erro ao assinar" prefix.
                if (documento.GetElementsByTagName("infNFe").Count == 0)
                {
                    MessagemErro = "O XML informado não contém a tag infNFe.";
                    return;
                }

                AssinarElemento(documento, "infNFe", certificado);

                // Set only after signing succeeds. The file at path is not rewritten.
                XMLAssinado = documento;
            }
            catch (Exception ex)
            {
                XMLAssinado = null;
                MessagemErro = "Erro ao assinar a NF-e: " + ex.Message;
            }
        }

        /// <summary>
        /// Procura em CurrentUser\My o certificado com o número de série informado; null quando não há.
        /// </summary>
        internal static X509Certificate2 ObterCertificado(string numeroSerie)
        {
            if (string.IsNullOrEmpty(numeroSerie))
                return null;

            // Spaces are removed on both sides and case is ignored. For example, "0a 1b" matches a
            // SerialNumber of "0A1B".
            string serie = numeroSerie.Replace(" ", string.Empty);

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw when the store does not exist. Called from
            // Assinar, that becomes MessagemErro.
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

            try
            {
                foreach (X509Certificate2 certificado in store.Certificates)
                {
                    // Returns the first match in store order.
                    if (string.Equals(certificado.SerialNumber.Replace(" ", string.Empty), serie, StringComparison.OrdinalIgnoreCase))
                        return certificado;
                }
            }
            finally
            {
                // Runs in finally, so the store is closed even when a match returns early.
                store.Close();
            }

            return null;
        }

        /// <summary>
        /// Assina o primeiro elemento tagElemento (referência pelo seu atributo Id) e acrescenta a
        /// Signature ao elemento pai.
        /// </summary>
        internal static void AssinarElemento(XmlDocument documento, string tagElemento, X509Certificate2 certificado)
        {
            XmlNodeList elementos = documento.GetElementsByTagName(tagElemento);

            if (elementos.Count == 0)
                throw new Exception(string.Format("A tag {0} não foi encontrada no XML.", tagElemento));

            XmlElement elemento = (XmlElement)elementos[0];
            // Only the first element with the tag is signed. Its Id forms the reference URI "#Id".
            string id = elemento.GetAttribute("Id");

            if (string.IsNullOrEmpty(id))
                throw new Exception(string.Format("A tag {0} não possui o atributo Id.", tagElemento));

            SignedXml signedXml = new SignedXml(documento);
            signedXml.SigningKey = certificado.PrivateKey;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

            Reference reference = new Reference("#" + id);
            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            // Inclusive C14N without comments, applied after the enveloped transform strips any
            // Signature inside the element.
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            XmlElement assinatura = signedXml.GetXml();
            // ImportNode copies the Signature into this document. It becomes the last child of
            // infNFe's parent, so infNFe itself is unchanged and its digest stays valid.
            elemento.ParentNode.AppendChild(documento.ImportNode(assinatura, true));
        }
    }
}
