using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace NF_e.DownloadNFe
{
    /// <summary>
    /// Proxy do web service de download das NF-e (SOAP 1.1). O endereço é informado em Url.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DownloadNFeSoap", Namespace = "http://tempuri.org/")]
    public partial class DownloadNFe : SoapHttpClientProtocol
    {
        public DownloadNFe()
        {
        }

        [SoapDocumentMethod("http://tempuri.org/Download", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] Download(string subpasta, string numero, string serie)
        {
            object[] results = this.Invoke("Download", new object[] { subpasta, numero, serie });
            return ((byte[])(results[0]));
        }
    }
}
