/*
 * Declares managed entry points into the native library DLL1EFC3.DLL through platform invoke, plus
 * one helper that reads a named register as text. Every import is static and returns the native
 * int status unchanged, so callers decide what each code means, and the class keeps no state
 * between calls. Strings go out as read-only copies with the default ANSI marshaling, and
 * quantities and amounts travel as digit strings. The runtime loads the library on the first call
 * to any import.
 */
using System.Text;
using System.Runtime.InteropServices;

using IT_ABS;
using ClsSerializar;
using PdvParam;

using Kcms.Class; 

namespace IT_UR1
{
    public class DLL1EFC3
    {
        /// <summary>
        /// The ref string is marshaled as a pointer to a string pointer, so the native side can
        /// hand back a string that replaces the value of versao after the call.
        /// </summary>
        [DllImport("DLL1EFC3.DLL")]
        public static extern int VersaoDLL(ref string versao);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int InicializaDLL(string Porta );/* Porta: COM1, COM2,...*/

        [DllImport("DLL1EFC3.DLL")]
        public static extern int FinalizaDLL();

        [DllImport("DLL1EFC3.DLL")]
        public static extern int ImprimeCabecalho();

        [DllImport("DLL1EFC3.DLL")]
        public static extern int VendaItem( string Codigo, /* Codigo do produto*/
                                            string Descricao,/* Descricao do Produto*/
                                            string Quant,/*Ex.1000*/
                                            string ValorUnit,/*Ex: 12000 Equivale a 12.000,00*/
                                            string Taxa,/* Ex. ISS201*/
                                            string Unidade, 
	                                        string Tipo);


        [DllImport("DLL1EFC3.DLL")]
        public static extern int CancelaItem(string Descricao, string Item);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int DescontoItem(string Cancela, string Descricao, string Valor);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int Pagamento(string Forma, string Descricao, string Valor, string Acumular);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int FechaCupom(string Operador);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int LinhasLivres(string Texto);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CancelaVenda(string Operador);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CancelaCupom(string Autorizacao, string Operador);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int AcrescimoSubtotal(string Operacao, string Descricao, string Valor);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int DescontoSubtotal(string Operacao, string Descricao, string Valor);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int Relatorio_XZ(string TipoRel);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int FinalizaRelatorio(string Operador);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CargaAliquota(string Aliquota, string Valor);
        /// <summary>
        /// This attribute binds to the declaration after the blank line. Any member inserted
        /// between them would receive the import attribute instead.
        /// </summary>
        [DllImport("DLL1EFC3.DLL")]

        public static extern int CargaAliquotaTipo(string Aliquota, string Valor, string Tipo);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CargaCliche(string Tipo, string Linha1, string Linha2, string Linha3, string Loja, string Seg, string CGC, string IE, string Destino);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int LeituraMF(string Tipo, string Inicio, string Fim, string Arquivo);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int Propaganda(string Tipo, string Texto);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int ProgramaRelogio(string Tipo, string Data, string Hora);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int AbreGaveta();

        [DllImport("DLL1EFC3.DLL")]
        public static extern int AvancaLinhas(string nLinhas);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int EstadoImpressora();


        [DllImport("DLL1EFC3.DLL")]
        public static extern int Autentica();

        [DllImport("DLL1EFC3.DLL")]
        public static extern int LeSensor(string Sensor);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int IdComprador(string Nome, string Tipo, string CPF_CGC, string Linha1, string Linha2);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CupomStub(string Operador);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int SimboloMoeda(string Simbolo);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int FormaPagamento(string Forma, string Descricao);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int CargaNaoVinculado(string Codigo, string Descricao);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int EmiteNaoVinculado(string Codigo, string Descricao, string Valor);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int EmiteVinculado(string COO, string Sequencia);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int TransferFinanceira(string Valor, string FormaOrigem, string FormaDestino);

        [DllImport("DLL1EFC3.DLL")]
        public static extern int HabAcrescFinanceiro(string Flag);

        /// <summary>
        /// The StringBuilder is passed as a writable character buffer. The native code fills it in
        /// place, and the capacity chosen by the caller sets its size.
        /// </summary>
        [DllImport("DLL1EFC3.DLL")]
        public static extern int LeRegistrador(string registrador, StringBuilder valor);

        /// <summary>
        /// Wraps LeRegistrador so callers get a plain string. It allocates the buffer, makes the
        /// call and converts the result, and it turns any exception into an empty string.
        /// </summary>
        public static string RetRegistrador(string Registrador)
        {
		try
            	{
            		// The capacity of 1000 is the buffer size handed to the native side for the
            		// register text.
            		StringBuilder Retorno = new StringBuilder(1000);
            		// The int status is not read, so the text returned is whatever the buffer
            		// holds afterwards, which is empty if nothing was written.
            		LeRegistrador(Registrador, Retorno);
            		return Retorno.ToString();
		}
            	catch
		{
			// Reached when the call throws, for example DllNotFoundException if DLL1EFC3.DLL
			// cannot be loaded or EntryPointNotFoundException if the export is absent. The result
			// is then the same as for an empty register.
			return "";
		}	
        }

    }
}
