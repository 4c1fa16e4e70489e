using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace NF_e.backup
{
    /// <summary>
    /// Proxy do web service de backup das NF-e (SOAP 1.1). O endereço é informado em Url.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ServiceNFeSoap", Namespace = "http://tempuri.org/")]
    public partial class ServiceNFe : SoapHttpClientProtocol
    {
        public ServiceNFe()
        {
        }

        [SoapDocumentMethod("http://tempuri.org/BackupNFe", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void BackupNFe(string path, string xml)
        {
            this.Invoke("BackupNFe", new object[] { path, xml });
        }

        [SoapDocumentMethod("http://tempuri.org/BackupNFeSemCaminho", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void BackupNFeSemCaminho(string arquivo, string subpasta, string xml)
        {
            this.Invoke("BackupNFeSemCaminho", new object[] { arquivo, subpasta, xml });
        }

        [SoapDocumentMethod("http://tempuri.org/ObterProtocoloAutorizacao", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ObterProtocoloAutorizacao(string arquivo)
        {
            object[] results = this.Invoke("ObterProtocoloAutorizacao", new object[] { arquivo });
            return ((string)(results[0]));
        }
    }
}
