using System;

namespace ClsSerializar
{
    /// <summary>
    /// The day's summary a driver reads from its printer (for the map and before a Z reduction):
    /// the movement date, six counters and thirty amounts, in the order the driver gives them.
    /// </summary>
    [Serializable]
    public class MapaResumo
    {
        public DateTime DataMovimento;
        public int[] Contadores = new int[0];
        public decimal[] Valores = new decimal[0];

        public bool PreencheMapaResumo(DateTime Data,
            int C1, int C2, int C3, int C4, int C5, int C6,
            decimal V1, decimal V2, decimal V3, decimal V4, decimal V5, decimal V6, decimal V7, decimal V8, decimal V9, decimal V10,
            decimal V11, decimal V12, decimal V13, decimal V14, decimal V15, decimal V16, decimal V17, decimal V18, decimal V19, decimal V20,
            decimal V21, decimal V22, decimal V23, decimal V24, decimal V25, decimal V26, decimal V27, decimal V28, decimal V29, decimal V30)
        {
            DataMovimento = Data;
            Contadores = new[] { C1, C2, C3, C4, C5, C6 };
            Valores = new[] { V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13, V14, V15, V16, V17, V18, V19, V20,
                V21, V22, V23, V24, V25, V26, V27, V28, V29, V30 };
            return true;
        }
    }
}
