using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using ClsSerializar;
using IT_ABS;
using Kcms.Class;
using Xunit;

namespace Tests
{
    public class ConvertValueTests
    {
        public ConvertValueTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        [Fact]
        public void TextIsCutOrPaddedToItsWidth()
        {
            Assert.Equal("ABC  ", ConvertValue.ToString("ABC", 5));
            Assert.Equal("ABCDE", ConvertValue.ToString("ABCDEFG", 5));
            Assert.Equal("       ", ConvertValue.ToString(" ", 7));
            Assert.Equal("     ", ConvertValue.ToString(null, 5));
            Assert.Equal("", ConvertValue.ToString((string)null));
            Assert.Equal("123.....", ConvertValue.ToString("123", 8, '.'));
        }

        [Fact]
        public void AmountsAreDigitsWithImpliedDecimalsRoundedAwayFromZero()
        {
            Assert.Equal("000001500", ConvertValue.ToString(1.5m, 3, 9));
            Assert.Equal("000000000101", ConvertValue.ToString(1.005m, 2, 12));
            Assert.Equal("0250", ConvertValue.ToString(2.5m, 2, 4));
            Assert.Equal(ConvertValue.ToString(12.34m, 2, 12), ConvertValue.ToString(12.34m, 12));
            Assert.Equal("0042", ConvertValue.ToString(42, 4));
            Assert.Equal(1.01m, ConvertValue.ToDecimal(3 * 0.335m, enmCalcType.MidpointAwayFromZero, 2));
        }

        [Fact]
        public void RepliesAreReadWithTheCommaAsDecimalPoint()
        {
            Assert.Equal(1234.56m, ConvertValue.ToDecimal("0000001234,56"));
            Assert.Equal(1234.56m, ConvertValue.ToDecimal("1.234,56"));
            Assert.Equal(7, ConvertValue.ToInt("0007"));
            Assert.Equal(new DateTime(2026, 12, 14), ConvertValue.ToDateTime("14/12/26"));
            Assert.Equal(new DateTime(2026, 12, 14), ConvertValue.ToDateTime("14/12/2026"));
        }

        [Fact]
        public void AnEmptyReplyConvertsWithoutThrowing()
        {
            var vazio = new ConvertValue("");
            Assert.Equal(0, vazio.ToInt());
            Assert.Equal(0m, vazio.ToDecimal());
            Assert.Equal(DateTime.MinValue, vazio.ToDateTime());
            Assert.False(vazio.ToBool());
            Assert.Equal("", vazio.ToString());
            Assert.True(new ConvertValue("1").ToBool());
            Assert.Equal(12.5m, new ConvertValue("12,50").ToDecimal());
        }

        [Fact]
        public void MapaResumoKeepsWhatItIsGiven()
        {
            var mp = new MapaResumo();
            var v = new decimal[30];
            for (int i = 0; i < 30; i++) v[i] = i + 0.5m;
            Assert.True(mp.PreencheMapaResumo(new DateTime(2026, 12, 14), 1, 2, 3, 4, 5, 6,
                v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14],
                v[15], v[16], v[17], v[18], v[19], v[20], v[21], v[22], v[23], v[24], v[25], v[26], v[27], v[28], v[29]));
            Assert.Equal(new DateTime(2026, 12, 14), mp.DataMovimento);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, mp.Contadores);
            Assert.Equal(v, mp.Valores);
        }

        [Fact]
        public void PortaReadsBaudParityDataAndStopBits()
        {
            SerialPort p = DraberixW32.Porta.CriaPorta("COM3", "9600,n,8,1");
            Assert.Equal("COM3", p.PortName);
            Assert.Equal(9600, p.BaudRate);
            Assert.Equal(Parity.None, p.Parity);
            Assert.Equal(8, p.DataBits);
            Assert.Equal(StopBits.One, p.StopBits);
            p = DraberixW32.Porta.CriaPorta("COM1", "19200,e,7,2");
            Assert.Equal(Parity.Even, p.Parity);
            Assert.Equal(StopBits.Two, p.StopBits);
            Assert.Throws<ArgumentException>(() => DraberixW32.Porta.CriaPorta("COM1", "9600,x,8,1"));
        }
    }
}
