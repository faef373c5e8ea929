/*
 * Opens DLL2EFC3 on the port given as the first argument (COM1 by default), sells one item, reads
 * two registers, cancels the sale and closes, printing each return value.
 */
using System;
using IT_UR2;

namespace Urano2
{
    /// <summary>A few DLL2EFC3 calls: open, a sale item, register reads, cancel the sale, close.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string porta = args.Length > 0 ? args[0] : "COM1";
            Console.WriteLine("InicializaDLL({0}) = {1}", porta, DLL2EFC3.InicializaDLL(porta));
            Console.WriteLine("COO (registrador 18) = {0}", DLL2EFC3.RetRegistrador("18"));
            Console.WriteLine("VendaItem = {0}", DLL2EFC3.VendaItem("7891000100103", "ARROZ 5KG", "2.000", "1050", "00", "UN", "0"));
            Console.WriteLine("Subtotal (registrador 00) = {0}", DLL2EFC3.RetRegistrador("00"));
            Console.WriteLine("CancelaVenda = {0}", DLL2EFC3.CancelaVenda(" "));
            Console.WriteLine("FinalizaDLL = {0}", DLL2EFC3.FinalizaDLL());
            return 0;
        }
    }
}
