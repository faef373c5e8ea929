using System;
using System.Text;

namespace IT_ABS
{
    /// <summary>
    /// Base of the non-fiscal receipt printers: prints 40-column lines, plain, expanded or bold, on
    /// the printer's serial port (Cfg.PortaNF), opened on the first line.
    /// </summary>
    public class DLL_NF
    {
        public enum enmKcmsW32 { ABIERTO, ufdw }

        public enum _TipoCmdDual { Normal, Extendido, Negrito }

        public const int Colunas = 40;

        // The host's choice of driver interface and printer type, and the printer's cut and drawer
        // codes, as "#27#109"-style byte lists.
        public static enmKcmsW32 kcmsW32 = enmKcmsW32.ABIERTO;
        public static int DualTipo = 1;
        public static string DualCodGuilhotina = "#27#109";
        public static string DualCodGaveta = "#27#112#48#27#48";

        // ESC/POS: ESC ! 32 double width, ESC E 1 bold; each line ends by turning the mode off.
        public static string DualCodExtendido = "#27#33#32";
        public static string DualCodNegrito = "#27#69#1";
        public static string DualCodExtendidoFim = "#27#33#0";
        public static string DualCodNegritoFim = "#27#69#0";

        private bool portaAberta;

        /// <summary>Turns a Delphi-style byte list ("#27#109") into the characters it names.</summary>
        public static string Codigo(string Lista)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string b in Lista.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
                sb.Append((char)byte.Parse(b));
            return sb.ToString();
        }

        /// <summary>The bytes of one printed line: plain text cut to 40 columns (20 when expanded).</summary>
        public static string Linha(string Texto, _TipoCmdDual Tipo)
        {
            switch (Tipo)
            {
                case _TipoCmdDual.Extendido:
                    return Codigo(DualCodExtendido) + Corta(Texto, Colunas / 2) + Codigo(DualCodExtendidoFim) + "\n";
                case _TipoCmdDual.Negrito:
                    return Codigo(DualCodNegrito) + Corta(Texto, Colunas) + Codigo(DualCodNegritoFim) + "\n";
                default:
                    return Corta(Texto, Colunas) + "\n";
            }
        }

        private static string Corta(string Texto, int Tamanho)
        {
            return Texto.Length > Tamanho ? Texto.Substring(0, Tamanho) : Texto;
        }

        public void LD(string Texto)
        {
            LD(Texto, _TipoCmdDual.Normal);
        }

        /// <summary>Prints one line; a port that cannot be opened or written throws, and the next line opens it again.</summary>
        public void LD(string Texto, _TipoCmdDual Tipo)
        {
            try
            {
                if (!portaAberta)
                    portaAberta = DraberixW32.Porta.Abrir(Cfg.PortaNF, Cfg.ConfigPortaNF);
                DraberixW32.Porta.Escrever(Linha(Texto, Tipo));
                DraberixW32.Porta.Executar();
            }
            catch
            {
                portaAberta = false;
                throw;
            }
        }

        /// <summary>Prints one line as LD does; false, with Erro logged, when the port fails.</summary>
        private bool Imprime(string Texto, _TipoCmdDual Tipo, string Erro)
        {
            try
            {
                LD(Texto, Tipo);
                return true;
            }
            catch
            {
                ExibeErro(Erro);
            }
            return false;
        }

        /// <summary>A line of dashes across the paper.</summary>
        public bool Traco()
        {
            return Imprime(new string('-', Colunas), _TipoCmdDual.Normal, "Erro ao imprimir: Traco");
        }

        public void ExibeErro(string MsgErro)
        {
            DLL_Logs.AddErro(MsgErro);
        }

        /// <summary>A title: centered and bold.</summary>
        public virtual bool Titulo(string Texto)
        {
            int esquerda = Math.Max(0, (Colunas - Texto.Length) / 2);
            return Imprime(new string(' ', esquerda) + Texto, _TipoCmdDual.Negrito, "Erro ao imprimir: Titulo");
        }

        public virtual bool Extendido(string Texto)
        {
            return Imprime(Texto, _TipoCmdDual.Extendido, "Erro ao imprimir: Extendido");
        }

        /// <summary>A separator, then "TOTAL" with the amount at the right margin.</summary>
        public virtual bool Totaliza(decimal VlrTotal)
        {
            Traco();
            string valor = VlrTotal.ToString("#,##0.00");
            return Imprime("TOTAL" + valor.PadLeft(Colunas - 5), _TipoCmdDual.Normal, "Erro na Totalização");
        }
    }
}
