/*
 * Drives a fiscal receipt printer through a text command protocol, turning most point-of-sale
 * requests (open and close a coupon, sell, pay, reports, cash in and out) into commands sent
 * through SendCommand and SWC. SWC wraps each command as ESC + "." + command + "}" and hands it to
 * the driver object that InicializaSweda picked from the files found in the working directory.
 * Replies count as failures when they contain ".-"; readings are cut from fixed offsets after
 * dropping everything before ".+C" or "+". Var keeps the configured document ids and the last
 * coupon's number and payment method, so KCMS_PagandoCupom must run before KCMS_EmitirDocVinculado
 * for the voucher to carry that payment method. Consumer data stored by KCMS_IdentificaConsumidor
 * is read when the next coupon opens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using IT_ABS;
using Kcms.Functions;
using Kcms.Class;
using ClsSerializar;

namespace IT_SW71
{
    /// <summary>
    /// Most overrides catch exceptions, log them through ExibeErro and return false, so callers
    /// learn of failures from the bool result rather than from exceptions.
    /// </summary>
    public class IT_SW71 : DLL_IMP
    {
        /// <summary>
        /// SessionState is a struct held in this field, so its members and the nested UltimoCupom
        /// are updated in place; the constructor fills the ids once from PdvParam.
        /// </summary>
        protected SessionState Var;

        private DLL_Logs MSG;
        /// <summary>
        /// Win32 BlockInput; SWC calls it with false so that keyboard and mouse input work while
        /// the operator answers the retry dialog.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "BlockInput")]
        public static extern void BlockInput(bool ABlockInput);

        /// <summary>
        /// NrCupom is written by KCMS_AbrirCupom. FormaPGTO is written by KCMS_PagandoCupom and
        /// read back by KCMS_EmitirDocVinculado.
        /// </summary>
        protected struct _UltimoCupom
        {
            public int NrCupom;
            public int FormaPGTO;
        }

        /// <summary>
        /// The ids are formatted with "00" in DocNaoVinculado: IdEntrada and IdSaida are used as
        /// the header id, and the other three as the document id.
        /// </summary>
        protected struct SessionState
        {
            public int IdEntrada;
            public int IdSaida;
            public int IdSangria;
            public int IdSuprimento;
            public int IdContraVale;
            public _UltimoCupom UltimoCupom;
        }

        /// <summary>
        /// Assigned by InicializaSweda in the constructor and again on each KCMS_AbrirPorta that
        /// finds Convecf.dll; every command goes through it.
        /// </summary>
        private _AbsSweda SwedaDrv = null;

        /// <summary>
        /// LogECF must be set before InicializaSweda, because each driver constructor receives the
        /// flag derived from it.
        /// </summary>
        public IT_SW71()
        {
            MSG = new DLL_Logs();
            Var.IdSangria = PdvParam.PdvParam.SwSangria;
            Var.IdSuprimento = PdvParam.PdvParam.SwSuprimento;
            Var.IdContraVale = PdvParam.PdvParam.SwContraVale;
            Var.IdEntrada = PdvParam.PdvParam.SwEntrada;
            Var.IdSaida = PdvParam.PdvParam.SwSaida;
            LogECF = PdvParam.PdvParam.LogEcf.ToString();
            InicializaSweda();
        }

        /// <summary>
        /// Driver choice follows a fixed priority: Dos2Win16.log, then SWecf.dll, then SerSweda.dll
        /// together with SwedaNet.dll (both are needed), and otherwise the serial driver. The log
        /// flag is true only when LogECF upper-cases to "S", so "s" also turns it on.
        /// </summary>
        private void InicializaSweda()
        {
            SwedaDrv = null;
            if (File.Exists(Directory.GetCurrentDirectory() + "\\Dos2Win16.log"))
            {
                SwedaDrv = new _Dos2Win16();
            }
            else if (File.Exists(Directory.GetCurrentDirectory() + "\\SWecf.dll"))
            {
                SwedaDrv = new _SWecf(LogECF.ToUpper() == "S");
            }
            else if (File.Exists(Directory.GetCurrentDirectory() + "\\SerSweda.dll") &&
                File.Exists(Directory.GetCurrentDirectory() + "\\SwedaNet.dll"))
            {
                SwedaDrv = new _SerSweda(LogECF.ToUpper() == "S");
            }
            else
            {
                SwedaDrv = new _SwedaRs232(LogECF.ToUpper() == "S");
            }
        }

        #region Funcoes Especificas do SW71

        /// <summary>
        /// Maps the program's payment codes 1 to 5 onto the printer's two-digit codes, for example
        /// 2 → "04" and 3 → "02". Any other value, including 0 for a coupon with no recorded
        /// payment, keeps the "01" set before the switch.
        /// </summary>
        protected virtual string ConvertFormaPGTO(int CodFormaPGTO)
        {
            string NewFormaPGTO = "";
            try
            {
                NewFormaPGTO = "01";
                switch (CodFormaPGTO)
                {
                    case 1: NewFormaPGTO = "01"; break;
                    case 2: NewFormaPGTO = "04"; break;
                    case 3: NewFormaPGTO = "02"; break;
                    case 4: NewFormaPGTO = "03"; break;
                    case 5: NewFormaPGTO = "05"; break;
                }
            }
            catch
            {
                ExibeErro("ConvertFormaPGTO");
            }
            return NewFormaPGTO;
        }

        /// <summary>
        /// The configured code from PdvParam wins. If it is empty or the lookup throws, built-in
        /// defaults follow, and an unknown name ends at "T01". Matching is case-sensitive, so "ta"
        /// also yields "T01".
        /// </summary>
        protected string ConvertAliquota(string Tipo)
        {
            try
            {
                string Result = "";
                switch (Tipo)
                {
                    case "TA": Result = PdvParam.PdvParam.TA; break;
                    case "TB": Result = PdvParam.PdvParam.TB; break;
                    case "TC": Result = PdvParam.PdvParam.TC; break;
                    case "TD": Result = PdvParam.PdvParam.TD; break;
                    case "TE": Result = PdvParam.PdvParam.TE; break;
                    case "TF": Result = PdvParam.PdvParam.TF; break;
                    case "I": Result = PdvParam.PdvParam.I; break;
                    case "N": Result = PdvParam.PdvParam.N; break;
                    case "F": Result = PdvParam.PdvParam.F; break;
                }
                // A null or empty configured value falls through to the defaults below.
                if (!string.IsNullOrEmpty(Result))
                    return Result;
            }
            catch
            {
            }
            try
            {
                switch (Tipo)
                {
                    case "TA": return "T01";
                    case "TB": return "T02";
                    case "TC": return "T03";
                    case "TD": return "T04";
                    case "TE": return "T05";
                    case "TF": return "T06";
                    // "I", "N" and "F" are padded to three characters, the same width the item
                    // command gives this field.
                    case "I": return "I  ";
                    case "N": return "N  ";
                    case "F": return "F  ";
                    default:
                        break;
                }
            }
            catch
            {
                ExibeErro("ConvertAliquota");
            }

            return "T01";
        }

        /// <summary>
        /// Keeps the leftmost Tamanho characters and never pads; for example "ABCDEF" with 4 gives
        /// "ABCD". A null Texto throws.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho)
        {
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(0, Tamanho);
            }
            return Texto;
        }

        /// <summary>
        /// Formats with two decimals in the current culture, keeps the rightmost Tamanho characters
        /// and then turns a comma into a dot. Example: 12345.678 → "12345,68" under a comma
        /// culture; with 6 the high digits are dropped, giving "345,68" and then "345.68".
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho)
        {
            string Valor1 = Valor.ToString("0.00");
            if (Valor1.Length > Tamanho)
            {
                Valor1 = Valor1.Substring(Valor1.Length - Tamanho, Tamanho);
            }
            Valor1 = Valor1.Replace(",", ".");
            return Valor1;
        }

        /// <summary>
        /// Builds the format from Digitos, for example 3 → "0.000", then trims from the left and
        /// swaps comma for dot the same way as the two-argument overload.
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho, int Digitos)
        {
            string Decimais = "0.";
            for (int i = 1; i <= Digitos; i++)
            {
                Decimais += "0";
            }
            string Valor1 = Valor.ToString(Decimais);
            if (Valor1.Length > Tamanho)
            {
                Valor1 = Valor1.Substring(Valor1.Length - Tamanho, Tamanho);
            }
            Valor1 = Valor1.Replace(",", ".");
            return Valor1;
        }

        /// <summary>
        /// Keeps the rightmost digits, so -12345 with 3 becomes "345" and loses the sign.
        /// </summary>
        private string SetTamanho(int Valor, int Tamanho)
        {
            string Valor1 = Valor.ToString();
            if (Valor1.Length > Tamanho)
            {
                Valor1 = Valor1.Substring(Valor1.Length - Tamanho, Tamanho);
            }
            return Valor1;
        }

        /// <summary>
        /// Only logs through the static DLL_Logs.AddErro with a fixed prefix; nothing is shown on
        /// screen.
        /// </summary>
        protected void ExibeErro(string MSGErro)
        {
            DLL_Logs.AddErro("Erro na função :" + MSGErro);
        }

        /// <summary>
        /// Success means no ".-" anywhere in the reply. On failure the reply is logged without its
        /// first 11 characters and its last one; a 20-character reply logs characters 11 to 18. A
        /// failed reply shorter than 12 characters makes Substring throw after Retorno is already
        /// false, so the whole reply is logged instead.
        /// </summary>
        protected bool ReturnSweda(string ValorRetornoImpressora)
        {
            bool Retorno = true;
            try
            {
                Retorno = (ValorRetornoImpressora.IndexOf(".-") == -1);

                if (!Retorno)
                {
                    ExibeErro(ValorRetornoImpressora.Substring(11, ValorRetornoImpressora.Length - 12));
                }
            }
            catch
            {
                ExibeErro("Erro ao ler o Retorno da Sweda. Valor = " + ValorRetornoImpressora);
            }
            return Retorno;
        }

        /// <summary>
        /// Sends the status query straight to the driver, without SWC's retry dialog. The
        /// expression is true when the reply is blank, contains "-P006" or contains "-P002".
        /// </summary>
        private bool EstaImprimindo()
        {
            string Ret = SwedaDrv.EnviarComando(Convert.ToChar(0x1B) + ".28}");
            return !((Ret.Trim() != "") && (Ret.IndexOf("-P006") == -1)) || (Ret.IndexOf("-P002") != -1);
        }

        /// <summary>
        /// All commands pass through here to the virtual SWC, so a subclass can replace the
        /// transport loop in one place.
        /// </summary>
        protected string SendCommand(string Comando)
        {
            return SWC(Comando);
        }

        /// <summary>
        /// Frames the command, for example "28" → ESC ".28}". A reply with ".-" unblocks input and
        /// asks the operator: Yes resends the same command, and No ends the loop and returns that
        /// failing reply, which ReturnSweda then reports as a failure. There is no retry limit; it
        /// repeats as long as the operator answers Yes.
        /// </summary>
        protected virtual string SWC(string Comando)
        {
            string Ret = "";
            bool Resposta = false;
            do
            {
                Ret = SwedaDrv.EnviarComando(Convert.ToChar(0x1B) + "." + Comando + "}");
                Resposta = Ret.IndexOf(".-") == -1;

                if (!Resposta)
                {
                    BlockInput(false);
                    DialogResult Escolha = MessageBox.Show("Houve um problema no envio de comandos para a impressora,\n ela pode estar ocupada ou sem comunicação.\n Deseja reenviar novamente o mesmo comando?\n Comando enviado : " + Comando, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    Resposta = Escolha == DialogResult.No;
                }
            }
            while (!Resposta);
            return Ret;
        }

        /// <summary>
        /// Logs a header and timestamp to MapaSweda.log, sends the eight queries "277" through
        /// "27E", logs each raw reply and adds up the 16-character fields read by
        /// getValorTotalizador. The "277" reply contributes only fields 5 and 6, and every other
        /// reply contributes fields 0 to 6, so 2 + 7×7 = 51 values are summed.
        /// </summary>
        private string getTotalOperNaoFiscais()
        {
            Decimal Total = 0;
            Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", " **** Totalizadores ***** ", true);
            Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), true);

            try
            {
                string[] cmds = { "7", "8", "9", "A", "B", "C", "D", "E" };
                String retorno;
                foreach (string cmd in cmds)
                {
                    retorno = SendCommand("27" + cmd);
                    Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "27" + cmd + " : " + retorno, true);
                    if (retorno.IndexOf(".+C") != -1)
                    {
                        // Without the marker the whole reply is used, and offsets then count from
                        // its start.
                        retorno = retorno.Remove(0, retorno.IndexOf(".+C"));
                    }

                    if (cmd == "7")// 27 7
                    {
                        for (int i = 5; i <= 6; i++)
                        {
                            Decimal dec = getValorTotalizador(retorno, i);
                            Total = Total + dec;
                        }
                    }
                    else // de 27 8 ate 27 E
                    {
                        for (int i = 0; i <= 6; i++)
                        {
                            Decimal dec = getValorTotalizador(retorno, i);
                            Total = Total + dec;
                        }
                    }

                }
            }
            catch
            {
                // Any short reply or parse failure discards the partial sum and returns zero as
                // "0,00", so KCMS_MapaResumo still completes.
                ExibeErro("getTotalOperNaoFiscais");
                return "0,00";
            }
            // Formatted in the current culture; KCMS_MapaResumo parses it back with
            // ConvertValue.ToDecimal.
            return Total.ToString("##0.00");

        }

        /// <summary>
        /// Fields are 16 characters wide, starting at offset 11. The first 10 characters are the
        /// integer part and the next 2 the cents, joined with a comma. Example: index 6 → start
        /// 107, reading characters 107 to 118, so the reply needs at least 119 characters or
        /// Substring throws.
        /// </summary>
        private decimal getValorTotalizador(String retorno, int index)
        {
            int startvalue = 11 + (index * 16);
            String tmpvalstr = retorno.Substring(startvalue, 10) + "," + retorno.Substring(startvalue + 10, 2);
            return ConvertValue.ToDecimal(tmpvalstr);
        }
        #endregion
        #region Métodos Públicos
        //DLLIMP

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            // Delegates with an empty address.
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }
        #endregion

        #region Interface DLL

        #region Inicializar/Finalizar

        /// <summary>
        /// Proceeds only when Convecf.dll exists and re-runs InicializaSweda, so the driver choice
        /// reflects the files present at this moment. The port number is the single fourth
        /// character of porta: "COM3" → 3. A shorter or non-numeric string throws, which is logged
        /// and returns false.
        /// </summary>
        public override bool KCMS_AbrirPorta(string porta)
        {
            bool ret = true;
            try
            {
                string path = Directory.GetCurrentDirectory() + "\\Convecf.dll";
                if (File.Exists(path))
                {
                    InicializaSweda();
                    ret = SwedaDrv.AbrirPorta(Convert.ToInt32(porta.Substring(3, 1)));
                }
                else
                {
                    ExibeErro("Falha ao inicializar impressora. Convecf.dll não encontrada! ");
                    ret = false;
                }
            }
            catch
            {
                ExibeErro("KCMS_InicializarImpressora");
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Parses the port number the same way as KCMS_AbrirPorta, so both calls need the same
        /// string format.
        /// </summary>
        public override bool KCMS_FecharPorta(string porta)
        {
            try
            {
                SwedaDrv.FecharPorta(Convert.ToInt32(porta.Substring(3, 1)));
                return true;
            }
            catch
            {
                ExibeErro("KCMS_FinalizarImpressora");
            }
            return false;
        }
        #endregion

        /// <summary>
        /// RetornoStatus is reset to Livre first, so a status kind not handled below leaves Livre
        /// and returns false.
        /// </summary>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            try
            {
                RetornoStatus = _RetornoStatus.Livre;
                if (Status == _Status.Status_Ecf)
                {
                    //Leitura de Status Geral
                    string Retorno = SendCommand("28");
                    // The reply is cut to start at its first "+", so offset 8 counts from that
                    // character. The character there gives "P" → Ocupado and any other → Erro.
                    if (Retorno.IndexOf("+") != -1)
                    {
                        Retorno = Retorno.Remove(0, Retorno.IndexOf("+"));
                    }
                    String status2 = Retorno.Substring(8, 1);

                    if (status2 == "")
                    {
                        RetornoStatus = _RetornoStatus.Livre;
                    }
                    else
                    {
                        if (status2 == "P")
                        {
                            RetornoStatus = _RetornoStatus.Ocupado;
                        }
                        else
                        {
                            RetornoStatus = _RetornoStatus.Erro;
                        }
                    }

                    // Reads eight characters from the same offset; a reply too short for them
                    // leaves statusB empty instead of failing the call.
                    String statusB = "";
                    try
                    {
                        statusB = Retorno.Substring(8, 8);
                    }
                    catch
                    {
                        statusB = "";
                    }

                    // A reply showing "E" without the full "E VENDAS" text leads to closing the
                    // open coupon with a fixed message, and to cancelling it if the close fails.
                    // RetornoStatus stays Erro and the method returns true either way.
                    if (status2 == "E") // Em venda
                    {
                        if (statusB.ToUpper() == "E VENDAS")
                        {
                            RetornoStatus = _RetornoStatus.Ocupado;
                        }
                        else
                        {
                            List<String> lMensagem = new List<string>();
                            lMensagem.Add("Correção de Erros em sistema");
                            if (!KCMS_FecharCupom(lMensagem))
                                KCMS_CancelarCupom();
                        }

                        return true;
                    }
                    return true;
                }
                else if (Status == _Status.Status_Papel)
                {
                    // No query is sent; the call succeeds with Livre.
                    return true;
                }
                else if (Status == _Status.Status_Impressao)
                {
                    //Leitura do Status de Impressao
                    string Retorno = SendCommand("28");
                    if (Retorno.IndexOf("+") != -1)
                    {
                        Retorno = Retorno.Remove(0, Retorno.IndexOf("+"));
                    }
                    // Offset 19 counts from the first "+": "F" maps to desligada, and any other
                    // character maps to Ecf_Bloqueada_Fiscalmente.
                    if (Retorno.Substring(19, 1) == "F")
                    {
                        RetornoStatus = _RetornoStatus.Impressora_Desligada_ou_Sem_Comunicacao;
                    }
                    else
                    {
                        RetornoStatus = _RetornoStatus.Ecf_Bloqueada_Fiscalmente;
                    }
                    return true;
                }
                else if (Status == _Status.Status_Tampa)
                {
                    //Leitura do Status Tampa
                    RetornoStatus = _RetornoStatus.Impressora_Operante;

                    // This reply is not trimmed, so offset 5 counts from its start: "1" →
                    // Impressora_Com_Defeito, and anything else keeps Impressora_Operante.
                    String Retorno = SendCommand("22");
                    if (Retorno.Substring(5, 1) == "1")
                        RetornoStatus = _RetornoStatus.Impressora_Com_Defeito;

                    return true;
                }
            }
            catch
            {
                // Short replies that make Substring throw also end here, returning false with
                // RetornoStatus possibly already changed.
                ExibeErro("Impressora desligada ou sem comunicação");
            }
            return false;
        }

        /// <summary>
        /// For the coupon number, up to five "27" queries are sent, and the first reply holding
        /// ".+C" decides the result. If none holds it, Valor ends at 0 and the call returns false.
        /// SubTotal and ValorTotalVenda return true with Valor unchanged; other kinds return false.
        /// </summary>
        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                if (TipoValor == _TipoValor.NumeroDoCupom)
                {
                    for (int I = 0; I < 5; I++)
                    {
                        Valor = 0;
                        String Retorno = SendCommand("27");
                        if (Retorno.IndexOf(".+C") != -1)
                        {
                            Retorno = Retorno.Remove(0, Retorno.IndexOf(".+C"));
                            //Numero Do Cupom Fiscal
                            try
                            {
                                // Four characters at offset 13 after the marker, for example
                                // "0123" → 123. An unparsable field gives 0 but still returns
                                // true.
                                Valor = Convert.ToDecimal(Retorno.Substring(13, 4));
                            }
                            catch
                            {
                                Valor = 0;
                            }
                            return true;
                        }
                    }
                }
                else if (TipoValor == _TipoValor.SubTotal)
                {
                    //Leitura do Subtotal
                    //Esta ação não é suportada por esta impressora                    
                    return true;
                }
                else if (TipoValor == _TipoValor.ValorTotalVenda)
                {
                    //Leitura do Valor Total de Venda
                    //Esta ação não é suportada por esta impressora
                    return true;
                }
            }
            catch
            {
                ExibeErro("KCMS_LerValor");
            }

            return false;
        }

        /// <summary>
        /// Result depends only on whether the reply contains ".-".
        /// </summary>
        public override bool KCMS_AbrirGaveta()
        {
            try
            {
                return ReturnSweda(SendCommand("21"));
            }
            catch
            {
                ExibeErro("KCMS_AbrirGaveta");
            }
            return false;
        }

        /// <summary>
        /// The printer is not queried; paper is always reported present.
        /// </summary>
        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            statusPapel = _RetornoStatus.Papel_Presente;
            return true;
        }

        /// <summary>
        /// With no consumer document, CPF is null and "17" is sent alone, since concatenating null
        /// adds nothing. After the open is accepted, the number is read with KCMS_LerValor. If that
        /// read fails, false is returned even though the printer accepted the open command.
        /// </summary>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                string CPF = string.IsNullOrEmpty(Consumidor.Cpf_Cnpj) ? null : ConvertValue.ToString(Consumidor.Cpf_Cnpj, 20, ' ');
                if (ReturnSweda(SendCommand("17" + CPF)))
                {
                    decimal num = 0;
                    if (KCMS_LerValor(_TipoValor.NumeroDoCupom, ref num))
                    {
                        // Stored in Var so the last coupon's number survives until the next open.
                        NrCupom = Convert.ToInt32(num);
                        Var.UltimoCupom.NrCupom = NrCupom;
                        return true;
                    }
                }
            }
            catch
            {
                ExibeErro("KCMS_AbrirCupom");
            }
            return false;
        }

        /// <summary>
        /// The item total is Qtde × VlrUntario rounded to two places by the midpoint rule named,
        /// for example 3 × 1.335 = 4.005 → 4.01. All fields are fixed-width through
        /// ConvertValue.ToString.
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto)
        {
            try
            {
                string c = ConvertValue.ToString(Codigo, 13);
                string Quant = ConvertValue.ToString(Qtde, 3, 7);
                string Preco = ConvertValue.ToString(VlrUntario, 3, 8);
                decimal totalItem = ConvertValue.ToDecimal(Qtde * VlrUntario, enmCalcType.MidpointAwayFromZero, 2);
                string VlrTotal = ConvertValue.ToString(totalItem, 2, 12);
                string desc = ConvertValue.ToString(Descricao, 23);
                string Sit = ConvertValue.ToString(ConvertAliquota(Aliquota), 3);
                // The fields must stay in this order with the fixed "0" and "~" between them,
                // because the printer reads the command by position.
                string Comando = "01" + c + Quant + "0" + Preco + VlrTotal + "~" + desc + Sit;
                return ReturnSweda(SendCommand(Comando));
            }
            catch
            {
                ExibeErro("KCMS_VenderItem");
            }
            return false;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            try
            {
                // Three digits with leading zeros: 7 → "007". Numbers above 999 give more digits
                // and lengthen the command.
                var sNrItem = NrItem.ToString("000");
                return ReturnSweda(SendCommand("04" + sNrItem));
            }
            catch
            {
                ExibeErro("KCMS_CancelarItem");
            }
            return false;
        }

        /// <summary>
        /// Sends the same "05" command as KCMS_CancelarCupom and pauses with Utils.Sleep(7) after
        /// success, before returning.
        /// </summary>
        public override bool KCMS_FechamentoEspecial()
        {
            try
            {
                if (ReturnSweda(SendCommand("05")))
                {
                    Utils.Sleep(7);
                    return true;
                }
            }
            catch
            {
                ExibeErro("KCMS_FechamentoEspecial");
            }
            return false;
        }

        /// <summary>
        /// A zero VlrAdicional returns true without any command. A negative one sends a discount
        /// and a positive one a surcharge. Example: VlrCompra 80 and VlrAdicional 10 → percDesc
        /// 12.5 → 12.50.
        /// </summary>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            try
            {
                if (VlrAdicional != 0)
                {
                    string Tipo = VlrAdicional < 0 ? "D" : "A";

                    decimal ValorDesc = Math.Round(Math.Abs(VlrAdicional), 2);
                    // The percentage is computed before the zero check, so a VlrCompra of 0 throws
                    // DivideByZeroException, which is logged and returns false even when the
                    // amount rounds to zero.
                    decimal percDesc = Math.Round((ValorDesc / VlrCompra) * 100, 2);

                    string AuxDesc = "";
                    // An amount that rounds to 0.00, such as -0.004, succeeds without a command.
                    if (ValorDesc == 0)
                        return true;

                    if (Tipo == "A") //Acrescimo
                    {
                        // The surcharge carries both the percentage (width 4) and the amount
                        // (width 11), after the fixed prefix "11" "51".
                        AuxDesc = "11" + "51" + ConvertValue.ToString(percDesc, 2, 4) + ConvertValue.ToString(ValorDesc, 2, 11) + "S";
                    }else
                    {//Desconto
                        // The discount sends only the amount (width 12) after a fixed 10-character
                        // label; percDesc is not used on this path.
                        AuxDesc = "03" + "Desconto  " + ConvertValue.ToString(ValorDesc, 2, 12) + "S";
                    }   

                    return ReturnSweda(SendCommand(AuxDesc));
                }
                else
                    return true;
            }
            catch
            {
                ExibeErro("Erro ao Totalizar o Cupom");
            }
            return false;
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            try
            {
                // Stored before sending, so the method is recorded even when the printer refuses
                // the payment; KCMS_EmitirDocVinculado later reuses it.
                Var.UltimoCupom.FormaPGTO = FormaPGTO;
                string Comando = "10" + ConvertFormaPGTO(FormaPGTO) + ConvertValue.ToString(VlrPago, 12);
                return ReturnSweda(SendCommand(Comando));
            }
            catch
            {
                ExibeErro("Erro ao inserir um valor no cupom");
            }
            return false;
        }

        /// <summary>
        /// Builds the footer from base.KCMS_getInfoSup plus each non-empty promotional message,
        /// cuts it into 40-column lines each prefixed with "0" after a 40-dash separator, and sends
        /// "12SN0" plus that text. A null list throws on Count, which is logged and returns false.
        /// </summary>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            try
            {
                var mens = base.KCMS_getInfoSup();

                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        if ((MensagemPromocional[i] != null) && MensagemPromocional[i] != "")
                        {
                            // Each message ends with "\n" so that its last line is emitted by the
                            // wrapping loop below.
                            mens = mens + MensagemPromocional[i] + "\n";
                        }
                    }
                    catch
                    {
                    }
                }

                // cols is one more than the number of characters already in the current line, and
                // last is where that line starts in mens.
                int col = 40;
                int leng = mens.Length;
                int cols = 1;
                int last = 0;

                String mensresult = "----------------------------------------";
                String tempmens = "";
                for (int i = 0; i < leng; i++)
                {
                    if (cols < col || mens[i] == '\n')
                    {
                        if (mens[i] == '\n')
                        {
                            // A newline emits the cols-1 characters before it, padded with 41-cols
                            // spaces to 40 characters. Example: "ABC\n" reaches the newline with
                            // cols 4, giving "0" + "ABC" + 37 spaces.
                            tempmens = "0" + mens.Substring(last, cols - 1);
                            for (int k = 0; k <= col - cols; ++k)
                            {
                                tempmens = tempmens + " ";
                            }

                            mensresult = mensresult + tempmens;
                            last = i + 1;
                            cols = 0;
                        }
                    }
                    else
                    {
                        // When cols reaches 40, i is at last+39, so these 40 characters include
                        // mens[i]. The line goes out with no padding.
                        tempmens = "0" + mens.Substring(last, col);
                        mensresult = mensresult + tempmens;
                        cols = 0;
                        // A line cut at 40 columns skips a newline that follows right after it.
                        if (i + 1 >= leng || mens[i + 1] != '\n')
                        {
                            last = i + 1;
                        }
                        else
                        {
                            last = i + 2;
                            i++;
                        }
                    }
                    // Resetting to 0 and adding 1 here starts the next line at cols 1.
                    cols = cols + 1;
                }
                // The separator line from mensresult has no "0" prefix, and every line after it
                // does.
                string Comando = "12SN0" + mensresult;

                if (ReturnSweda(SendCommand(Comando)))
                {
                    // Pauses with Utils.Sleep(7) before reporting success.
                    Utils.Sleep(7);
                    return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao fechar o cupom");
            }
            return false;
        }

        public override bool KCMS_CancelarCupom()
        {
            try
            {
                if (ReturnSweda(SendCommand("05")))
                {
                    Utils.Sleep(7);
                    return true;
                }
            }
            catch
            {
                ExibeErro("CancelarCupom");
            }
            return false;
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Issues the voucher as a single installment.
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            try
            {
                // Zero or negative installments become 1, and the count is sent in two digits: 3 →
                // "03".
                NrParcelas = NrParcelas <= 0 ? 1 : NrParcelas;
                // Reuses the payment method from the last KCMS_PagandoCupom; with none recorded
                // the value is 0, which maps to "01".
                var sFormaPagto = ConvertFormaPGTO(Var.UltimoCupom.FormaPGTO);
                var sVencimento = new string('X', 20);//tem que mandar todo o vencimento fixo
                var sParcelas = NrParcelas.ToString("00");

                // The replies to the opening command and to the first blank line are not checked;
                // only the text lines and the closing count.
                ReturnSweda(SendCommand("19" + "000000" + sFormaPagto + sVencimento + sParcelas));
                ReturnSweda(SendCommand("080" + " "));

                //escreve as linhas
                for (int I = 0; I < Linhas.Count; I++)
                {
                    String Linha = ConvertValue.ToString(Linhas[I]);

                    // Empty lines are skipped rather than printed.
                    if (Linha != "")
                    {
                        if (!ReturnSweda(SendCommand("080" + ConvertValue.ToString(Linha, 40))))
                        {
                            // A refused line still sends the closing command before returning
                            // false, so the voucher is ended on the printer.
                            ReturnSweda(SendCommand("12SN0"));
                            return false;
                        }
                    }
                }
                //meia linha em branco
                ReturnSweda(SendCommand("080" + " "));

                // The result is that of the closing command alone.
                return ReturnSweda(SendCommand("12SN0"));
            }
            catch
            {
                ExibeErro("EmitirDocVinculado");
            }
            return false;
        }

        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            try
            {
                // The registers are read until complete, at most five times: a printer that does
                // not answer fails the map.
                int tentativas = 0;
                while ((SendCommand("271").IndexOf(".+C") == -1))
                    if (++tentativas == 5)
                        return false;

                //Leitura de Totalizadores Parciais                
                String CRZ, CRO, CDA, GT, BD, CCF, DtMovto, TotResPosit, TotResNeg, TotPosi, TotNeg, TIssqn, TNIssqn, TICMS, TNICMS, NVinc, TotVinc, ICanceladoI, ICanceladoF, Cancelado, TCancelado, Desconto, TotAplNaoTribu = "";
                String Tot_Subst_ST, Trib_ST, NTrib_ST, Isen_ST, Canc_Sub_ST, Desc_Sub_ST, Aliq_ST = "";
                String RZCDA, Result, Final;
                // The register read by the loop above is read again here; that first reply only
                // served to confirm the printer answers.
                Result = SendCommand("271");
                RZCDA = SendCommand("273");
                Final = SendCommand("274");

                String operPosit = SendCommand("275");
                String operNeg = SendCommand("276");
                String ExcIsenc = SendCommand("27F");
                String Final2 = SendCommand("27G");

                // Raw replies are logged before any trimming or slicing, so a failed parse can be
                // checked against MapaSweda.log.
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", " **** Registradores ***** ", true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "271 : " + Result, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "273 : " + RZCDA, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "274 : " + Final, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "275 : " + operPosit, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "276 : " + operNeg, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "27F : " + ExcIsenc, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "27G : " + Final2, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", " ");

                // Every reply is cut to start at ".+C", so each offset below counts from the
                // marker. A reply without it keeps its start, and the offsets then shift.
                if (Result.IndexOf(".+C") != -1)
                {
                    Result = Result.Remove(0, Result.IndexOf(".+C"));
                }

                if (RZCDA.IndexOf(".+C") != -1)
                {
                    RZCDA = RZCDA.Remove(0, RZCDA.IndexOf(".+C"));
                }

                if (Final.IndexOf(".+C") != -1)
                {
                    Final = Final.Remove(0, Final.IndexOf(".+C"));
                }

                if (operPosit.IndexOf(".+C") != -1)
                {
                    operPosit = operPosit.Remove(0, operPosit.IndexOf(".+C"));
                }

                if (operNeg.IndexOf(".+C") != -1)
                {
                    operNeg = operNeg.Remove(0, operNeg.IndexOf(".+C"));
                }

                if (ExcIsenc.IndexOf(".+C") != -1)
                {
                    ExcIsenc = ExcIsenc.Remove(0, ExcIsenc.IndexOf(".+C"));
                }

                if (Final2.IndexOf(".+C") != -1)
                {
                    Final2 = Final2.Remove(0, Final2.IndexOf(".+C"));
                }

                // Any reply shorter than an offset read below makes Substring throw; the catch
                // then logs the error and the map returns false.
                CRO = Result.Substring(36, 4);
                CCF = Result.Substring(88, 4);
                CDA = Result.Substring(40, 4);
                CRZ = RZCDA.Substring(3, 3);
                BD = Final2.Substring(7, 4);
                // The three two-character pieces are joined with "/" in reply order, for example
                // "ab/cd/ef", and parsed by ConvertValue.ToDateTime.
                DtMovto = Result.Substring(7, 2) + "/" + Result.Substring(9, 2) + "/" + Result.Substring(11, 2);
                GT = Result.Substring(13, 4);
                Desconto = Final2.Substring(15, 4);
                // Values are digit runs joined with a comma before the last two digits. This first
                // total has 15 integer digits and most others have 10, for example "0000000123" +
                // "45" → "0000000123,45".
                TotResPosit = Result.Substring(19, 15) + "," + Result.Substring(34, 2);
                TotResNeg = Result.Substring(44, 10) + "," + Result.Substring(54, 2);
                TotPosi = Result.Substring(76, 10) + "," + Result.Substring(86, 2);
                TotNeg = Result.Substring(60, 10) + "," + Result.Substring(70, 2);
                NVinc = Result.Substring(92, 10) + "," + Result.Substring(102, 2);
                TotVinc = Result.Substring(104, 10) + "," + Result.Substring(114, 2);
                TNIssqn = RZCDA.Substring(21, 10) + "," + RZCDA.Substring(31, 2);
                TIssqn = RZCDA.Substring(33, 10) + "," + RZCDA.Substring(43, 2);
                TNICMS = RZCDA.Substring(45, 10) + "," + RZCDA.Substring(55, 2);
                TICMS = RZCDA.Substring(96, 10) + "," + RZCDA.Substring(106, 2);
                ICanceladoI = ExcIsenc.Substring(11, 10) + "," + ExcIsenc.Substring(21, 2);
                Cancelado = ExcIsenc.Substring(55, 10) + "," + ExcIsenc.Substring(65, 2);
                ICanceladoF = ExcIsenc.Substring(67, 10) + "," + ExcIsenc.Substring(77, 2);
                TCancelado = ExcIsenc.Substring(79, 10) + "," + ExcIsenc.Substring(89, 2);

                // Sends eight more queries; on failure the result is "0,00" instead of an
                // exception, so the map still completes.
                TotAplNaoTribu = getTotalOperNaoFiscais();

                // Seven fields at a 15-character stride starting at offset 10 (10, 25, 40, … 100),
                // each with 10 digits and 2 cents.
                Tot_Subst_ST = Final.Substring(10, 10) + "," + Final.Substring(20, 2);
                Trib_ST = Final.Substring(25, 10) + "," + Final.Substring(35, 2);
                NTrib_ST = Final.Substring(40, 10) + "," + Final.Substring(50, 2);
                Isen_ST = Final.Substring(55, 10) + "," + Final.Substring(65, 2);
                Canc_Sub_ST = Final.Substring(70, 10) + "," + Final.Substring(80, 2);
                Desc_Sub_ST = Final.Substring(85, 10) + "," + Final.Substring(95, 2);
                Aliq_ST = Final.Substring(100, 10) + "," + Final.Substring(110, 2);

                // Uses the same 15-character stride and layout as the Final fields above.
                string TOper1 = operPosit.Substring(10, 10) + "," + operPosit.Substring(20, 2);
                string TOper2 = operPosit.Substring(25, 10) + "," + operPosit.Substring(35, 2);
                string TOper3 = operPosit.Substring(40, 10) + "," + operPosit.Substring(50, 2);
                string TOper4 = operPosit.Substring(55, 10) + "," + operPosit.Substring(65, 2);
                string TOper5 = operPosit.Substring(70, 10) + "," + operPosit.Substring(80, 2);
                string TOper6 = operPosit.Substring(85, 10) + "," + operPosit.Substring(95, 2);
                string TOper7 = operPosit.Substring(100, 10) + "," + operPosit.Substring(110, 2);

                // The first decimal passed is TotResPosit minus TotResNeg, TotPosi and TotNeg are
                // summed into one argument, and one slot receives a literal 0. The method returns
                // whatever PreencheMapaResumo returns.
                return MP.PreencheMapaResumo(ConvertValue.ToDateTime(DtMovto), ConvertValue.ToInt(CRZ), ConvertValue.ToInt(CDA), ConvertValue.ToInt(Desconto), ConvertValue.ToInt(BD), ConvertValue.ToInt(GT), ConvertValue.ToInt(CRO), (ConvertValue.ToDecimal(TotResPosit) - ConvertValue.ToDecimal(TotResNeg)), ConvertValue.ToDecimal(TotResPosit), ConvertValue.ToDecimal(TotResNeg), ConvertValue.ToDecimal(TotPosi) + ConvertValue.ToDecimal(TotNeg), ConvertValue.ToDecimal(NVinc), ConvertValue.ToDecimal(TotVinc), ConvertValue.ToDecimal(TNIssqn), ConvertValue.ToDecimal(TIssqn), ConvertValue.ToDecimal(TNICMS), ConvertValue.ToDecimal(TICMS), ConvertValue.ToDecimal(Tot_Subst_ST), ConvertValue.ToDecimal(Trib_ST), ConvertValue.ToDecimal(NTrib_ST), ConvertValue.ToDecimal(Isen_ST), ConvertValue.ToDecimal(Canc_Sub_ST), ConvertValue.ToDecimal(Desc_Sub_ST), ConvertValue.ToDecimal(Aliq_ST), ConvertValue.ToDecimal(TOper1), ConvertValue.ToDecimal(TOper2), ConvertValue.ToDecimal(TOper3), ConvertValue.ToDecimal(TOper4), ConvertValue.ToDecimal(TOper5), ConvertValue.ToDecimal(TOper6), ConvertValue.ToDecimal(TOper7), 0m, ConvertValue.ToDecimal(ICanceladoI), ConvertValue.ToDecimal(TotAplNaoTribu), ConvertValue.ToDecimal(Cancelado), ConvertValue.ToDecimal(ICanceladoF), ConvertValue.ToDecimal(TCancelado));
            }
            catch
            {
                ExibeErro("KCMS_MapaResumo");
            }
            return false;
        }

        /// <summary>
        /// Opens the report with "13S", prints each line at width 40 after "080" and ends it with
        /// "08". If the opening is refused, false is returned with no closing command.
        /// </summary>
        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            try
            {
                if (ReturnSweda(SendCommand("13S")) == true)
                {
                    for (int I = 0; I < Linhas.Count; I++)
                    {
                        try
                        {
                            if (!ReturnSweda(SendCommand("080" + ConvertValue.ToString(Linhas[I], 40))))
                            {
                                // "08" is sent after a failed line to end the report before
                                // returning false.
                                ReturnSweda(SendCommand("08"));
                                return false;
                            }
                        }
                        catch
                        {
                        }
                    }
                    return ReturnSweda(SendCommand("08"));
                }
            }
            catch
            {
                ExibeErro("KCMS_EmitirRelatGerencial");
            }
            return false;
        }

        public override bool KCMS_Suprimento(decimal Valor)
        {
            try
            {
                // Uses IdEntrada as header with IdSuprimento as document.
                return DocNaoVinculado(Var.IdEntrada, Var.IdSuprimento, Valor);
            }
            catch
            {
                ExibeErro("KCMS_Suprimento");
            }
            return false;
        }

        public override bool KCMS_Sangria(decimal Valor)
        {
            try
            {
                // Uses IdSaida as header with IdSangria as document.
                return DocNaoVinculado(Var.IdSaida, Var.IdSangria, Valor);
            }
            catch
            {
                ExibeErro("KCMS_Sangria");
            }
            return false;
        }

        public override bool KCMS_ContraVale(decimal Valor)
        {
            try
            {
                // Shares the IdEntrada header with suprimento, with IdContraVale as document.
                return DocNaoVinculado(Var.IdEntrada, Var.IdContraVale, Valor);
            }
            catch
            {
                ExibeErro("Erro ao emitir o contra vale");
            }
            return false;
        }

        /// <summary>
        /// The ids are formatted with "00", so values above 99 print more digits and lengthen the
        /// command. Exceptions here return false without logging.
        /// </summary>
        protected virtual bool DocNaoVinculado(int IdHead, int IdDoc, decimal Valor)
        {
            try
            {
                // Every step must succeed; each is sent even after a refused one. The pauses
                // between steps give the printer time to process.
                bool Retorno = ReturnSweda(SendCommand("19" + IdHead.ToString("00") + ConvertValue.ToString(" ", 7))); //cabeçalho
                Utils.Sleep(3);
                Retorno &= ReturnSweda(SendCommand("07" + IdDoc.ToString("00") + ConvertValue.ToString(Valor, 2, 12) + ConvertValue.ToString(" ", 32))); //Documento não fiscal
                Utils.Sleep(1);
                // The payment line always uses method "01", with 2 decimals as in the "07" line.
                Retorno &= ReturnSweda(SendCommand("1001" + ConvertValue.ToString(Valor, 2, 12))); //Valor
                Utils.Sleep(1);
                Retorno &= ReturnSweda(SendCommand("12NN")); //Rodapé, não imprime cartão
                Utils.Sleep(1);
                return Retorno;
            }
            catch
            {
                // Returns false without calling ExibeErro, unlike the public wrappers.
                return false;
            }
        }

        public override bool KCMS_LeituraX()
        {
            try
            {
                // Sent without a date; success depends only on the reply.
                return ReturnSweda(SendCommand("13N"));
            }
            catch
            {
                ExibeErro("KCMS_LeituraX");
            }
            return false;
        }

        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            // Does nothing and reports success.
            return true;//Não implementado na SW71
        }

        /// <summary>
        /// The map is read first, but its result is ignored; MP may stay unfilled while the
        /// reduction command is still sent with the date as ddMMyy. Only the reduction's reply
        /// decides the result.
        /// </summary>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            try
            {
                KCMS_MapaResumo(ref MP);
                return ReturnSweda(SendCommand("14N" + DataHora.ToString("ddMMyy")));
            }
            catch
            {
                ExibeErro("KCMS_ReducaoZ");
            }
            return false;

        }

        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            // No command is sent; success is returned.
            return true; //Não implementado na SW71
        }

        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            // Sends nothing to the printer and reports success.
            return true; //Não implementado na SW71
        }

        #region Recebimento

        //-----------------------------------------------------------
        // Obtem os totalizadores da impressora
        //-----------------------------------------------------------
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            // Always returns an empty list; no totalizer is queried.
            return new List<string>();
        }
        //-----------------------------------------------------------
        // Emite recebimento nao fiscal
        //-----------------------------------------------------------
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            // Returns true without sending a command.
            return true;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            // Returns true without sending a command, like the overload above.
            return true;
        }
        #endregion Recebimento

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            // Cpf_Cnpj is read by KCMS_AbrirCupom when the next coupon opens; nothing is sent to
            // the printer here.
            Consumidor.Cpf_Cnpj = CNPJ_CPF;
            Consumidor.Nome = RazaoSocial;
            Consumidor.Endereco = Endereco;

            return true;
        }

        #endregion

    }
}
