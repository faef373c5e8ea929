using System;
using System.Globalization;

namespace Kcms.Class
{
    public enum enmCalcType
    {
        MidpointAwayFromZero
    }

    /// <summary>
    /// Conversions between the drivers' values and the fixed-width text the printers take and give.
    /// Amounts in text use the comma as the decimal point ("dddddddddd,cc"), whatever the culture.
    /// An instance wraps one reply; its conversions give 0, false or DateTime.MinValue for "".
    /// </summary>
    public class ConvertValue
    {
        private static readonly NumberFormatInfo Virgula = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };
        private static readonly string[] Datas = { "dd/MM/yy", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss" };

        private readonly string valor;

        public ConvertValue(string Valor)
        {
            valor = Valor ?? "";
        }

        public int ToInt()
        {
            return ToInt(valor);
        }

        public decimal ToDecimal()
        {
            return ToDecimal(valor);
        }

        public DateTime ToDateTime()
        {
            return ToDateTime(valor);
        }

        /// <summary>"1", "S" and "true" are true.</summary>
        public bool ToBool()
        {
            string v = valor.Trim().ToUpper();
            return v == "1" || v == "S" || v == "TRUE";
        }

        public override string ToString()
        {
            return valor;
        }

        /// <summary>The text, or "" for null.</summary>
        public static string ToString(string Texto)
        {
            return Texto ?? "";
        }

        /// <summary>The text cut or padded with spaces on the right to exactly Tamanho characters.</summary>
        public static string ToString(string Texto, int Tamanho)
        {
            return ToString(Texto, Tamanho, ' ');
        }

        public static string ToString(string Texto, int Tamanho, char Preenche)
        {
            string t = Texto ?? "";
            return t.Length > Tamanho ? t.Substring(0, Tamanho) : t.PadRight(Tamanho, Preenche);
        }

        /// <summary>The text cut to Tamanho, or padded with Preenche on the side the alignment leaves free.</summary>
        public static string ToString(string Texto, int Tamanho, char Preenche, System.Windows.Forms.HorizontalAlignment Alinhamento)
        {
            string t = Texto ?? "";
            if (t.Length >= Tamanho)
                return t.Substring(0, Tamanho);
            switch (Alinhamento)
            {
                case System.Windows.Forms.HorizontalAlignment.Right: return t.PadLeft(Tamanho, Preenche);
                case System.Windows.Forms.HorizontalAlignment.Center: return t.PadLeft((Tamanho + t.Length) / 2, Preenche).PadRight(Tamanho, Preenche);
                default: return t.PadRight(Tamanho, Preenche);
            }
        }

        /// <summary>The amount with two implied decimals, as ToString(Valor, 2, Tamanho).</summary>
        public static string ToString(decimal Valor, int Tamanho)
        {
            return ToString(Valor, 2, Tamanho);
        }

        /// <summary>
        /// The amount rounded half away from zero to Decimais places, written as digits only with the
        /// decimals implied, left-padded with zeros to Tamanho: (1.5m, 2, 6) gives "000150".
        /// </summary>
        public static string ToString(decimal Valor, int Decimais, int Tamanho)
        {
            decimal v = Math.Abs(Math.Round(Valor, Decimais, MidpointRounding.AwayFromZero));
            for (int i = 0; i < Decimais; i++)
                v *= 10;
            return decimal.Truncate(v).ToString("0", CultureInfo.InvariantCulture).PadLeft(Tamanho, '0');
        }

        /// <summary>The number left-padded with zeros to Tamanho digits.</summary>
        public static string ToString(int Valor, int Tamanho)
        {
            return Valor.ToString(CultureInfo.InvariantCulture).PadLeft(Tamanho, '0');
        }

        /// <summary>Reads "1234,56" (a dot groups thousands); "" is 0.</summary>
        public static decimal ToDecimal(string Valor)
        {
            if (string.IsNullOrWhiteSpace(Valor))
                return 0;
            return decimal.Parse(Valor.Trim(), NumberStyles.Number, Virgula);
        }

        public static decimal ToDecimal(decimal Valor, enmCalcType Tipo, int Decimais)
        {
            return Math.Round(Valor, Decimais, MidpointRounding.AwayFromZero);
        }

        /// <summary>Reads digits such as "0042"; "" is 0.</summary>
        public static int ToInt(string Valor)
        {
            if (string.IsNullOrWhiteSpace(Valor))
                return 0;
            return int.Parse(Valor.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "dd/MM/yy" or "dd/MM/yyyy"; "" is DateTime.MinValue.</summary>
        public static DateTime ToDateTime(string Valor)
        {
            if (string.IsNullOrWhiteSpace(Valor))
                return DateTime.MinValue;
            return DateTime.ParseExact(Valor.Trim(), Datas, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
