using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using MobComDataTransfer;
using Xunit;

namespace Tests
{
    public class OpenOksTests
    {
        private static void OpenOks(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", Path.Combine(Bancada.Bin, "OpenOks.exe") + " " + string.Join(" ", args)) { UseShellExecute = false };
            psi.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Bancada.Bin, "..", "stubs", "osk")) + ":" + psi.EnvironmentVariables["PATH"];
            using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
        }

        private static bool Espera(bool presente)
        {
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                if (Process.GetProcessesByName("osk").Any() == presente) return true;
            return false;
        }

        [Fact]
        public void OpenStartsTheKeyboardAndCloseKillsIt()
        {
            OpenOks("open");
            Assert.True(Espera(true));
            OpenOks("close");
            Assert.True(Espera(false));
        }
    }

    public class PedidoItemTests
    {
        [Fact]
        public void XmlRoundTripKeepsEveryValue()
        {
            var itens = new List<PedidoItem>
            {
                new PedidoItem("789", "2", 3, new[] { 1, 2 }, "sem sal", "X-TUDO", 4, new[] { "com ovo" }, 18.90m, 17.50m, true, 1020, "UN", true)
            };
            var xs = new XmlSerializer(typeof(List<PedidoItem>));
            var sw = new StringWriter();
            xs.Serialize(sw, itens);
            var l = (List<PedidoItem>)xs.Deserialize(new StringReader(sw.ToString()));
            var a = l[0];
            Assert.Equal(new object[] { "789", "2", 3, "sem sal", "X-TUDO", 4, 18.90m, 17.50m, true, 1020, "UN", true },
                new object[] { a.codBarra, a.qtde, a.idMontagem, a.obsAdd, a.descricao, a.LugarMesa, a.PrecoVenda, a.PrecoWeb, a.ProdAux, a.CodProd, a.unidade, a.Embalagem });
            Assert.Equal(new[] { 1, 2 }, a.obs);
            Assert.Equal(new[] { "com ovo" }, a.Filtrocomsem);
        }
    }
}
