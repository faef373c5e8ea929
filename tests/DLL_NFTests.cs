using System;
using System.IO;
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
        public void EpsonPrintsTitleLinesExpandedBoldSeparatorAndRightAlignedTotal()
        {
            b.ImpressoraNF().Cria("IT_EPNF", "IT_EPNF.IT_EPNF");
            var r = b.Roda("titulo PEDIDO 42", "linha 1x CAFE", "extendido MESA 4", "negrito Sem acucar", "total 1234,5");
            Assert.All(r, x => Assert.Equal("= True", x));
            Assert.Equal("PEDIDO 42\n1x CAFE\n" + Esc + "! MESA 4" + Esc + "!\0\n" + Esc + "E\u0001Sem acucar" + Esc + "E\0\n"
                + new string('-', 40) + "\nTotal :" + "R$ 1.234,50".PadLeft(33) + "\n", b.Impresso());
        }

        [Fact]
        public void BematechPrintsWithTheBaseTitleAndTotalAndHasNoBold()
        {
            b.ImpressoraNF().Cria("IT_BMNF_4200", "IT_BMNF_4200.IT_BMNF_4200");
            var r = b.Roda("titulo PEDIDO", "traco", "total 25,90", "negrito X");
            Assert.Equal(new[] { "= True", "= True", "= True", "o driver não imprime em negrito" }, r);
            Assert.Equal(Esc + "E\u0001" + "                 PEDIDO" + Esc + "E\0\n" + new string('-', 40) + "\n" + new string('-', 40) + "\n"
                + "TOTAL" + "25,90".PadLeft(35) + "\n", b.Impresso());
        }

        [Fact]
        public void WithoutThePrintersPortNothingPrintsAndTheErrorIsLogged()
        {
            Cfg.PortaNF = "COM9";
            b.Cria("IT_EPNF", "IT_EPNF.IT_EPNF");
            Assert.Equal(new[] { "= False", "= False" }, b.Roda("titulo PEDIDO", "extendido MESA"));
            Assert.Contains("Erro ao imprimir na porta COM9", File.ReadAllText(Path.Combine(b.Dir, "Erros.log")));
        }

        [Fact]
        public void ByteListsAndLineFormsBecomeThePrintersBytes()
        {
            Assert.Equal("\u001bm", DLL_NF.Codigo("#27#109"));
            Assert.Equal("\u001bp0\u001b0", DLL_NF.Codigo("#27#112#48#27#48"));
            Assert.Equal(new string('x', 40) + "\n", DLL_NF.Linha(new string('x', 50), DLL_NF._TipoCmdDual.Normal));
            Assert.Equal(Esc + "! " + new string('x', 20) + Esc + "!\0\n", DLL_NF.Linha(new string('x', 30), DLL_NF._TipoCmdDual.Extendido));
        }
    }
}
