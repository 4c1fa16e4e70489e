/*
 * Tests that exercise the NF-e signing in frmNFe and the Code 128C barcode image through the Apoio
 * helpers. Apoio.Preparar resets the shared /tmp/NF-e folders and settings. Apoio.CriarNFe writes
 * an unsigned note, and Apoio.Assinar runs the form's signing on it. The signing test checks the
 * signed file that lands in /tmp/NF-e/Saida, and the validation test checks the form's log and the
 * static NFe.AssinarXML.XMLAssinado. The barcode test reads the rendered bitmap back into Code 128
 * symbols and compares them with the input digits.
 */
using System.Drawing;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;

namespace NF_e.Testes
{
    public class AssinaturaTestes
    {
        [Fact]
        public void AssinarGravaNFeAssinadaValidaSemAsTagsDoERP()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();
            // The extra ERP tags are read into the form's fields and must be stripped before
            // signing, so the signed file can be checked for their absence.
            string path = Apoio.CriarNFe(7, extras: "<pathBackup>/tmp/NF-e/Backup</pathBackup><urlBackup>127.0.0.1:8790/ServiceNFe.asmx</urlBackup>" +
                "<smtp>127.0.0.1</smtp><email>nfe@emitente.com.br</email><ids>senha</ids><destEmail>compras@destino.com.br</destEmail><transpEmail>frete@transporte.com.br</transpEmail>");

            Assert.True(Apoio.Assinar(form, path));

            // A successful signing removes the unsigned input file.
            Assert.False(File.Exists(path));
            // The form keeps the values from the stripped tags; transpEmail is stored in the field
            // emailTransportador.
            Assert.Equal("/tmp/NF-e/Backup", Apoio.Campo<string>(form, "pathBackup"));
            Assert.Equal("127.0.0.1", Apoio.Campo<string>(form, "smtp"));
            Assert.Equal("frete@transporte.com.br", Apoio.Campo<string>(form, "emailTransportador"));
            XmlDocument assinado = new XmlDocument();
            // Whitespace is preserved on load because any change to it would alter the canonical
            // form and make the signature check fail.
            assinado.PreserveWhitespace = true;
            assinado.Load("/tmp/NF-e/Saida/nfe7.xml");
            foreach (string tag in new[] { "pathBackup", "urlBackup", "smtp", "email", "ids", "destEmail", "transpEmail" })
                Assert.Equal(0, assinado.GetElementsByTagName(tag).Count);
            // CheckSignature() with no argument verifies the digest and uses the key carried in
            // the Signature's KeyInfo.
            SignedXml assinatura = new SignedXml(assinado);
            assinatura.LoadXml((XmlElement)assinado.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(assinatura.CheckSignature());
            Assert.Contains("NF-e assinada foi validada com sucesso.", Apoio.Log(form));
            form.Close();
        }

        [Fact]
        public void ValidacaoSemElementoObrigatorioEAssinaturaSemCertificado()
        {
            Apoio.Preparar();
            frmNFe form = Apoio.NovoFormulario();

            // A signed note missing natOp is rejected by the schema, with the reason in the log.
            string path = Apoio.CriarNFe(9);
            // Removing the element leaves the note invalid against the schema, and the signing
            // step validates before it accepts the note.
            File.WriteAllText(path, File.ReadAllText(path).Replace("<natOp>Venda de mercadoria</natOp>", ""));
            Assert.False(Apoio.Assinar(form, path));
            Assert.Contains("natOp", Apoio.Log(form));

            // Without the certificate nothing is signed, and no earlier signed document is left behind.
            Apoio.DefinirConfig("Certificado", "00FF00FF");
            Assert.False(Apoio.Assinar(form, Apoio.CriarNFe(8)));
            Assert.Contains("Certificado digital não encontrado", Apoio.Log(form));
            Assert.Null(NFe.AssinarXML.XMLAssinado);
            form.Close();
        }

