/*
 * Declares static entry points into the native DllG2.dll so that managed code can call its driver
 * functions directly. Most of them take an int handle as their first argument. Because no CharSet
 * is given, string arguments are marshaled as ANSI text.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace IT_UR1L
{
	public class DLLG2
	{
		[DllImport("DllG2.dll", EntryPoint="DLLG2_IniciaDriver")]
		public static extern int DLLG2_IniciaDriver( string Canal );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_EncerraDriver")]
		public static extern int DLLG2_EncerraDriver( int Handle );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_ConfiguraDriver")]
		public static extern int DLLG2_ConfiguraDriver( int Handle, int Speed );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_SetaArquivoLog")]
		public static extern void DLLG2_SetaArquivoLog( string NomeArquivo );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_DefineTimeout")]
		public static extern void DLLG2_DefineTimeout( int Handle, int TempoMaximo );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_LimpaParams")]
		public static extern void DLLG2_LimpaParams( int Handle );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_AdicionaParam")]
		public static extern void DLLG2_AdicionaParam( int Handle, string NomeParam, string ValorParam, int TipoParam );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_ExecutaComando")]
		public static extern int DLLG2_ExecutaComando( int Handle, string Comando );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_LeRegistrador")]
		public static extern int DLLG2_LeRegistrador( int Handle, string NomeRegistrador, StringBuilder NomeComando, int TamNomeComando );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_ObtemCodErro")]
		public static extern int DLLG2_ObtemCodErro( int Handle );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_ObtemNomeErro")]
		public static extern System.IntPtr DLLG2_ObtemNomeErro( int Handle, StringBuilder NomeErro, int TamNomeErro );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_Retorno")]
		public static extern int DLLG2_Retorno( int Handle, int Indice, string NomeRetorno, int TamNomeRetorno, StringBuilder ValorRetorno, int TamValorRetorno );

		[DllImport("DllG2.dll",EntryPoint="DLLG2_ObtemRetornos")]
		public static extern int DLLG2_ObtemRetornos();
		/// <summary>
		/// The class holds only static members, so this constructor adds nothing.
		/// </summary>
		public DLLG2()
		{
		}
	}
}
