using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace NF_e.ConsultaNumerosPuladosNFe
{
    /// <summary>
    /// Proxy do web service que consulta os números de NF-e ausentes de uma série (SOAP 1.1).
    /// O endereço é informado em Url.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ConsultaNumerosPuladosNFeSoap", Namespace = "http://tempuri.org/")]
    public partial class ConsultaNumerosPuladosNFe : SoapHttpClientProtocol
    {
        private SendOrPostCallback ConsultarNumerosPuladosOperationCompleted;

        public ConsultaNumerosPuladosNFe()
        {
        }

        public event ConsultarNumerosPuladosCompletedEventHandler ConsultarNumerosPuladosCompleted;

        [SoapDocumentMethod("http://tempuri.org/ConsultarNumerosPulados", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int[] ConsultarNumerosPulados(string subpasta, string serie)
        {
            object[] results = this.Invoke("ConsultarNumerosPulados", new object[] { subpasta, serie });
            return ((int[])(results[0]));
        }

        public void ConsultarNumerosPuladosAsync(string subpasta, string serie)
        {
            this.ConsultarNumerosPuladosAsync(subpasta, serie, null);
        }

        public void ConsultarNumerosPuladosAsync(string subpasta, string serie, object userState)
        {
            if ((this.ConsultarNumerosPuladosOperationCompleted == null))
            {
                this.ConsultarNumerosPuladosOperationCompleted = new SendOrPostCallback(this.OnConsultarNumerosPuladosOperationCompleted);
            }
            this.InvokeAsync("ConsultarNumerosPulados", new object[] { subpasta, serie }, this.ConsultarNumerosPuladosOperationCompleted, userState);
        }

        private void OnConsultarNumerosPuladosOperationCompleted(object arg)
        {
            if ((this.ConsultarNumerosPuladosCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ConsultarNumerosPuladosCompleted(this, new ConsultarNumerosPuladosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    public partial class ConsultarNumerosPuladosCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal ConsultarNumerosPuladosCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public int[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((int[])(this.results[0]));
            }
        }
    }
}
