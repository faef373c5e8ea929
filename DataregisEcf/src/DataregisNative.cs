using System.Runtime.InteropServices;
using System.Text;

namespace DataregisEcf
{
    /// <summary>
    /// Every entry point below takes the handle returned by DLLG2_IniciaDriver, so a handle of 0
    /// must not be passed on. Strings are marshaled as ANSI, the DllImport default, and the DLL is
    /// loaded on first call, so a missing DLL only surfaces as DllNotFoundException at that point.
    /// </summary>
    public class DataregisNative
    {
        // Abre porta de comunicação
        // Ex: DLLG2_IniciaDriver("COM1:") abre na COM1
        //     DLLG2_IniciaDriver("LPT1:") abre na LPT1
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        // RETORNO: O handle da comunicação, ou 0 em caso de erro
        public static extern int DLLG2_IniciaDriver(string Canal);

        // Fecha porta de comunicação
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DLLG2_EncerraDriver(int Handle);

        /// <summary>
        /// Speed and Paridade go to the driver as raw integers for the port behind this handle,
        /// with no checking on this side.
        /// </summary>
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DLLG2_ConfiguraDriver(int Handle, int Speed, int Paridade);

        // Define o arquivo de log
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DLLG2_SetaArquivoLog(string NomeArquivo);

        // Define o tempo máximo de transmissão
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DLLG2_DefineTimeout(int Handle, int TempoMaximo);

        // Limpa os parâmetros
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DLLG2_LimpaParams(int Handle);

        // Adiciona parâmetros na lista para enviar ao ECF
        //
        // TipoParam == 0, esta variável é string.
        // TipoParam == 1, esta variável é inteira.
        // TipoParam == 2, esta variável é string base64.
        // TipoParam == 3, esta variável é float
        // TipoParam == 4, esta variável é um bool
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DLLG2_AdicionaParam(int Handle, string NomeParam, string ValorParam, int TipoParam);

        /// <summary>
        /// Sends Comando along with the parameter list built by DLLG2_AdicionaParam for this
        /// handle. Since that list is added to, call DLLG2_LimpaParams before building a new
        /// command.
        /// </summary>
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DLLG2_ExecutaComando(int Handle, string Comando);

        // Consulta informações da impressora
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DLLG2_LeRegistrador(
            int Handle, string NomeRegistrador,
            StringBuilder NomeComando,
            int TamNomeComando);

        /// <summary>
        /// Read this after a command to learn why it failed, before the next call on the same
        /// handle.
        /// </summary>
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        // RETORNO: Código de erro
        public static extern int DLLG2_ObtemCodErro(int Handle);

        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr DLLG2_ObtemRetornos(
            int Handle, StringBuilder Retornos, int TamRetorno);

        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr DLLG2_ObtemNomeErro(
            int Handle, StringBuilder NomeErro, int TamNomeErro);

        /// <summary>
        /// The native side writes into ValorRetorno, so its capacity must be at least
        /// TamValorRetorno or the write can overrun managed memory.
        /// </summary>
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DLLG2_Retorno(int Handle, int Indice,
            string NomeRetorno, int TamNomeRetorno,
            StringBuilder ValorRetorno, int TamValorRetorno);

        /// <summary>
        /// Use this count to bound the Indice passed to DLLG2_Retorno.
        /// </summary>
        [DllImport("DLLG2_Dataregis.dll", CallingConvention = CallingConvention.StdCall)]
        // RETORNO: Total de retornos
        public static extern int DLLG2_TotalRetornos(int Handle);
    } // DataregisNative
}
