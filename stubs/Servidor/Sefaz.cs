// Stand-in for the SEFAZ web services of NF-e 2.00 (NfeRecepcao2, NfeRetRecepcao2, NfeConsulta2,
// NfeCancelamento2, NfeInutilizacao2, NfeStatusServico2; SOAP 1.2), which can't be reached from here.
// It checks the signatures and access keys it receives, authorises, cancels and voids for real and
// keeps that state in memory while the server runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;

namespace Servidor
{
    /// <summary>
    /// Answers a SOAP 1.2 request by taking the first element inside nfeDadosMsg and the cUF of
    /// nfeCabecMsg, then, under one lock, choosing a handler by that element's local name. Each
    /// handler builds its reply in a new XmlDocument through Criar and Filho, and Responder wraps
    /// the reply's OuterXml in the method's Result element. The handlers share static state.
    /// enviNFe stores each authorised note in notas by access key and the lot's protNFe strings in
    /// lotes by receipt number, which consReciNFe reads later. consSitNFe and cancNFe only find
    /// notes that enviNFe authorised, and authorisation is refused for any number that inutNFe has
    /// already added to faixas. Unreadable XML or an unknown message gives a SOAP Fault with status
    /// 500.
    /// </summary>
    public static class Sefaz
    {
        private const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";
        private const string NamespaceWsdl = "http://www.portalfiscal.inf.br/nfe/wsdl/";
        private const string NamespaceSoap = "http://www.w3.org/2003/05/soap-envelope";
        private const string VersaoAplicativo = "SEFAZ-TESTE-2.00";

        private class Nota
        {
            public string ProtNFe;
            public string NumeroProtocolo;
            public string RetCancNFe;
        }

        private class Lote
        {
            public string CUF;
            public List<string> Protocolos = new List<string>();
        }

        private class Faixa
        {
            public string CUF, Ano, CNPJ, Modelo;
            public int Serie, Inicio, Fim;
        }

        private static readonly object trava = new object();
        private static readonly Dictionary<string, Nota> notas = new Dictionary<string, Nota>();
        private static readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        private static readonly List<Faixa> faixas = new List<Faixa>();
        private static long contadorRecibo;
        private static long contadorProtocolo;

        public static int Responder(string corpo, out string resposta)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.PreserveWhitespace = true;

            try
            {
                envelope.LoadXml(corpo);
            }
            catch (XmlException ex)
            {
                resposta = Falha("Sender", "XML inválido: " + ex.Message);
                return 500;
            }

            XmlNodeList dados = envelope.GetElementsByTagName("nfeDadosMsg");
            XmlElement mensagem = null;

            if (dados.Count > 0)
            {
                foreach (XmlNode node in dados[0].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        mensagem = (XmlElement)node;
                        break;
                    }
                }
            }

            XmlNodeList cabecalho = envelope.GetElementsByTagName("nfeCabecMsg");
            string cabecalhoCUF = cabecalho.Count > 0 ? Texto((XmlElement)cabecalho[0], "cUF") : string.Empty;

            if (mensagem == null || mensagem.NamespaceURI != NamespaceNFe)
            {
                resposta = Falha("Sender", "Mensagem desconhecida: nfeDadosMsg sem mensagem da NF-e.");
                return 500;
            }

            string servico, metodo;
            XmlElement retorno;

            lock (trava)
            {
                switch (mensagem.LocalName)
                {
                    case "enviNFe":
                        servico = "NfeRecepcao2"; metodo = "nfeRecepcaoLote2";
                        retorno = ReceberLote(mensagem, cabecalhoCUF);
                        break;
                    case "consReciNFe":
                        servico = "NfeRetRecepcao2"; metodo = "nfeRetRecepcao2";
                        retorno = ConsultarRecibo(mensagem, cabecalhoCUF);
                        break;
                    case "consSitNFe":
                        servico = "NfeConsulta2"; metodo = "nfeConsultaNF2";
                        retorno = ConsultarSituacao(mensagem, cabecalhoCUF);
                        break;
                    case "cancNFe":
                        servico = "NfeCancelamento2"; metodo = "nfeCancelamentoNF2";
                        retorno = CancelarNFe(mensagem, cabecalhoCUF);
                        break;
                    case "inutNFe":
                        servico = "NfeInutilizacao2"; metodo = "nfeInutilizacaoNF2";
                        retorno = Inutilizar(mensagem);
                        break;
                    case "consStatServ":
                        servico = "NfeStatusServico2"; metodo = "nfeStatusServicoNF2";
                        retorno = ConsultarStatus(mensagem);
                        break;
                    default:
                        resposta = Falha("Sender", "Mensagem desconhecida: " + mensagem.LocalName);
                        return 500;
                }
            }

