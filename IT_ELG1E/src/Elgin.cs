/*
 * Declares the entry points of Elgin.dll that the Elgin drivers call through P/Invoke. Each one is
 * a static extern bound by name. With no CharSet given, strings go in as ANSI text, and each
 * StringBuilder comes back holding what the library wrote, up to the capacity the caller gave it.
 * Amounts, quantities and counters travel as strings, so the caller does the formatting, as
 * IT_ELG1E does with SetTamanho, Le and LeValor. The library loads on the first call, and a
 * missing library throws there, which the drivers' catch blocks turn into a logged error.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace IT_ELG1E
{
    /// <summary>
    /// Elgin.dll, the Elgin fiscal printers' library. Every function returns 1 when it succeeded;
    /// the reads fill the StringBuilder they are given.
    /// </summary>
    public class Elgin
    {
        /// <summary>
        /// No port is named here; the library opens the one set in its own configuration and uses
        /// it for the calls that follow.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_AbrePortaSerial();
        [DllImport("Elgin.dll")] public static extern int Elgin_FechaPortaSerial();
        /// <summary>
        /// The status bytes are written into the three ref ints; IT_ELG1E takes ACK 6 with ST1 and
        /// ST2 at 0 to mean ready.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_VerificaEstadoImpressora(ref int ACK, ref int ST1, ref int ST2);
        [DllImport("Elgin.dll")] public static extern int Elgin_VerificaEstadoGaveta(ref int EstadoGaveta);
        [DllImport("Elgin.dll")] public static extern int Elgin_AcionaGaveta();
        [DllImport("Elgin.dll")] public static extern int Elgin_RetornoImpressora(ref int Erro, StringBuilder ErrorMsg);
        [DllImport("Elgin.dll")] public static extern int Elgin_NumeroCupom(StringBuilder NumeroCupom);
        [DllImport("Elgin.dll")] public static extern int Elgin_SubTotal(StringBuilder SubTotal);
        /// <summary>
        /// The consumer document goes with the opening; IT_ELG1E passes "" when nobody was
        /// identified.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_AbreCupom(string CGC_CPF);
        [DllImport("Elgin.dll")] public static extern int Elgin_VendeItem(string Codigo, string Descricao, string Aliquota, string TipoQuantidade, string Quantidade, int CasasDecimais, string ValorUnitario, string TipoDesconto, string Desconto);
        [DllImport("Elgin.dll")] public static extern int Elgin_CancelaItemGenerico(string NumeroItem);
        [DllImport("Elgin.dll")] public static extern int Elgin_CancelaCupom();
        /// <summary>
        /// Closing a receipt takes calls in this order: start with the discount or surcharge, make
        /// one or more payments, then end with the message.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_IniciaFechamentoCupom(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto);
        [DllImport("Elgin.dll")] public static extern int Elgin_EfetuaFormaPagamento(string FormaPagamento, string ValorFormaPagamento);
        [DllImport("Elgin.dll")] public static extern int Elgin_TerminaFechamentoCupom(string Mensagem);
        /// <summary>
        /// A linked slip is likewise opened with a payment method, an amount and a receipt number,
        /// then written line by line and closed.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_AbreComprovanteNaoFiscalVinculado(string FormaPagamento, string Valor, string NumeroCupom);
        [DllImport("Elgin.dll")] public static extern int Elgin_UsaComprovanteNaoFiscalVinculado(string Texto);
        [DllImport("Elgin.dll")] public static extern int Elgin_FechaComprovanteNaoFiscalVinculado();
        /// <summary>
        /// A management report is sent as text and ended by Elgin_FechaRelatorioGerencial; IT_ELG1E
        /// sends all its lines in one call.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_RelatorioGerencial(string Texto);
        [DllImport("Elgin.dll")] public static extern int Elgin_FechaRelatorioGerencial();
        [DllImport("Elgin.dll")] public static extern int Elgin_Sangria(string Valor);
        [DllImport("Elgin.dll")] public static extern int Elgin_Suprimento(string Valor, string FormaPagamento);
        [DllImport("Elgin.dll")] public static extern int Elgin_RecebimentoNaoFiscal(string IndiceTotalizador, string Valor, string FormaPagamento);
        [DllImport("Elgin.dll")] public static extern int Elgin_LeituraX();
        [DllImport("Elgin.dll")] public static extern int Elgin_ReducaoZ(string Data, string Hora);
        /// <summary>
        /// The readings below fill a buffer; IT_ELG1E reads the money ones as digits with two
        /// implied decimals.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_DataMovimento(StringBuilder Data);
        [DllImport("Elgin.dll")] public static extern int Elgin_NumeroReducoes(StringBuilder NumeroReducoes);
        [DllImport("Elgin.dll")] public static extern int Elgin_NumeroIntervencoes(StringBuilder NumeroIntervencoes);
        [DllImport("Elgin.dll")] public static extern int Elgin_NumeroOperacoesNaoFiscais(StringBuilder NumeroOperacoes);
        [DllImport("Elgin.dll")] public static extern int Elgin_ContadorCupomFiscalMFD(StringBuilder CuponsEmitidos);
        [DllImport("Elgin.dll")] public static extern int Elgin_GrandeTotal(StringBuilder GrandeTotal);
        [DllImport("Elgin.dll")] public static extern int Elgin_VendaBruta(StringBuilder VendaBruta);
        [DllImport("Elgin.dll")] public static extern int Elgin_Cancelamentos(StringBuilder ValorCancelamentos);
        [DllImport("Elgin.dll")] public static extern int Elgin_Descontos(StringBuilder ValorDescontos);
        [DllImport("Elgin.dll")] public static extern int Elgin_Acrescimos(StringBuilder ValorAcrescimos);
        [DllImport("Elgin.dll")] public static extern int Elgin_VerificaTotalizadoresParciais(StringBuilder Totalizadores);
        /// <summary>
        /// IT_ELG1E calls none of the cutter, authentication or cheque functions.
        /// </summary>
        [DllImport("Elgin.dll")] public static extern int Elgin_AcionaGuilhotinaMFD(int TipoCorte);
        [DllImport("Elgin.dll")] public static extern int Elgin_AutenticacaoMFD(string Linhas, string Texto);
        [DllImport("Elgin.dll")] public static extern int Elgin_ImprimeCheque(string Banco, string Valor, string Favorecido, string Cidade, string Data, string Mensagem);
        [DllImport("Elgin.dll")] public static extern int Elgin_VerificaStatusCheque(ref int StatusCheque);
    }
}
