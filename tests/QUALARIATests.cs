/*
 * Exercises the QUALARIA driver over ECF32M.dll, whose calls are journaled in ecf32m.journal as
 * "Call(args) -> code". The constructor opens COM1 and Dispose closes it, and the loaded DLL keeps
 * its counters and day totals from one test to the next. For that reason tests read the receipt
 * counter first and compare against it, and the readings test starts with a Z. Chamadas drops the
 * EcfPar and EsperaResposta lines that reads add. Most asserts then find their block with
 * SkipWhile on its first call.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>QUALARIA over the ECF32M.dll stand-in (loaded once, its day kept across tests).</summary>
    public class QUALARIATests : IDisposable
    {
        private readonly Bancada b = new Bancada();

        public QUALARIATests()
        {
            b.Dll("ECF32M_JOURNAL", "ecf32m.journal", "ECF32M.dll", "ECF32M.dll").Cria("QUALARIA", "QUALARIA.QUALARIA");
            // Every test begins with the port open, and a failing open stops the test here.
            Assert.Equal("= True", b.Roda("abrirporta COM1"));
        }

        public void Dispose()
        {
            b.Roda("fecharporta COM1");
            b.Dispose();
        }

        private string[] Chamadas() => b.Linhas("ecf32m.journal").Where(l => !l.StartsWith("EcfPar") && !l.StartsWith("EsperaResposta")).ToArray();

        /// <summary>
        /// The reply "= True Valor=N" splits on = into three parts, and the third is the counter.
        /// </summary>
        private int Contador() => int.Parse(b.Roda("valor ContCupons").Split('=')[2]);

        [Fact]
        public void PortStatusPaperAndDrawer()
        {
            // The open is journaled as OpenCif, the first call of every test.
            Assert.Equal("OpenCif() -> 0", Chamadas()[0]);
            Assert.Equal("= True RetornoStatus=OK", b.Roda("status ECF"));
            Assert.Equal("= True RetornoStatus=MFDOk", b.Roda("status FAB"));
            Assert.Equal("= True statusPapel=PoucoPapel", b.Roda("papel"));
            Assert.Equal("= True", b.Roda("gaveta"));
            Assert.Equal("AcionarGaveta() -> 0", Chamadas().Last());
            // with the port closed the status cannot be read: the wait ends and the read fails
            b.Roda("fecharporta COM1");
            Assert.StartsWith("= False", b.RodaAte(30, "status ECF"));
            // Reopened so Dispose's close and the next test find the port open.
            b.Roda("abrirporta COM1");
        }

        [Fact]
        public void SaleOpensTheNextReceiptAndSendsTheFixedWidthFields()
        {
            int ccf = Contador();
            // abrircupom reports the counter plus one, the number this receipt takes.
            Assert.Equal("= True NrCupom=" + (ccf + 1), b.Roda("abrircupom"));
            var r = b.Roda("vender 789|ARROZ|TA|2,5|UN|10,50|0", "vender 790|PAO|N|1|UN|7,35|0", "cancelaritem 2",
                "totalizar 26,25|-1,25", "pagar 25,00|2", "fechar Volte sempre");
            // Every reply here is exactly "= True", with no named result.
            Assert.All(r, x => Assert.Equal("= True", x));
            // After the close, ContCupons equals the number abrircupom reported.
            Assert.Equal(ccf + 1, Contador());
            // Fixed-width fields: quantity 2,5 → 002500, price 10,50 → 00000001050, TA → T01 and N
            // → N00, unit in lower case, code padded to 13, description padded to 38. The cancel
            // of item 2 sends 002, and the 1,25 discount goes as 125 in 15 digits. Payment code 2
            // becomes 03 with 2500, followed by a zero Pagamento on 01.
            Assert.Equal(new[] {
                "VendaItemStr(0, 002500, 00000001050, T01, %, 0000, un, 789          , 1, " + "ARROZ".PadRight(38) + ", ) -> 0",
                "VendaItemStr(0, 001000, 00000000735, N00, %, 0000, un, 790          , 1, " + "PAO".PadRight(38) + ", ) -> 0",
                "CancelamentoItem(002) -> 0", "TotCupomDescValor(000000000000125, DESCONTO      ) -> 0",
                "Pagamento(03, 000000000002500, 1) -> 0", "Pagamento(01, 000000000000000, 0) -> 0" },
                Chamadas().SkipWhile(x => !x.StartsWith("VendaItemStr")).Take(6));
            // The footer is padded to 47 inside FechaCupomFiscal, and only the start of that line
            // is matched.
            Assert.Contains(b.Linhas("ecf32m.journal"), x => x.StartsWith("FechaCupomFiscal(S380, " + "Volte sempre".PadRight(47)));
        }

        [Fact]
        public void CancelReceiptAndTheErrorItsCodeReports()
        {
            b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0");
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            Assert.Equal("CancelaCupomFiscal() -> 0", Chamadas().Last());
            // fechamentoespecial also ends in CancelaCupomFiscal.
            Assert.All(b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0", "fechamentoespecial"), x => Assert.StartsWith("= True", x));
            Assert.Equal("CancelaCupomFiscal() -> 0", Chamadas().Last());
            // A further cancel, once the receipt is already cancelled, fails, and its code's
            // message goes to Erros.log.
            Assert.Equal("= False", b.Roda("cancelarcupom"));
            Assert.Contains("Cupom anterior não pode ser cancelado", File.ReadAllText(Path.Combine(b.Dir, "Erros.log")));
            var d = (QUALARIA.QUALARIA)b.Driver;
            Assert.True(d.RetornoOEM(0));
            Assert.False(d.RetornoOEM(-22));
        }

        [Fact]
        public void CashSlipAndReportAreNonFiscalDocuments()
        {
            Assert.Equal(new[] { "= True", "= False" }, b.Roda("sangria 50,00", "contravale 5,00"));
            // A closed receipt is made first, so the slip has a receipt to follow.
            b.Roda("abrircupom", "vender 1|A|TA|1|UN|1,00|0", "totalizar 1,00|0", "pagar 1,00|1", "fechar");
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("vinculado 1||Comprovante", "relatorio Caixa"));
            var c = Chamadas();
            // The withdrawal is a non-linked non-fiscal receipt: open, one register call with code
            // 17 and 5000 in 15 digits, then close.
            Assert.Equal(new[] { "AbreCupomNaoVinculado() -> 0", "OperRegNaoVinculado(17, 000000000005000, 0, %, 0000, ) -> 0", "EncerraCupomNaoFiscal() -> 0" },
                c.SkipWhile(x => !x.StartsWith("AbreCupomNaoVinculado")).Take(3));
            // The slip and the report both print through ImprimeLinhaNaoFiscalTexto with text
            // padded to 48 and end with EncerraCupomNaoFiscal. LeituraXComRelGer opens the report,
            // and nothing follows it.
            Assert.Equal(new[] { "AbreCupomVinculado() -> 0", "ImprimeLinhaNaoFiscalTexto(0, " + "Comprovante".PadRight(48) + ") -> 0",
                "EncerraCupomNaoFiscal() -> 0", "LeituraXComRelGer() -> 0", "ImprimeLinhaNaoFiscalTexto(0, " + "Caixa".PadRight(48) + ") -> 0",
                "EncerraCupomNaoFiscal() -> 0" }, c.SkipWhile(x => !x.StartsWith("AbreCupomVinculado")));
        }

        [Fact]
        public void ReadingXMapFromTheParametersAndReductionZ()
        {
            // Z first, so the day's parameters hold only this test's sale.
            Assert.StartsWith("= True", b.Roda("reducaoz"));
            b.Roda("abrircupom", "vender 1|A|TA|2|UN|10,50|0", "vender 2|B|TB|1|UN|6,00|0", "vender 3|C|TB|1|UN|4,00|0", "cancelaritem 3",
                "totalizar 27,00|-1,35", "pagar 25,65|1", "fechar");
            Assert.Equal("= True", b.Roda("leiturax"));
            Assert.Equal("LeituraX(0) -> 0", Chamadas().Last());
            string mapa = b.Roda("mapa");
            // The movement date in the map is today.
            Assert.Contains("DataMovimento=" + DateTime.Today.ToString("dd/MM/yyyy"), mapa);
            // Worked values: gross 2 × 10,50 + 6,00 + 4,00 = 31,00, including the cancelled C;
            // discount 1,35; TA 21,00; TB 6,00 without the cancelled 4,00; payment 31,00 − 4,00 −
            // 1,35 = 25,65.
            var v = mapa.Split('\n').First(l => l.Contains("Valores=")).Split('=')[1].Split(' ');
            // gross (par 38), discounts (32), rate registers 1 and 2 (without the cancelled item)
            Assert.Equal(new[] { "31,00", "1,35", "21,00", "6,00" }, new[] { v[3], v[6], v[9], v[10] });
        }
    }
}
