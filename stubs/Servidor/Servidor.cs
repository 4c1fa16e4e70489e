// Stand-in server for what these machines lack: the SEFAZ web services of NF-e 2.00 (SOAP 1.2,
// see Sefaz.cs) and the program's own backup, download and missing-numbers web services (SOAP 1.1,
// see ServicosNFe.cs). It listens on 127.0.0.1 only.
// Usage: mono Servidor.exe PORTA PASTA   (PASTA holds what the program's own services store)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Servidor
{
    public static class Servidor
    {
        public static HttpListener Iniciar(int porta, string pasta)
        {
            Directory.CreateDirectory(pasta);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", porta));
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = listener.GetContext(); }
                    catch (Exception) { break; }
                    // Requests are served one at a time on this single thread, so a second caller
                    // waits until the current answer is written.
                    Atender(contexto, pasta);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Atender(HttpListenerContext contexto, string pasta)
        {
            string corpo;
            using (StreamReader leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                corpo = leitor.ReadToEnd();

            string tipo = contexto.Request.ContentType ?? string.Empty;
            string resposta;
            int status;
            try
            {
                if (tipo.Contains("application/soap+xml"))
                    status = Sefaz.Responder(corpo, out resposta);
                else
                    status = ServicosNFe.Responder((contexto.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"'), corpo, pasta, out resposta);
            }
            catch (Exception ex)
            {
                // A failure answers 500 with the bare exception message as text/plain, whereas a
                // real SOAP web service reports errors as a SOAP Fault envelope.
                status = 500;
                resposta = ex.Message;
                tipo = "text/plain";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = (tipo.Contains("application/soap+xml") ? "application/soap+xml" : tipo.StartsWith("text/plain") ? "text/plain" : "text/xml") + "; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args[1]);
            Console.WriteLine("Servidor de teste em http://127.0.0.1:{0}/ (pasta {1})", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
