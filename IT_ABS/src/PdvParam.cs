namespace PdvParam
{
    /// <summary>The host's settings that the drivers read; the host may change any of them.</summary>
    public static class PdvParam
    {
        // Sweda: non-fiscal document header (entrada/saida) and totalizer indexes.
        public static int SwEntrada = 1;
        public static int SwSaida = 2;
        public static int SwSangria = 1;
        public static int SwSuprimento = 2;
        public static int SwContraVale = 3;

        /// <summary>"S" turns the printers' communication log on.</summary>
        public static string LogEcf = "N";

        /// <summary>Printer codes for the rates; empty leaves each driver's built-in code.</summary>
        public static string TA = "", TB = "", TC = "", TD = "", TE = "", TF = "", I = "", N = "", F = "";

        // Urano: whether card and other payments print a linked slip.
        public static bool UrVincCartao = true;
        public static bool UrVincOutros = false;

        public static bool LogDataRegis = false;
    }
}
