/*
 * Talks to the device over a COM port through DraberixW32.Porta. A command is written and
 * executed, then the port is polled for a reply at a fixed interval. When LogECF is set, opening,
 * each command, every poll's result and closing are logged. Any exception becomes false or an
 * empty string.
 */
namespace IT_SW71
{
    using IT_ABS;
    using System;
    using System.Threading;

    public class _SwedaRs232 : _AbsSweda
    {
        public _SwedaRs232(bool aLog)
        {
            base.LogECF = aLog;
        }

        public override bool AbrirPorta(int Porta)
        {
            try
            {
                if (base.LogECF)
                {
                    base.GravaLog("Abertura da Porta : COM" + Porta.ToString());
                }
                // Port 2 opens as COM2 at 9600 baud, no parity, 8 data bits and 1 stop bit.
                return DraberixW32.Porta.Abrir("COM" + Porta.ToString(), "9600,n,8,1");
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
                string resposta = "";
                if (base.LogECF)
                {
                    base.GravaLog(Comando);
                }
                DraberixW32.Porta.Escrever(Comando);
                DraberixW32.Porta.Executar();
                // Fifteen polls at 500 ms each give up after about 7.5 seconds with an empty
                // string.
                int tentativas = 15;
                while (tentativas > 0)
                {
                    tentativas--;
                    Thread.Sleep(500);
                    resposta = DraberixW32.Porta.Ler();
                    if (base.LogECF)
                    {
                        // Every poll is logged, empty ones too, so a slow reply leaves several
                        // lines in the log.
                        base.GravaLog("Retorno : " + resposta);
                    }
                    // A reply of only whitespace counts as none, but a real reply is returned
                    // untrimmed.
                    if (resposta.Trim() != "")
                    {
                        return resposta;
                    }
                }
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
                if (base.LogECF)
                {
                    base.GravaLog("Fechamento da Porta : COM" + Porta.ToString());
                }
                // The port number is used only in the log text, since Fechar takes no port.
                return DraberixW32.Porta.Fechar();
            }
            catch
            {
                return false;
            }
        }
    }
}
