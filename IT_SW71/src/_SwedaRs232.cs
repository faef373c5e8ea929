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
                // Fixed serial settings: 9600 baud, no parity, 8 data bits, 1 stop bit.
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
                string str = "";
                int num = 15;
                if (base.LogECF)
                {
                    base.GravaLog(Comando);
                }
                DraberixW32.Porta.Escrever(Comando);
                DraberixW32.Porta.Executar();
                // Up to 15 reads, 500 ms apart, so a silent printer gives up after about 7.5
                // seconds and returns an empty string.
                num = 15;
                while (num > 0)
                {
                    num--;
                    Thread.Sleep(500);
                    str = DraberixW32.Porta.Ler();
                    if (base.LogECF)
                    {
                        base.GravaLog("Retorno : " + str);
                    }
                    // Replies made only of whitespace count as no reply yet, and polling goes on.
                    if (str.Trim() != "")
                    {
                        return str;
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
                return DraberixW32.Porta.Fechar();
            }
            catch
            {
                return false;
            }
        }
    }
}
