using System.IO;
using System.Text;
using System.Threading;

namespace Kcms.Functions
{
    public static class Utils
    {
        /// <summary>Waits the given number of seconds.</summary>
        public static void Sleep(int Segundos)
        {
            Thread.Sleep(Segundos * 1000);
        }
    }

    /// <summary>Text files in UTF-8, one line for each Write.</summary>
    public static class Files
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>Adds Texto as a line at the end of the file.</summary>
        public static void Write(string Arquivo, string Texto)
        {
            Write(Arquivo, Texto, true);
        }

        /// <summary>Adds Texto as a line at the end of the file, or replaces the file when Acrescenta is false.</summary>
        public static void Write(string Arquivo, string Texto, bool Acrescenta)
        {
            if (Acrescenta)
                File.AppendAllText(Arquivo, Texto + "\r\n", Utf8);
            else
                File.WriteAllText(Arquivo, Texto + "\r\n", Utf8);
        }

        /// <summary>Puts the whole file in Texto.</summary>
        public static void Read(string Arquivo, ref string Texto)
        {
            Texto = File.ReadAllText(Arquivo, Utf8);
        }
    }
}
