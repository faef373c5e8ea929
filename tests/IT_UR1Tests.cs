/*
 * Exercises the IT_UR1 driver over DLL1EFC3.DLL, whose calls are journaled as "Call(args) ->
 * code". The constructor opens COM1 and Dispose closes it, so every test starts with the DLL
 * initialised and must leave it that way. Receipt numbers and day totals carry from one test to
 * the next, so tests read current numbers instead of assuming them, and they cancel or Z to leave
 * a known state. Chamadas hides the register and printer-state polling lines, so positions in the
 * call list count only commands.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>IT_UR1 over the DLL1EFC3.DLL stand-in, which stays loaded (and keeps its day) across tests.</summary>
    public class IT_UR1Tests : IDisposable
    {
        private readonly Bancada b = new Bancada();
        private const string J = "urano.journal";

        public IT_UR1Tests()
        {
            b.Dll("URANO_JOURNAL", J, "DLL1EFC3.DLL", "DLL1EFC3.dll").Cria("IT_UR1", "IT_UR1.IT_UR1");
            Assert.Equal("= True", b.Roda("abrirporta COM1"));
        }

        public void Dispose()
        {
            // Finalises the DLL so the next test's constructor can initialise it again. A second
            // InicializaDLL while it is still initialised returns 1 and the open fails.
            b.Roda("fecharporta COM1");
            b.Dispose();
        }

        /// <summary>
        /// LeRegistrador and EstadoImpressora lines come from status and value reads; dropping them
        /// keeps Skip/Take positions stable.
        /// </summary>
        private string[] Chamadas() => b.Linhas(J).Where(l => !l.StartsWith("LeRegistrador") && !l.StartsWith("EstadoImpressora")).ToArray();

        private string Erros() => File.ReadAllText(Path.Combine(b.Dir, "Erros.log"));

        [Fact]
        public void PortOpensTheDllOnceAndClosesIt()
        {
            // A second open while initialised fails, logs "DLL já inicializada.", and the journal
            // shows InicializaDLL returning 1.
            Assert.Equal("= False", b.Roda("abrirporta COM1"));
            Assert.Contains("DLL já inicializada.", Erros());
            Assert.Equal("= True", b.Roda("fecharporta COM1"));
            // The first entry is the constructor's own InicializaDLL, and the explicit close adds
            // FinalizaDLL.
            Assert.Equal(new[] { "InicializaDLL(COM1) -> 0", "InicializaDLL(COM1) -> 1", "FinalizaDLL() -> 0" }, Chamadas());
            // Reopens so Dispose finds the DLL initialised, as every test leaves it.
            b.Roda("abrirporta COM1");
        }

        [Fact]
        public void SaleSendsItemsDiscountPaymentBuyerAndClose()
        {
            var r = b.Roda("consumidor 12345678909|Maria", "abrircupom", "vender 789|ARROZ 5KG|TA|2|UN|10,50|0", "vender 790|FEIJAO|I|1|UN|7,35|0",
                "cancelaritem 2", "totalizar 21,00|-1,00", "pagar 20,00|4", "fechar Volte sempre");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            // Skip(1) passes over the constructor's InicializaDLL. Quantity goes as 2.000, price
            // in cents (10,50 → 1050), TA → 00 and I → 08. The discount goes as 100, and payment
            // code 4 becomes 02 with 2000. The buyer is identified only after payment.
            Assert.Equal(new[] { "VendaItem(789, ARROZ 5KG, 2.000, 1050, 00, UN, 0) -> 0", "VendaItem(790, FEIJAO, 1.000, 735, 08, UN, 0) -> 0",
                "CancelaItem(ITEM CANCELADO, 2) -> 0", "DescontoSubtotal(0, DESCONTO, 100) -> 0", "Pagamento(02, , 2000, 1) -> 0",
                "IdComprador(Maria, 0, 12345678909, , ) -> 0" }, Chamadas().Skip(1).Take(6));
            // The close ends with FechaCupom, a feed of 07 lines, and the next header.
            Assert.Equal(new[] { "FechaCupom( ) -> 0", "AvancaLinhas(07) -> 0", "ImprimeCabecalho() -> 0" }, Chamadas().Skip(Chamadas().Length - 3));
        }

        [Fact]
        public void CancelReceiptAndSpecialClose()
        {
            // vender succeeds here without an abrircupom first.
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("vender 1|CAFE|TA|1|UN|12,90|0", "cancelarcupom"));
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("vender 1|CAFE|TA|1|UN|12,90|0", "fechamentoespecial"));
            var c = Chamadas();
            // cancelarcupom reaches CancelaCupom, while fechamentoespecial reaches CancelaVenda.
            Assert.Contains("CancelaCupom( ,  ) -> 0", c);
            Assert.Contains("CancelaVenda() -> 0", c);
        }

        [Fact]
        public void StatusValuesAndPaper()
        {
            // With no sale open, IMPRESSORA reads NAO; after an item it reads SIM.
            Assert.Equal("= True RetornoStatus=NAO", b.Roda("status IMPRESSORA"));
            Assert.Equal("= True RetornoStatus=VERIFICADO", b.Roda("status GAVETA"));
            Assert.Equal("= True statusPapel=DESCONHECIDO", b.Roda("papel"));
            // The reply "= True Valor=N" splits on = into three parts, and the third is N.
            // abrircupom then reports that same N, so CUPOMFISCAL reads the number the next
            // receipt will take.
            string coo = b.Roda("valor CUPOMFISCAL");
            Assert.Equal("= True NrCupom=" + coo.Split('=')[2], b.Roda("abrircupom"));
            b.Roda("vender 1|ARROZ|TA|2|UN|10,50|0");
            Assert.Equal("= True RetornoStatus=SIM", b.Roda("status IMPRESSORA"));
            // 2 × 10,50 gives a subtotal of 21,00.
            Assert.Equal("= True Valor=21,00", b.Roda("valor SUBTOTAL"));
            // Cancels so the DLL, whose state persists, is not left with an open receipt.
            b.Roda("cancelarcupom");
        }

        [Fact]
        public void DrawerOpens()
        {
            Assert.Equal("= True", b.Roda("gaveta"));
            Assert.Equal("AbreGaveta() -> 0", Chamadas().Last());
        }

        [Fact]
        public void CashMovementsSendTheirAmountsAsDigits()
        {
            // Amounts travel as digits without a separator: 50,00 → 5000 and 1234,56 → 123456.
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("sangria 50,00", "suprimento 1234,56"));
            // A withdrawal is a non-fiscal receipt, then a payment of the same amount on code 00,
            // then FechaCupom.
            Assert.Equal(new[] { "EmiteNaoVinculado(00, SANGRIA, 5000) -> 0", "Pagamento(00, SANGRIA, 5000, 0) -> 0", "FechaCupom( ) -> 0" },
                Chamadas().Skip(1).Take(3));
            Assert.Contains("EmiteNaoVinculado(00, SUPRIMENTO, 123456) -> 0", Chamadas());
        }

        [Fact]
        public void LinkedSlipAndManagementReport()
        {
            b.Roda("vender 1|ARROZ|TA|1|UN|10,00|0", "pagar 10,00|1", "fechar");
            // The next number minus one is the receipt just closed, which the slip links to.
            int coo = int.Parse(b.Roda("valor CUPOMFISCAL").Split('=')[2]) - 1;
            Assert.Equal("= True", b.Roda("vinculado " + coo + "||Comprovante"));
            Assert.Equal("= True", b.Roda("relatorio Caixa 01|Ana"));
            var c = Chamadas().SkipWhile(x => !x.StartsWith("EmiteVinculado")).ToArray();
            // The receipt number is zero-padded to six digits.
            Assert.Equal("EmiteVinculado(" + coo.ToString("000000") + ", 01) -> 0", c[0]);
            // Each slip line is padded to 48 characters.
            Assert.Equal("LinhasLivres(" + "Comprovante".PadRight(48) + ") -> 0", c[1]);
            // The report's two lines, split at |, go together in one LinhasLivres call, each
            // padded to 48.
            Assert.Contains("LinhasLivres(" + "Caixa 01".PadRight(48) + "Ana".PadRight(48) + ") -> 0", c);
            Assert.Contains("FinalizaRelatorio( ) -> 0", c);
        }

        [Fact]
        public void ReadingXMapAndReductionZ()
        {
            // Z first, so the map holds only this test's sale and no totals carried over in the
            // DLL.
            Assert.StartsWith("= True", b.Roda("reducaoz"));
            b.Roda("vender 1|ARROZ|TA|2|UN|10,50|0", "vender 2|PAO|I|1|UN|7,35|0", "vender 3|OLEO|F|1|UN|6,00|0", "cancelaritem 3",
                "totalizar 28,35|-1,35", "pagar 27,00|1", "fechar");
            Assert.Equal("= True", b.Roda("leiturax"));
            // Relatorio_XZ is the third call from the end of the list.
            Assert.Equal("Relatorio_XZ(0) -> 0", Chamadas().Reverse().Skip(2).First());
            string mapa = b.Roda("mapa");
            Assert.Contains("Valores=", mapa);
            // Worked totals: gross 21,00 + 7,35 + 6,00 = 34,35; cancellations 6,00 for OLEO;
            // discount 1,35; net 34,35 − 6,00 − 1,35 = 27,00; exempt 7,35 for PAO; substitution
            // 0,00 because the F item was cancelled.
            var v = mapa.Split('\n').First(l => l.Contains("Valores=")).Split('=')[1].Split(' ');
            // movement, discounts, cancellations, net, exempt, substitution, rate TA
            Assert.Equal(new[] { "34,35", "1,35", "6,00", "27,00", "7,35", "0,00", "21,00" }, new[] { v[2], v[3], v[4], v[5], v[6], v[8], v[9] });
            // The map's second line carries the movement date, which must be today.
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), mapa.Split('\n')[1].Split('=')[1]);
        }

        [Fact]
        public void ReturnCodesZeroAnd33SucceedAndKnownFailuresAreLogged()
        {
            // Takes the driver instance out of the Bancada to call RetornoUrano directly.
            var d = (IT_UR1.IT_UR1)b.Driver;
            Assert.True(d.RetornoUrano(0));
            Assert.True(d.RetornoUrano(33));
            Assert.False(d.RetornoUrano(87));
            Assert.False(d.RetornoUrano(4242));
            // Erros.log holds exactly one line, so of the two failing codes only 87, with its
            // known message, was logged.
            Assert.Equal(1, File.ReadAllLines(Path.Combine(b.Dir, "Erros.log")).Length);
            Assert.Contains("Falta Papel", Erros());
        }

        [Fact]
        public void RatesAndPaymentsMapToThePrintersCodes()
        {
            // One receipt with items at rates F, N, TH and the unknown XX, four payments, then a
            // cancel.
            b.Roda("vender 1|A|F|1|UN|1,00|0", "vender 2|B|N|1|UN|1,00|0", "vender 3|C|TH|1|UN|1,00|0", "vender 4|D|XX|1|UN|1,00|0",
                "pagar 1,00|2", "pagar 1,00|3", "pagar 1,00|5", "pagar 1,00|9", "cancelarcupom");
            var c = Chamadas();
            // The fifth comma-separated field of VendaItem is the rate code: F→07, N→09, TH→10,
            // XX→00.
            Assert.Equal(new[] { "07", "09", "10", "00" }, c.Where(x => x.StartsWith("VendaItem")).Select(x => x.Split(',')[4].Trim()));
            // "Pagamento(" is ten characters long, so Substring(10, 2) is the payment code: 2→03,
            // 3→01, 5→04, 9→00.
            Assert.Equal(new[] { "03", "01", "04", "00" }, c.Where(x => x.StartsWith("Pagamento")).Select(x => x.Substring(10, 2)));
        }
    }
}