        [Fact]
        public void CodigoDeBarrasCode128CVoltaAosDigitos()
        {
            string digitos = "35261211222333000181550010000000071000000015";
            // The 44 digits are encoded as 22 Code 128C symbols, each holding one pair of digits.
            Bitmap imagem = (Bitmap)NFe.Code128C.CriarImagemCodigoBarra(digitos);

            // Widths of the bars and spaces along the middle row, in modules.
            StringBuilder larguras = new StringBuilder();
            // The scan reads the middle row, skips the white margin on the left, and then measures
            // runs of alternating colour.
            int y = imagem.Height / 2, x = 0;
            while (x < imagem.Width && imagem.GetPixel(x, y).R > 128) x++;
            int inicio = x, modulo = 0;
            while (x < imagem.Width)
            {
                bool preto = imagem.GetPixel(x, y).R < 128;
                int largura = 0;
                while (x < imagem.Width && (imagem.GetPixel(x, y).R < 128) == preto) { x++; largura++; }
                if (modulo == 0) modulo = largura / 2; // the start symbol begins with a bar of 2 modules
                // Each run is turned into a count of modules with integer division; for example, 9
                // px at 3 px per module gives 3. A white run that reaches the right edge is the
                // trailing margin and is left out.
                if (x < imagem.Width || preto) larguras.Append(largura / modulo);
            }
            string[] padroes = Code128Padroes();
            string barras = larguras.ToString();
            // The first six widths must be symbol 105, the start symbol, and the last seven must
            // be the seven-element stop pattern.
            Assert.Equal(padroes[105], barras.Substring(0, 6));
            Assert.Equal("2331112", barras.Substring(barras.Length - 7));
            StringBuilder lidos = new StringBuilder();
            int soma = 105, posicao = 1;
            // The barcode holds the start (6 widths), 22 data symbols of 6 widths each, a check
            // symbol (6) and the stop (7), for 151 widths in all. The loop therefore covers the
            // data from width 6 up to Length−13.
            for (int i = 6; i < barras.Length - 13; i += 6, posicao++)
            {
                int valor = System.Array.IndexOf(padroes, barras.Substring(i, 6));
                // The checksum weights each symbol value by its position and starts from the start
                // value 105; a first pair "35" adds 35×1, which gives 140.
                soma += valor * posicao;
                // Each value is printed with two digits, so the pair "00" reads back as 00 rather
                // than 0.
                lidos.Append(valor.ToString("00"));
            }
            // The check symbol sits just before the seven-width stop pattern.
            int verificador = System.Array.IndexOf(padroes, barras.Substring(barras.Length - 13, 6));
            Assert.Equal(digitos, lidos.ToString());
            Assert.Equal(soma % 103, verificador);
        }

        /// <summary>The widths (bar, space, ...) of the Code 128 symbols 0..106 from the standard's table.</summary>
        private static string[] Code128Padroes()
        {
            // The index of each entry is the symbol's value, so Array.IndexOf turns a run of six
            // widths back into a value.
            return ("212222 222122 222221 121223 121322 131222 122213 122312 132212 221213 221312 231212 112232 122132 122231 113222 123122 123221 223211 221132 " +
                "221231 213212 223112 312131 311222 321122 321221 312212 322112 322211 212123 212321 232121 111323 131123 131321 112313 132113 132311 211313 " +
                "231113 231311 112133 112331 132131 113123 113321 133121 313121 211331 231131 213113 213311 213131 311123 311321 331121 312113 312311 332111 " +
                "314111 221411 431111 111224 111422 121124 121421 141122 141221 112214 112412 122114 122411 142112 142211 241211 221114 413111 241112 134111 " +
                "111242 121142 121241 114212 124112 124211 411212 421112 421211 212141 214121 412121 111143 111341 131141 114113 114311 411113 411311 113141 " +
                "114131 311141 411131 211412 211214 211232").Split(' ');
        }
    }
}
