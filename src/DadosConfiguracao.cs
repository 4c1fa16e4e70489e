/*
 * Holds the configuration that XmlSerializer reads and writes: a root with one global flag and a
 * list of rows, each row being one named setup. FrmConfiguracao edits these rows in place and
 * checks their apelidos before saving.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NF_e
{
    /// <summary>
    /// The configurations kept in Configuracao.xml next to the program: the download mode switch
    /// and one entry per configuration name (apelido).
    /// </summary>
    [XmlRoot("DadosConfiguracao")]
    public class DadosConfiguracao
    {
        private List<_DadosConfiguracaoRow> dadosConfiguracao = new List<_DadosConfiguracaoRow>();

        public bool UsaDownloadNFe { get; set; }

        /// <summary>
        /// XmlElement on the list property makes each row a repeated Configuracao element directly
        /// under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("Configuracao")]
        public List<_DadosConfiguracaoRow> _DadosConfiguracao
        {
            get { return this.dadosConfiguracao; }
            set { this.dadosConfiguracao = value; }
        }

        public class _DadosConfiguracaoRow
        {
            /// <summary>
            /// Every string starts as empty rather than null, so an element missing from the XML
            /// leaves an empty value and a new row gives blank text boxes.
            /// </summary>
            public string Apelido { get; set; } = string.Empty;
            public string CaminhoBackup { get; set; } = string.Empty;
            public string URLBackupNFe { get; set; } = string.Empty;
            public string URLDownloadNFe { get; set; } = string.Empty;
            public string SubpastaDownloadNFe { get; set; } = string.Empty;
            public string EmailRemetente { get; set; } = string.Empty;
            public string ServidorSMTP { get; set; } = string.Empty;
            public string SenhaEmail { get; set; } = string.Empty;
            public bool UsarEmailCompletoAutenticacao { get; set; }
        }
    }
}
