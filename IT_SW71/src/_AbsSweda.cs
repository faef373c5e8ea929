/*
 * Declares the contract every transport fills (open a port, send a command and return its reply,
 * close the port), with a shared helper that writes log text to a file per day in the working
 * directory.
 */
namespace IT_SW71
{
    using System;
    using System.IO;
    using Kcms.Functions;

    public abstract class _AbsSweda
    {
        public bool LogECF = false;

        protected _AbsSweda()
        {
        }

        public void GravaLog(string xMsg)
        {
            string path = Directory.GetCurrentDirectory() + @"\Sweda" + DateTime.Now.ToString("ddMMyyyy") + ".log";
            Files.Write(path, xMsg, true);
        }

        public abstract bool AbrirPorta(int Porta);
        public abstract string EnviarComando(string Comando);
        public abstract bool FecharPorta(int Porta);
    }
}
