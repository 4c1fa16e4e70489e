namespace NF_e.ConsultaNumerosPuladosNFe
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void ConsultarNumerosPuladosCompletedEventHandler(object sender, ConsultarNumerosPuladosCompletedEventArgs e);
}
