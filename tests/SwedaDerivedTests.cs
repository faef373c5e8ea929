/*
 * Checks the IT_SW7I6, IT_SW76, IT_SW75, IT_SW73, IT_SW91 and IT_SWST100 drivers, each over its
 * own Sweda link, by the commands they send into the printer journal. Most tests create the driver
 * in a fresh Bancada through SwedaLink or SwedaSerial and compare the command part of each journal
 * line. One SW76 check instead runs examples/run.sh as a separate bash process and reads the
 * journal it leaves under run/<driver>. Several tests drop commands starting with 2 or 27 before
 * comparing positions, so the reads the drivers insert do not shift them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The drivers derived from IT_SW71, each over one of the Sweda links.</summary>
    public class SwedaDerivedTests : IDisposable
    {
        private readonly Bancada b = new Bancada();

        public void Dispose() => b.Dispose();

        /// <summary>
        /// Cuts each journal line at " -&gt; ", the same way IT_SW71Tests does.
        /// </summary>
        private string[] Cmds() => b.Linhas("sweda.journal").Select(l => l.Substring(0, l.IndexOf(" -> "))).ToArray();

        /// <summary>Runs examples/run.sh as a user would and returns PdvHost's output and the journal.</summary>
        private static Tuple<string, string[]> RunSh(string driver, string link, string comandos)
        {
            // The repository top is one level above Bancada.Bin; run.sh and the run directory are
            // found from there.
            string top = Path.GetFullPath(Path.Combine(Bancada.Bin, ".."));
            var psi = new ProcessStartInfo("bash", Path.Combine(top, "examples", "run.sh") + " " + driver + " " + link)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = top };
            // LD_PRELOAD is removed, so the script starts without any preloaded library inherited
            // from the test process.
            psi.EnvironmentVariables.Remove("LD_PRELOAD");
            using (var p = Process.Start(psi))
            {
                // Commands go in on standard input, and closing it gives the script end of input
                // so it finishes.
                p.StandardInput.Write(comandos);
                p.StandardInput.Close();
                string saida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                var journal = File.ReadAllLines(Path.Combine(top, "run", driver, "sweda.journal"));
                // ESC characters are stripped from journal lines so the asserts compare plain
                // text.
                return Tuple.Create(saida, journal.Select(l => l.Replace("\u001b", "")).ToArray());
            }
        }

        [Fact]
        public void SW7I6OverSwedaNetCancelsTheLastItemOrOneByNumber()
        {
            b.SwedaLink("swedanet", "7I6").Cria("IT_SW7I6", "IT_SW7I6.IT_SW7I6");
            var r = b.Roda("abrirporta COM3", "gaveta", "abrircupom", "vender 1|A|TA|1|UN|1,00|0", "vender 2|B|TA|1|UN|2,00|0",
                "vender 3|C|TA|1|UN|3,00|0", "cancelaritem 0", "cancelaritem 1", "cancelarcupom");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            var c = Cmds();
            // On this link the drawer sends 21, and it is the first journaled command.
            Assert.Equal("21", c[0]);
            // cancelaritem 0 sends a bare 04 for the last item, cancelaritem 1 sends 04001, and
            // cancelarcupom sends 05.
            Assert.Equal(new[] { "04", "04001", "05" }, c.Skip(c.Length - 3));
        }

        [Fact]
        public void SW76OverDos2Win16OpensTheDrawerWith42()
        {
            var r = RunSh("IT_SW76", "dos2win16", "abrirporta COM3\ngaveta\n");
            // run.sh echoes each command after "> " and puts its reply on the next line.
            Assert.Equal("> abrirporta COM3\n= True\n> gaveta\n= True\n", r.Item1);
            // Opening sends nothing, so the journal holds only the drawer command 42 and its
            // success reply.
            Assert.Equal(new[] { "42 -> .+0000}" }, r.Item2);
        }

        [Fact]
        public void SW76CancelsAnItemByNumberOrTheLastWithABare04()
        {
            b.SwedaLink("swecf", "76").Cria("IT_SW76", "IT_SW76.IT_SW76");
            var r = b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|1|UN|1,00|0", "vender 2|B|TA|1|UN|2,00|0", "cancelaritem 1", "cancelaritem 0", "cancelarcupom");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            // The same cancel rule in the other order: 1 → 04001, then 0 → 04.
            Assert.Equal(new[] { "04001", "04", "05" }, Cmds().Skip(Cmds().Length - 3));
        }

        [Fact]
        public void SW75OverTheSerialLineOpensTheDrawerWith42()
        {
            b.SwedaSerial("75").Cria("IT_SW75", "IT_SW75.IT_SW75");
            Assert.Equal(new[] { "= True", "= True" }, b.Roda("abrirporta COM3", "gaveta"));
            // Opening the serial port sends no command, so only 42 is journaled.
            Assert.Equal(new[] { "42" }, Cmds());
        }

        [Fact]
        public void SW73OverSWecfOpensWhenNotReadyCancelsByNumberAndKeepsTheSaleOnStatus()
        {
            b.SwedaLink("swecf", "73").Cria("IT_SW73", "IT_SW73.IT_SW73");
            b.Roda("abrirporta COM3");
            // Before any receipt the printer reads Desligada, and abrircupom still succeeds.
            Assert.Equal("= True RetornoStatus=Desligada", b.Roda("status Impressora"));
            Assert.StartsWith("= True NrCupom=", b.Roda("abrircupom"));
            Assert.All(b.Roda("vender 1|A|TA|1|UN|1,00|0", "vender 2|B|TA|1|UN|2,00|0", "cancelaritem 1", "cancelaritem 0"), x => Assert.Equal("= True", x));
            // With the sale still open the status reads AceitaProxCmd, and cancelarcupom then
            // succeeds.
            Assert.Equal("= True RetornoStatus=AceitaProxCmd", b.Roda("status Impressora"));
            Assert.Equal("= True", b.Roda("cancelarcupom"));
            // Item commands (01) are left out. The rest keep their order: 04001 and 04 for the two
            // item cancels, and 05 for the receipt.
            Assert.Equal(new[] { "28", "28", "17", "27", "04001", "04", "28", "05" }, Cmds().Where(x => !x.StartsWith("01")));
            Assert.All(b.Roda("abrircupom", "vender 1|A|TA|1|UN|1,00|0", "fechamentoespecial"), x => Assert.StartsWith("= True", x));
            Assert.Equal("05", Cmds().Last());
        }

        [Fact]
        public void SW73SlipReportXAndZUseItsOwnCommands()
        {
            b.SwedaLink("swecf", "73").Cria("IT_SW73", "IT_SW73.IT_SW73");
            b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|1|UN|1,00|0", "pagar 1,00|2", "fechar");
            // The receipt number comes from the reply logged with the first 27 command: four
            // characters at offset 19 of the journal line.
            int coo = int.Parse(b.Linhas("sweda.journal").First(l => l.StartsWith("27 ")).Substring(19, 4));
            var r = b.Roda("vinculado " + coo + "||Linha", "relatorio Caixa", "leiturax", "reducaoz");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            var c = Cmds().SkipWhile(x => !x.StartsWith("1900")).ToArray();
            // The slip is 1900 with the receipt number in four digits and 04, lines as 080D plus
            // text padded to 39 between blank 080D lines, then 120. The report opens with 13 and
            // ends with 089D1. leiturax sends 13 and reducaoz sends 14.
            Assert.Equal(new[] { "1900" + coo.ToString("0000") + "04", "080D ", "080D" + "Linha".PadRight(39), "080D ", "120",
                "13", "080D" + "Caixa".PadRight(39), "089D1", "13", "14" }, c);
        }

        [Fact]
        public void SW73TotalsWithADiscountOrASurchargeAndIssuesCashMovementsAsNonFiscalReceipts()
        {
            b.SwedaLink("swecf", "73").Cria("IT_SW73", "IT_SW73.IT_SW73");
            var r = b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|1|UN|10,00|0", "totalizar 10,00|-1,00", "pagar 9,00|1", "fechar",
                "abrircupom", "vender 1|A|TA|1|UN|10,00|0", "totalizar 10,00|0,50", "pagar 10,50|1", "fechar", "sangria 5,00", "suprimento 10,00", "contravale 2,00");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            // Dropping commands that start with 2 leaves the document commands in order.
            var c = Cmds().Where(x => !x.StartsWith("2")).ToArray();
            // A -1,00 adjustment becomes a 03 discount of 100 cents; +0,50 becomes an 11 command
            // ending in 50 and S.
            Assert.Equal(new[] { "03Desconto  000000000100S", "1151050000000000050S" }, c.Where(x => x.StartsWith("03") || x.StartsWith("11")));
            // Cash movements use totalizers 01, 02 and 03, with the amount in cents and a label:
            // 5,00 → 500, 10,00 → 1000, 2,00 → 200.
            Assert.Equal(new[] { "0701000000000500Sangria", "0702000000001000Suprimento", "0703000000000200Contra Vale" },
                c.Where(x => x.StartsWith("07")).Select(x => x.TrimEnd()));
            // The last movement is framed as a non-fiscal receipt: 19 opens it, 07 registers, 12
            // closes.
            Assert.Equal(new[] { "19", "07", "12" }, c.Skip(c.Length - 3).Select(x => x.Substring(0, 2)));
        }

        [Fact]
        public void SW73MapTakesEachAmountWithItsOwnCents()
        {
            b.SwedaLink("swecf", "73").Cria("IT_SW73", "IT_SW73.IT_SW73");
            b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|1|UN|10,37|0", "vender 2|B|I|1|UN|0,59|0", "pagar 10,96|1", "fechar");
            string mapa = b.Roda("mapa");
            Assert.StartsWith("= True", mapa);
            var v = mapa.Split('\n').First(l => l.Contains("Valores=")).Split('=')[1].Split(' ');
            // Substring(7) drops the "273 -> " prefix, leaving the reply. The map value is rebuilt
            // from ten integer digits at offset 45 and the two cents digits after them.
            var l3 = b.Linhas("sweda.journal").Last(l => l.StartsWith("273 ")).Substring(7);
            Assert.Equal(decimal.Parse(l3.Substring(45, 10) + "," + l3.Substring(55, 2)).ToString("0.00"), v[8]);
            var l5 = b.Linhas("sweda.journal").Last(l => l.StartsWith("275 ")).Substring(7);
            // The 275 reply works the same way, with ten digits at offset 10 and cents at 20,
            // compared against the eighteenth value.
            Assert.Equal(decimal.Parse(l5.Substring(10, 10) + "," + l5.Substring(20, 2)).ToString("0.00"), v[17]);
            // Z closes the day this sale opened.
            b.Roda("reducaoz");
        }

        [Fact]
        public void SW91OverSwedaNetInitialisesOnOpenAndReadsItsCounters()
        {
            b.SwedaLink("swedanet", "91").Cria("IT_SW91", "IT_SW91.IT_SW91");
            Assert.Equal("= True", b.Roda("abrirporta COM3"));
            // Opening the port sends 23 first.
            Assert.Equal("23", Cmds()[0]);
            Assert.Equal("= True statusPapel=StatusGeralPapelOk", b.Roda("papel"));
            Assert.Equal("= True RetornoStatus=StatusImpressoraATIVA", b.Roda("status ModoFiscal"));
            // The amount is the third part of the valor reply when split on =.
            decimal Valor(string tipo) => decimal.Parse(b.Roda("valor " + tipo).Split('=')[2]);
            decimal gnf = Valor("GNF"), canc = Valor("CancelamentosDiarios");
            b.Roda("sangria 12,34", "abrircupom", "vender 1|A|TA|1|UN|5,55|0", "cancelarcupom", "abrircupom", "vender 1|A|TA|1|UN|1,00|0");
            Assert.Equal("= True", b.Roda("fechamentoespecial"));
            // GNF rises by exactly the 12,34 withdrawal.
            Assert.Equal(gnf + 12.34m, Valor("GNF"));
            // Daily cancellations rise by 6,55: the 5,55 cancelled receipt plus the 1,00 receipt
            // ended by fechamentoespecial.
            Assert.Equal(canc + 6.55m, Valor("CancelamentosDiarios"));
        }

        [Fact]
        public void SW91SaleSlipReportCashMovementsAndTheDaysReadings()
        {
            b.SwedaLink("swedanet", "91").Cria("IT_SW91", "IT_SW91.IT_SW91");
            var r = b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|2|UN|10,50|0", "totalizar 21,00|-1,00", "pagar 20,00|1", "fechar Volte sempre",
                "vinculado 1||Comprovante", "relatorio Caixa", "suprimento 100,00", "contravale 5,00", "leiturax", "mapa", "reducaoz");
            Assert.All(r, x => Assert.StartsWith("= True", x));
            var c = Cmds().Where(x => !x.StartsWith("2")).ToArray();
            // On this printer the -1,00 discount goes as 03 with 100 in a wider field and S.
            // Payment 1 becomes 01 with 2000.
            Assert.Equal(new[] { "030000000000000100S", "1001000000002000" }, c.Skip(2).Take(2));
            Assert.Equal("12N0" + new string('-', 40) + "0" + "Volte sempre".PadRight(40), c[4]);
            // The slip and the report print the same way: 13S, 080 plus text padded to 40, then
            // 08.
            Assert.Equal(new[] { "13S", "080" + "Comprovante".PadRight(40), "08", "13S", "080" + "Caixa".PadRight(40), "08" }, c.Skip(5).Take(6));
            Assert.Equal(new[] { "0702000000010000", "0703000000000500" }, c.Where(x => x.StartsWith("07")).Select(x => x.TrimEnd()));
            // leiturax sends 13N, and reducaoz sends 14N with today's date as ddMMyy.
            Assert.Equal(new[] { "13N", "14N" + DateTime.Now.ToString("ddMMyy") }, c.Skip(c.Length - 2));
        }

        [Fact]
        public void SW91RejectedCommandsFailWithThePrintersMessage()
        {
            PdvParam.PdvParam.SwSangria = 99;   // a totalizer the printer does not have
            // The driver takes SwSangria when it is created, so the value is set before Cria and
            // put back right after.
            b.SwedaLink("swedanet", "91").Cria("IT_SW91", "IT_SW91.IT_SW91");
            PdvParam.PdvParam.SwSangria = 1;
            b.Roda("abrirporta COM3");
            // The withdrawal, sent to that totalizer, fails.
            Assert.Equal("= False", b.Roda("sangria 1,00"));
            // Cancelling item 9 fails, and the printer's own message lands in Erros.log.
            Assert.Equal("= False", b.Roda("cancelaritem 9"));
            Assert.Contains("No comando <ESC>.04, o item informado é maior", File.ReadAllText(Path.Combine(b.Dir, "Erros.log")));
            Assert.Equal("= True", b.Roda("cheque 001|150,00|Joao|Curitiba|Pagamento"));
            // A check sends 24, bank 001, 15000 cents, N, the text padded to 120, then 4 and
            // today's date as ddMMyyyy.
            Assert.Equal("24001000000015000N" + "Pagamento".PadRight(120) + "4" + DateTime.Now.ToString("ddMMyyyy"), Cmds().Last());
            // a printer that does not answer fails the paper check and the map
            b.Roda("fecharporta COM3");
            Assert.StartsWith("= False", b.Roda("papel"));
            Assert.StartsWith("= False", b.RodaAte(60, "mapa"));
        }

        [Fact]
        public void SWST100ReadsTheSubtotalInCentsOpensTheNextReceiptAndPrintsCashMovementsAsReports()
        {
            b.SwedaSerial("ST100").Cria("IT_SWST100", "IT_SWST100.IT_SWST100");
            b.Roda("abrirporta COM3", "abrircupom", "vender 1|A|TA|1|UN|21,37|0");
            // The subtotal read in cents comes back as 21,37.
            Assert.Equal("= True Valor=21,37", b.Roda("valor SUBTOTAL_CUPOM"));
            b.Roda("pagar 21,37|1", "fechar");
            // After the first receipt closes, the next one opened takes number 2.
            Assert.Equal("= True NrCupom=2", b.Roda("abrircupom"));
            b.Roda("cancelarcupom");
            Assert.Equal("= True", b.Roda("sangria 50,00"));
            // A withdrawal prints as a report: 13S, dash lines around SANGRIA padded left to 22
            // and then right to 40, the line VALOR : 50,00, and 08.
            Assert.Equal(new[] { "13S", "080" + new string('-', 40), "080" + "SANGRIA".PadLeft(22).PadRight(40), "080" + new string('-', 40),
                "080" + "VALOR : 50,00".PadRight(40), "08" }, Cmds().Skip(Cmds().Length - 6));
            // its own slip is a report, and its Z reads the map (27x) first
            Assert.All(b.Roda("vinculado 1||Comprovante", "leiturax", "reducaoz"), x => Assert.StartsWith("= True", x));
            // Ignoring the 27x reads, the last five commands are the slip printed as a report, 13N
            // for leiturax, and 14N with today's date for reducaoz.
            Assert.Equal(new[] { "13S", "080" + "Comprovante".PadRight(40), "08", "13N", "14N" + DateTime.Now.ToString("ddMMyy") }, Cmds().Where(x => !x.StartsWith("27")).Reverse().Take(5).Reverse());
        }
    }
}
