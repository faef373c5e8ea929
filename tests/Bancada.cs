using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A working directory laid out for one driver, with its printer stand-in running, and the
    /// driver created as PdvHost creates it. Each test gets a fresh one.
    /// </summary>
    public sealed class Bancada : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(Bancada).Assembly.Location);
        public readonly string Dir;
        public object Driver;
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly List<Process> processos = new List<Process>();

        public Bancada()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            Dir = Path.Combine(Path.GetTempPath(), "bancada-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public string Journal(string nome) => Path.Combine(Dir, nome);

        public string[] Linhas(string nome) =>
            File.Exists(Journal(nome)) ? File.ReadAllLines(Journal(nome)).Select(l => l.Replace("\u001b", "")).ToArray() : new string[0];

        public void Inicia(string programa, string args, params string[] env)
        {
            var psi = new ProcessStartInfo(programa, args) { UseShellExecute = false, WorkingDirectory = Dir };
            for (int i = 0; i + 1 < env.Length; i += 2)
                psi.EnvironmentVariables[env[i]] = env[i + 1];
            processos.Add(Process.Start(psi));
        }

        /// <summary>The Sweda printer on a serial line: socat's pty pair, port end as ./COM3.</summary>
        public Bancada SwedaSerial(string modelo = "71")
        {
            File.WriteAllText(Path.Combine(Dir, "Convecf.dll"), "");
            Inicia("socat", "pty,raw,echo=0,link=COM3 pty,raw,echo=0,link=printer.pty");
            for (int i = 0; i < 50 && !(File.Exists(Path.Combine(Dir, "COM3")) && File.Exists(Path.Combine(Dir, "printer.pty"))); i++)
                Thread.Sleep(100);
            Inicia(Path.Combine(Bin, "sweda-serial"), "printer.pty", "SWEDA_JOURNAL", Journal("sweda.journal"), "SWEDA_MODEL", modelo);
            return this;
        }

        /// <summary>The Sweda printer inside SWecf.dll, SwedaNet.dll (in this process) or behind the Dos2Win16 helper.</summary>
        public Bancada SwedaLink(string link, string modelo = "71")
        {
            File.WriteAllText(Path.Combine(Dir, "Convecf.dll"), "");
            Environment.SetEnvironmentVariable("SWEDA_JOURNAL", Journal("sweda.journal"));
            Environment.SetEnvironmentVariable("SWEDA_MODEL", modelo);
            switch (link)
            {
                case "swecf":
                    File.Copy(Path.Combine(Bin, "SWecf.dll"), Path.Combine(Dir, "SWecf.dll"));
                    break;
                case "swedanet":
                    File.Copy(Path.Combine(Bin, "SwedaNet.dll"), Path.Combine(Dir, "SwedaNet.dll"));
                    File.WriteAllText(Path.Combine(Dir, "SerSweda.dll"), "");
                    break;
                case "dos2win16":
                    File.WriteAllText(Path.Combine(Dir, "Dos2Win16.log"), "");
                    Directory.CreateDirectory(Path.Combine(Dir, "c:", "temp"));
                    Inicia(Path.Combine(Bin, "sweda-dos2win16"), "c:/temp", "SWEDA_JOURNAL", Journal("sweda.journal"), "SWEDA_MODEL", modelo);
                    break;
            }
            return this;
        }

        /// <summary>A stand-in DLL loaded in this process: its journal goes to this directory.</summary>
        public Bancada Dll(string variavel, string journal, params string[] copias)
        {
            Environment.SetEnvironmentVariable(variavel, Journal(journal));
            for (int i = 0; i + 1 < copias.Length; i += 2)
                File.Copy(Path.Combine(Bin, copias[i]), Path.Combine(Dir, copias[i + 1]));
            return this;
        }

        /// <summary>A receipt printer on ./COM4 (socat's pty) that records the bytes it receives.</summary>
        public Bancada ImpressoraNF()
        {
            IT_ABS.Cfg.PortaNF = "COM4";
            Inicia("socat", "pty,raw,echo=0,link=COM4 OPEN:impressora.bin,creat,append");
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(Dir, "COM4")); i++)
                Thread.Sleep(100);
            return this;
        }

        /// <summary>What the receipt printer received so far.</summary>
        public string Impresso()
        {
            Thread.Sleep(300);
            return File.Exists(Journal("impressora.bin")) ? System.Text.Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Journal("impressora.bin"))) : "";
        }

        public Bancada Cria(string assembly, string classe)
        {
            Driver = PdvHost.Program.Carrega(assembly, classe);
            return this;
        }

        /// <summary>Runs host command lines as PdvHost does and returns what it would print for each.</summary>
        public string[] Roda(params string[] linhas) => linhas.Select(l => PdvHost.Program.Executa(Driver, l)).ToArray();

        public string Roda(string linha) => PdvHost.Program.Executa(Driver, linha);

        /// <summary>Runs one command line; the test fails if it has not answered within the time.</summary>
        public string RodaAte(int segundos, string linha)
        {
            var t = System.Threading.Tasks.Task.Run(() => Roda(linha));
            Assert.True(t.Wait(segundos * 1000), linha + ": no answer in " + segundos + " s");
            return t.Result;
        }

        public void Dispose()
        {
            foreach (var p in processos)
            {
                try { p.Kill(); p.WaitForExit(2000); } catch { }
            }
            Environment.CurrentDirectory = cwd;
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
