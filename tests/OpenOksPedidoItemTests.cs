/*
 * Holds three independent test classes. OpenOksTests runs OpenOks.exe under mono with open and
 * close, then polls the process table for a process named osk to appear and to go away.
 * PedidoItemTests round-trips one PedidoItem through XmlSerializer and compares every value.
 * BindingsTests runs the Dbif113 and Urano2 example programs in a throwaway directory and checks
 * the call journal they leave, together with their printed output.
 */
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
            // Arguments are joined with single spaces and no quoting.
            var psi = new ProcessStartInfo("mono", Path.Combine(Bancada.Bin, "OpenOks.exe") + " " + string.Join(" ", args)) { UseShellExecute = false };
            // Prepends the stubs/osk directory to the child's PATH, with ':' as the separator, so
            // a program the child starts by name is looked up there first.
            psi.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Bancada.Bin, "..", "stubs", "osk")) + ":" + psi.EnvironmentVariables["PATH"];
            // The program must exit with code 0.
            using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
        }

        private static bool Espera(bool presente)
        {
            // Checks up to 50 times, sleeping 100 ms after each miss, for about five seconds in
            // all. It returns true as soon as the presence of a process named osk matches
            // presente, and false if that never happens.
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
            // The constructor arguments feed the compared members in this order: codBarra, qtde,
            // idMontagem, obs, obsAdd, descricao, LugarMesa, Filtrocomsem, PrecoVenda, PrecoWeb,
            // ProdAux, CodProd, unidade, Embalagem.
            var itens = new List<PedidoItem>
            {
                new PedidoItem("789", "2", 3, new[] { 1, 2 }, "sem sal", "X-TUDO", 4, new[] { "com ovo" }, 18.90m, 17.50m, true, 1020, "UN", true)
            };
            // XmlSerializer can only rebuild the items if PedidoItem has a public parameterless
            // constructor and public settable members for each value checked.
            var xs = new XmlSerializer(typeof(List<PedidoItem>));
            var sw = new StringWriter();
            xs.Serialize(sw, itens);
            var l = (List<PedidoItem>)xs.Deserialize(new StringReader(sw.ToString()));
            var a = l[0];
            Assert.Equal(new object[] { "789", "2", 3, "sem sal", "X-TUDO", 4, 18.90m, 17.50m, true, 1020, "UN", true },
                new object[] { a.codBarra, a.qtde, a.idMontagem, a.obsAdd, a.descricao, a.LugarMesa, a.PrecoVenda, a.PrecoWeb, a.ProdAux, a.CodProd, a.unidade, a.Embalagem });
            // The two arrays are compared on their own, element by element.
            Assert.Equal(new[] { 1, 2 }, a.obs);
            Assert.Equal(new[] { "com ovo" }, a.Filtrocomsem);
        }
    }
    /// <summary>The vendor DLL bindings of IT_DBIF113 and IT_UR2, run from their examples against the stand-ins.</summary>
    public class BindingsTests
    {
        private static string[] Exemplo(string programa, params string[] journals)
        {
            // A GUID-named directory under the temp path keeps runs apart, and it is also the
            // program's working directory.
            string dir = Path.Combine(Path.GetTempPath(), "exemplo-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var psi = new ProcessStartInfo("mono", Path.Combine(Bancada.Bin, programa)) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
            foreach (string j in journals)
                psi.EnvironmentVariables[j] = Path.Combine(dir, "journal");
            string saida;
            // Standard output is read to the end before waiting, so a full pipe cannot stall the
            // child.
            using (var p = Process.Start(psi)) { saida = p.StandardOutput.ReadToEnd(); p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
            var linhas = File.ReadAllLines(Path.Combine(dir, "journal"));
            Directory.Delete(dir, true);
            // Returns the journal lines first, then the program's output split on newlines.
            return linhas.Concat(saida.Split('\n')).ToArray();
        }

        [Fact]
        public void TheIT_DBIF113BindingsSellThroughECF32MAndECFAFRAC()
        {
            // Dbif113 writes through both ECF32M and ECFAFRAC into the shared journal.
            var j = Exemplo("Dbif113.exe", "ECF32M_JOURNAL", "ECFAFRAC_JOURNAL");
            Assert.Contains("Pagamento(00, 000000000002100, 0) -> 0", j);
            Assert.Contains("FechaCupomFiscal(S020, Obrigado) -> 0", j);
            Assert.Contains("LeituraX(0) -> 0", j);
            // AFRAC_FecharCupom returns 1, with total and paid both 21.00.
            Assert.Contains("AFRAC_FecharCupom(N, N) total 21.00 pago 21.00 -> 1", j);
            Assert.Contains("  AFRAC_VerificarEstado = 1 (1)", j);
        }

        [Fact]
        public void TheIT_UR2BindingsSellThroughDLL2EFC3()
        {
            var j = Exemplo("Urano2.exe", "URANO_JOURNAL");
            // LeRegistrador(00) reads back 21,00.
            Assert.Contains("LeRegistrador(00) = 21,00 -> 0", j);
            Assert.Contains("CancelaVenda( ) -> 0", j);
        }
    }
}
