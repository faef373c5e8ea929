/*
 * Loads a driver class from an assembly beside the program and runs a one-command-per-line loop.
 * Main reads standard input, and Executa splits each line into a lower-cased verb and
 * pipe-separated arguments. It then hands the line to Fiscal or NaoFiscal depending on the
 * driver's type, and each verb becomes one driver call. Results come back as text through R. D,
 * Data and Mapa turn arguments into decimals and dates and turn a MapaResumo into lines.
 * Exceptions from parsing or from the driver are caught in Executa, so a bad line prints a message
 * and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClsSerializar;
using IT_ABS;

namespace PdvHost
{
    /// <summary>
    /// The point-of-sale host's part: loads a driver plug-in, then reads one command a line from
    /// standard input ("verb arg|arg|..."), calls the driver and prints what it returned.
    /// Usage: PdvHost ASSEMBLY CLASS   (e.g. PdvHost IT_SW71 IT_SW71.IT_SW71); a fiscal driver is an
    /// IT_ABS.DLL_IMP, a receipt printer an IT_ABS.DLL_NF.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: PdvHost ASSEMBLY CLASSE < comandos");
                return 2;
            }
            // D parses and Mapa prints with CurrentCulture, so this pt-BR setting makes "10,50"
            // ten and a half and prints values with a comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            object driver = Carrega(args[0], args[1]);
            string linha;
            // Reads until end of input; blank lines and lines starting with "#" are skipped, and
            // every other line is echoed after "> " so each answer follows its command.
            while ((linha = Console.ReadLine()) != null)
            {
                linha = linha.Trim();
                if (linha == "" || linha.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + linha);
                Console.WriteLine(Executa(driver, linha));
            }
            return 0;
        }

        /// <summary>
        /// The file is ASSEMBLY.dll in this program's own directory, not the working directory;
        /// GetType with throwOnError true throws on a missing class, and Main does not catch it.
        /// </summary>
        public static object Carrega(string assembly, string classe)
        {
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Assembly asm = Assembly.LoadFrom(Path.Combine(dir, assembly + ".dll"));
            return Activator.CreateInstance(asm.GetType(classe, true));
        }

        /// <summary>Runs one command line against the driver and returns what to print.</summary>
        public static string Executa(object driver, string linha)
        {
            // The verb is everything before the first space: "vender 789|ARROZ|TA|2|UN|10,50|0"
            // gives "vender" and seven arguments, while a line with no space gives none, and a
            // verb that reads a[0] then throws.
            int sp = linha.IndexOf(' ');
            string verbo = (sp < 0 ? linha : linha.Substring(0, sp)).ToLower();
            string[] a = sp < 0 ? new string[0] : linha.Substring(sp + 1).Split('|');
            // Index, format and enum-name errors and the driver's own exceptions all come back as
            // "exceção: Type: message" rather than ending the loop.
            try
            {
                DLL_IMP d = driver as DLL_IMP;
                if (d == null)
                    return NaoFiscal((DLL_NF)driver, verbo, a);
                return Fiscal(d, verbo, a);
            }
            catch (Exception e)
            {
                return "exceção: " + e.GetType().Name + ": " + e.Message;
            }
        }

        private static string Fiscal(DLL_IMP d, string verbo, string[] a)
        {
            decimal valor = 0;
            int nr = 0;
            DLL_IMP._RetornoStatus rs = DLL_IMP._RetornoStatus.Livre;
            MapaResumo mp = new MapaResumo();
            bool r;
            switch (verbo)
            {
                case "abrirporta": return R(d.KCMS_AbrirPorta(a[0]));
                case "fecharporta": return R(d.KCMS_FecharPorta(a[0]));
                case "consumidor":
                    // Three or more arguments pick the overload that also takes the address; two
                    // use the shorter one.
                    return R(a.Length > 2 ? d.KCMS_IdentificaConsumidor(a[0], a[1], a[2]) : d.KCMS_IdentificaConsumidor(a[0], a[1]));
                case "abrircupom": r = d.KCMS_AbrirCupom(ref nr); return R(r) + " NrCupom=" + nr;
                case "vender": return R(d.KCMS_VenderItem(a[0], a[1], a[2], D(a[3]), a[4], D(a[5]), D(a[6])));
                case "cancelaritem": return R(d.KCMS_CancelarItem(int.Parse(a[0])));
                case "totalizar": return R(d.KCMS_TotalizarCupom(D(a[0]), D(a[1])));
                case "pagar": return R(d.KCMS_PagandoCupom(D(a[0]), int.Parse(a[1])));
                case "fechar": return R(d.KCMS_FecharCupom(a.ToList()));
                case "cancelarcupom": return R(d.KCMS_CancelarCupom());
                case "fechamentoespecial": return R(d.KCMS_FechamentoEspecial());
                case "status":
                    // The argument must be an exact DLL_IMP._Status member name; an unknown name
                    // makes Enum.Parse throw, and the failure is reported through Executa's catch.
                    r = d.KCMS_LerStatus((DLL_IMP._Status)Enum.Parse(typeof(DLL_IMP._Status), a[0]), ref rs);
                    return R(r) + " RetornoStatus=" + rs;
                case "valor":
                    r = d.KCMS_LerValor((DLL_IMP._TipoValor)Enum.Parse(typeof(DLL_IMP._TipoValor), a[0]), ref valor);
                    return R(r) + " Valor=" + valor;
                case "papel": r = d.KCMS_VerificaPapel(ref rs); return R(r) + " statusPapel=" + rs;
                case "gaveta": return R(d.KCMS_AbrirGaveta());
                case "sangria": return R(d.KCMS_Sangria(D(a[0])));
                case "suprimento": return R(d.KCMS_Suprimento(D(a[0])));
                case "contravale": return R(d.KCMS_ContraVale(D(a[0])));
                case "vinculado":   // nrCupom|parcelas (empty: the two-argument form)|linhas...
                    List<string> l = a.Skip(2).ToList();
                    // "vinculado 1||Comprovante" splits into "1", "" and "Comprovante": the empty
                    // second field selects the overload without parcelas, and the lines start at
                    // the third field.
                    return R(a[1] == "" ? d.KCMS_EmitirDocVinculado(l, int.Parse(a[0])) : d.KCMS_EmitirDocVinculado(l, int.Parse(a[0]), int.Parse(a[1])));
                case "relatorio": return R(d.KCMS_EmitirRelatGerencial(a.ToList()));
                case "leiturax": return R(d.KCMS_LeituraX());
                case "mapa": r = d.KCMS_MapaResumo(ref mp); return R(r) + Mapa(mp);
                case "reducaoz": r = d.KCMS_ReducaoZ(Data(a), ref mp); return R(r) + Mapa(mp);
                case "nfp": return R(d.KCMS_Nfp(Data(a)));
                case "autenticar": return R(d.KCMS_AutenticarDocumento(a[0]));
                case "cheque": return R(d.KCMS_ImpressaoDeCheque(a[0], a[1], a[2], a[3], a[4]));
                // Returns the driver's names joined by "|", without the "= " prefix the other
                // verbs print.
                case "totalizadores": return string.Join("|", d.KCMS_GetTotalizadoresNaoFiscais());
                case "recebimento": return R(d.KCMS_EmitirRecebimentoNaoFiscal(a[0], D(a[1]), a[2]));
                case "recebimentoid": return R(d.KCMS_EmitirRecebimentoNaoFiscal(a[0], D(a[1]), int.Parse(a[2])));
                case "abrirnf": return R(d.KCMS_AbrirRecebimentoNaoFiscal());
                case "descacresnf":  // indice|Desconto ou Acrescimo|ValorAbsoluto ou Percentual|valor|valorRecebimento
                    return R(d.KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int.Parse(a[0]),
                        (enmTipoDescontoAcrescimo)Enum.Parse(typeof(enmTipoDescontoAcrescimo), a[1]),
                        (enmTipoValorPercentual)Enum.Parse(typeof(enmTipoValorPercentual), a[2]), D(a[3]), D(a[4])));
                case "pagarnf": return R(d.KCMS_PagarRecebimentoNaoFiscal(a[0], D(a[1]), a.Length > 2 ? a[2] : ""));
                case "fecharnf": return R(d.KCMS_FecharRecebimentoNaoFiscal(a.Length > 0 ? a[0] : ""));
                case "cancelarnf": return R(d.KCMS_CancelarCupomNF());
            }
            return "comando desconhecido: " + verbo;
        }

        /// <summary>A receipt printer: titulo, linha, extendido, negrito (where the driver has it), traco, total.</summary>
        private static string NaoFiscal(DLL_NF d, string verbo, string[] a)
        {
            // Arguments are joined back with "|", so "titulo A|B" prints "A|B"; only total reads
            // its first argument alone.
            string texto = string.Join("|", a);
            switch (verbo)
            {
                case "titulo": return R(d.Titulo(texto));
                case "linha":   // LD throws when it cannot print; the host logs it as the drivers do
                    try
                    {
                        d.LD(texto);
                        return R(true);
                    }
                    catch (Exception e)
                    {
                        d.ExibeErro("Erro ao imprimir: " + e.Message);
                        return R(false);
                    }
                case "extendido": return R(d.Extendido(texto));
                case "negrito":
                    // Looked up by reflection on the runtime type: only a driver with a public
                    // Negrito(string) answers, others get this message instead of an "= " result.
                    var negrito = d.GetType().GetMethod("Negrito", new[] { typeof(string) });
                    return negrito == null ? "o driver não imprime em negrito" : R((bool)negrito.Invoke(d, new object[] { texto }));
                case "traco": return R(d.Traco());
                case "total": return R(d.Totaliza(D(a[0])));
            }
            return "comando desconhecido: " + verbo;
        }

        private static string R(bool r)
        {
            return "= " + r;
        }

        private static decimal D(string s)
        {
            return decimal.Parse(s, CultureInfo.CurrentCulture);
        }

        private static DateTime Data(string[] a)
        {
            // dd/MM/yyyy in the invariant culture; with no argument or an empty one, "reducaoz"
            // uses DateTime.Now.
            return a.Length > 0 && a[0] != "" ? DateTime.ParseExact(a[0], "dd/MM/yyyy", CultureInfo.InvariantCulture) : DateTime.Now;
        }

        private static string Mapa(MapaResumo mp)
        {
            // One field per line after the result; the tests split the Valores line on spaces and
            // index it.
            return "\n  DataMovimento=" + mp.DataMovimento.ToString("dd/MM/yyyy")
                + "\n  Contadores=" + string.Join(" ", mp.Contadores)
                + "\n  Valores=" + string.Join(" ", mp.Valores.Select(v => v.ToString("0.00")));
        }
    }
}
