/*
 * Drives the receipt-printer plug-ins through host command lines. Each test compares the replies
 * and the exact bytes the far end of the port received. The last test aims the driver at an
 * unopened port and checks the failures and the error log.
 */
using System;
using System.IO;
using System.Linq;
using IT_ABS;
using Xunit;

namespace Tests
{
    /// <summary>The receipt printers IT_EPNF and IT_BMNF_4200 on a pty whose far end records the bytes.</summary>
    public class DLL_NFTests : IDisposable
    {
        private readonly Bancada b = new Bancada();
        private const string Esc = "\u001b";

        public void Dispose() => b.Dispose();

        [Fact]
        public void IT_EPNFPrintsTitleLinesExpandedBoldSeparatorAndRightAlignedTotal()
        {
            b.ImpressoraNF().Cria("IT_EPNF", "IT_EPNF.IT_EPNF");
            var r = b.Roda("titulo PEDIDO 42", "linha 1x CAFE", "extendido MESA 4", "negrito Sem acucar", "total 1234,5");
            Assert.All(r, x => Assert.Equal("= True", x));
            // "Total :" plus "R$ 1.234,50" padded to 33 fills 40 columns, the width of the dash
            // line; 1234,5 is printed with thousands separator and two decimals.
            Assert.Equal("PEDIDO 42\n1x CAFE\n" + Esc + "! MESA 4" + Esc + "!\0\n" + Esc + "E\u0001Sem acucar" + Esc + "E\0\n"
                + new string('-', 40) + "\nTotal :" + "R$ 1.234,50".PadLeft(33) + "\n", b.Impresso());
        }

        [Fact]
        public void IT_BMNF_4200PrintsWithTheBaseTitleAndTotalAndHasNoBold()
        {
            b.ImpressoraNF().Cria("IT_BMNF_4200", "IT_BMNF_4200.IT_BMNF_4200");
            var r = b.Roda("titulo PEDIDO", "traco", "total 25,90", "negrito X");
            Assert.Equal(new[] { "= True", "= True", "= True", "o driver não imprime em negrito" }, r);
            // The title is bold and padded to 23 columns. "traco" and the total's separator give
            // two 40-dash lines, and "TOTAL" plus 35 columns also fills 40.
            Assert.Equal(Esc + "E\u0001" + "                 PEDIDO" + Esc + "E\0\n" + new string('-', 40) + "\n" + new string('-', 40) + "\n"
                + "TOTAL" + "25,90".PadLeft(35) + "\n", b.Impresso());
        }

        [Fact]
        public void WithoutThePrintersPortNothingPrintsAndTheErrorIsLogged()
        {
            // The printer port is set to COM9 before the driver is created, and the pty-backed
            // ImpressoraNF setup is not used.
            Cfg.PortaNF = "COM9";
            b.Cria("IT_EPNF", "IT_EPNF.IT_EPNF");
            // IT_EPNF's title lets the port's failure through; a line and its expanded text log it and fail
            var r = b.Roda("titulo PEDIDO", "linha CAFE", "extendido MESA");
            Assert.StartsWith("exceção: ", r[0]);
            Assert.Equal(new[] { "= False", "= False" }, r.Skip(1));
            Assert.Contains("Erro ao imprimir: Extendido", File.ReadAllText(Path.Combine(b.Dir, "Erros.log")));
        }
    }
}
