using System;
using System.IO;
using Kcms.Functions;

namespace IT_ABS
{
    /// <summary>
    /// The drivers' error log: each error is one dated line in Erros.log in the working
    /// directory, where the user can read it.
    /// </summary>
    public class DLL_Logs
    {
        public static string Arquivo
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "Erros.log"); }
        }

        public static void AddErro(string Erro)
        {
            try
            {
                Files.Write(Arquivo, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + Erro, true);
            }
            catch
            {
            }
        }
    }

    /// <summary>Settings the host gives the drivers.</summary>
    public static class Cfg
    {
        /// <summary>Where KCMS_Nfp writes the day's NFP file.</summary>
        public static string ArqNfpLocal = Path.Combine(Directory.GetCurrentDirectory(), "NFP.txt");

        /// <summary>The non-fiscal receipt printer's serial port and its settings.</summary>
        public static string PortaNF = "COM4";
        public static string ConfigPortaNF = "9600,n,8,1";

        /// <summary>Decimals of the unit price sent to the printer.</summary>
        public static int NrCasasVlrUnit = 2;
    }
}
