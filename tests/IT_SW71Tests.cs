/*
 * Drives the IT_SW71 driver through a Bancada, which records every command sent over the Sweda
 * serial line in a journal as "command -> reply". The tests then check the exact command strings
 * produced by a sale, a cancel, status reads, the drawer, a cash withdrawal, a slip, a report, the
 * readings and the footer. Each Fact runs in a new class instance, so the constructor builds a
 * fresh Bancada and driver and Dispose releases them. Commands go in as "verb args" text through
 * Roda, which answers "= True" or "= False" plus any named result. SondaSweda subclasses the
 * driver to reach its code conversions and reply check without a printer.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Exposes IT_SW71's own rules for the tests.</summary>
    public class SondaSweda : IT_SW71.IT_SW71
    {
        /// <summary>
        /// Forwards to the base conversion so a test can check the payment codes directly: 1 gives
        /// "01", 2 gives "04", and an unknown code such as 9 falls back to "01".
        /// </summary>
        public string FormaPGTO(int c) => ConvertFormaPGTO(c);
        /// <summary>
        /// Same for rates: "TA" gives "T01", "I" gives "I  " padded to three characters, and an
        /// unknown rate such as "XX" falls back to "T01".
        /// </summary>
        public string Aliquota(string t) => ConvertAliquota(t);
        /// <summary>
        /// Exposes the reply check. It is true for an empty reply or one beginning ".+", and false
        /// with a line logged for the ".-" replies used below.
        /// </summary>
        public bool Retorno(string r) => ReturnSweda(r);
    }

    public class IT_SW71Tests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so no Bancada state carries from one test to
        /// the next.
        /// </summary>
        private readonly Bancada b = new Bancada();
        private const string J = "sweda.journal";

        public IT_SW71Tests()
        {
            // Creates the driver by assembly and type name. The port starts closed, so each test
            // opens COM3 itself.
            b.SwedaSerial().Cria("IT_SW71", "IT_SW71.IT_SW71");
        }

        public void Dispose() => b.Dispose();

        /// <summary>
        /// Keeps only the command part of each journal line by cutting at " -&gt; ". A line without
        /// that separator would make IndexOf return -1 and Substring throw, so every journal line
        /// must carry it.
        /// </summary>
        private string[] Cmds() => b.Linhas(J).Select(l => l.Substring(0, l.IndexOf(" -> "))).ToArray();

        [Fact]
        public void PortOpensOnlyWithConvecfPresent()
        {
            // With several commands Roda returns one reply per command, in order; with a single
            // command it returns a single string.
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("abrirporta COM3", "fecharporta COM3"));
            // COM9 fails even though Convecf.dll is present.
            Assert.Equal("= False", b.Roda("abrirporta COM9"));
            // Removing Convecf.dll from the Bancada directory makes even COM3 fail, and Erros.log
            // records the reason.
            File.Delete(Path.Combine(b.Dir, "Convecf.dll"));
            Assert.Equal("= False", b.Roda("abrirporta COM3"));
            Assert.Contains("Convecf.dll não encontrada", File.ReadAllText(Path.Combine(b.Dir, "Erros.log")));
        }

        [Fact]
        public void SaleSendsItemsDiscountPaymentAndFooter()
        {
            // One sale: a buyer, two items, a cancel of item 2, a 1,00 discount on 21,00, a 20,00
            // payment with code 2, and a footer text.
            var r = b.Roda("abrirporta COM3", "consumidor 12345678909|Maria", "abrircupom",
                "vender 7891000100103|ARROZ 5KG|TA|2|UN|10,50|0", "vender 7891000200200|FEIJAO|I|1|UN|7,35|0",
                "cancelaritem 2", "totalizar 21,00|-1,00", "pagar 20,00|2", "fechar Volte sempre");
            // abrircupom is the third reply and, on a fresh Bancada, reports receipt number 1.
            Assert.Equal("= True NrCupom=1", r[2]);
            Assert.All(r, x => Assert.StartsWith("= True", x));
            var c = Cmds();
            // The buyer document goes as 17 followed by its digits, space-padded to a fixed width.
            Assert.Contains("1712345678909         ", c);
            // The item carries quantity, price and line total as zero-padded digits with no
            // separator, so 2 × 10,50 ends the number field in 2100. After that come "~", the
            // description padded to 23, and the rate from Aliquota (TA → T01).
            Assert.Contains("0178910001001030002000000010500000000002100~ARROZ 5KG              T01", c);
            Assert.Contains("0178910002002000001000000007350000000000735~FEIJAO                 I  ", c);
            // cancelaritem 2 becomes 04 plus the item number in three digits.
            Assert.Contains("04002", c);
            // The negative adjustment in "totalizar 21,00|-1,00" is sent as a discount of 100
            // cents.
            Assert.Contains("03Desconto  000000000100S", c);
            // Payment code 2 maps to 04, as FormaPGTO shows, and 20,00 goes as 2000.
            Assert.Contains("1004000000002000", c);
            // The close starts with a line of 40 dashes, and each footer line is prefixed with 0.
            // The buyer's name appears there as a footer line, followed by the text given to
            // fechar.
            Assert.Contains(c, x => x.StartsWith("12SN0----------------------------------------0Consumidor: Maria") && x.Contains("0Volte sempre"));
        }

        [Fact]
        public void CancelReceiptSendsCancel()
        {
            // Cancelling the open receipt leaves 05 as the last command.
            var r = b.Roda("abrirporta COM3", "abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0", "cancelarcupom");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            Assert.Equal("05", Cmds().Last());
            // fechamentoespecial ends in the same 05.
            Assert.All(b.Roda("abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0", "fechamentoespecial"), x => Assert.StartsWith("= True", x));
            Assert.Equal("05", Cmds().Last());
        }

        [Fact]
        public void StatusValueAndPaperAreReadFromTheReplies()
        {
            b.Roda("abrirporta COM3");
            // Status_Ecf already reads busy before any receipt is opened on this link.
            Assert.Equal("= True RetornoStatus=Ocupado", b.Roda("status Status_Ecf"));
            Assert.Equal("= True RetornoStatus=Impressora_Operante", b.Roda("status Status_Tampa"));
            Assert.Equal("= True statusPapel=Papel_Presente", b.Roda("papel"));
            b.Roda("abrircupom");
            // NumeroDoCupom reads 1 once the first receipt is open.
            Assert.Equal("= True Valor=1", b.Roda("valor NumeroDoCupom"));
            // In a sale the status is read as busy, and the open receipt is left alone.
            Assert.Equal("= True RetornoStatus=Ocupado", b.Roda("status Status_Ecf"));
            // Neither status read sent 05, so reading status does not cancel the open receipt.
            Assert.DoesNotContain("05", Cmds());
        }

        [Fact]
        public void DrawerOpensWith21()
        {
            b.Roda("abrirporta COM3");
            Assert.Equal("= True", b.Roda("gaveta"));
            // The drawer is a single bare command with no arguments.
            Assert.Equal("21", Cmds().Last());
        }

        [Fact]
        public void CashWithdrawalIsANonFiscalDocumentPaidWithTwoDecimals()
        {
            b.Roda("abrirporta COM3");
            Assert.Equal("= True", b.Roda("sangria 50,00"));
            // A 50,00 withdrawal sends four commands and nothing else. It registers 5000 followed
            // by 32 spaces, pays the same 5000 on code 01, and closes with 12NN.
            Assert.Equal(new[] { "1902       ", "0701000000005000" + new string(' ', 32), "1001000000005000", "12NN" }, Cmds().Skip(0).ToArray());
        }

        [Fact]
        public void LinkedSlipAndManagementReport()
        {
            b.Roda("abrirporta COM3");
            // The slip opens with a 19 command. Each text line is 080 plus the text padded to 40,
            // blank 080 lines frame the text, and 12SN0 closes the slip.
            Assert.Equal("= True", b.Roda("vinculado 7|2|Comprovante|Cartao 1234"));
            // The report opens with 13S, prints its line the same way, and ends with a bare 08.
            Assert.Equal("= True", b.Roda("relatorio Caixa 01"));
            Assert.Equal(new[] { "1900000001XXXXXXXXXXXXXXXXXXXX02", "080 ", "080" + "Comprovante".PadRight(40), "080" + "Cartao 1234".PadRight(40),
                "080 ", "12SN0", "13S", "080" + "Caixa 01".PadRight(40), "08" }, Cmds());
        }

        [Fact]
        public void ReadingXMapAndReductionZ()
        {
            // Two receipts. The first is the sale above with PAO cancelled; the second, OLEO at
            // rate TB for 6,00, is then cancelled as a whole.
            b.Roda("abrirporta COM3", "abrircupom", "vender 1|CAFE|TA|2|UN|10,50|0", "vender 2|PAO|I|1|UN|7,35|0", "cancelaritem 2", "totalizar 21,00|-1,00",
                "pagar 20,00|1", "fechar", "abrircupom", "vender 3|OLEO|TB|1|UN|6,00|0", "pagar 6,00|1", "fechar");
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            Assert.Equal("= True", b.Roda("leiturax"));
            // The map reply carries a Contadores line and a Valores line. In Valores, 34,35 =
            // 21,00 + 7,35 + 6,00, and the closing 13,35 = 7,35 + 6,00.
            string mapa = b.Roda("mapa");
            Assert.StartsWith("= True", mapa);
            Assert.Contains("Contadores=0 1 1 1 3 1", mapa);
            // the rates keep only what was not cancelled: T01 21,00; the exempt item and the cancelled T02 receipt are off
            Assert.Contains("Valores=20,00 34,35 14,35 1,00 0,00 0,00 0,00 0,00 0,00 21,00 0,00 0,00 0,00 0,00 0,00 0,00 0,00 21,00 0,00 0,00 0,00 0,00 0,00 0,00 0,00 7,35 0,00 6,00 0,00 13,35", mapa);
            Assert.StartsWith("= True", b.Roda("reducaoz 14/12/2026"));
            // The Z date follows 14N as two-digit day, month and year.
            Assert.Equal("14N141226", Cmds().Last());
            // After the Z the first counter goes from 0 to 1 and the fifth from 3 to 4.
            Assert.Contains("Contadores=1 0 0 0 4 1", b.Roda("mapa"));
            // a printer that does not answer fails the map
            b.Roda("fecharporta COM3");
            Assert.StartsWith("= False", b.RodaAte(60, "mapa"));
        }

        [Fact]
        public void FooterWrapsAt40ColumnsPadsA39CharacterLineAndSkipsTheNewlineAfterA40CharacterLine()
        {
            string l39 = new string('a', 39), l40 = new string('c', 40), l45 = new string('b', 45);
            // Expected footer, with every line starting with 0: the dash line; the 45-character
            // line split into 40 plus the remaining 5 padded to 40; the 40-character line with no
            // blank line after it; and the 39-character line padded by one space.
            string rodape = new string('-', 40) + "0" + new string('b', 40) + "0bbbbb" + new string(' ', 35) + "0" + l40 + "0" + l39 + " ";
            string[] venda = { "abrircupom", "vender 1|CAFE|TA|1|UN|12,90|0", "pagar 12,90|1", "fechar " + l45 + "|" + l40 + "|" + l39 };
            b.Roda("abrirporta COM3");
            Assert.All(b.Roda(venda), x => Assert.StartsWith("= True", x));
            Assert.Equal("12SN0" + rodape, Cmds().Last());
            // SwedaLink swaps in IT_SW73 over swecf within the same Bancada, so the port is opened
            // again. The same sale must give the identical footer.
            b.SwedaLink("swecf", "73").Cria("IT_SW73", "IT_SW73.IT_SW73");
            b.Roda("abrirporta COM3");
            Assert.All(b.Roda(venda), x => Assert.StartsWith("= True", x));
            Assert.Equal("12SN0" + rodape, Cmds().Last());
            // IT_SW91 over swedanet builds the same footer but closes with 12N0 instead of 12SN0.
            b.SwedaLink("swedanet", "91").Cria("IT_SW91", "IT_SW91.IT_SW91");
            b.Roda("abrirporta COM3");
            Assert.All(b.Roda(venda), x => Assert.StartsWith("= True", x));
            Assert.Equal("12N0" + rodape, Cmds().Last());
        }

        [Fact]
        public void DiscountOnAZeroPurchaseFailsWithoutSending()
        {
            b.Roda("abrirporta COM3", "abrircupom");
            // A discount on a zero total fails before anything is sent, so no 03 command appears.
            Assert.Equal("= False", b.Roda("totalizar 0|-1,00"));
            Assert.DoesNotContain(Cmds(), x => x.StartsWith("03"));
        }

        [Fact]
        public void PaymentAndRateCodesMapToThePrinters()
        {
            var s = new SondaSweda();
            // Worked mapping: 1→01, 2→04, 3→02, 4→03, 5→05, and 9 falls back to 01.
            Assert.Equal(new[] { "01", "04", "02", "03", "05", "01" }, new[] { 1, 2, 3, 4, 5, 9 }.Select(s.FormaPGTO));
            Assert.Equal(new[] { "T01", "T06", "I  ", "F  ", "T01" }, new[] { "TA", "TF", "I", "F", "XX" }.Select(s.Aliquota));
            // TB is read from the static PdvParam.TB at the time of the call, after the probe
            // already exists. The finally puts back the empty value so later tests find it unset.
            PdvParam.PdvParam.TB = "T09";
            try { Assert.Equal("T09", s.Aliquota("TB")); } finally { PdvParam.PdvParam.TB = ""; }
        }

        [Fact]
        public void ErrorRepliesFailAndAreLogged()
        {
            var s = new SondaSweda();
            // A reply beginning with .+ and an empty reply both count as success.
            Assert.True(s.Retorno(".+0000}"));
            Assert.True(s.Retorno(""));
            // A .- reply fails, and the message text inside it, here ERRO X, is logged.
            Assert.False(s.Retorno(".-P001abcdeERRO X}"));
            // A reply too short to hold a message fails, and the whole reply is logged with the
            // read error.
            Assert.False(s.Retorno(".-P1}"));
            string log = File.ReadAllText(Path.Combine(b.Dir, "Erros.log"));
            Assert.Contains("Erro na função :ERRO X\r\n", log);
            Assert.Contains("Erro ao ler o Retorno da Sweda. Valor = .-P1}", log);
        }
    }
}
