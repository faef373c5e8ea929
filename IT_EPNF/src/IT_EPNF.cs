/*
 * Sends text to a receipt printer by overriding the text-output methods of DLL_NF, with every
 * write going through the inherited LD method. The constructor sets the inherited type, kcmsW32
 * and command-string fields that the base class works with. Totaliza builds on Titulo, and the
 * styled methods trim one trailing character before passing a style to LD.
 */
using System;
using System.IO.Ports;
using IT_ABS;
using System.Windows.Forms;
using Kcms.Class;
using System.Management;
using System.Security.Cryptography;

namespace IT_EPNF
{
    /// <summary>
    /// Classe Epson
    /// </summary>
    public class IT_EPNF : IT_ABS.DLL_NF
    {

        #region |  Metodos Construtores  |
        /// <summary>
        /// Sets inherited fields here, so every instance starts with these DualCodGuilhotina and
        /// DualCodGaveta strings.
        /// </summary>
        public IT_EPNF()
        {
            DualTipo = 1; //POG em detrimento da herança
            kcmsW32 = enmKcmsW32.ufdw; //POG em detrimento da herança
            DualCodGuilhotina = "#27#109"; //POG em detrimento da herança
            DualCodGaveta = "#27#112#48#27#48"; //POG em detrimento da herança
        }
        #endregion

        /// <summary>
        /// Any exception from LD propagates, because this method has no catch.
        /// </summary>
        public override bool Titulo(string Texto)
        {
            LD(Texto);
            return true;
        }

        public override bool Totaliza(decimal VlrTotal)
        {

            try
            {
                Traco();
                // An amount of 1234.5 is formatted as "1,234.50" or "1.234,50", depending on the
                // current culture.
                return Titulo("Total :" + ConvertValue.ToString("R$ " + VlrTotal.ToString("#,##0.00"), 33, ' ', System.Windows.Forms.HorizontalAlignment.Right));
            }
            catch
            {
                ExibeErro("Erro na Totalização");
            }
            return false;
        }

        /// <summary>
        /// Imprime o texto em extendido.
        /// </summary>
        /// <param name="Texto"></param>
        /// <returns></returns>
        public override bool Extendido(String Texto)
        {
            try
            {
                // Only one character is removed, so "abc\n\n" becomes "abc\n". A null Texto
                // throws, which the catch turns into a false result.
                if (Texto.EndsWith("\n") || Texto.EndsWith("\0"))
                {
                    Texto = Texto.Substring(0, Texto.Length - 1);
                }
                LD(Texto, _TipoCmdDual.Extendido);
                return true;
            }
            catch
            {
                ExibeErro("Erro ao imprimir: Extendido");
            }
            return false;
        }

        /// <summary>
        /// Imprime o texto em negrito.
        /// </summary>
        /// <param name="Texto"></param>
        /// <returns></returns>
        public virtual bool Negrito(String Texto)
        {
            try
            {
                // Uses the same single-character trim as Extendido.
                if (Texto.EndsWith("\n") || Texto.EndsWith("\0"))
                {
                    Texto = Texto.Substring(0, Texto.Length - 1);
                }
                LD(Texto, _TipoCmdDual.Negrito);
                return true;
            }
            catch
            {
                ExibeErro("Erro ao imprimir: Negrito ");
            }
            return false;
        }

    }
}
