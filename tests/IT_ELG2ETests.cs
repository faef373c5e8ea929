/*
 * Runs IT_ELG2E against a library that journals every call with its arguments and return value.
 * The constructor creates the driver and opens COM1, and Dispose closes it. Chamadas drops the
 * journal's parameterless queries, those containing "() = ". Tests compare the host's replies with
 * the journal, and Erros reads the messages the driver logged.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>IT_ELG2E (over IT_ELG1E) and the Elgin.dll stand-in, loaded once and kept across tests.</summary>
    public class IT_ELG2ETests : IDisposable
    {
        private readonly Bancada b = new Bancada();

        public IT_ELG2ETests()
        {
            b.Dll("ELGIN_JOURNAL", "elgin.journal").Cria("IT_ELG2E", "IT_ELG2E.IT_ELG2E");
            Assert.Equal("= True", b.Roda("abrirporta COM1"));
        }

        public void Dispose()
        {
            b.Roda("fecharporta COM1");
            b.Dispose();
        }

        /// <summary>
        /// Parameterless queries are logged as "name() = value"; removing them leaves the calls the
        /// driver issued.
        /// </summary>
        private string[] Chamadas() => b.Linhas("elgin.journal").Where(l => !l.Contains("() = ")).ToArray();

        private string Erros() => File.ReadAllText(Path.Combine(b.Dir, "Erros.log"));

        [Fact]
        public void PortStatusPaperAndDrawer()
        {
            Assert.Equal("Elgin_AbrePortaSerial() -> 1", Chamadas()[0]);
            Assert.Equal("= True RetornoStatus=OK", b.Roda("status Impressora"));
            Assert.Equal("= True RetornoStatus=GavetaFechada", b.Roda("status Gaveta"));
            Assert.Equal("= True statusPapel=PapelOk", b.Roda("papel"));
            Assert.Equal("= True", b.Roda("gaveta"));
            Assert.Equal("Elgin_AcionaGaveta() -> 1", Chamadas().Last());
        }

        [Fact]
        public void SaleSendsItemsAdjustmentPaymentAndCutsAfterClosing()
        {
            var r = b.Roda("consumidor 123|Maria|Rua A", "abrircupom", "vender 789|ARROZ|TA|2,5|KG|10,50|0", "vender 790|PAO|F|1|UN|7,35|0,35",
                "cancelaritem 2", "status StatusCupom", "totalizar 26,25|1,00", "pagar 30,00|2", "fechar Volte sempre");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            Assert.Equal("= True RetornoStatus=CupomAberto", r[5]);
            // Quantity 2,5 goes out as "2.500" and price 10,50 as "10.50". TA becomes 01, F
            // becomes FF, and item 2 is sent as "002". A positive adjustment of 1,00 goes with
            // "A", payment index 2 is Cheque, and after the close the paper is cut.
            Assert.Equal(new[] { "Elgin_AbreCupom(123) -> 1",
                "Elgin_VendeItem(789, ARROZ, 01, F, 2.500, 2, 10.50, $, 0,00) -> 1", "Elgin_VendeItem(790, PAO, FF, I, 1, 2, 7.35, $, 0,35) -> 1",
                "Elgin_CancelaItemGenerico(002) -> 1", "Elgin_IniciaFechamentoCupom(A, $, 1,00) -> 1", "Elgin_EfetuaFormaPagamento(Cheque, 30,00) -> 1",
                "Elgin_TerminaFechamentoCupom(Consumidor: Maria\\nEndereco: Rua A\\n" + "Volte sempre".PadRight(48) + ") -> 1", "Elgin_AcionaGuilhotinaMFD(1) -> 1" },
                Chamadas().SkipWhile(x => !x.StartsWith("Elgin_AbreCupom")).Where(x => !x.StartsWith("Elgin_Verifica")));
            // the next receipt has no consumer
            b.Roda("abrircupom", "vender 1|A|TA|1|UN|1,00|0", "totalizar 1,00|0", "pagar 1,00|1", "fechar Volte sempre");
            // Without a consumer, the receipt opens with no argument and the closing text has only
            // the promo line.
            Assert.Contains("Elgin_AbreCupom() -> 1", Chamadas());
            Assert.Contains("Elgin_TerminaFechamentoCupom(" + "Volte sempre".PadRight(48) + ") -> 1", Chamadas());
        }

        [Fact]
        public void CancelReceiptAndSpecialCloseCutThePaper()
        {
            b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0");
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0");
            Assert.Equal("= True", b.Roda("fechamentoespecial"));
            Assert.Equal(new[] { "Elgin_CancelaCupom() -> 1", "Elgin_AcionaGuilhotinaMFD(1) -> 1" }, Chamadas().Skip(Chamadas().Length - 2));
            // The special close also issues a cancellation, so two appear in total.
            Assert.Equal(2, Chamadas().Count(x => x.StartsWith("Elgin_CancelaCupom")));
        }

        [Fact]
        public void ValuesReadTheReceiptNumberAndSubtotal()
        {
            string abre = b.Roda("abrircupom");
            b.Roda("vender 1|A|TA|3|UN|1,10|0");
            Assert.Equal("= True Valor=" + abre.Split('=')[2], b.Roda("valor NumeroDoCupom"));
            // Three items at 1,10 make a subtotal of 3,30.
            Assert.Equal("= True Valor=3,30", b.Roda("valor SubTotal"));
            b.Roda("cancelarcupom");
        }

        [Fact]
        public void CashMovementsSlipAndReport()
        {
            Assert.Equal(new[] { "= True", "= True", "= True" }, b.Roda("sangria 50,00", "suprimento 100,00", "contravale 5,00"));
            string abre = b.Roda("abrircupom");
            b.Roda("vender 1|A|TA|1|UN|10,00|0", "totalizar 10,00|0", "pagar 10,00|4", "fechar");
            Assert.Equal("= True", b.Roda("vinculado " + abre.Split('=')[2] + "||Comprovante"));
            Assert.Equal("= True", b.Roda("relatorio Caixa"));
            var c = Chamadas().Where(x => !x.StartsWith("Elgin_Verifica")).ToArray();
            Assert.Equal(new[] { "Elgin_Sangria(50,00) -> 1", "Elgin_AcionaGuilhotinaMFD(1) -> 1", "Elgin_Suprimento(100,00, Dinheiro) -> 1",
                "Elgin_RecebimentoNaoFiscal(03, 5,00, Dinheiro) -> 1" }, c.Skip(1).Take(4));
            // The receipt number is zero-padded to six digits, and payment index 4 is sent as
            // "Cartao Credito".
            Assert.Contains("Elgin_AbreComprovanteNaoFiscalVinculado(Cartao Credito, , " + int.Parse(abre.Split('=')[2]).ToString("000000") + ") -> 1", c);
            Assert.Contains("Elgin_UsaComprovanteNaoFiscalVinculado(" + "Comprovante".PadRight(48) + "\\n) -> 1", c);
            Assert.Equal(new[] { "Elgin_RelatorioGerencial(" + "Caixa".PadRight(48) + "\\n) -> 1", "Elgin_FechaRelatorioGerencial() -> 1",
                "Elgin_AcionaGuilhotinaMFD(1) -> 1" }, c.Skip(c.Length - 3));
        }

        [Fact]
        public void ReadingXMapAndReductionZ()
        {
            Assert.StartsWith("= True", b.Roda("reducaoz"));
            b.Roda("abrircupom", "vender 1|A|TA|2|UN|10,50|0", "vender 2|B|I|1|UN|7,35|0", "cancelaritem 2", "totalizar 21,00|-1,00", "pagar 20,00|1", "fechar");
            Assert.Equal("= True", b.Roda("leiturax"));
            var mapa = b.Roda("mapa");
            // Same parsing as the Valores helper in DllG2Tests.
            var v = mapa.Split('\n').First(l => l.Contains("Valores=")).Split('=')[1].Split(' ');
            // gross, cancellations, discounts, net, exempt (its item cancelled), rate 01
            Assert.Equal(new[] { "28,35", "7,35", "1,00", "20,00", "0,00", "21,00" }, new[] { v[2], v[3], v[4], v[5], v[6], v[9] });
            // The reduction is stamped with today's date as dd/MM/yy.
            Assert.StartsWith("Elgin_ReducaoZ(" + DateTime.Now.ToString("dd/MM/yy"), b.Linhas("elgin.journal").Last(x => x.StartsWith("Elgin_ReducaoZ")));
        }

        [Fact]
        public void AuthenticationAndChequeWithTheirFieldLimits()
        {
            Assert.Equal("= True", b.Roda("autenticar " + new string('A', 60)));
            // Sixty characters go in, and only the first 49 are sent.
            Assert.Equal("Elgin_AutenticacaoMFD(1, " + new string('A', 49) + ") -> 1", Chamadas().Last());
            Assert.Equal("= True", b.Roda("cheque 001|150,00|Joao|Curitiba|Pagamento"));
            Assert.StartsWith("Elgin_ImprimeCheque(001, 150,00, Joao, Curitiba, " + DateTime.Now.ToString("dd/MM/yyyy"), Chamadas().Last());
            Assert.Equal("= False", b.Roda("cheque 001|150,00|Joao|" + new string('C', 28) + "|x"));
            // The 28-character city is refused, and the library's message reaches the log.
            Assert.Contains("Campo Cidade inválido!", Erros());
        }

        [Fact]
        public void RejectedCallsAreLoggedWithTheLibrarysMessage()
        {
            Assert.Equal("= False", b.Roda("cancelaritem 7"));
            Assert.Contains("Parâmetro inválido.", Erros());
            b.Roda("abrircupom");
            Assert.Equal("= False", b.Roda("vender 1|A|XX|1|UN|1,00|0"));
            Assert.Contains("Alíquota não programada.", Erros());
            // a quantity wider than its field is not sent cut
            Assert.Equal("= False", b.Roda("vender 1|A|TA|12345|UN|1,00|0"));
            // No sale call with aliquota 01 for product 1 reached the library.
            Assert.DoesNotContain(Chamadas(), x => x.StartsWith("Elgin_VendeItem(1, A, 01"));
            b.Roda("cancelarcupom");
        }
    }
}
