/*
 * Declares static entry points into the native DLL2EFC3.DLL library. Each one is bound to the
 * exported function with the same name, takes only string arguments and returns a raw int. Callers
 * use these externs directly, except for RetRegistrador, which wraps LeRegistrador so that a named
 * value comes back as a managed string. The class keeps no state, so the order in which calls must
 * be made is left entirely to the native library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace IT_UR2
{
    public class DLL2EFC3
    {
        #region Métodos da DLL importados
        /// <summary>
        /// No CharSet is given, so C# marshals every string parameter below as ANSI text. A missing
        /// DLL or export only raises an exception when that method is first called.
        /// </summary>
        [DllImport("DLL2EFC3.DLL")]
        public static extern int VersaoDLL(ref string versao);

        [DllImport("DLL2EFC3.DLL") ]
        public static extern int InicializaDLL(string Porta);

	    [DllImport("DLL2EFC3.DLL")]
        public static extern int FinalizaDLL();
        
        [DllImport("DLL2EFC3.DLL")]
	    public static extern int ImprimeCabecalho();
	
	    [DllImport("DLL2EFC3.DLL")]
        public static extern int VendaItem(String Codigo,String Descricao, String Quant, String ValorUnit, String Taxa, String Unidade, String Tipo);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CancelaItem(String Descricao, String Item);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int DescontoItem(String Cancela, String Descricao, String Valor);
	
	    [DllImport("DLL2EFC3.DLL") ]
	    public static extern int Pagamento(String Forma,String Descricao,String Valor,String Acumular);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int FechaCupom (String Operador);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int LinhasLivres(String Texto);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CancelaVenda(String Operador);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CancelaCupom (String Autorizacao,String Operador);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int AcrescimoSubtotal(String Operacao,String Descricao,String Valor);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int DescontoSubtotal(String Operacao,String Descricao,String Valor);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int Relatorio_XZ(String TipoRel);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int FinalizaRelatorio(String Operador);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CargaAliquota(String Aliquota,String Valor);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CargaAliquotaTipo(String Aliquota,String Valor,String Tipo);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CargaCliche(String Tipo,String Linha1, String Linha2, String Linha3,String Loja,String Seg, String CGC, String IE,String Destino);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int LeituraMF(String Tipo,String Inicio, String Fim, String Arquivo);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int Propaganda(String Tipo,String Texto);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int ProgramaRelogio(String Tipo,String Data, String Hora);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int AbreGaveta();

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int AvancaLinhas(String nLinhas);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int EstadoImpressora();

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int Autentica();

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int LeSensor(String Sensor);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int IdComprador(String Nome, String Tipo, String CPF_CGC, String Linha1, String Linha2);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CupomStub(String Operador);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int SimboloMoeda(String Simbolo);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int FormaPagamento(String Forma, String Descricao);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int CargaNaoVinculado(String Codigo, String Descricao);
	
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int EmiteNaoVinculado(String Codigo, String Descricao, String Valor);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int EmiteVinculado(String COO, String Sequencia);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int TransferFinanceira(String Valor, String FormaOrigem, String FormaDestino);

	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int HabAcrescFinanceiro(String Flag);

	    /// <summary>
	    /// The StringBuilder is marshalled as a writable buffer sized by its capacity, and the
	    /// native call writes its text into it.
	    /// </summary>
	    [DllImport("DLL2EFC3.DLL")]
	    public static extern int LeRegistrador(string registrador, StringBuilder valor);



		#endregion

        /// <summary>
        /// Returns whatever text the native call wrote into the buffer for the given name, or an
        /// empty string if the call throws.
        /// </summary>
        public static string RetRegistrador(string Registrador)
        {
            try
            {
                // A capacity of 1000 sets how large a buffer the marshaller hands to
                // LeRegistrador. The native side can only write within that space.
                StringBuilder sb = new StringBuilder(1000);
                DLL2EFC3.LeRegistrador(Registrador, sb);
                // Any int returned by LeRegistrador is not consulted here; only the buffer
                // contents reach the caller.
                return sb.ToString();
            }
            catch
            {
                // The bare catch also covers DllNotFoundException and EntryPointNotFoundException,
                // so a missing library yields the same empty string as an empty value.
                return "";
            }
        }
    }
}
