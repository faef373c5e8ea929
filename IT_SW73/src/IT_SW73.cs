/*
 * Drives a fiscal printer by building fixed-layout command strings, passing each to SWC and
 * turning the reply into a bool through ReturnSweda. A sale runs in this order: KCMS_AbrirCupom
 * after a status check, KCMS_VenderItem for each item, KCMS_TotalizarCupom for an addition or
 * discount, KCMS_PagandoCupom, then KCMS_FecharCupom with a wrapped footer. KCMS_PagandoCupom
 * stores the payment method in a field that KCMS_EmitirDocVinculado reuses later, so that slip
 * depends on an earlier payment on the same instance. The status and summary methods cut fields
 * out of SWC replies at fixed character offsets. Except for the constructor and the delegating
 * overload, each method catches any exception, calls ExibeErro and returns false or the result
 * reached so far.
 */
using System;
using System.Collections.Generic;
using Kcms.Functions;
using Kcms.Class;
using IT_SW71;


namespace IT_SW73
{
    /// <summary>
    /// Overrides the printer operations of IT_SW71.IT_SW71. Every command is a string handed to
    /// SWC, and most results come from ReturnSweda applied to SWC's reply.
    /// </summary>
    public class IT_SW73 : IT_SW71.IT_SW71
    {
        private IT_ABS.DLL_Logs MSG;
        /// <summary>
        /// Holds the payment method from the latest KCMS_PagandoCupom call. It stays 0 until such a
        /// call is made, and KCMS_EmitirDocVinculado converts it with ConvertFormaPGTO.
        /// </summary>
        int UltimaFormaPGTO = 0;
        /// <summary>
        /// The document identifiers are copied from PdvParam once, in the constructor, so an
        /// existing instance keeps the values it read at construction.
        /// </summary>
        int IdEntrada = 0;
        int IdSaida = 0;
        int IdSangria = 0;
        int IdSuprimento = 0;
        int IdContraVale = 0;

        public IT_SW73()
        {
            MSG = new IT_ABS.DLL_Logs();
            IdSangria = PdvParam.PdvParam.SwSangria;
            IdSuprimento = PdvParam.PdvParam.SwSuprimento;
            IdContraVale = PdvParam.PdvParam.SwContraVale;
            IdEntrada = PdvParam.PdvParam.SwEntrada;
            IdSaida = PdvParam.PdvParam.SwSaida;
        }

        /// <summary>
        /// Sends command "42" and returns ReturnSweda's verdict on the reply. It returns false if
        /// SWC or ReturnSweda throws.
        /// </summary>
        public override bool KCMS_AbrirGaveta()
        {
            bool oRetorno = false;
            try
            {
                oRetorno = ReturnSweda(SWC("42"));
            }
            catch { ExibeErro("KCMS_AbrirGaveta"); }
            return oRetorno;
        }

