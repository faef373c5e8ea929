/*
 * Wraps an inherited fiscal-printer driver so that its port opens on demand before a command and
 * closes after each operation that finishes a document or report. SWC checks the PortaAberta flag
 * and reopens the remembered port before forwarding. KCMS_AbrirPorta records the port name and
 * whether it opened, and KCMS_FecharPorta clears the flag. The finishing overrides run the base
 * operation first, then close the port, and return the base result whatever the close returns.
 * Reading the coupon subtotal polls the device up to five times and parses a fixed offset in its
 * reply.
 */
using System;
using System.Collections.Generic;
namespace IT_SWST100
{
    public class IT_SWST100 : IT_SW71.IT_SW71
    {
        /// <summary>
        /// Port name from the last KCMS_AbrirPorta call, reused to reopen in SWC and to close after
        /// each finishing operation.
        /// </summary>
        private string Porta = "";
        private bool PortaAberta = false;

        protected override string SWC(string Comando)
        {
            // A failed open is not checked: the command is still forwarded, and the flag stays
            // false so the next command tries to open again.
            if(!PortaAberta)
            {
                this.KCMS_AbrirPorta(Porta);
            }

            return base.SWC(Comando);
        }

        public override bool KCMS_AbrirPorta(string porta)
        {
            Porta = porta;
            // The flag mirrors the base result, so a failed open leaves it false.
            PortaAberta = base.KCMS_AbrirPorta(porta);
            return PortaAberta;
        }

        public override bool KCMS_LerValor(IT_ABS.DLL_IMP._TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                if (TipoValor == IT_ABS.DLL_IMP._TipoValor.SUBTOTAL_CUPOM)
                {
                    // Up to five attempts; if no reply contains the marker, the loop ends and the
                    // method returns false with Valor left at 0.
                    for (int i = 0; i < 5; i++)
                    {
                        Valor = 0;
                        string msg = SWC("27H");
                        if (msg.IndexOf(".+C") != -1)
                        {
                            // Drops everything before the marker so the fixed offset below counts
                            // from it.
                            msg = msg.Remove(0, msg.IndexOf(".+C"));
                            try
                            {
                                // The subtotal is read as six characters starting 72 characters
                                // after the marker, with two implied decimals. A field that is too
                                // short or not numeric yields 0, and the call still returns true.
                                Valor = Convert.ToDecimal(msg.Substring(72, 6)) / 100;
                            }
                            catch
                            {
                                Valor = 0;
                            }
                            return true;
                        }
                    }
                }
                else if (TipoValor == IT_ABS.DLL_IMP._TipoValor.STATUS_DOCUMENTO)
                {
                    // Returns true without querying the device and leaves Valor unchanged; the
                    // STATUS_ECF branch does the same.
                    return true;
                }
                else if (TipoValor == IT_ABS.DLL_IMP._TipoValor.STATUS_ECF)
                {
                    return true;
                }
                else
                {
                    return base.KCMS_LerValor(TipoValor, ref Valor);
                }
            }
            catch
            {
                // Any exception from the device call or the base read ends here, and the method
                // returns false.
                this.ExibeErro("KCMS_LerValor");
            }
            return false;
        }

        public override bool KCMS_FecharPorta(string porta)
        {
            // The flag is cleared before the base close, so the next SWC reopens even if closing
            // fails.
            PortaAberta = false;
            return base.KCMS_FecharPorta(porta);
        }

        public override bool KCMS_FechamentoEspecial()
        {
            bool ret = base.KCMS_FechamentoEspecial();
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_CancelarCupom()
        {
            bool ret = base.KCMS_CancelarCupom();
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            bool ret = base.KCMS_FecharCupom(MensagemPromocional);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            bool ret = base.KCMS_EmitirRelatGerencial(Linhas);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Delegates with one installment.
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            // Prints the lines through the base management-report routine; NrCupom and NrParcelas
            // do not reach it.
            bool ret = base.KCMS_EmitirRelatGerencial(Linhas);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_ContraVale(decimal Valor)
        {
            List<string> Linhas = new List<string>();
            Linhas.Add("----------------------------------------");
            Linhas.Add("             CONTRA VALE                ");
            Linhas.Add("----------------------------------------");
            // Formats with a thousands separator and two decimals in the current culture, e.g.
            // 1234.5 becomes "1,234.50" under en-US.
            Linhas.Add("VALOR : " + Valor.ToString("#,##0.00"));
            // Calls this class's override, which already closes the port, so the following close
            // only clears the flag again.
            bool ret = this.KCMS_EmitirRelatGerencial(Linhas);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_Sangria(decimal Valor)
        {
            List<string> Linhas = new List<string>();
            Linhas.Add("----------------------------------------");
            Linhas.Add("               SANGRIA                  ");
            Linhas.Add("----------------------------------------");
            Linhas.Add("VALOR : " + Valor.ToString("#,##0.00"));
            // As in the counter voucher, the report override closes the port before this method's
            // own close.
            bool ret = this.KCMS_EmitirRelatGerencial(Linhas);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_Suprimento(decimal Valor)
        {
            List<string> Linhas = new List<string>();
            Linhas.Add("----------------------------------------");
            Linhas.Add("              SUPRIMENTO                ");
            Linhas.Add("----------------------------------------");
            Linhas.Add("VALOR : " + Valor.ToString("#,##0.00"));
            bool ret = this.KCMS_EmitirRelatGerencial(Linhas);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_LeituraX()
        {
            bool ret = base.KCMS_LeituraX();
            this.KCMS_FecharPorta(Porta);
            return ret;
        }

        public override bool KCMS_ReducaoZ(DateTime DataHora, ref ClsSerializar.MapaResumo MP)
        {
            // The base result is kept and returned after the port is closed, whatever the close
            // returns.
            bool ret = base.KCMS_ReducaoZ(DataHora, ref MP);
            this.KCMS_FecharPorta(Porta);
            return ret;
        }
    }
}
