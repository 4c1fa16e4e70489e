namespace NF_e
{
    public delegate void AmbienteAlterado(string descricao);
}
