// Stand-in for Microsoft Report Viewer (Microsoft.Reporting.WinForms: LocalReport, ReportParameter,
// Warning), which NuGet does not serve here. The .rdlc layouts the real one would load are not
// written: this stand-in lays out the parameters it was given as "Name: value" lines (in order, in
// two columns, small Helvetica) below the images named by its file:// parameters (logo, barcodes),
// and renders that page as a real PDF (Render "PDF") or as a PNG image at the DeviceInfo's
// DpiX/DpiY (Render "Image", OutputFormat PNG; printing, viewer).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        private StringCollection values = new StringCollection();

        public ReportParameter(string name, string value)
        {
            this.Name = name;
            this.values.Add(value);
        }

        public string Name { get; set; }

        public StringCollection Values
        {
            get { return this.values; }
        }
    }

    /// <summary>
    /// This Warning has no members, unlike the Report Viewer class, which exposes each warning's
    /// code, message and severity. Render here always reports an empty array.
    /// </summary>
    public class Warning
    {
    }

    public class LocalReport
    {
        private const float LarguraPagina = 595f;
        private const float AlturaPagina = 842f;
        private const float Margem = 28f;
        private const float EspacoColunas = 10f;
        private const float AlturaImagens = 48f;
        private const float TamanhoFonte = 6.5f;

        /// <summary>
        /// Larguras dos caracteres 32 a 126 da Helvetica, em milésimos do tamanho da fonte.
        /// </summary>
        private static readonly int[] LargurasHelvetica = new int[]
        {
            278, 278, 355, 556, 556, 889, 667, 222, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
            1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
            222, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        private List<ReportParameter> parametros = new List<ReportParameter>();
        private Pagina pagina;

        /// <summary>
        /// ReportPath and ReportEmbeddedResource are only stored and nothing here reads them. The
        /// real LocalReport loads its report definition from one of them.
        /// </summary>
        public string ReportEmbeddedResource { get; set; }

        public string ReportPath { get; set; }

        public bool EnableExternalImages { get; set; }

        /// <summary>
        /// Define os valores dos parâmetros; um parâmetro já definido com o mesmo nome é substituído.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            // This stub accepts any parameter name and skips null entries. The real LocalReport
            // rejects a parameter that its report definition does not declare.
            foreach (ReportParameter parametro in parameters)
            {
                if (parametro == null) continue;
                int indice = this.parametros.FindIndex(p => p.Name == parametro.Name);
                if (indice >= 0)
                {
                    this.parametros[indice] = parametro;
                }
                else
                {
                    this.parametros.Add(parametro);
                }
            }
            this.pagina = null;
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            string formato = (format ?? string.Empty).ToUpperInvariant();
            encoding = null;
            streams = new string[0];
            warnings = new Warning[0];
            if (formato == "PDF")
            {
                mimeType = "application/pdf";
                fileNameExtension = "pdf";
                return this.GerarPDF(this.Diagramar());
            }
            // An Image render that has no OutputFormat gives PNG here, whereas the real image
            // renderer defaults to TIFF. An OutputFormat other than PNG throws here, and so does
            // every format but PDF and Image, which the real one can also render to, for example,
            // Excel.
            if (formato == "IMAGE" && LerDeviceInfo(deviceInfo, "OutputFormat", "PNG").ToUpperInvariant() == "PNG")
            {
                mimeType = "image/png";
                fileNameExtension = "png";
                return this.GerarPNG(this.Diagramar(), float.Parse(LerDeviceInfo(deviceInfo, "DpiX", "96"), CultureInfo.InvariantCulture),
                    float.Parse(LerDeviceInfo(deviceInfo, "DpiY", "96"), CultureInfo.InvariantCulture));
            }
            throw new NotSupportedException("Formato de relatório não suportado: " + format);
        }

        /// <summary>
        /// Valor de uma configuração do DeviceInfo (XML), ou o padrão quando ela não é informada.
        /// </summary>
        private static string LerDeviceInfo(string deviceInfo, string nome, string padrao)
        {
            if (string.IsNullOrEmpty(deviceInfo)) return padrao;
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(deviceInfo);
            XmlElement elemento = documento.DocumentElement[nome];
            return elemento != null ? elemento.InnerText.Trim() : padrao;
        }

        /// <summary>
        /// Desenha a página numa imagem PNG de uma folha A4 na resolução informada (pontos por polegada).
        /// </summary>
        private byte[] GerarPNG(Pagina pagina, float dpiX, float dpiY)
        {
            using (Bitmap imagem = new Bitmap((int)Math.Round(LarguraPagina * dpiX / 72f), (int)Math.Round(AlturaPagina * dpiY / 72f), PixelFormat.Format24bppRgb))
            {
                imagem.SetResolution(dpiX, dpiY);
                using (Graphics g = Graphics.FromImage(imagem))
                {
                    g.Clear(Color.White);
                    g.ScaleTransform(dpiX / 72f, dpiY / 72f);
                    DesenharFolha(g, pagina);
                }
                MemoryStream png = new MemoryStream();
                imagem.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        /// <summary>
        /// Desenha a página no Graphics, em pontos.
        /// </summary>
        private static void DesenharFolha(Graphics g, Pagina pagina)
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            foreach (ItemImagem imagem in pagina.Imagens)
            {
                g.DrawImage(imagem.Imagem, imagem.X, imagem.Y, imagem.Largura, imagem.Altura);
            }

            FontFamily familia;
            try
            {
                familia = new FontFamily("Arial");
            }
            catch (ArgumentException)
            {
                familia = FontFamily.GenericSansSerif;
            }
            using (Font fonte = new Font(familia, pagina.TamanhoFonte, FontStyle.Regular, GraphicsUnit.World))
            using (StringFormat formato = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                formato.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                foreach (ItemTexto texto in pagina.Textos)
                {
                    g.DrawString(texto.Texto, fonte, Brushes.Black, texto.X, texto.Y, formato);
                }
            }
        }

        private class ItemTexto
        {
            public float X;
            public float Y;
            public string Texto;
        }

        private class ItemImagem
        {
            public float X;
            public float Y;
            public float Largura;
            public float Altura;
            public Bitmap Imagem;
        }

        private class Pagina
        {
            public float TamanhoFonte;
            public List<ItemTexto> Textos = new List<ItemTexto>();
            public List<ItemImagem> Imagens = new List<ItemImagem>();
        }

        /// <summary>
        /// Monta a página (em pontos, origem no canto superior esquerdo): imagens no topo, lado a lado,
        /// e abaixo delas as linhas "Nome: valor" em duas colunas. A fonte diminui até que tudo caiba.
        /// </summary>
        private Pagina Diagramar()
        {
            // All the content is forced onto one A4 page by shrinking the font 10% per pass until
            // the lines fit two columns. The real report instead flows onto further pages. The
            // layout is cached until SetParameters is called again.
            if (this.pagina != null) return this.pagina;

            Pagina pagina = new Pagina();
            float larguraUtil = LarguraPagina - 2 * Margem;
            float x = Margem;
            List<string> linhas = new List<string>();

            foreach (ReportParameter parametro in this.parametros)
            {
                string valor = parametro.Values.Count > 0 ? parametro.Values[0] : null;
                if (valor != null && valor.StartsWith("file://"))
                {
                    Bitmap imagem = this.EnableExternalImages ? CarregarImagem(valor.Substring("file://".Length)) : null;
                    if (imagem == null) continue;
                    float altura = AlturaImagens;
                    float largura = altura * imagem.Width / imagem.Height;
                    float restante = Margem + larguraUtil - x;
                    if (largura > restante)
                    {
                        largura = restante;
                        altura = largura * imagem.Height / imagem.Width;
                    }
                    if (largura < 10f)
                    {
                        imagem.Dispose();
                        continue;
                    }
                    pagina.Imagens.Add(new ItemImagem { X = x, Y = Margem, Largura = largura, Altura = altura, Imagem = imagem });
                    x += largura + EspacoColunas;
                    continue;
                }

                string[] partes = (valor ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ').Split('\n');
                int quantidade = partes.Length;
                while (quantidade > 1 && partes[quantidade - 1].Trim().Length == 0) quantidade--;
                linhas.Add(parametro.Name + ": " + partes[0]);
                for (int i = 1; i < quantidade; i++)
                {
                    linhas.Add("    " + partes[i]);
                }
            }

            float topo = Margem + (pagina.Imagens.Count > 0 ? AlturaImagens + 8f : 0f);
            float larguraColuna = (larguraUtil - EspacoColunas) / 2;
            float tamanho = TamanhoFonte;
            List<string> quebradas;
            int linhasPorColuna;
            while (true)
            {
                quebradas = new List<string>();
                foreach (string linha in linhas)
                {
                    QuebrarLinha(linha, larguraColuna, tamanho, quebradas);
                }
                linhasPorColuna = (int)((AlturaPagina - Margem - topo) / (tamanho * 1.2f));
                if (quebradas.Count <= 2 * linhasPorColuna) break;
                tamanho *= 0.9f;
            }

            pagina.TamanhoFonte = tamanho;
            for (int i = 0; i < quebradas.Count; i++)
            {
                int coluna = i / linhasPorColuna;
                pagina.Textos.Add(new ItemTexto
                {
                    X = Margem + coluna * (larguraColuna + EspacoColunas),
                    Y = topo + (i % linhasPorColuna) * tamanho * 1.2f,
                    Texto = quebradas[i]
                });
            }

            this.pagina = pagina;
            return pagina;
        }

        /// <summary>
        /// Quebra a linha em pedaços que cabem na largura, de preferência nos espaços; as continuações são recuadas.
        /// </summary>
        private static void QuebrarLinha(string linha, float largura, float tamanho, List<string> saida)
        {
            string restante = linha;
            bool continuacao = false;
            while (true)
            {
                string texto = continuacao ? "    " + restante : restante;
                if (LarguraTexto(texto, tamanho) <= largura)
                {
                    saida.Add(texto);
                    return;
                }
                int fim = 1;
                while (fim < texto.Length && LarguraTexto(texto.Substring(0, fim + 1), tamanho) <= largura) fim++;
                int espaco = texto.LastIndexOf(' ', fim - 1, fim);
                if (espaco > (continuacao ? 4 : 0)) fim = espaco + 1;
                if (continuacao && fim < 5) fim = Math.Min(texto.Length, 5);
                saida.Add(texto.Substring(0, fim).TrimEnd());
                restante = texto.Substring(fim).TrimStart();
                continuacao = true;
                if (restante.Length == 0) return;
            }
        }

        private static float LarguraTexto(string texto, float tamanho)
        {
            int total = 0;
            foreach (char c in texto)
            {
                char b = c;
                if (c > '~')
                {
                    string decomposto = c.ToString().Normalize(NormalizationForm.FormD);
                    b = decomposto[0];
                }
                total += (b >= ' ' && b <= '~') ? LargurasHelvetica[b - ' '] : 556;
            }
            return total * tamanho / 1000f;
        }

        /// <summary>
        /// Carrega a imagem em memória (fundo branco) e libera o arquivo. Sob Mono um caminho com "\"
        /// pode ser o nome literal do arquivo (assim o Image.Save do DANFE o grava): new Bitmap o abre
        /// direto (Image.FromFile o confere antes com File.Exists, que MONO_IOMAP mapeia); senão "\" vira "/".
        /// </summary>
        private static Bitmap CarregarImagem(string caminho)
        {
            Image original = null;
            try
            {
                original = new Bitmap(caminho);
            }
            catch (Exception)
            {
                string alternativo = caminho.Replace('\\', '/');
                try
                {
                    if (File.Exists(alternativo)) original = new Bitmap(alternativo);
                }
                catch (Exception)
                {
                }
            }
            if (original == null) return null;

            using (original)
            {
                Bitmap copia = new Bitmap(original.Width, original.Height, PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(copia))
                {
                    g.Clear(Color.White);
                    g.DrawImage(original, 0, 0, original.Width, original.Height);
                }
                return copia;
            }
        }

        /// <summary>
        /// Gera um PDF 1.4 de uma página A4, com o conteúdo sem compressão, Helvetica (WinAnsiEncoding)
        /// e as imagens como JPEG (DCTDecode).
        /// </summary>
        private byte[] GerarPDF(Pagina pagina)
        {
            Encoding winAnsi = Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
            CultureInfo inv = CultureInfo.InvariantCulture;

            MemoryStream conteudo = new MemoryStream();
            StringBuilder operadores = new StringBuilder();
            for (int i = 0; i < pagina.Imagens.Count; i++)
            {
                ItemImagem imagem = pagina.Imagens[i];
                operadores.AppendFormat(inv, "q {0:0.###} 0 0 {1:0.###} {2:0.###} {3:0.###} cm /Im{4} Do Q\n",
                    imagem.Largura, imagem.Altura, imagem.X, AlturaPagina - imagem.Y - imagem.Altura, i + 1);
            }
            EscreverASCII(conteudo, operadores.ToString());
            foreach (ItemTexto texto in pagina.Textos)
            {
                float linhaBase = AlturaPagina - texto.Y - pagina.TamanhoFonte * 0.8f;
                EscreverASCII(conteudo, string.Format(inv, "BT /F1 {0:0.###} Tf 1 0 0 1 {1:0.###} {2:0.###} Tm (",
                    pagina.TamanhoFonte, texto.X, linhaBase));
                foreach (byte b in winAnsi.GetBytes(texto.Texto))
                {
                    if (b == (byte)'(' || b == (byte)')' || b == (byte)'\\') conteudo.WriteByte((byte)'\\');
                    conteudo.WriteByte(b);
                }
                EscreverASCII(conteudo, ") Tj ET\n");
            }

            MemoryStream pdf = new MemoryStream();
            List<long> posicoes = new List<long>();
            EscreverASCII(pdf, "%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");

            StringBuilder xObjetos = new StringBuilder();
            for (int i = 0; i < pagina.Imagens.Count; i++)
            {
                xObjetos.AppendFormat(inv, " /Im{0} {1} 0 R", i + 1, 6 + i);
            }

            posicoes.Add(pdf.Position);
            EscreverASCII(pdf, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            posicoes.Add(pdf.Position);
            EscreverASCII(pdf, "2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
            posicoes.Add(pdf.Position);
            EscreverASCII(pdf, "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >>" +
                (pagina.Imagens.Count > 0 ? " /XObject <<" + xObjetos + " >>" : string.Empty) + " >> /Contents 5 0 R >>\nendobj\n");
            posicoes.Add(pdf.Position);
            EscreverASCII(pdf, "4 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>\nendobj\n");
            posicoes.Add(pdf.Position);
            EscreverASCII(pdf, "5 0 obj\n<< /Length " + conteudo.Length.ToString(inv) + " >>\nstream\n");
            conteudo.WriteTo(pdf);
            EscreverASCII(pdf, "\nendstream\nendobj\n");

            for (int i = 0; i < pagina.Imagens.Count; i++)
            {
                Bitmap imagem = pagina.Imagens[i].Imagem;
                MemoryStream jpeg = new MemoryStream();
                imagem.Save(jpeg, ImageFormat.Jpeg);
                posicoes.Add(pdf.Position);
                EscreverASCII(pdf, string.Format(inv, "{0} 0 obj\n<< /Type /XObject /Subtype /Image /Width {1} /Height {2} /ColorSpace /{3} " +
                    "/BitsPerComponent 8 /Filter /DCTDecode /Length {4} >>\nstream\n",
                    6 + i, imagem.Width, imagem.Height, EspacoCoresJPEG(jpeg.ToArray()), jpeg.Length));
                jpeg.WriteTo(pdf);
                EscreverASCII(pdf, "\nendstream\nendobj\n");
            }

            long inicioXref = pdf.Position;
            StringBuilder xref = new StringBuilder();
            xref.Append("xref\n0 " + (posicoes.Count + 1).ToString(inv) + "\n0000000000 65535 f \n");
            foreach (long posicao in posicoes)
            {
                xref.Append(posicao.ToString("0000000000", inv) + " 00000 n \n");
            }
            xref.Append("trailer\n<< /Size " + (posicoes.Count + 1).ToString(inv) + " /Root 1 0 R >>\nstartxref\n" +
                inicioXref.ToString(inv) + "\n%%EOF\n");
            EscreverASCII(pdf, xref.ToString());
            return pdf.ToArray();
        }

        /// <summary>
        /// Espaço de cores de um JPEG, pelo número de componentes do seu marcador SOF.
        /// </summary>
        private static string EspacoCoresJPEG(byte[] jpeg)
        {
            int i = 2;
            while (i + 9 < jpeg.Length && jpeg[i] == 0xFF)
            {
                byte marcador = jpeg[i + 1];
                int tamanho = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (marcador >= 0xC0 && marcador <= 0xCF && marcador != 0xC4 && marcador != 0xC8 && marcador != 0xCC)
                {
                    int componentes = jpeg[i + 9];
                    if (componentes == 1) return "DeviceGray";
                    if (componentes == 4) return "DeviceCMYK";
                    return "DeviceRGB";
                }
                i += 2 + tamanho;
            }
            return "DeviceRGB";
        }

        private static void EscreverASCII(Stream destino, string texto)
        {
            byte[] bytes = new byte[texto.Length];
            for (int i = 0; i < texto.Length; i++) bytes[i] = (byte)texto[i];
            destino.Write(bytes, 0, bytes.Length);
        }
    }
}
