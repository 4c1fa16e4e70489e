/*
 * Every read goes through CarregarConfiguracao, which opens and deserializes the whole XML file
 * again on each call. Nothing is cached, so each property or lookup sees the file as it was last
 * saved. A lookup by apelido scans the rows for the first row whose apelido matches exactly, with
 * case counting. SalvarConfiguracao replaces the file completely with the serialized data set in
 * UTF-8, so anything left out of the data passed in is lost from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace NF_e
{
    /// <summary>
    /// Reads and writes the configurations file (Configuracao.xml, next to the program). A missing
    /// file, an unknown name or an empty field all give an empty string.
    /// </summary>
    public static class Utilidades
    {
        private static string ArquivoConfiguracao
        {
            // The path is built from the application's base directory, not the current working
            // directory, so the same file is found however the program was started.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuracao.xml"); }
        }

        public static bool UsaDownloadNFe
        {
            get { return CarregarConfiguracao().UsaDownloadNFe; }
        }

        public static string[] ApelidosConfiguracoesExistentes
        {
            get
            {
                List<string> apelidos = new List<string>();
                foreach (DadosConfiguracao._DadosConfiguracaoRow linha in CarregarConfiguracao()._DadosConfiguracao)
                {
                    // Rows without an apelido are left out of the list, because ObterConfiguracao
                    // can never find a row by an empty name.
                    if (!string.IsNullOrEmpty(linha.Apelido))
                        apelidos.Add(linha.Apelido);
                }
                return apelidos.ToArray();
            }
        }

        public static DadosConfiguracao CarregarConfiguracao()
        {
            // A missing file gives a new, empty data set instead of an exception, so callers
            // simply see no rows.
            if (!File.Exists(ArquivoConfiguracao))
                return new DadosConfiguracao();

            XmlSerializer serializador = new XmlSerializer(typeof(DadosConfiguracao));
            using (FileStream arquivo = new FileStream(ArquivoConfiguracao, FileMode.Open, FileAccess.Read))
            {
                return (DadosConfiguracao)serializador.Deserialize(arquivo);
            }
        }

        public static void SalvarConfiguracao(DadosConfiguracao dados)
        {
            XmlSerializer serializador = new XmlSerializer(typeof(DadosConfiguracao));
            // The false argument overwrites the file instead of appending to it, so the previous
            // contents are discarded before the new XML is written.
            using (StreamWriter arquivo = new StreamWriter(ArquivoConfiguracao, false, Encoding.UTF8))
            {
                serializador.Serialize(arquivo, dados);
            }
        }

        public static string CaminhoBackup(string apelido)
        {
            DadosConfiguracao._DadosConfiguracaoRow linha = ObterConfiguracao(apelido);
            return linha == null ? string.Empty : Texto(linha.CaminhoBackup);
        }

        public static string URLBackupNFe(string apelido)
        {
            DadosConfiguracao._DadosConfiguracaoRow linha = ObterConfiguracao(apelido);
            return linha == null ? string.Empty : Texto(linha.URLBackupNFe);
        }

        public static string URLDownloadNFe(string apelido)
        {
            DadosConfiguracao._DadosConfiguracaoRow linha = ObterConfiguracao(apelido);
            return linha == null ? string.Empty : Texto(linha.URLDownloadNFe);
        }

        public static string SubpastaDownloadNFe(string apelido)
        {
            DadosConfiguracao._DadosConfiguracaoRow linha = ObterConfiguracao(apelido);
            return linha == null ? string.Empty : Texto(linha.SubpastaDownloadNFe);
        }

        private static DadosConfiguracao._DadosConfiguracaoRow ObterConfiguracao(string apelido)
        {
            // A null or empty apelido returns null before the file is read, so every public getter
            // then falls back to an empty string.
            if (string.IsNullOrEmpty(apelido))
                return null;

            foreach (DadosConfiguracao._DadosConfiguracaoRow linha in CarregarConfiguracao()._DadosConfiguracao)
            {
                // The comparison is ordinal and case-sensitive. If two rows share an apelido, the
                // first one in the file wins.
                if (linha.Apelido == apelido)
                    return linha;
            }
            return null;
        }

        private static string Texto(string valor)
        {
            // Turns a null field into an empty string, so callers can test the result with
            // IsNullOrEmpty or use it directly.
            return valor == null ? string.Empty : valor;
        }
    }
}
