/*
 * Draws a string of digits as a Code 128 set C barcode bitmap. The digits are checked, split into
 * pairs worth 0 to 99, framed by Start C, a modulo-103 check symbol and Stop, and then painted as
 * black bars on white between quiet zones. The width depends on how many symbols there are, and
 * the height is fixed. The returned Bitmap is not disposed here, so the caller owns it.
 */
using System;
using System.Drawing;

namespace NFe
{
    /// <summary>
    /// Código de barras Code 128, conjunto C (pares de dígitos), usado na chave de acesso do DANFE.
    /// </summary>
    public static class Code128C
    {
        // Larguras (barra, espaço, barra, ...) dos símbolos 0 a 106; o 106 (Stop) inclui a barra final.
        private static readonly string[] Padroes =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };

        /// <summary>
        /// 105 is used twice: as an index into Padroes and as the starting value of the checksum.
        /// </summary>
        private const int StartC = 105;
        private const int Stop = 106;
        /// <summary>
        /// The quiet zone is counted in modules on each side. LarguraModulo is pixels per module
        /// and Altura is pixels.
        /// </summary>
        private const int ZonaSilenciosa = 10;
        private const int LarguraModulo = 2;
        private const int Altura = 50;

        public static Image CriarImagemCodigoBarra(string digitos)
        {
            // Set C encodes pairs of digits, so an empty or odd-length string is rejected.
            if (string.IsNullOrEmpty(digitos) || digitos.Length % 2 != 0)
                throw new ArgumentException("O código de barras Code 128C exige uma quantidade par de dígitos.", "digitos");

            foreach (char c in digitos)
            {
                // The range check accepts only ASCII '0' to '9', so int.Parse below always
                // receives two plain digits.
                if (c < '0' || c > '9')
                    throw new ArgumentException("O código de barras Code 128C aceita somente dígitos.", "digitos");
            }

            int quantidadePares = digitos.Length / 2;
            // Three extra slots hold Start, the check symbol and Stop.
            int[] simbolos = new int[quantidadePares + 3];

            simbolos[0] = StartC;
            int soma = StartC;

            for (int i = 0; i < quantidadePares; i++)
            {
                int valor = int.Parse(digitos.Substring(i * 2, 2));
                simbolos[i + 1] = valor;
                // Each pair is weighted by its position, starting at 1. For "1234": 105 + 1*12 +
                // 2*34 = 185.
                soma += (i + 1) * valor;
            }

            // 185 % 103 = 82, so "1234" gives the symbols 105, 12, 34, 82, 106. A check value is
            // always between 0 and 102, so it is a valid index into Padroes.
            simbolos[quantidadePares + 1] = soma % 103;
            simbolos[quantidadePares + 2] = Stop;

            // 11 módulos por símbolo, 13 no Stop, mais as zonas silenciosas.
            int modulos = (simbolos.Length - 1) * 11 + 13 + 2 * ZonaSilenciosa;

            // For "1234": (5-1)*11 + 13 + 20 = 77 modules, which makes a bitmap 154 pixels wide.
            Bitmap imagem = new Bitmap(modulos * LarguraModulo, Altura);

            using (Graphics grafico = Graphics.FromImage(imagem))
            {
                grafico.Clear(Color.White);

                // Drawing starts after the left quiet zone. The right one stays white because the
                // width already counts it.
                int x = ZonaSilenciosa * LarguraModulo;

                foreach (int simbolo in simbolos)
                {
                    string padrao = Padroes[simbolo];

                    for (int i = 0; i < padrao.Length; i++)
                    {
                        // Each width digit (1 to 4) is multiplied into pixels.
                        int largura = (padrao[i] - '0') * LarguraModulo;

                        // Posições pares são barras, ímpares são espaços.
                        if (i % 2 == 0)
                            grafico.FillRectangle(Brushes.Black, x, 0, largura, Altura);

                        x += largura;
                    }
                }
            }

            return imagem;
        }
    }
}
