/*
 * Exposes entry points of the native library ECF32M.dll to managed code through P/Invoke, as
 * static methods on OEM that callers invoke directly. The class holds no state, so each call goes
 * straight to the native function and its int result comes back unchanged.
 */
using System.Runtime.InteropServices;

namespace QUALARIA
{
	public class OEM
	{
		/// <summary>
		/// No CharSet or CallingConvention is set, so every string parameter below is marshalled as
		/// an ANSI char pointer, and every char as a single ANSI byte, under the platform default
		/// calling convention.
		/// </summary>
		[DllImport("ECF32M.dll")]
		public static extern int OpenCif();
		[DllImport("ECF32M.dll")]
		public static extern void CloseCif();
		[DllImport("ECF32M.dll")]
		public static extern int AcionarGaveta();
		[DllImport("ECF32M.dll")]
		public static extern int AbreCupomFiscal();
		[DllImport("ECF32M.dll")]
		public static extern int AbreCupomNaoVinculado();
		[DllImport("ECF32M.dll")]
		public static extern int AbreCupomVinculado();
		[DllImport("ECF32M.dll")]
		public static extern int VendaItemStr(string fmt, string qtd, string punit, string trib, string TDesc, string valor, string unid, string cod, string ex, string descr, string legendaOP);
		[DllImport("ECF32M.dll")]
		public static extern int CancelamentoItem(string numitem);
		[DllImport("ECF32M.dll")]
		public static extern int CancelaCupomFiscal();
		[DllImport("ECF32M.dll")]
		public static extern int ReducaoZ(char RelGer);
		[DllImport("ECF32M.dll")]
		public static extern int LeituraX(char RelChar);
		[DllImport("ECF32M.dll")]
		public static extern int LeituraXComRelGer();
		[DllImport("ECF32M.dll")]
		public static extern int ImprimeLinhaNaoFiscalTexto(string par, string msg);
		[DllImport("ECF32M.dll")]
		public static extern int EncerraCupomNaoFiscal();
		[DllImport("ECF32M.dll")]
		public static extern int CancelaCupomNaoFiscal();
		[DllImport("ECF32M.dll")]
		public static extern int TotalizarCupomParcial();
		[DllImport("ECF32M.dll")]
		public static extern int TotCupomDescValor(string valor, string legop);
		[DllImport("ECF32M.dll")]
		public static extern int TotCupomAcresValor(string valor, string legop);
		[DllImport("ECF32M.dll")]
		public static extern int TotCupomSemDescAcres();
		[DllImport("ECF32M.dll")]
		public static extern int Pagamento(string reg, string vpagto, char subtr);
		[DllImport("ECF32M.dll")]
		public static extern int FechaCupomFiscal(string tam_msg, string msg);
		[DllImport("ECF32M.dll")]
		public static extern int TransStatus(int bittest, System.Text.StringBuilder bufStat);
		[DllImport("ECF32M.dll")]
		public static extern int EcfPar(string par);
		[DllImport("ECF32M.dll")]
		public static extern int EsperaResposta(System.Text.StringBuilder bufret);
		[DllImport("ECF32M.dll")]
		public static extern int OperRegNaoVinculado(string reg, string valor, char oper, char toper, string valorOp, string legOp);
	}
}