        /// <summary>
        /// Writes the answer for one kind of status query into RetornoStatus and returns true once
        /// that kind is handled. A kind not tested here leaves SemRetorno and returns false. Any
        /// exception also returns false, for example a reply too short for one of the Substring
        /// offsets.
        /// </summary>
        public override bool KCMS_LerStatus(IT_ABS.DLL_IMP._Status Status, ref IT_ABS.DLL_IMP._RetornoStatus RetornoStatus)
        {
            try
            {
                RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.SemRetorno;
                if (Status == IT_ABS.DLL_IMP._Status.Impressora)
                {
                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Desligada;
                    // Any text before the first '+' in the reply to "28" is removed, so offsets 5
                    // and 13 below count from the '+' itself.
                    string Ret = SWC("28");

                    if (Ret.IndexOf("+") != -1)
                        Ret = Ret.Remove(0, Ret.IndexOf("+"));

                    // Only "P" at offset 5 maps to AceitaProxCmd. Any other character leaves
                    // Desligada.
                    string Modo = Ret.Substring(5, 1);
                    if (Modo == "")
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Desligada;
                    else if (Modo == "P")
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.AceitaProxCmd;
                    else
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Desligada;

                    string Ope = "";
                    // Ope falls back to empty when the reply is shorter than 13 characters after
                    // the '+', so the "E VENDAS" check simply fails.
                    try
                    {
                        Ope = Ret.Substring(5, 8);
                    }
                    catch
                    { Ope = ""; }

                    // In mode "E", an upper-cased "E VENDAS" at offsets 5 to 12 counts as ready.
                    // Otherwise the open receipt is closed with a fixed message, or cancelled if
                    // closing fails, and RetornoStatus stays Desligada. Both paths return true.
                    if (Modo == "E")
                    {
                        if (Ope.ToUpper() == "E VENDAS")
                        {
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.AceitaProxCmd;
                        }
                        else
                        {
                            List<string> Msg = new List<string>();
                            Msg.Add("Correção de Erros em sistema");
                            if (KCMS_FecharCupom(Msg) == false)
                                KCMS_CancelarCupom();
                        }
                        return true;
                    }
                    return true;
                }

                // StatusCupom is answered without querying the printer, so RetornoStatus stays
                // SemRetorno.
                if (Status == IT_ABS.DLL_IMP._Status.StatusCupom)
                {
                    return true;
                }

                // The drawer flag is the character at offset 16 of the reply after the '+' cut.
                // "F" gives Fechada and any other character gives Aberta.
                if (Status == IT_ABS.DLL_IMP._Status.StatusGaveta)
                {
                    string Ret = SWC("28");

                    if (Ret.IndexOf("+") != -1)
                        Ret = Ret.Remove(0, Ret.IndexOf("+"));

                    if (Ret.Substring(16, 1) == "F")
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Fechada;
                    else
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Aberta;

                    return true;
                }

                // Starts at OperacionalSemDourado and switches to Dourado only when offset 5 of
                // the reply to "22" is "1". Unlike the branches above, this reply has no '+'
                // prefix removed.
                if (Status == IT_ABS.DLL_IMP._Status.StatusMecanico)
                {
                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.OperacionalSemDourado;

                    string Ret = SWC("22");
                    if (Ret.Substring(5, 1) == "1")
                        RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.Dourado;

                    return true;
                }

            }
            catch { ExibeErro("Impressora desligada ou sem comunicação"); }
            return false;
        }

        /// <summary>
        /// Sends the open command only when KCMS_LerStatus succeeds and reports Desligada. With
        /// AceitaProxCmd, or a failed status query, nothing is sent, NrCupom is not changed and
        /// false is returned.
        /// </summary>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            bool oRetorno = false;
            try
            {
                // The default enum value is only a placeholder. KCMS_LerStatus overwrites it
                // before it can return true.
                IT_ABS.DLL_IMP._RetornoStatus myRetornoStatus = (new IT_ABS.DLL_IMP._RetornoStatus());
                if (KCMS_LerStatus(IT_ABS.DLL_IMP._Status.Impressora, ref myRetornoStatus))
                {
                    if (myRetornoStatus == IT_ABS.DLL_IMP._RetornoStatus.Desligada)
                    {
                        oRetorno = base.ReturnSweda(SWC("17"));
                        decimal Nr = 0;
                        // The receipt number is read after the open command. It is stored both in
                        // the ref argument and in Var.UltimoCupom, and both results must succeed.
                        oRetorno &= KCMS_LerValor(IT_ABS.DLL_IMP._TipoValor.NumeroDoCupom, ref Nr);
                        NrCupom = Convert.ToInt32(Nr);
                        Var.UltimoCupom.NrCupom = NrCupom;
                    }
                }

            }
            catch { ExibeErro("KCMS_AbrirCupom"); }

            return oRetorno;
        }

