/*
 * Runs one sale through FiscalPrinterBridge's ECF32M.DLL entry points, then another through
 * ECFAFRAC's, printing each call's return value next to its name. The bridge sequence opens, opens
 * a receipt, sells an item, totals, pays, closes the receipt, takes an X reading and closes. The
 * ECFAFRAC sequence opens COM1, opens a receipt and reads the state text while it is open, then
 * sells, pays, closes the receipt and closes the port. Main returns 0 whatever the calls answer.
 */
using System;
using IT_DBIF113;

namespace Dbif113
{
    /// <summary>A receipt opened, sold and closed through each of IT_DBIF113's bindings, then an X reading; ECFAFRAC's state read with it open.</summary>
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine("FiscalPrinterBridge (ECF32M.DLL)");
            Console.WriteLine("  OpenCif = {0}", FiscalPrinterBridge.OpenCif());
            Console.WriteLine("  AbreCupomFiscal = {0}", FiscalPrinterBridge.AbreCupomFiscal());
            Console.WriteLine("  VendaItemStr = {0}", FiscalPrinterBridge.VendaItemStr("0", "002000", "00000001050", "T01", "%", "0000", "un", "7891000100103", "1", "ARROZ 5KG", ""));
            Console.WriteLine("  TotCupomSemDescAcres = {0}", FiscalPrinterBridge.TotCupomSemDescAcres());
            Console.WriteLine("  Pagamento = {0}", FiscalPrinterBridge.Pagamento("00", "000000000002100", '0'));
            Console.WriteLine("  FechaCupomFiscal = {0}", FiscalPrinterBridge.FechaCupomFiscal("S020", "Obrigado"));
            Console.WriteLine("  LeituraX = {0}", FiscalPrinterBridge.LeituraX('0'));
            // CloseCif's result is not printed; the ECFAFRAC sequence starts right after it.
            FiscalPrinterBridge.CloseCif();
            Console.WriteLine("ECFAFRAC (ECFAFRAC.dll)");
            Console.WriteLine("  AFRAC_AbrirPorta = {0}", ECFAFRAC.AFRAC_AbrirPorta("COM1"));
            Console.WriteLine("  AFRAC_AbrirCupom = {0}", ECFAFRAC.AFRAC_AbrirCupom());
            // Buffer of capacity 256 that AFRAC_VerificarEstado fills; it is printed beside the
            // return code.
            var estado = new System.Text.StringBuilder(256);
            Console.WriteLine("  AFRAC_VerificarEstado = {0} ({1})", ECFAFRAC.AFRAC_VerificarEstado(estado), estado);
            Console.WriteLine("  AFRAC_VenderItem = {0}", ECFAFRAC.AFRAC_VenderItem("7891000100103", "ARROZ 5KG", "2", "10,50", "D", "$", "0", "21,00", "T01", "UN", "S"));
            Console.WriteLine("  AFRAC_FormaPagamento = {0}", ECFAFRAC.AFRAC_FormaPagamento("Dinheiro", "01", "21,00", ""));
            Console.WriteLine("  AFRAC_FecharCupom = {0}", ECFAFRAC.AFRAC_FecharCupom("N", "N"));
            Console.WriteLine("  AFRAC_FecharPorta = {0}", ECFAFRAC.AFRAC_FecharPorta());
            return 0;
        }
    }
}
