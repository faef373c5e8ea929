/*
 * Starts the Windows on-screen keyboard when the first argument is "open", and kills running osk
 * processes for any other argument.
 */
namespace OpenOks {
    class Program {
        static void Main(string[] args) {
            // With no arguments the program exits without doing anything.
            if (args.Length >= 1) {

                var acao = args[0];

                // The comparison is case-sensitive, so "Open" closes the keyboard instead.
                if (acao == "open") {
                    exibeTecladoVirtual();
                }
                else {
                    fechaTecladoVirtual();
                }
            }
        }

        static void exibeTecladoVirtual() {

            System.Diagnostics.Process.Start("osk.exe");

        }

        static void fechaTecladoVirtual() {
            try {
                System.Diagnostics.Process[] processList = System.Diagnostics.Process.GetProcessesByName("osk");
                foreach (System.Diagnostics.Process tp in processList)
                    tp.Kill();

            }
            catch {
                // A failure while killing one process ends the loop, so any later osk processes
                // keep running.
                return;
            }
        }

    }
}