        /// <summary>
        /// Builds one sale command: "01", the code, the quantity, a literal "0", the unit price,
        /// the line total, "~", the description and the tax code from ConvertAliquota. Each piece
        /// comes from a ConvertValue.ToString call with the lengths and precisions shown, so the
        /// printer reads the fields by position.
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto)
        {
            bool oRetorno = false;
            try
            {
                string Cod = ConvertValue.ToString(Codigo, 13);
                string Q = ConvertValue.ToString(Qtde, 3, 7);
                string V = ConvertValue.ToString(VlrUntario, 3, 8);
                // The line total is computed here as Qtde times VlrUntario, so 2.5 × 3.20 is sent
                // as 8.00, rather than being taken from the caller.
                string T = ConvertValue.ToString((Qtde * VlrUntario), 2, 12);
                string Des = ConvertValue.ToString(Descricao, 23);
                string Aliq = ConvertAliquota(Aliquota);
                string Cmd = "01" + Cod + Q + "0" + V + T + "~" + Des + Aliq;
                oRetorno = base.ReturnSweda(SWC(Cmd));
            }
            catch { ExibeErro("KCMS_VenderItem"); }
            return oRetorno;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            bool oRetorno = false;
            try
            {
                // NrItem 0 sends the bare "04". Any other number is appended with at least three
                // digits: 7 gives "04007" and 1234 gives "041234".
                oRetorno = base.ReturnSweda(SWC(NrItem == 0 ? "04" : "04" + NrItem.ToString("000")));
            }
            catch { ExibeErro("KCMS_CancelarItem"); }
            return oRetorno;
        }

        /// <summary>
        /// Sends the same "05" command as KCMS_CancelarCupom.
        /// </summary>
        public override bool KCMS_FechamentoEspecial()
        {
            bool oRetorno = false;
            try
            {
                oRetorno = base.ReturnSweda(SWC("05"));
            }
            catch { ExibeErro("KCMS_FechamentoEspecial"); }
            return oRetorno;
        }

        /// <summary>
        /// Only a non-zero VlrAdicional produces a command. A positive value is sent as an addition
        /// with its percentage of VlrCompra, and a negative value as a discount by amount.
        /// </summary>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            bool oRetorno = false;
            try
            {
                if (VlrAdicional != 0)
                {
                    string Tipo = VlrAdicional < 0 ? "D" : "A";
                    // The amount is made positive and rounded to cents. The sign has already been
                    // recorded in Tipo.
                    decimal Val = Math.Round(Math.Abs(VlrAdicional), 2);
                    // The percentage is taken from the purchase total, so 5.00 on 200.00 gives
                    // 2.50. This runs before the Val check, so a VlrCompra of 0 throws
                    // DivideByZeroException and the method returns false, even for an amount that
                    // rounds to 0.00.
                    decimal Per = Math.Round(((Val / VlrCompra) * 100), 2);

                    string Cmd = "";
                    // An amount such as 0.004 rounds to 0 and returns true without sending
                    // anything to the printer.
                    if (Val == 0)
                        return true;
                    if (Tipo == "A")
                    {
                        Cmd = "1151" + ConvertValue.ToString(Per, 2, 4) + ConvertValue.ToString(Val, 2, 11) + "S";
                    }
                    else
                    {
                        // The discount command carries only the amount. The percentage computed
                        // above goes only into the addition command.
                        Cmd = "03Desconto  " + ConvertValue.ToString(Val, 2, 12) + "S";
                    }

                    oRetorno = base.ReturnSweda(SWC(Cmd));
                }
                else
                    return true;
            }
            catch { ExibeErro("Erro ao Totalizar o Cupom"); }
            return oRetorno;
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            bool oRetorno = false;
            try
            {
                // The payment method is remembered because KCMS_EmitirDocVinculado sends it
                // with the linked slip, so a payment must precede that slip.
                UltimaFormaPGTO = FormaPGTO;
                // The command is "10", the converted payment code and the paid amount formatted to
                // 12 by ConvertValue.ToString.
                string Val = "10" + ConvertFormaPGTO(FormaPGTO) + ConvertValue.ToString(VlrPago, 12);
                oRetorno = base.ReturnSweda(SWC(Val));
            }
            catch { ExibeErro("Erro ao inserir um valor no cupom"); }
            return oRetorno;
        }

        /// <summary>
        /// Closes the receipt with a footer made of a 40-dash separator followed by the wrapped
        /// text, all sent in one "12SN0" command. A null list throws at Count and returns false.
        /// </summary>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            bool oRetorno = false;
            try
            {
                // Text from KCMS_getInfoSup comes first. Each non-empty promotional message
                // follows it and is ended with '\n', which the wrapping loop below relies on to
                // break lines.
                string Texto = KCMS_getInfoSup();

                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        // Null and empty messages are skipped. The inner catch keeps one failing
                        // entry from stopping the rest of the list.
                        if (MensagemPromocional[i] != null)
                            if (MensagemPromocional[i] != "")
                                Texto = Texto + (MensagemPromocional[i]) + "\n";
                    }
                    catch
                    { }
                }

                int Largura = 40;
                int Tam = Texto.Length;

                int Coluna = 1;
                int Inicio = 0;
                string Rodape = "----------------------------------------";
                string Linha = "";

                // Splits the footer text into printer lines of 40 columns, each prefixed with "0".
                // A line ending in '\n' is padded with spaces to the full width. For example,
                // "Obrigado\n" reaches '\n' with Coluna = 9, so 8 characters are taken and 32 spaces
                // added, giving "0" plus 40 columns.
                for (int i = 0; i < Tam; i++)
                {
                    if (Coluna < Largura || Texto[i] == '\n')
                    {
                        if (Texto[i] == '\n')
                        {
                            Linha = "0" + Texto.Substring(Inicio, (Coluna - 1));
                            for (int I = 0; I <= ((Largura - Coluna)); I++)
                            {
                                Linha = Linha + " ";
                            }
                            Rodape = Rodape + Linha;
                            Inicio = i + 1;
                            Coluna = 0;
                        }
                    }
                    else
                    {
                        // A line that fills all 40 columns is cut without padding. If the next
                        // character is the '\n' that would have ended the line, that '\n' is
                        // consumed here, so no blank line follows.
                        Linha = "0" + Texto.Substring(Inicio, Largura);
                        Rodape = Rodape + Linha;
                        Coluna = 0;
                        if (i + 1 >= Tam || Texto[i + 1] != '\n')
                            Inicio = i + 1;
                        else
                        {
                            Inicio = i + 2;
                            i++;
                        }
                    }

                    // After either reset Coluna is 0, so this increment makes it count the next
                    // character as column 1.
                    Coluna++;
                }

                string Comando = "12SN0" + Rodape;

                oRetorno = base.ReturnSweda(SWC(Comando));
            }
            catch { ExibeErro("Erro ao fechar o cupom"); }
            return oRetorno;
        }

        /// <summary>
        /// KCMS_LerStatus calls this when an open receipt found in mode "E" cannot be closed.
        /// </summary>
        public override bool KCMS_CancelarCupom()
        {
            bool oRetorno = false;
            try
            {
                oRetorno = base.ReturnSweda(SWC("05"));
            }
            catch { ExibeErro("CancelarCupom"); }
            return oRetorno;
        }

        /// <summary>
        /// Delegates to the three-argument overload with one installment.
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// Opens the linked slip for receipt NrCupom with the payment method from the last
        /// KCMS_PagandoCupom. It then prints a blank line, each non-empty line formatted by
        /// ConvertValue.ToString(St, 39), another blank line, and sends "120".
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            bool oRetorno = false;
            try
            {

                string Cupom = ConvertValue.ToString(NrCupom, 4);
                // If no payment has been registered on this instance, UltimaFormaPGTO is still 0
                // and that value is what gets converted.
                string FPG = ConvertFormaPGTO(UltimaFormaPGTO);
                // Every command must succeed, through the final close command "120".
                oRetorno = base.ReturnSweda(SWC("1900" + Cupom + FPG));
                oRetorno &= base.ReturnSweda(SWC("080D "));

                for (int i = 0; i < Linhas.Count; i++)
                {
                    string St = ConvertValue.ToString(Linhas[i]);
                    if (St != "")
                    {
                        oRetorno &= base.ReturnSweda(SWC("080D" + ConvertValue.ToString(St, 39)));
                    }
                }

                oRetorno &= base.ReturnSweda(SWC("080D "));
                oRetorno &= base.ReturnSweda(SWC("120"));
            }
            catch
            {
                ExibeErro("EmitirDocVinculado");
            }
            return oRetorno;
        }

        /// <summary>
        /// Reads the summary replies and slices them at fixed offsets. Each money field is rebuilt
        /// as integer digits, a comma and two decimal digits. For example, fifteen characters
        /// "000000000001234" at offset 19 of X and "56" at offset 34 become "000000000001234,56".
        /// Any reply too short for an offset throws, and the method returns false.
        /// </summary>
        public override bool KCMS_MapaResumo(ref ClsSerializar.MapaResumo MP)
        {
            bool oRetorno = false;
            try
            {
                string X = SWC("271");
                string L1 = SWC("273");
                string L2 = SWC("274");
                string L3 = SWC("275");
                string L4 = SWC("276");
                string L5 = SWC("27G");

                // Three two-digit fields from offsets 7, 9 and 11 of X are joined with slashes in
                // reply order and then parsed by ConvertValue.ToDateTime. No time part is read.
                string DataHora = X.Substring(7, 2) + "/" + X.Substring(9, 2) + "/" + X.Substring(11, 2);
                string RodaGeral = X.Substring(72, 4);
                string RodaCupom = X.Substring(88, 4);
                string Cancelamentos = X.Substring(13, 4);
                string DescontosIcms = X.Substring(40, 4);
                // The counters use a different reply for each field: cancelled receipts come from
                // L1, and the non-fiscal counts come from L5, the reply to "27G".
                string CuponsCancelados = L1.Substring(12, 9);
                string NaoFiscNCanceladas = L5.Substring(7, 4);
                string NaoFiscCanceladas = L5.Substring(15, 4);

                string VendaBruta = X.Substring(19, 15) + "," + X.Substring(34, 2);
                string Descontos = X.Substring(44, 10) + "," + X.Substring(54, 2);
                string ValorCancelamentos = X.Substring(76, 10) + "," + X.Substring(86, 2);
                string AcrescimosSubTotal = X.Substring(92, 10) + "," + X.Substring(102, 2);
                string TotalLiquido = X.Substring(104, 10) + "," + X.Substring(114, 2);

                string VlCancelados = L1.Substring(21, 10) + "," + L1.Substring(31, 2);
                string ValorDescontosIss = L1.Substring(33, 10) + "," + L1.Substring(43, 2);
                string ValorDescontosIcms = L1.Substring(45, 10) + "," + L1.Substring(55, 2);
                string AcrescimoSubTotal = L1.Substring(94, 10) + "," + L1.Substring(104, 2);

                //ECF Ativa
                string VendaBrutaA = L2.Substring(10, 10) + "," + L2.Substring(20, 2);
                string DescontosA = L2.Substring(25, 10) + "," + L2.Substring(35, 2);
                string ValorCancelamentosA = L2.Substring(40, 10) + "," + L2.Substring(50, 2);
                string AcrescimosSubTotalA = L2.Substring(55, 10) + "," + L2.Substring(65, 2);
                string TotalLiquidoA = L2.Substring(70, 10) + "," + L2.Substring(80, 2);
                string ValorDescontosIssA = L2.Substring(85, 10) + "," + L2.Substring(95, 2);
                string ValorDescontosIcmsA = L2.Substring(100, 10) + "," + L2.Substring(110, 2);

                //ECF Não Ativa 1 - 01 
                string VendaBrutaU = L3.Substring(10, 10) + "," + L3.Substring(20, 2);
                string DescontosU = L3.Substring(25, 10) + "," + L3.Substring(35, 2);
                string ValorCancelamentosU = L3.Substring(40, 10) + "," + L3.Substring(50, 2);
                string AcrescimosSubTotalU = L3.Substring(55, 10) + "," + L3.Substring(65, 2);
                string TotalLiquidoU = L3.Substring(70, 10) + "," + L3.Substring(80, 2);
                string ValorDescontosIssU = L3.Substring(85, 10) + "," + L3.Substring(95, 2);
                string ValorDescontosIcmsU = L3.Substring(100, 10) + "," + L3.Substring(110, 2);

                // The eighth argument is VendaBruta minus Descontos. The last six arguments are
                // fixed zeros. The bool from PreencheMapaResumo becomes the method's result.
                oRetorno = MP.PreencheMapaResumo(
                     ConvertValue.ToDateTime(DataHora), //DataHoraZ,
                     ConvertValue.ToInt(CuponsCancelados), //CuponsCancelados,
                     ConvertValue.ToInt(DescontosIcms), //DescontosIcms,
                     ConvertValue.ToInt(NaoFiscCanceladas), //NaoFiscCanceladas,
                     ConvertValue.ToInt(NaoFiscNCanceladas), //NaoFiscNCanceladas,
                     ConvertValue.ToInt(Cancelamentos), //Cancelamentos,
                     ConvertValue.ToInt(RodaGeral), //RodaGeral,
                     ConvertValue.ToDecimal(VendaBruta) - ConvertValue.ToDecimal(Descontos), //ValorTotalizadorParcial,
                     ConvertValue.ToDecimal(VendaBruta), //VendaBruta,
                     ConvertValue.ToDecimal(Descontos), //Descontos,
                     ConvertValue.ToDecimal(ValorCancelamentos), // ValorCancelamentos,
                     ConvertValue.ToDecimal(AcrescimosSubTotal), //AcrescimosSubTotal,
                     ConvertValue.ToDecimal(TotalLiquido), //TotalLiquido,
                     ConvertValue.ToDecimal(VlCancelados), //VlCancelados,
                     ConvertValue.ToDecimal(ValorDescontosIss), //ValorDescontosIcms,
                     ConvertValue.ToDecimal(ValorDescontosIcms), //ValorDescontosIss,
                     ConvertValue.ToDecimal(AcrescimoSubTotal), //AcrescimoSubTotal,
                     ConvertValue.ToDecimal(VendaBrutaA), //VendaBrutaA,
                     ConvertValue.ToDecimal(DescontosA), //DescontosA,
                     ConvertValue.ToDecimal(ValorCancelamentosA), //ValorCancelamentosA,
                     ConvertValue.ToDecimal(AcrescimosSubTotalA), //AcrescimosSubTotalA,
                     ConvertValue.ToDecimal(TotalLiquidoA), //TotalLiquidoA,
                     ConvertValue.ToDecimal(ValorDescontosIssA), //ValorDescontosIssA,
                     ConvertValue.ToDecimal(ValorDescontosIcmsA), //ValorDescontosIcmsA,
                     ConvertValue.ToDecimal(VendaBrutaU), //VendaBrutaU,
                     ConvertValue.ToDecimal(DescontosU), //DescontosU,
                     ConvertValue.ToDecimal(ValorCancelamentosU), //ValorCancelamentosU,
                     ConvertValue.ToDecimal(AcrescimosSubTotalU),//AcrescimosSubTotalU,
                     ConvertValue.ToDecimal(TotalLiquidoU), //TotalLiquidoU,
                     ConvertValue.ToDecimal(ValorDescontosIssU), //ValorDescontosIssU,
                     ConvertValue.ToDecimal(ValorDescontosIcmsU), //ValorDescontosIcmsU,
                     0,//ValorIsento
                     0,//ValorNaoTrib1
                     0,//ValorNaoTrib2
                     0,//ValorNaoTrib3
                     0,//ValorSubs1
                     0); //ValorSubs2
            }
            catch { ExibeErro("KCMS_MapaResumo"); }
            return oRetorno;
        }

        /// <summary>
        /// Opens with "13", prints each non-empty line with the same "080D" prefix as the linked
        /// slip, then sends "089D1". oRetorno is overwritten at each step, so the result reflects
        /// only the final "089D1". An exception on one line is swallowed and printing continues.
        /// </summary>
        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            bool oRetorno = false;
            try
            {
                oRetorno = base.ReturnSweda(SWC("13"));

                for (int i = 0; i < Linhas.Count; i++)
                {
                    try
                    {
                        string St = ConvertValue.ToString(Linhas[i]);
                        if (St != "")
                        {
                            oRetorno = base.ReturnSweda(SWC("080D" + ConvertValue.ToString(St, 39)));
                        }
                    }
                    catch
                    { }
                }


                oRetorno = base.ReturnSweda(SWC("089D1"));

            }
            catch
            { ExibeErro("KCMS_EmitirRelatGerencial"); }
            return oRetorno;

        }

        /// <summary>
        /// Shared by KCMS_Suprimento, KCMS_Sangria and KCMS_ContraVale. IdDoc is written as at
        /// least two digits, so 3 gives "03", followed by the value and the text formatted by
        /// ConvertValue.ToString.
        /// </summary>
        private bool EmitirNaoFiscal(int IdDoc, decimal Valor, string xTexto)
        {
            bool oRetorno;
            try
            {

                // The three commands open, register and close the document, and each must
                // succeed.
                oRetorno = base.ReturnSweda(SWC("19                      "));
                Utils.Sleep(1);
                oRetorno &= base.ReturnSweda(SWC("07" + IdDoc.ToString("00") + ConvertValue.ToString(Valor, 2, 12) + ConvertValue.ToString(xTexto, 40)));
                oRetorno &= base.ReturnSweda(SWC("12"));
            }
            catch
            {
                ExibeErro("Erro ao emitir um documento não fiscal");
                oRetorno = false;
            }
            return oRetorno;
        }

        /// <summary>
        /// Uses the IdSuprimento copied from PdvParam and the fixed text "Suprimento".
        /// EmitirNaoFiscal already catches its own exceptions.
        /// </summary>
        public override bool KCMS_Suprimento(decimal Valor)
        {
            bool oRetorno;
            try
            {
                oRetorno = EmitirNaoFiscal(IdSuprimento, Valor, "Suprimento");
            }
            catch { ExibeErro("KCMS_Suprimento"); oRetorno = false; }
            return oRetorno;
        }

        /// <summary>
        /// Same flow as KCMS_Suprimento, with IdSangria and the text "Sangria".
        /// </summary>
        public override bool KCMS_Sangria(decimal Valor)
        {
            bool oRetorno;
            try
            {
                oRetorno = EmitirNaoFiscal(IdSangria, Valor, "Sangria");
            }
            catch { ExibeErro("KCMS_Sangria"); oRetorno = false; }
            return oRetorno;
        }

        /// <summary>
        /// Same flow, with IdContraVale and the text "Contra Vale".
        /// </summary>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            bool oRetorno;
            try
            {
                oRetorno = EmitirNaoFiscal(IdContraVale, Valor, "Contra Vale");
            }
            catch
            {
                ExibeErro("Erro ao emitir o contra vale");
                oRetorno = false;
            }
            return oRetorno;
        }

        /// <summary>
        /// Sends "13", the same code that KCMS_EmitirRelatGerencial uses to open its report, with
        /// no lines or closing command after it.
        /// </summary>
        public override bool KCMS_LeituraX()
        {
            bool oRetorno = false;
            try
            {
                oRetorno = base.ReturnSweda(SWC("13"));
            }
            catch { ExibeErro("KCMS_LeituraX"); }
            return oRetorno;
        }

        /// <summary>
        /// Only command "14" is sent. This method does not fill MP, which KCMS_MapaResumo does
        /// through PreencheMapaResumo.
        /// </summary>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref ClsSerializar.MapaResumo MP)
        {
            bool oRetorno = false;
            try
            {
                oRetorno = base.ReturnSweda(SWC("14"));
            }
            catch { ExibeErro("KCMS_ReducaoZ"); }
            return oRetorno;
        }
    }
}
