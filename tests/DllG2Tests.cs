/*
 * Runs two fiscal drivers over DLLG2-style DLLs that write every call into a journal file, using
 * the host's command-line syntax. The base constructor copies the DLL, creates the driver and
 * opens COM1, and Dispose closes the port. Tests then send commands through Roda and compare both
 * the host's "= True"/"= False" replies and the journal lines. Comandos drops journal lines
 * beginning "Le" so only issued commands remain. Erros reads Erros.log, and Valores pulls the
 * value list out of a map reply.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>IT_UR1L and DataregisFiscalPrinter over the DLLG2 stand-in (one loaded copy each, kept across tests).</summary>
    public abstract class DllG2Base : IDisposable
    {
        protected readonly Bancada b = new Bancada();

        /// <summary>
        /// The port must open for every test; a failure here fails the test before its body runs.
        /// </summary>
        protected DllG2Base(string dll, string copia, string assembly, string classe)
        {
            b.Dll("DLLG2_JOURNAL", "dllg2.journal", dll, copia).Cria(assembly, classe);
            Assert.Equal("= True", b.Roda("abrirporta COM1"));
        }

        public void Dispose()
        {
            b.Roda("fecharporta COM1");
            b.Dispose();
        }

        /// <summary>
        /// Drops journal lines starting with "Le" so the expected sequences hold only commands, not
        /// reads.
        /// </summary>
        protected string[] Comandos() => b.Linhas("dllg2.journal").Where(l => !l.StartsWith("Le")).ToArray();

        protected string Erros() => File.Exists(Path.Combine(b.Dir, "Erros.log")) ? File.ReadAllText(Path.Combine(b.Dir, "Erros.log")) : "";

        /// <summary>
        /// Splits the map reply into lines, takes the one holding "Valores=" and returns its
        /// space-separated values, indexed by the tests.
        /// </summary>
        protected static string[] Valores(string mapa) => mapa.Split('\n').First(l => l.Contains("Valores=")).Split('=')[1].Split(' ');
    }

    public class IT_UR1LTests : DllG2Base
    {
        public IT_UR1LTests() : base("DllG2.dll", "DLLG2.dll", "IT_UR1L", "IT_UR1L.IT_UR1L") { }

        [Fact]
        public void PortKeepsTheHandleTheDriverGave()
        {
            // The journal's first command is the driver initialisation; the drawer command
            // afterwards shows the open port keeps working.
            Assert.StartsWith("IniciaDriver() -> ", Comandos()[0]);
            Assert.Equal("= True", b.Roda("gaveta"));
            Assert.Equal("AbreGaveta(TempoAcionamentoGaveta=1000) -> 1", Comandos().Last());
        }

        [Fact]
        public void SaleSendsConsumerItemsAdjustmentPaymentAndPromoLines()
        {
            // the consumer goes with the opening, its address with the close of that receipt alone
            var r = b.Roda("consumidor 123|Maria|Rua A", "abrircupom", "vender 789|ARROZ|TA|2|UN|10,50|0", "vender 790|PAO|I|1|UN|7,35|0",
                "cancelaritem 2", "totalizar 21,00|-1,00", "pagar 20,00|3", "fechar Volte sempre|Obrigado");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            Assert.Equal(new[] {
                "AbreCupomFiscal(IdConsumidor=" + "123".PadRight(29) + ", NomeConsumidor=" + "Maria".PadRight(30) + ") -> 1",
                "VendeItem(CodAliquota=00, CodProduto=789, NomeProduto=ARROZ, PrecoUnitario=10,50, Quantidade=2, Unidade=UN) -> 1",
                "VendeItem(CodAliquota=-3, CodProduto=790, NomeProduto=PAO, PrecoUnitario=7,35, Quantidade=1, Unidade=UN) -> 1",
                "CancelaItemFiscal(NumItem=2) -> 1", "AcresceSubtotal(Cancelar=0, ValorAcrescimo=-1,00) -> 1",
                "PagaCupom(CodMeioPagamento=01, Valor=20,00) -> 1",
                "EncerraDocumento(TextoPromocional=Endereco: Rua A\\n" + "Volte sempre".PadRight(48) + "Obrigado".PadRight(48) + ") -> 1", "AvancaPapel(Avanco=200) -> 1" },
                Comandos().SkipWhile(x => !x.StartsWith("AbreCupomFiscal")));
            b.Roda("abrircupom", "vender 789|ARROZ|TA|1|UN|10,50|0", "pagar 10,50|1", "fechar Volte sempre");
            // The command before the last is the close; this second receipt had no consumer, so
            // there is no address line.
            Assert.Equal("EncerraDocumento(TextoPromocional=" + "Volte sempre".PadRight(48) + ") -> 1", Comandos().Reverse().Skip(1).First());
        }

        [Fact]
        public void CancelReceiptStatusValueAndPaper()
        {
            string abre = b.Roda("abrircupom");
            b.Roda("vender 1|CAFE|TA|1|UN|12,90|0");
            // abre reads "= True NrCupom=N"; splitting on "=" gives "", " True NrCupom" and "N",
            // so index 2 is the receipt number.
            Assert.Equal("= True Valor=" + abre.Split('=')[2], b.Roda("valor NrCupom"));
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            // The cancellation is the command before the last journal line.
            Assert.Equal("CancelaCupom(Operador= ) -> 1", Comandos().Reverse().Skip(1).First());
            Assert.Equal("= True RetornoStatus=GavetaFechada", b.Roda("status Gaveta"));
            Assert.Equal("= True RetornoStatus=PapelSuficiente", b.Roda("status Papel"));
            Assert.Equal("= True statusPapel=PapelOk", b.Roda("papel"));
        }

        [Fact]
        public void CashMovementsSlipsAndReportsAreManagementReportsPrintedInChunks()
        {
            Assert.Equal("= True", b.Roda("sangria 50,00"));
            // This driver answers False to contravale, while sangria succeeds.
            Assert.Equal("= False", b.Roda("contravale 5,00"));
            Assert.Equal("= True", b.Roda("relatorio " + string.Join("|", Enumerable.Range(1, 10).Select(i => "L" + i))));
            var c = Comandos().SkipWhile(x => !x.StartsWith("AbreGerencial")).ToArray();
            Assert.Equal("AbreGerencial(CodGerencial=01) -> 1", c[0]);
            Assert.StartsWith("ImprimeTexto(TextoLivre=Sangria", c[1]);
            // Skipping the Sangria report's commands leaves the ten-line report, which goes out as
            // two ImprimeTexto calls with L10 alone in the second.
            var relatorio = c.Skip(4).Where(x => x.StartsWith("ImprimeTexto")).ToArray();
            Assert.Equal(2, relatorio.Length);
            Assert.Equal("ImprimeTexto(TextoLivre=L10\\r\\n) -> 1", relatorio[1]);
        }

        [Fact]
        public void ReadingXMapAndReductionZ()
        {
            // A reduction Z first, so the map's values reflect only the receipt that follows.
            Assert.StartsWith("= True", b.Roda("reducaoz"));
            b.Roda("abrircupom", "vender 1|A|TA|2|UN|10,50|0", "vender 2|B|F|1|UN|6,00|0", "cancelaritem 2", "pagar 21,00|1", "fechar");
            Assert.Equal("= True", b.Roda("leiturax"));
            Assert.StartsWith("EmiteLeituraX(Destino=I, Operador= ) -> 1", Comandos().Reverse().Skip(1).First());
            var v = Valores(b.Roda("mapa"));
            // 27,00 is both items sold (2 × 10,50 + 6,00), 6,00 the cancelled item, and 21,00 what
            // remains.
            Assert.Equal(new[] { "27,00", "6,00", "21,00", "0,00", "21,00" }, new[] { v[2], v[3], v[5], v[8], v[9] });
        }

        [Fact]
        public void FailedCommandsAreLoggedWithThePrintersMessage()
        {
            Assert.Equal("= False", b.Roda("cancelaritem 9"));
            // A refused command is journaled with the -1 return and the device's error text.
            Assert.Contains("-1 erro 8000", Comandos().Last());
            // each refusal reaches the host: a second open, a discount of the whole receipt, X and close while it is
            // open, values and statuses never read, a report over an open receipt, a second cancel, a second close
            Assert.All(b.Roda("abrircupom", "vender 1|A|TA|1|UN|10,00|0"), x => Assert.StartsWith("= True", x));
            Assert.All(b.Roda("abrircupom", "totalizar 10,00|-10,00", "leiturax", "fechar", "valor SUBTOTAL", "status IMPRESSORA"), x => Assert.StartsWith("= False", x));
            Assert.Equal(new[] { "= True", "= False", "= True", "= False", "= False", "= True", "= False" }, b.Roda("pagar 10,00|1", "relatorio Caixa",
                "cancelarcupom", "cancelarcupom", "fechamentoespecial", "fecharporta COM1", "fecharporta COM1"));
            var d = (IT_UR1L.IT_UR1L)b.Driver;
            // 1 maps to true and -1 to false.
            Assert.True(d.RetornoUrano(1));
            Assert.False(d.RetornoUrano(-1));
        }
    }

    public class DataregisTests : DllG2Base
    {
        public DataregisTests() : base("DLLG2_Dataregis.dll", "DLLG2_Dataregis.dll", "DataregisEcf", "DataregisEcf.DataregisFiscalPrinter") { }

        [Fact]
        public void PortNeedsTheDllBesideTheProgram()
        {
            b.Roda("fecharporta COM1");
            // Closing the port and deleting the copied DLL makes the next open fail and log the
            // missing-DLL message.
            File.Delete(Path.Combine(b.Dir, "DLLG2_Dataregis.dll"));
            Assert.Equal("= False", b.Roda("abrirporta COM1"));
            Assert.Contains("Ausência da DLL do ECF", Erros());
        }

        [Fact]
        public void SaleSendsItemsAndPromoLinesAndReadsTheDocumentTotal()
        {
            var r = b.Roda("consumidor 123|Maria", "abrircupom", "vender 789|ARROZ|TA|2|UN|10,50|0", "cancelaritem 1", "vender 790|PAO|N|1|UN|7,35|0",
                "totalizar 7,35|0,65", "pagar 10,00|1", "fechar Volte sempre");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            // ARROZ is cancelled, so the total is PAO's 7,35 plus the 0,65 adjustment: 8,00.
            Assert.Equal("= True Valor=8,00", b.Roda("valor TotalBrutoDocumento"));
            var c = Comandos().SkipWhile(x => !x.StartsWith("AbreCupomFiscal")).ToArray();
            // Aliquota N becomes -4, and the product code is padded to 13 characters.
            Assert.Contains("VendaDeItem(CodAliquota=-4, CodDepartamento=0, CodProduto=790          , NomeProduto=PAO, PrecoUnitario=7,35, Quantidade=1, Unidade=UN) -> 1", c);
            Assert.Contains("EncerraDocumento(TextoPromocional=" + "Volte sempre".PadRight(48) + ") -> 1", c);
        }

        [Fact]
        public void StatusFollowsTheOpenReceiptAndCancelClosesIt()
        {
            Assert.Equal("= True RetornoStatus=SemErro", b.Roda("status FiscalStatus"));
            Assert.Equal("= True RetornoStatus=ECFLigada", b.Roda("status ECFStatus"));
            Assert.Equal("= True statusPapel=PAPEL_PRESENTE", b.Roda("papel"));
            b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0");
            Assert.Equal("= True RetornoStatus=CupomAberto", b.Roda("status FiscalStatus"));
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            Assert.Equal("= True RetornoStatus=SemErro", b.Roda("status FiscalStatus"));
            // A special close over an open receipt is sent as a CancelaCupom.
            Assert.All(b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0", "fechamentoespecial"), x => Assert.StartsWith("= True", x));
            Assert.Equal("CancelaCupom(Operador= ) -> 1", Comandos().Reverse().Skip(1).First());
            Assert.Equal("= True", b.Roda("gaveta"));
        }

        [Fact]
        public void CashMovementsAreNonFiscalReceiptsAndTheMapCountsThem()
        {
            Assert.StartsWith("= True", b.Roda("reducaoz"));
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("sangria 50,00", "suprimento 100,00"));
            var c = Comandos().SkipWhile(x => !x.StartsWith("AbreCupomNaoFiscal")).ToArray();
            // Sangria is a non-fiscal receipt with code 1 and no payment, and suprimento one with
            // code 2 and a payment with code 0; each ends with EncerraDocumento.
            Assert.Equal(new[] { "AbreCupomNaoFiscal() -> 1", "EmiteItemNaoFiscal(CodNaoFiscal=1, Valor=50,00) -> 1", "EncerraDocumento() -> 1",
                "AbreCupomNaoFiscal() -> 1", "EmiteItemNaoFiscal(CodNaoFiscal=2, Valor=100,00) -> 1", "PagaCupom(CodMeioPagamento=0, Valor=100,00) -> 1",
                "EncerraDocumento() -> 1" }, c);
            b.Roda("abrircupom", "vender 1|A|TA|1|UN|5,00|0", "pagar 5,00|1", "fechar", "cancelarcupom");
            // After the reduction Z, 150,00 is 50,00 + 100,00 of cash movements and 5,00 is the
            // one cancelled receipt.
            var v = Valores(b.Roda("mapa"));
            // non-fiscal total, cancellations, rate 00 (its receipt cancelled)
            Assert.Equal(new[] { "150,00", "5,00", "0,00" }, new[] { v[26], v[3], v[9] });
        }

        [Fact]
        public void SlipUsesTheLastPaymentAndTheReportItsOwnCode()
        {
            b.Roda("abrircupom", "vender 1|A|TA|1|UN|10,00|0", "pagar 10,00|2", "fechar");
            Assert.Equal("= True", b.Roda("vinculado 1||Comprovante"));
            Assert.Equal("= True", b.Roda("relatorio Caixa"));
            Assert.Equal("= True", b.Roda("leiturax"));
            var c = Comandos().SkipWhile(x => !x.StartsWith("AbreCreditoDebito")).ToArray();
            // The slip opens with the receipt's payment, given as index 2 and sent as code 03, for
            // the receipt's 10,00.
            Assert.Equal("AbreCreditoDebito(CodMeioPagamento=03, Valor=10,00) -> 1", c[0]);
            Assert.Contains("AbreGerencial(CodGerencial=00) -> 1", c);
            Assert.Contains("EmiteLeituraX() -> 1", c);
            // a long report goes out at most ten 48-column lines at a time
            Assert.Equal("= True", b.Roda("relatorio " + string.Join("|", Enumerable.Repeat(new string('x', 46), 40))));
            // Each ImprimeTexto ends its lines with "\r\n", so splitting gives one piece more than
            // its lines: at most 11 pieces means at most ten lines.
            Assert.All(Comandos().Where(x => x.StartsWith("ImprimeTexto")), x => Assert.True(x.Split(new[] { "\\r\\n" }, StringSplitOptions.None).Length <= 11));
        }

        [Fact]
        public void NonFiscalReceiptTakesItsDiscountAsAnAmount()
        {
            var r = b.Roda("abrirnf", "descacresnf 1|Desconto|ValorAbsoluto|2,00|20,00", "pagarnf Dinheiro|18,00", "fecharnf");
            Assert.Equal(new[] { "= True", "= True", "= True", "= True" }, r);
            // The discount of 2,00 is sent as a negative adjustment with Cancelar=false.
            Assert.Contains("AcresceSubtotal(Cancelar=false, ValorAcrescimo=-2,00) -> 1", Comandos());
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("abrirnf", "cancelarnf"));
        }

        [Fact]
        public void NfpWritesTheFileForTheDay()
        {
            // The NFP file is pointed inside the test directory, so its text can be read back.
            IT_ABS.Cfg.ArqNfpLocal = Path.Combine(b.Dir, "NFP.txt");
            Assert.Equal("= True", b.Roda("nfp 13/12/2026"));
            Assert.Contains("13/12/2026", File.ReadAllText(IT_ABS.Cfg.ArqNfpLocal));
        }

        [Fact]
        public void RejectedCommandsAreLoggedWithThePrintersMessage()
        {
            Assert.Equal("= False", b.Roda("cancelaritem 9"));
            Assert.Contains("Comando fora de seqüência.", Erros());
            b.Roda("abrircupom", "vender 1|A|TA|1|UN|1,00|0");
            Assert.Equal("= False", b.Roda("cancelaritem 9"));
            Assert.Contains("Índice do item inexistente no contexto.", Erros());
            b.Roda("cancelarcupom");
            // a refused item, a value or status never read fail; a sangria over an open receipt is retried and succeeds
            Assert.Equal(new[] { "False", "False", "False", "True", "True" },
                b.Roda("sangria 0", "valor NrCupom", "status Papel", "abrirnf", "sangria 10,00").Select(x => x.Split(' ')[1]));
        }
    }
}