            resposta = string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"{0}\"><soap12:Body>" +
                "<{1}Result xmlns=\"{2}{3}\">{4}</{1}Result></soap12:Body></soap12:Envelope>",
                NamespaceSoap, metodo, NamespaceWsdl, servico, retorno.OuterXml);
            return 200;
        }

        // enviNFe: verifica cada NF-e do lote e guarda o resultado para a consulta do recibo.
        private static XmlElement ReceberLote(XmlElement mensagem, string cUF)
        {
            string tpAmb = "2";
            Lote lote = new Lote();
            lote.CUF = cUF;

            foreach (XmlNode node in mensagem.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == "NFe")
                {
                    XmlDocument nfe = Separar((XmlElement)node);
                    tpAmb = Texto(nfe.DocumentElement, "tpAmb");
                    lote.Protocolos.Add(AutorizarNFe(nfe, tpAmb));
                }
            }

            XmlElement retorno = Criar("retEnviNFe", "2.00");
            Filho(retorno, "tpAmb", tpAmb);
            Filho(retorno, "verAplic", VersaoAplicativo);

            // A lot gets 225 here only when it has no NFe child, whereas the real service
            // validates the whole lot against its XSD schema and can reject it for other schema
            // faults.
            if (lote.Protocolos.Count == 0)
            {
                Filho(retorno, "cStat", "225");
                Filho(retorno, "xMotivo", "Rejeição: Falha no Schema XML do lote de NFe");
                Filho(retorno, "cUF", cUF);
                return retorno;
            }

            // The lot is processed as soon as it is received, so a later consReciNFe that finds
            // the receipt always reports it as processed (104), whereas the real service can
            // answer that the lot is still being processed.
            contadorRecibo++;
            string nRec = cUF.PadLeft(2, '0') + contadorRecibo.ToString().PadLeft(13, '0');
            lotes[nRec] = lote;

            Filho(retorno, "cStat", "103");
            Filho(retorno, "xMotivo", "Lote recebido com sucesso");
            Filho(retorno, "cUF", cUF);
            XmlElement infRec = Filho(retorno, "infRec", null);
            Filho(infRec, "nRec", nRec);
            Filho(infRec, "tMed", "1");
            return retorno;
        }

        // Devolve o protNFe (OuterXml) da NF-e: autorizada (100) ou rejeitada, sem nProt.
        private static string AutorizarNFe(XmlDocument nfe, string tpAmb)
        {
            XmlElement infNFe = (XmlElement)nfe.GetElementsByTagName("infNFe", NamespaceNFe)[0];
            string id = infNFe == null ? string.Empty : infNFe.GetAttribute("Id");
            string chave = id.StartsWith("NFe") ? id.Substring(3) : id;
            string cStat, xMotivo;

            // The stub checks only the signature, the access key and its check digit, duplicates
            // and voided numbers, whereas the real service also validates the schema and the
            // emitter's registration, and checks that the certificate belongs to the emitter.
            if (infNFe == null || !AssinaturaValida(nfe, id))
            {
                cStat = "297"; xMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else if (!Regex.IsMatch(id, "^NFe[0-9]{44}$") || chave != ChaveDosCampos(infNFe))
            {
                cStat = "502"; xMotivo = "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes";
            }
            else if (DigitoVerificador(chave.Substring(0, 43)) != chave.Substring(43))
            {
                cStat = "253"; xMotivo = "Rejeição: Digito Verificador da chave de acesso composta inválida";
            }
            else if (notas.ContainsKey(chave))
            {
                cStat = "204"; xMotivo = "Rejeição: Duplicidade de NF-e";
            }
            else if (Inutilizada(chave))
            {
                cStat = "206"; xMotivo = "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ";
            }
            else
            {
                cStat = "100"; xMotivo = "Autorizado o uso da NF-e";
            }

            XmlElement protNFe = Criar("protNFe", "2.00");
            XmlElement infProt = Filho(protNFe, "infProt", null);
            Filho(infProt, "tpAmb", tpAmb);
            Filho(infProt, "verAplic", VersaoAplicativo);
            Filho(infProt, "chNFe", chave);
            Filho(infProt, "dhRecbto", Agora());

            string nProt = null;

            if (cStat == "100")
            {
                nProt = NovoProtocolo(chave.Substring(0, 2));
                Filho(infProt, "nProt", nProt);
            }

            XmlNodeList digest = nfe.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl);

            if (digest.Count > 0)
                Filho(infProt, "digVal", digest[0].InnerText);

            Filho(infProt, "cStat", cStat);
            Filho(infProt, "xMotivo", xMotivo);

            if (cStat == "100")
            {
                Nota nota = new Nota();
                nota.ProtNFe = protNFe.OuterXml;
                nota.NumeroProtocolo = nProt;
                notas[chave] = nota;
            }

            return protNFe.OuterXml;
        }

        // consReciNFe: resultado do lote guardado no envio.
        private static XmlElement ConsultarRecibo(XmlElement mensagem, string cUF)
        {
            string nRec = Texto(mensagem, "nRec");
            Lote lote;

            XmlElement retorno = Criar("retConsReciNFe", "2.00");
            Filho(retorno, "tpAmb", Texto(mensagem, "tpAmb"));
            Filho(retorno, "verAplic", VersaoAplicativo);
            Filho(retorno, "nRec", nRec);

            if (!lotes.TryGetValue(nRec, out lote))
            {
                Filho(retorno, "cStat", "106");
                Filho(retorno, "xMotivo", "Lote não localizado");
                Filho(retorno, "cUF", cUF);
                return retorno;
            }

            Filho(retorno, "cStat", "104");
            Filho(retorno, "xMotivo", "Lote processado");
            Filho(retorno, "cUF", lote.CUF);

            foreach (string protocolo in lote.Protocolos)
                retorno.AppendChild(Importar(retorno.OwnerDocument, protocolo));

            return retorno;
        }

        // consSitNFe: situação da chave (autorizada, cancelada ou desconhecida).
        private static XmlElement ConsultarSituacao(XmlElement mensagem, string cUF)
        {
            string chave = Texto(mensagem, "chNFe");
            Nota nota;
            notas.TryGetValue(chave, out nota);

            XmlElement retorno = Criar("retConsSitNFe", "2.01");
            Filho(retorno, "tpAmb", Texto(mensagem, "tpAmb"));
            Filho(retorno, "verAplic", VersaoAplicativo);

            if (nota == null)
            {
                Filho(retorno, "cStat", "217");
                Filho(retorno, "xMotivo", "Rejeição: NF-e não consta na base de dados da SEFAZ");
            }
            else if (nota.RetCancNFe != null)
            {
                Filho(retorno, "cStat", "101");
                Filho(retorno, "xMotivo", "Cancelamento de NF-e homologado");
            }
            else
            {
                Filho(retorno, "cStat", "100");
                Filho(retorno, "xMotivo", "Autorizado o uso da NF-e");
            }

            Filho(retorno, "cUF", cUF);
            Filho(retorno, "chNFe", chave);

            if (nota != null)
            {
                retorno.AppendChild(Importar(retorno.OwnerDocument, nota.ProtNFe));

                if (nota.RetCancNFe != null)
                    retorno.AppendChild(Importar(retorno.OwnerDocument, nota.RetCancNFe));
            }

            return retorno;
        }

        // cancNFe: cancela uma NF-e autorizada quando a assinatura e o protocolo conferem.
        private static XmlElement CancelarNFe(XmlElement mensagem, string cUF)
        {
            XmlDocument pedido = Separar(mensagem);
            XmlElement infCanc = (XmlElement)pedido.GetElementsByTagName("infCanc", NamespaceNFe)[0];
            string chave = Texto(mensagem, "chNFe");
            Nota nota;
            notas.TryGetValue(chave, out nota);
            string cStat, xMotivo;

            // No cancellation deadline is checked, so an authorised note can be cancelled at any
            // time, whereas the real service refuses to cancel once the legal period has passed.
            if (infCanc == null || !AssinaturaValida(pedido, infCanc.GetAttribute("Id")))
            {
                cStat = "297"; xMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else if (nota == null)
            {
                cStat = "217"; xMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ";
            }
            else if (nota.RetCancNFe != null)
            {
                cStat = "218"; xMotivo = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ";
            }
            else if (Texto(mensagem, "nProt") != nota.NumeroProtocolo)
            {
                cStat = "222"; xMotivo = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado";
            }
            else
            {
                cStat = "101"; xMotivo = "Cancelamento de NF-e homologado";
            }

            XmlElement retorno = Criar("retCancNFe", "2.00");
            XmlElement infRetorno = Filho(retorno, "infCanc", null);
            Filho(infRetorno, "tpAmb", Texto(mensagem, "tpAmb"));
            Filho(infRetorno, "verAplic", VersaoAplicativo);
            Filho(infRetorno, "cStat", cStat);
            Filho(infRetorno, "xMotivo", xMotivo);
            Filho(infRetorno, "cUF", cUF);
            Filho(infRetorno, "chNFe", chave);
            Filho(infRetorno, "dhRecbto", Agora());

            if (cStat == "101")
            {
                Filho(infRetorno, "nProt", NovoProtocolo(chave.Substring(0, 2)));
                nota.RetCancNFe = retorno.OuterXml;
            }

            return retorno;
        }

        // inutNFe: inutiliza a faixa quando a assinatura confere e não há sobreposição.
        private static XmlElement Inutilizar(XmlElement mensagem)
        {
            XmlDocument pedido = Separar(mensagem);
            XmlElement infInut = (XmlElement)pedido.GetElementsByTagName("infInut", NamespaceNFe)[0];

            Faixa faixa = new Faixa();
            faixa.CUF = Texto(mensagem, "cUF");
            faixa.Ano = Texto(mensagem, "ano");
            faixa.CNPJ = Texto(mensagem, "CNPJ");
            faixa.Modelo = Texto(mensagem, "mod");
            string cStat, xMotivo;

            if (infInut == null || !AssinaturaValida(pedido, infInut.GetAttribute("Id")))
            {
                cStat = "297"; xMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else if (!int.TryParse(Texto(mensagem, "serie"), out faixa.Serie) ||
                !int.TryParse(Texto(mensagem, "nNFIni"), out faixa.Inicio) ||
                !int.TryParse(Texto(mensagem, "nNFFin"), out faixa.Fim) || faixa.Inicio > faixa.Fim)
            {
                cStat = "225"; xMotivo = "Rejeição: Falha no Schema XML da NFe";
            }
            else if (faixas.Exists(f => f.CUF == faixa.CUF && f.Ano == faixa.Ano && f.CNPJ == faixa.CNPJ && f.Modelo == faixa.Modelo &&
                f.Serie == faixa.Serie && f.Inicio <= faixa.Fim && faixa.Inicio <= f.Fim))
            {
                cStat = "256"; xMotivo = "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ";
            }
            else
            {
                cStat = "102"; xMotivo = "Inutilização de número homologado";
            }

            XmlElement retorno = Criar("retInutNFe", "2.00");
            XmlElement infRetorno = Filho(retorno, "infInut", null);
            Filho(infRetorno, "tpAmb", Texto(mensagem, "tpAmb"));
            Filho(infRetorno, "verAplic", VersaoAplicativo);
            Filho(infRetorno, "cStat", cStat);
            Filho(infRetorno, "xMotivo", xMotivo);
            Filho(infRetorno, "cUF", faixa.CUF);
            Filho(infRetorno, "ano", faixa.Ano);
            Filho(infRetorno, "CNPJ", faixa.CNPJ);
            Filho(infRetorno, "mod", faixa.Modelo);
            Filho(infRetorno, "serie", Texto(mensagem, "serie"));
            Filho(infRetorno, "nNFIni", Texto(mensagem, "nNFIni"));
            Filho(infRetorno, "nNFFin", Texto(mensagem, "nNFFin"));
            Filho(infRetorno, "dhRecbto", Agora());

            if (cStat == "102")
            {
                Filho(infRetorno, "nProt", NovoProtocolo(faixa.CUF));
                faixas.Add(faixa);
            }

            return retorno;
        }

        // consStatServ: o serviço está sempre em operação.
        private static XmlElement ConsultarStatus(XmlElement mensagem)
        {
            XmlElement retorno = Criar("retConsStatServ", "2.00");
            Filho(retorno, "tpAmb", Texto(mensagem, "tpAmb"));
            Filho(retorno, "verAplic", VersaoAplicativo);
            Filho(retorno, "cStat", "107");
            Filho(retorno, "xMotivo", "Serviço em Operação");
            Filho(retorno, "cUF", Texto(mensagem, "cUF"));
            Filho(retorno, "dhRecbto", Agora());
            Filho(retorno, "tMed", "1");
            return retorno;
        }

        // Assinatura XML-DSig do documento, com referência ao elemento de Id informado e o
        // certificado do KeyInfo.
        private static bool AssinaturaValida(XmlDocument documento, string id)
        {
            XmlNodeList assinaturas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);

            if (assinaturas.Count == 0 || string.IsNullOrEmpty(id))
                return false;

            try
            {
                SignedXml signedXml = new SignedXml(documento);
                signedXml.LoadXml((XmlElement)assinaturas[0]);

                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + id)
                    return false;

                // CheckSignature() verifies the signature only against the key carried in KeyInfo
                // and does not validate the certificate, its chain or its validity dates, whereas
                // the real service also rejects signatures made with an invalid certificate.
                return signedXml.CheckSignature();
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Chave de acesso montada com os campos da NF-e: cUF, AAMM de dEmi, CNPJ, mod, serie, nNF,
        // tpEmis, cNF e cDV.
        private static string ChaveDosCampos(XmlElement infNFe)
        {
            XmlElement ide = (XmlElement)infNFe.GetElementsByTagName("ide", NamespaceNFe)[0];
            XmlElement emit = (XmlElement)infNFe.GetElementsByTagName("emit", NamespaceNFe)[0];

            if (ide == null || emit == null)
                return null;

            string dEmi = Texto(ide, "dEmi");
            string cnpj = Texto(emit, "CNPJ");

            if (dEmi.Length < 7)
                return null;

            if (cnpj == string.Empty)
                cnpj = Texto(emit, "CPF");

            return Texto(ide, "cUF").PadLeft(2, '0') + dEmi.Substring(2, 2) + dEmi.Substring(5, 2) + cnpj.PadLeft(14, '0') +
                Texto(ide, "mod").PadLeft(2, '0') + Texto(ide, "serie").PadLeft(3, '0') + Texto(ide, "nNF").PadLeft(9, '0') +
                Texto(ide, "tpEmis") + Texto(ide, "cNF").PadLeft(8, '0') + Texto(ide, "cDV");
        }

        // Módulo 11 com pesos 2 a 9 da direita para a esquerda; resto 0 ou 1 dá 0.
        private static string DigitoVerificador(string chave)
        {
            int soma = 0, peso = 2;

            for (int i = chave.Length - 1; i >= 0; i--)
            {
                soma += (chave[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }

            int resto = soma % 11;
            return (resto < 2 ? 0 : 11 - resto).ToString();
        }

        private static bool Inutilizada(string chave)
        {
            string cUF = chave.Substring(0, 2), ano = chave.Substring(2, 2), cnpj = chave.Substring(6, 14), modelo = chave.Substring(20, 2);
            int serie = int.Parse(chave.Substring(22, 3)), numero = int.Parse(chave.Substring(25, 9));

            return faixas.Exists(f => f.CUF == cUF && f.Ano.PadLeft(2, '0') == ano && f.CNPJ.PadLeft(14, '0') == cnpj &&
                f.Modelo == modelo && f.Serie == serie && f.Inicio <= numero && numero <= f.Fim);
        }

        private static string NovoProtocolo(string cUF)
        {
            contadorProtocolo++;
            return "1" + cUF.PadLeft(2, '0') + DateTime.Now.ToString("yy") + contadorProtocolo.ToString().PadLeft(10, '0');
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        // Copia o elemento para um documento próprio, fora do envelope SOAP (os namespaces do
        // envelope mudariam a forma canônica usada na assinatura).
        private static XmlDocument Separar(XmlElement elemento)
        {
            XmlDocument documento = new XmlDocument();
            documento.PreserveWhitespace = true;
            documento.LoadXml(elemento.OuterXml);
            return documento;
        }

        private static XmlNode Importar(XmlDocument documento, string xml)
        {
            XmlDocument origem = new XmlDocument();
            origem.LoadXml(xml);
            return documento.ImportNode(origem.DocumentElement, true);
        }

        // Texto do primeiro descendente com o nome informado ("" quando não há).
        private static string Texto(XmlElement elemento, string nome)
        {
            XmlNodeList nodes = elemento.GetElementsByTagName(nome, NamespaceNFe);

            if (nodes.Count == 0)
                nodes = elemento.GetElementsByTagName(nome);

            return nodes.Count > 0 ? nodes[0].InnerText.Trim() : string.Empty;
        }

        private static XmlElement Criar(string nome, string versao)
        {
            XmlDocument documento = new XmlDocument();
            XmlElement elemento = documento.CreateElement(nome, NamespaceNFe);
            elemento.SetAttribute("versao", versao);
            documento.AppendChild(elemento);
            return elemento;
        }

        private static XmlElement Filho(XmlElement pai, string nome, string valor)
        {
            XmlElement elemento = pai.OwnerDocument.CreateElement(nome, NamespaceNFe);

            if (valor != null)
                elemento.InnerText = valor;

            pai.AppendChild(elemento);
            return elemento;
        }

        private static string Falha(string codigo, string motivo)
        {
            return string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"{0}\"><soap12:Body><soap12:Fault>" +
                "<soap12:Code><soap12:Value>soap12:{1}</soap12:Value></soap12:Code>" +
                "<soap12:Reason><soap12:Text xml:lang=\"pt-BR\">{2}</soap12:Text></soap12:Reason>" +
                "</soap12:Fault></soap12:Body></soap12:Envelope>",
                NamespaceSoap, codigo, System.Security.SecurityElement.Escape(motivo));
        }
    }
}
