// Stand-in for the product's licence service (the check on the issuer's CNPJ/CPF). That service
// can't be had here, so this stand-in always refuses: no setting, key, date or start makes it
// accept. Every job behind the check stops at it when run from the program.
namespace NF_e
{
    public class Clientes
    {
        public bool ClienteHabilitado(long cnpjCpf)
        {
            return false;
        }
    }
}
