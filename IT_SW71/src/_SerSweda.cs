/*
 * Wraps the AbrirPorta, EnviarComando and FecharPorta entries of SwedaNet.dll. When LogECF is set,
 * each open, command, reply and close is written through GravaLog. Nothing is caught here, so
 * exceptions from the native calls reach the caller.
 */
namespace IT_SW71
{
    using System.Runtime.InteropServices;

    public class _SerSweda : _AbsSweda
    {
        [DllImport("SwedaNet.dll", EntryPoint = "AbrirPorta")]
        public static extern bool NativeOpenPort(int Porta);
        [DllImport("SwedaNet.dll", EntryPoint = "EnviarComando")]
        public static extern string NativeSendCommand(string Comando);
        [DllImport("SwedaNet.dll", EntryPoint = "FecharPorta")]
        public static extern bool NativeClosePort(int Porta);
        /// <summary>
        /// The flag goes into LogECF, which the inherited GravaLog calls here check.
        /// </summary>
        public _SerSweda(bool aLog)
        {
            base.LogECF = aLog;
        }

        public override bool AbrirPorta(int Porta)
        {
            if (base.LogECF)
            {
                // The logged name joins "COM" with the number, so port 3 is logged as COM3.
                base.GravaLog("Abertura da Porta : COM" + Porta.ToString());
            }
            return NativeOpenPort(Porta);
        }

        public override string EnviarComando(string Comando)
        {
            if (base.LogECF)
            {
                base.GravaLog(Comando);
            }
            string resposta = NativeSendCommand(Comando);
            // The reply is logged apart from the command, so both show up in order in the day's
            // file.
            if (base.LogECF)
            {
                base.GravaLog("Retorno : " + resposta);
            }
            return resposta;
        }

        public override bool FecharPorta(int Porta)
        {
            if (base.LogECF)
            {
                base.GravaLog("Fechamento da Porta : COM" + Porta.ToString());
            }
            return NativeClosePort(Porta);
        }
    }
}
