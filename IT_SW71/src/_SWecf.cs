/*
 * Forwards each call to SWecf.dll and treats a zero return code as success. Any exception,
 * including one from loading the DLL, becomes false or an empty string.
 */
namespace IT_SW71
{
    using System.Runtime.InteropServices;
    using System.Text;

    public class _SWecf : _AbsSweda
    {
        /// <summary>
        /// Held apart from LogECF, so GravaLog is never used here; it only sets the log argument of
        /// ECFOpen.
        /// </summary>
        private bool Log = false;

        public _SWecf(bool aLog)
        {
            this.Log = aLog;
        }

        public override bool AbrirPorta(int Porta)
        {
            try
            {
                int num = this.Log ? 1 : 0;
                // Passes 60 as the timeout, the log flag as 1 or 0, and 1 as ShowErro.
                return (ECFOpen(Porta, 60, num, 1) == 0);
            }
            catch
            {
                return false;
            }
        }

        public override string EnviarComando(string Comando)
        {
            try
            {
                ECFWrite(Comando);
                // The buffer holds 1000 characters, and 500 is passed as the read's extencao
                // argument.
                StringBuilder ptrRetorno = new StringBuilder(1000);
                if (ECFRead(ptrRetorno, 500) == 0)
                {
                    return ptrRetorno.ToString();
                }
                // A non-zero read code gives the same empty string as an exception.
                return "";
            }
            catch
            {
                return "";
            }
        }

        public override bool FecharPorta(int Porta)
        {
            try
            {
                return (ECFClose() == 0);
            }
            catch
            {
                return false;
            }
        }

        [DllImport("SWecf.dll")]
        public static extern int ECFClose();
        [DllImport("SWecf.dll")]
        public static extern int ECFOpen(int Porta, int Timeout, int Log, int ShowErro);
        [DllImport("SWecf.dll")]
        public static extern int ECFRead(StringBuilder Comando, int extencao);
        [DllImport("SWecf.dll")]
        public static extern int ECFWrite(string Comando);
    }
}
