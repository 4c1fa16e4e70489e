/*
 * Validates an XML file against an XSD file, or against the first nfe_v*.xsd found when given a
 * folder. The schema is compiled into a set, and the XML is read to the end through a validating
 * reader. Every validation event and any exception are appended to MessagemErro one per line, so
 * an empty MessagemErro after the call means the file passed. MessagemErro is static and grows
 * through the event handler while Validar runs.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace NFe
{
    /// <summary>
    /// Valida um XML de NF-e contra o schema (XSD).
    /// </summary>
    public static class ValidarXML
    {
        /// <summary>
        /// Erros da última validação, um por linha ("" quando o XML é válido).
        /// </summary>
        public static string MessagemErro { get; private set; }

        public static void Validar(string pathXml, string xsd)
        {
            MessagemErro = string.Empty;

            try
            {
                // Quando recebe a pasta dos schemas, usa o primeiro arquivo "nfe_v*.xsd" dela.
                if (Directory.Exists(xsd))
                {
                    string encontrado = null;

                    foreach (string arquivo in Directory.GetFiles(xsd))
                    {
                        // Backslashes are turned into slashes so that GetFileName also isolates
                        // the name on Unix.
                        string nome = Path.GetFileName(arquivo.Replace('\\', '/'));

                        if (nome.StartsWith("nfe_v") && nome.EndsWith(".xsd"))
                        {
                            // Directory.GetFiles returns files in no guaranteed order, so "first"
                            // depends on how the file system lists them.
                            encontrado = arquivo;
                            break;
                        }
                    }

                    if (encontrado == null)
                    {
                        MessagemErro = string.Format("Schema da NF-e (nfe_v*.xsd) não encontrado na pasta {0}.", xsd);
                        return;
                    }

                    xsd = encontrado;
                }

                // This runs after the folder has been resolved, so it checks both a direct file
                // path and the schema picked from the folder.
                if (!File.Exists(xsd))
                {
                    MessagemErro = string.Format("Schema não encontrado: {0}.", xsd);
                    return;
                }

                if (!File.Exists(pathXml))
                {
                    MessagemErro = string.Format("Arquivo XML não encontrado: {0}.", pathXml);
                    return;
                }

                XmlSchemaSet schemas = new XmlSchemaSet();

                using (FileStream stream = new FileStream(xsd, FileMode.Open, FileAccess.Read))
                {
                    // The base URI lets xs:import and xs:include with relative paths resolve next
                    // to the schema file.
                    XmlReader leitorSchema = XmlReader.Create(stream, new XmlReaderSettings(), UriArquivo(xsd));
                    schemas.Add(null, leitorSchema);
                }

                // Schema errors raised here or in Add end up in the catch block as a single
                // message.
                schemas.Compile();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemas;
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);

                using (FileStream stream = new FileStream(pathXml, FileMode.Open, FileAccess.Read))
                {
                    XmlReader leitor = XmlReader.Create(stream, settings, UriArquivo(pathXml));

                    // The loop only drives the reader. Validation happens while reading, and
                    // errors do not stop it, so every one is collected. Malformed XML throws and
                    // ends the loop.
                    while (leitor.Read())
                    {
                    }

                    leitor.Close();
                }
            }
            catch (Exception ex)
            {
                // The exception is appended after any errors collected earlier, not in place of
                // them.
                AdicionarErro("Erro de validação: " + ex.Message);
            }
        }

        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Avisos também reprovam o XML.
            AdicionarErro("Erro de validação: " + e.Message);
        }

        private static void AdicionarErro(string mensagem)
        {
            // A newline is placed only between messages. For two errors "A" and "B" the result is
            // "A", newline, "B".
            if (!string.IsNullOrEmpty(MessagemErro))
                MessagemErro += Environment.NewLine;

            MessagemErro += mensagem;
        }

        /// <summary>
        /// URI absoluta do arquivo (barras normalizadas), para que os xs:import relativos sejam resolvidos.
        /// </summary>
        private static string UriArquivo(string path)
        {
            string caminho = path;

            if (Path.DirectorySeparatorChar == '/')
                caminho = caminho.Replace('\\', '/');

            return new Uri(Path.GetFullPath(caminho)).AbsoluteUri;
        }
    }
}
