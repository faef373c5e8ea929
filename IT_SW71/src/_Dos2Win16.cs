/*
 * Exchanges commands with an outside process through files in c:\temp rather than a port. Each
 * command is written to sw_envia.tmp and copied to sw_envia.cmd. The code then waits for
 * sw_envia.cmd to be removed and polls sw_resp.cmd until it reads a non-empty reply. ApagaArquivos
 * clears the exchange files before and after each exchange, keeping the last command and reply as
 * .tmp2 and .cmd2 copies. Opening and closing ignore the port number and only clear files.
 */
namespace IT_SW71
{
    using System.IO;
    using System.Threading;
    using Kcms.Functions;

    public class _Dos2Win16 : _AbsSweda
    {
        /// <summary>
        /// The first exception ends the cleanup silently, so any file after the failing step stays
        /// in place.
        /// </summary>
        private void ApagaArquivos()
        {
            try
            {
                if (File.Exists(@"c:\temp\sw_envia.cmd"))
                {
                    File.Delete(@"c:\temp\sw_envia.cmd");
                }
                if (File.Exists(@"c:\temp\sw_envia.tmp"))
                {
                    File.Copy(@"c:\temp\sw_envia.tmp", @"c:\temp\sw_envia.tmp2", true);
                    File.Delete(@"c:\temp\sw_envia.tmp");
                }
                if (File.Exists(@"c:\temp\sw_resp.cmd"))
                {
                    File.Copy(@"c:\temp\sw_resp.cmd", @"c:\temp\sw_resp.cmd2", true);
                    File.Delete(@"c:\temp\sw_resp.cmd");
                }
                if (File.Exists(@"c:\temp\sw_resp.tmp"))
                {
                    File.Delete(@"c:\temp\sw_resp.tmp");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clearing here means a reply left over from an earlier session is not read as the answer
        /// to the first command.
        /// </summary>
        public override bool AbrirPorta(int Porta)
        {
            this.ApagaArquivos();
            return true;
        }

        public override string EnviarComando(string Comando)
        {
            try
            {
                // Spins with no delay until any pending command file is gone, so a new command
                // never overwrites one not yet taken.
                while (File.Exists(@"c:\temp\sw_envia.cmd"))
                {
                }
                this.ApagaArquivos();
                // Retries until the .tmp file exists and has been copied. The .cmd copy is made last
                // so the helper sees a finished command; a failed copy drops the .tmp file so that
                // both are made again.
                while (!File.Exists(@"c:\temp\sw_envia.tmp"))
                {
                    try
                    {
                        // A space is always added after the command text.
                        Files.Write(@"c:\temp\sw_envia.tmp", Comando + " ");
                        File.Copy(@"c:\temp\sw_envia.tmp", @"c:\temp\sw_envia.cmd", true);
                    }
                    catch
                    {
                        if (File.Exists(@"c:\temp\sw_envia.tmp"))
                        {
                            File.Delete(@"c:\temp\sw_envia.tmp");
                        }
                    }
                }
                // Its removal is the only sign the command was taken.
                while (File.Exists(@"c:\temp\sw_envia.cmd"))
                {
                }
                Thread.Sleep(500);
                string resposta = "";
                // The loop ends only once the read leaves resposta non-empty, and read errors are
                // retried.
                while (resposta == "")
                {
                    try
                    {
                        if (File.Exists(@"c:\temp\sw_resp.cmd"))
                        {
                            Files.Read(@"c:\temp\sw_resp.cmd", ref resposta);
                        }
                    }
                    catch
                    {
                    }
                }
                // Without this clear, the next exchange would at once reread this same reply file.
                this.ApagaArquivos();
                return resposta;
            }
            catch
            {
                return "";
            }
        }

        public override bool FecharPorta(int Porta)
        {
            this.ApagaArquivos();
            return true;
        }
    }
}
