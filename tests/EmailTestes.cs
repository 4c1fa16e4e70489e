/*
 * Tests of the e-mail sent when an authorized note is backed up. Autorizar signs a note against a
 * local test server and transmits it. The message is then read from the mail folder that
 * Apoio.EsvaziarCorreio empties. Mensagens lists the files delivered under its "new" subfolder,
 * and Assunto decodes the subject so it can be compared as plain text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace NF_e.Testes
{
    public class EmailTestes
    {
        /// <summary>
        /// These tags give the backup path, the SMTP host and the sender address. The second test
        /// sends only the path, and with it no mail is sent.
        /// </summary>
        private const string Tags = "<pathBackup>/tmp/NF-e/Backup</pathBackup><smtp>127.0.0.1</smtp><email>nfe@emitente.com.br</email>";

        private static string[] Mensagens(string correio)
        {
            string novas = Path.Combine(correio, "new");
            // An empty array is returned when nothing has been delivered yet and the "new" folder
            // does not exist.
            return Directory.Exists(novas) ? Directory.GetFiles(novas).Select(File.ReadAllText).ToArray() : new string[0];
        }

        /// <summary>The subject as sent, its encoded words (RFC 2047, Q encoding as Mono writes them) decoded.</summary>
        private static string Assunto(string mensagem)
        {
            // The header is unfolded first: a line break followed by a space or tab continues the
            // Subject line.
            string linha = Regex.Replace(Regex.Match(mensagem, @"^Subject: (.*(\r?\n[ \t].*)*)", RegexOptions.Multiline).Groups[1].Value, @"\r?\n[ \t]", "");
            // Each Q-encoded word has underscores turned to spaces and each =XX read as a byte,
            // and the bytes are decoded as UTF-8; "Eletr=C3=B4nica" gives "Eletrônica". Whitespace
            // after an encoded word is dropped, as RFC 2047 requires between adjacent words.
            return Regex.Replace(linha, @"=\?utf-8\?Q\?([^?]*)\?=\s*", m => Encoding.UTF8.GetString(Regex.Matches(m.Groups[1].Value.Replace('_', ' '), "=([0-9A-F]{2})|.")
                .Cast<Match>().Select(c => c.Groups[1].Success ? Convert.ToByte(c.Groups[1].Value, 16) : (byte)c.Value[0]).ToArray()), RegexOptions.IgnoreCase);
        }

        private static frmNFe Autorizar(int numero, string tags)
        {
            Apoio.Preparar();
            Apoio.IniciarServidor();
            frmNFe form = Apoio.NovoFormulario();
            Assert.True(Apoio.Assinar(form, Apoio.CriarNFe(numero, extras: tags)));
            Apoio.Transmitir(form);
            return form;
        }

        [Fact]
        public void BackupDaNotaAutorizadaEnviaEmailComXmlEDanfe()
        {
            string correio = Apoio.EsvaziarCorreio();
            frmNFe form = Autorizar(80, Tags + "<destEmail>compras@destino.com.br</destEmail><transpEmail>frete@transporte.com.br</transpEmail>");

            // The mail is sent after the authorization completes, so the test waits for the log
            // line instead of checking right away.
            Assert.True(Apoio.Esperar(() => Apoio.Log(form).Contains("A NF-e foi enviada para o destinatário. (80-1)")));
            string mensagem = Mensagens(correio).Single();
            Assert.Matches(@"(?m)^To: <?compras@destino\.com\.br", mensagem);
            Assert.Matches(@"(?m)^Cc: <?frete@transporte\.com\.br", mensagem);
            // The sender also appears among the envelope recipients recorded in X-RcptTo.
            Assert.Matches(@"(?m)^X-RcptTo: .*nfe@emitente\.com\.br", mensagem);
            Assert.Equal("Nota Fiscal Eletrônica 80-1 emitida pela Emitente de Teste Ltda em " + DateTime.Today.ToString("dd/MM/yyyy"), Assunto(mensagem));
            string chave = Apoio.Chave("/tmp/NF-e/Backup/nfe80.xml");
            // The attachments are the procNFe file, named by the access key, and the PDF of the
            // DANFE's first page.
            Assert.Contains(chave + "-procNFe.xml", mensagem);
            Assert.Contains("nfe80_pagina1.pdf", mensagem);
            form.Close();
        }

        [Fact]
        public void SemSmtpNadaEnviaESemDestinatarioVaiAoRemetente()
        {
            string correio = Apoio.EsvaziarCorreio();
            // Without smtp in the tags, only the backup file is written. This is confirmed below,
            // where Single() finds one message in the mailbox after both notes.
            frmNFe form = Autorizar(81, "<pathBackup>/tmp/NF-e/Backup</pathBackup>");
            Assert.True(File.Exists("/tmp/NF-e/Backup/nfe81.xml"));
            form.Close();

            // With no recipient address, frmEmail opens; confirming it sends the backup to the
            // sender instead.
            Apoio.AoAbrir<frmEmail>(f => f.DialogResult = System.Windows.Forms.DialogResult.OK);
            form = Autorizar(82, Tags);

            Assert.True(Apoio.Esperar(() => Apoio.Log(form).Contains("A NF-e NÂO foi enviada para o destinatário. Backup para o e-mail configurado foi realizado. (82-1)")));
            string mensagem = Mensagens(correio).Single();
            Assert.Matches(@"(?m)^To: <?nfe@emitente\.com\.br", mensagem);
            Assert.StartsWith("Nota Fiscal Eletrônica 82-1 emitida", Assunto(mensagem));
            form.Close();
        }
    }
}
