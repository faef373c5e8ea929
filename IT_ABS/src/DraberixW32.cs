/*
 * Wraps one serial port for the whole process, for drivers that talk to a printer directly. Abrir
 * builds and opens the port from a name and a settings string. Escrever queues text, Executar
 * sends the queue in one write, Ler drains whatever has arrived, and Fechar releases the port. The
 * port and the queue are static, so every caller shares them, and opening a second port closes the
 * first.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace IT_ABS
{
    public static class DraberixW32
    {
        /// <summary>
        /// The serial port the drivers share. Escrever collects text, Executar sends it, Ler returns
        /// what has arrived so far ("" when nothing has).
        /// </summary>
        public static class Porta
        {
            private static SerialPort port;
            private static StringBuilder pendente = new StringBuilder();

            /// <summary>Opens Nome ("COM3") with Config as "baud,parity,data bits,stop bits" ("9600,n,8,1").</summary>
            public static bool Abrir(string Nome, string Config)
            {
                // Any earlier port is closed first and the queue is cleared after opening, so no
                // text meant for the previous port is sent to the new one.
                Fechar();
                port = CriaPorta(Nome, Config);
                port.Open();
                pendente.Clear();
                return port.IsOpen;
            }

            public static SerialPort CriaPorta(string Nome, string Config)
            {
                // Fewer than four fields, or a non-numeric baud rate or data-bit count, throws
                // here, as do the parity and stop-bit defaults below; the port is built but not
                // opened.
                string[] p = Config.Split(',');
                SerialPort sp = new SerialPort(Nome, int.Parse(p[0].Trim()));
                switch (p[1].Trim().ToLower())
                {
                    case "n": sp.Parity = Parity.None; break;
                    case "e": sp.Parity = Parity.Even; break;
                    case "o": sp.Parity = Parity.Odd; break;
                    case "m": sp.Parity = Parity.Mark; break;
                    case "s": sp.Parity = Parity.Space; break;
                    default: throw new ArgumentException("Paridade inválida: " + p[1]);
                }
                sp.DataBits = int.Parse(p[2].Trim());
                switch (p[3].Trim())
                {
                    case "1": sp.StopBits = StopBits.One; break;
                    case "1.5": sp.StopBits = StopBits.OnePointFive; break;
                    case "2": sp.StopBits = StopBits.Two; break;
                    default: throw new ArgumentException("Stop bits inválido: " + p[3]);
                }
                // Text written and read is converted through this fixed code page.
                sp.Encoding = Encoding.GetEncoding(28591);
                return sp;
            }

            public static void Escrever(string Texto)
            {
                pendente.Append(Texto);
            }

            public static void Executar()
            {
                string texto = pendente.ToString();
                // The queue is emptied before the write, so its text is never sent twice, even if
                // Write throws.
                pendente.Clear();
                port.Write(texto);
            }

            public static string Ler()
            {
                if (port == null || !port.IsOpen)
                    return "";
                return port.ReadExisting() ?? "";
            }

            public static bool Fechar()
            {
                if (port == null)
                    return true;
                if (port.IsOpen)
                    port.Close();
                port = null;
                return true;
            }
        }
    }
}
