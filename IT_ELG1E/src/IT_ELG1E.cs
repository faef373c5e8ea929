/*
 * Drives Elgin fiscal printers by turning each KCMS_* call into one Elgin.dll call, or a short
 * sequence of them. RetornoElgin is the single gate: 1 is success, and any other code is logged
 * through ExibeErro and gives false. Each public method wraps its calls in try/catch, so a thrown
 * exception becomes a logged message and false. Amounts go out as unsigned comma-decimal strings
 * through SetTamanho, and readings come back through Le and LeValor. Consumidor carries the
 * identified buyer into the opening and the closing message, and UltimaFormaPGTO carries the last
 * payment into the linked slip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ClsSerializar;
using IT_ABS;
using Kcms.Class;

namespace IT_ELG1E
{
    /// <summary>
    /// First-generation Elgin fiscal printer driver over Elgin.dll, the base of IT_ELG2E, which
    /// sells items, authenticates and prints cheques its own way. Elgin.dll keeps the port that
    /// KCMS_AbrirPorta opens, so a derived driver can mix its own Elgin calls with these.
    /// </summary>
    public abstract class IT_ELG1E : DLL_IMP
    {
        /// <summary>Payment method of the last receipt, for its linked slip.</summary>
        private string UltimaFormaPGTO = "Dinheiro";

        #region Funções próprias

        /// <summary>
        /// Logs the message as an error; an empty message is dropped, so a caller can pass ""
        /// without logging anything.
        /// </summary>
        public void ExibeErro(string MsgErro)
        {
            if (MsgErro != "")
            {
                DLL_Logs.AddErro(MsgErro);
            }
        }

        /// <summary>Elgin.dll returns 1 when a function succeeded; the other codes are logged.</summary>
        public bool RetornoElgin(int Ret)
        {
            string Texto = "";
            // Every code other than 1 is logged and returns false. Codes not listed, such as -7,
            // fall to the default and log as "Erro -7 na impressora.", so callers only have to
            // test the bool.
            switch (Ret)
            {
                case 1:
                    return true;
                case 0:
                    Texto = "Erro de comunicação com a impressora.";
                    break;
                case -1:
                    Texto = "Erro de execução da função.";
                    break;
                case -2:
                    Texto = "Parâmetro inválido.";
                    break;
                case -3:
                    Texto = "Alíquota não programada.";
                    break;
                case -4:
                    Texto = "Arquivo de inicialização não encontrado.";
                    break;
                case -5:
                    Texto = "Erro ao abrir a porta de comunicação.";
                    break;
                case -6:
                    Texto = "Impressora desligada ou desconectada.";
                    break;
                case -8:
                    Texto = "Erro ao criar ou gravar no arquivo.";
                    break;
                case -27:
                    Texto = "Status da impressora diferente de 6,0,0.";
                    break;
                case -30:
                    Texto = "Função não compatível com a impressora.";
                    break;
                default:
                    Texto = "Erro " + Ret.ToString() + " na impressora.";
                    break;
            }
            ExibeErro(Texto);
            return false;
        }

        /// <summary>
        /// Maps the host's payment ids 2 to 5 to the method names sent to the printer; every other
        /// id, 0 and 1 included, becomes "Dinheiro".
        /// </summary>
        private string ConvertFormaPGTO(int FormaPGTO)
        {
            switch (FormaPGTO)
            {
                case 2: return "Cheque";
                case 3: return "Cartao Debito";
                case 4: return "Cartao Credito";
                case 5: return "Ticket";
            }
            return "Dinheiro";
        }

        /// <summary>
        /// Cuts the text to Tamanho characters and leaves shorter text as it is. KCMS_FecharCupom
        /// uses it to keep the closing message within 384 characters, eight lines of 48.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho)
        {
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(0, Tamanho);
            }
            return Texto;
        }

        /// <summary>An amount with two decimals and a comma, as Elgin.dll reads amounts.</summary>
        private string SetTamanho(decimal Valor)
        {
            // The sign is dropped, so callers state discount or surcharge some other way, as
            // KCMS_TotalizarCupom does. Worked: -1.5 becomes "1.50" under the invariant culture
            // and then "1,50". 1234.567 rounds to "1234,57", with no thousands separator.
            return Math.Abs(Valor).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Replace(".", ",");
        }

        /// <summary>Reads a value Elgin.dll writes into a buffer; "" when the read failed.</summary>
        private string Le(Func<StringBuilder, int> Leitura)
        {
            // The library writes into this 1024-character buffer. A failed read is logged by
            // RetornoElgin and yields "" rather than partial text; surrounding spaces are trimmed.
            StringBuilder sb = new StringBuilder(1024);
            return RetornoElgin(Leitura(sb)) ? sb.ToString().Trim() : "";
        }

        /// <summary>An amount read as digits with two implied decimals.</summary>
        private decimal LeValor(Func<StringBuilder, int> Leitura)
        {
            string v = Le(Leitura);
            // Worked: "12345" becomes "123,45", which is 123.45. Text shorter than three
            // characters, including the "" of a failed read, gives 0.
            return v.Length < 3 ? 0 : ConvertValue.ToDecimal(v.Insert(v.Length - 2, ","));
        }

        private bool DocVinculado(List<string> Linhas, int NrCupom)
        {
            try
            {
                // The slip opens with the payment method of the last KCMS_PagandoCupom call, an
                // empty amount, and the receipt number padded to six digits, so 42 becomes
                // "000042". If the opening fails, nothing is closed and false is returned.
                if (RetornoElgin(Elgin.Elgin_AbreComprovanteNaoFiscalVinculado(UltimaFormaPGTO, "", NrCupom.ToString("000000"))))
                {
                    for (int I = 0; I < Linhas.Count; I++)
                    {
                        // A rejected line stops the rest; the slip is still closed.
                        if (!RetornoElgin(Elgin.Elgin_UsaComprovanteNaoFiscalVinculado(ConvertValue.ToString(Linhas[I], 48) + "\n")))
                        {
                            break;
                        }
                    }
                    // The result is that of the closing, so a slip cut short by a rejected line
                    // can still return true.
                    return RetornoElgin(Elgin.Elgin_FechaComprovanteNaoFiscalVinculado());
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Comprovante Vinculado");
            }
            return false;
        }

        #endregion

        #region Porta e estado

        public override bool KCMS_AbrirPorta(string porta)
        {
            try
            {
                // The port itself comes from Elgin.dll's own configuration.
                return RetornoElgin(Elgin.Elgin_AbrePortaSerial());
            }
            catch
            {
                ExibeErro("Erro ao Abrir a Porta " + porta);
            }
            return false;
        }

        public override bool KCMS_FecharPorta(string porta)
        {
            try
            {
                return RetornoElgin(Elgin.Elgin_FechaPortaSerial());
            }
            catch
            {
                ExibeErro("Erro ao Fechar a Porta " + porta);
            }
            return false;
        }

        /// <summary>Impressora, Gaveta, Papel and StatusCupom; any other status returns false.</summary>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            try
            {
                // The drawer has its own query and is answered without reading the printer status;
                // 1 means open and any other value means closed.
                if (Status == _Status.Gaveta)
                {
                    int Gaveta = 0;
                    if (!RetornoElgin(Elgin.Elgin_VerificaEstadoGaveta(ref Gaveta)))
                        return false;
                    RetornoStatus = Gaveta == 1 ? _RetornoStatus.GavetaAberta : _RetornoStatus.GavetaFechada;
                    return true;
                }
                // All other statuses share one read of ACK, ST1 and ST2. A status not handled
                // below falls out of the switch and returns false, even though the read succeeded.
                int ACK = 0, ST1 = 0, ST2 = 0;
                if (!RetornoElgin(Elgin.Elgin_VerificaEstadoImpressora(ref ACK, ref ST1, ref ST2)))
                    return false;
                switch (Status)
                {
                    case _Status.Impressora:
                        // ACK 6 with both status bytes clear is a printer ready for the next command.
                        RetornoStatus = (ACK == 6 && ST1 == 0 && ST2 == 0) ? _RetornoStatus.OK : _RetornoStatus.Erro;
                        return true;
                    // Bit 128 is tested first, so when both paper bits are set the answer is
                    // SEM_PAPEL.
                    case _Status.Papel:
                        // ST1 bit 128: out of paper; bit 64: paper low.
                        RetornoStatus = (ST1 & 128) != 0 ? _RetornoStatus.SEM_PAPEL : (ST1 & 64) != 0 ? _RetornoStatus.PoucoPapel : _RetornoStatus.PapelOk;
                        return true;
                    case _Status.StatusCupom:
                        // ST1 bit 2: a fiscal receipt is open.
                        RetornoStatus = (ST1 & 2) != 0 ? _RetornoStatus.CupomAberto : _RetornoStatus.Livre;
                        return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao ler o Status da Impressora");
            }
            return false;
        }

        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                if (TipoValor == _TipoValor.NumeroDoCupom)
                {
                    // Success is judged by whether any text came back.
                    string Nr = Le(Elgin.Elgin_NumeroCupom);
                    Valor = ConvertValue.ToInt(Nr);
                    return Nr != "";
                }
                if (TipoValor == _TipoValor.SubTotal)
                {
                    // Read as digits with two implied decimals, so "1050" gives 10.50; a failed
                    // read gives 0.
                    Valor = LeValor(Elgin.Elgin_SubTotal);
                    return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao Ler Valores da Impressora");
            }
            return false;
        }

        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            // Delegates to the Papel status, so the answer is SEM_PAPEL, PoucoPapel or PapelOk.
            return KCMS_LerStatus(_Status.Papel, ref statusPapel);
        }

        public override bool KCMS_AbrirGaveta()
        {
            try
            {
                return RetornoElgin(Elgin.Elgin_AcionaGaveta());
            }
            catch
            {
                ExibeErro("Erro ao Abrir a Gaveta");
            }
            return false;
        }

        #endregion

        #region Cupom fiscal

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            // The two-argument form stores the consumer with an empty address.
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

        /// <summary>The consumer is stored; its document goes with the next receipt's opening.</summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            // Nothing is sent to the printer yet, so this always succeeds. The values stay until a
            // receipt closes or is cancelled, or until the next identification overwrites them.
            Consumidor.Cpf_Cnpj = CNPJ_CPF;
            Consumidor.Nome = RazaoSocial;
            Consumidor.Endereco = Endereco;
            return true;
        }

        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                // The stored document goes with the opening, "" when nobody was identified, and
                // the number is then read back from the printer. NrCupom is set only when both
                // steps succeed, and Convert.ToInt32 rounds the decimal to an int.
                if (RetornoElgin(Elgin.Elgin_AbreCupom(Consumidor.Cpf_Cnpj ?? "")))
                {
                    decimal Nr = 0;
                    if (KCMS_LerValor(_TipoValor.NumeroDoCupom, ref Nr))
                    {
                        NrCupom = Convert.ToInt32(Nr);
                        return true;
                    }
                }
            }
            catch
            {
                ExibeErro("Erro ao Abrir o Cupom");
            }
            return false;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            try
            {
                // Item numbers go out as three digits, so 7 becomes "007".
                return RetornoElgin(Elgin.Elgin_CancelaItemGenerico(NrItem.ToString("000")));
            }
            catch
            {
                ExibeErro("Erro ao Cancelar o Item");
            }
            return false;
        }

        /// <summary>Starts the closing: a negative VlrAdicional is a discount, a positive one a surcharge.</summary>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            try
            {
                // Worked: VlrAdicional -5 sends "D", "$" and "5,00"; 2.5 sends "A", "$" and
                // "2,50"; 0 sends a surcharge of "0,00".
                return RetornoElgin(Elgin.Elgin_IniciaFechamentoCupom(VlrAdicional < 0 ? "D" : "A", "$", SetTamanho(VlrAdicional)));
            }
            catch
            {
                ExibeErro("Erro ao totalizar os valores do cupom");
            }
            return false;
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            try
            {
                // The method is stored before the call, so a refused payment still becomes the
                // method of the next linked slip. With several payments, the last one is used.
                UltimaFormaPGTO = ConvertFormaPGTO(FormaPGTO);
                return RetornoElgin(Elgin.Elgin_EfetuaFormaPagamento(UltimaFormaPGTO, SetTamanho(VlrPago)));
            }
            catch
            {
                ExibeErro("Erro ao inserir um valor no cupom");
            }
            return false;
        }

        /// <summary>Ends the receipt with the supplementary info and the promotional lines, 48 columns each.</summary>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            try
            {
                // The consumer lines come first, each ending in a newline. The promotional lines
                // follow with no separator between them, and empty ones are skipped.
                string Msg = KCMS_getInfoSup();
                for (int I = 0; I < MensagemPromocional.Count; I++)
                {
                    if (!string.IsNullOrEmpty(MensagemPromocional[I]))
                    {
                        Msg += ConvertValue.ToString(MensagemPromocional[I], 48);
                    }
                }
                // The whole message is cut to 384 characters, so supplementary info pushes
                // promotional text off the end. The consumer is cleared only when the printer
                // accepts the closing, so a failed closing can be retried with the same consumer.
                if (RetornoElgin(Elgin.Elgin_TerminaFechamentoCupom(SetTamanho(Msg, 384))))
                {
                    Consumidor = new DadosConsumidor();
                    return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao Fechar o Cupom");
            }
            return false;
        }

        /// <summary>Cancels the receipt; the consumer went with it.</summary>
        private bool CancelaCupom(string Erro)
        {
            try
            {
                // The consumer is cleared only on success, as in KCMS_FecharCupom. Erro is logged
                // only when a call throws; a refused cancel is logged by RetornoElgin with its
                // code.
                if (RetornoElgin(Elgin.Elgin_CancelaCupom()))
                {
                    Consumidor = new DadosConsumidor();
                    return true;
                }
            }
            catch
            {
                ExibeErro(Erro);
            }
            return false;
        }

        public override bool KCMS_CancelarCupom()
        {
            return CancelaCupom("Erro ao Cancelar o Cupom");
        }

        public override bool KCMS_FechamentoEspecial()
        {
            // The special closing cancels the receipt in progress.
            return CancelaCupom("Erro no Fechamento Especial");
        }

        #endregion

        #region Documentos e relatórios

        // Both forms print through DocVinculado, so neither dispatches into a derived driver's
        // override of the other.
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            return DocVinculado(Linhas, NrCupom);
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            return DocVinculado(Linhas, NrCupom);
        }

        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            try
            {
                string Texto = "";
                for (int I = 0; I < Linhas.Count; I++)
                {
                    // Each line goes through ConvertValue.ToString with 48 and ends in a newline,
                    // and the whole report is sent in one call.
                    Texto += ConvertValue.ToString(Linhas[I], 48) + "\n";
                }
                // An empty list sends a single space instead of an empty string; the report is
                // closed only when sending succeeded.
                if (RetornoElgin(Elgin.Elgin_RelatorioGerencial(Texto == "" ? " " : Texto)))
                {
                    return RetornoElgin(Elgin.Elgin_FechaRelatorioGerencial());
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Relatório Gerencial");
            }
            return false;
        }

        public override bool KCMS_Sangria(decimal Valor)
        {
            try
            {
                // The amount goes out unsigned through SetTamanho, so -50 and 50 both send
                // "50,00".
                return RetornoElgin(Elgin.Elgin_Sangria(SetTamanho(Valor)));
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Sangria");
            }
            return false;
        }

        public override bool KCMS_Suprimento(decimal Valor)
        {
            try
            {
                // Supplies always go in as "Dinheiro".
                return RetornoElgin(Elgin.Elgin_Suprimento(SetTamanho(Valor), "Dinheiro"));
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Suprimento");
            }
            return false;
        }

        /// <summary>A non-fiscal receipt on totalizer 03, the credit voucher's.</summary>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            return KCMS_EmitirRecebimentoNaoFiscal("03", Valor, "Dinheiro");
        }

        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            // Returns a new empty list on every call; this driver reports no non-fiscal
            // totalizers.
            return new List<string>();
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            try
            {
                // indiceTotalizador is passed on as given, such as the "03" of KCMS_ContraVale;
                // the amount is sent unsigned.
                return RetornoElgin(Elgin.Elgin_RecebimentoNaoFiscal(indiceTotalizador, SetTamanho(valorRecebimento), formaPagto));
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Recebimento Não Fiscal");
            }
            return false;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            // The payment id is mapped as in KCMS_PagandoCupom, so unknown ids become "Dinheiro".
            return KCMS_EmitirRecebimentoNaoFiscal(indiceTotalizador, valorRecebimento, ConvertFormaPGTO(idFormaPagamento));
        }

        #endregion

        #region Leituras

        public override bool KCMS_LeituraX()
        {
            try
            {
                return RetornoElgin(Elgin.Elgin_LeituraX());
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Leitura X");
            }
            return false;
        }

        /// <summary>
        /// The day's summary: counters (reductions, interventions, non-fiscal operations, receipt
        /// counter, fiscal receipts), grand totals, the day's gross, cancellations, discounts and
        /// surcharges, then the partial totalizers (16 rates, exempt, not taxed, substitution).
        /// </summary>
        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            try
            {
                // Each reading goes through Le or LeValor, so a failed read is logged and yields
                // "" or 0 while the others go on; the summary is built from whatever was read.
                string Data = Le(Elgin.Elgin_DataMovimento);
                int CRZ = ConvertValue.ToInt(Le(Elgin.Elgin_NumeroReducoes));
                int CRO = ConvertValue.ToInt(Le(Elgin.Elgin_NumeroIntervencoes));
                int GNF = ConvertValue.ToInt(Le(Elgin.Elgin_NumeroOperacoesNaoFiscais));
                int COO = ConvertValue.ToInt(Le(Elgin.Elgin_NumeroCupom));
                int CCF = ConvertValue.ToInt(Le(Elgin.Elgin_ContadorCupomFiscalMFD));
                decimal GT = LeValor(Elgin.Elgin_GrandeTotal);
                decimal VendaBruta = LeValor(Elgin.Elgin_VendaBruta);
                decimal Cancelamentos = LeValor(Elgin.Elgin_Cancelamentos);
                decimal Descontos = LeValor(Elgin.Elgin_Descontos);
                decimal Acrescimos = LeValor(Elgin.Elgin_Acrescimos);
                // 19 fields of 14 digits with two implied decimals, separated by commas.
                string[] Parciais = Le(Elgin.Elgin_VerificaTotalizadoresParciais).Split(',');
                // Missing fields stay 0 and extra ones are ignored. Worked: the field
                // "00000000012345" gives 123.45.
                decimal[] P = new decimal[19];
                for (int I = 0; I < 19 && I < Parciais.Length; I++)
                {
                    P[I] = Parciais[I].Length < 3 ? 0 : ConvertValue.ToDecimal(Parciais[I].Insert(Parciais[I].Length - 2, ","));
                }
                // Six characters are read as day, month and year with no separators. The slash at
                // 4 goes in before the one at 2, so the first insert does not shift the position
                // of the second. Any other length falls back to today.
                DateTime DataMovimento = Data.Length == 6 ? ConvertValue.ToDateTime(Data.Insert(4, "/").Insert(2, "/")) : DateTime.Today;
                // The first amount is the grand total less the day's gross. The net is the gross
                // less cancellations and discounts plus surcharges, so 1000, 50, 20 and 10 give
                // 940. P[16] to P[18] are passed ahead of the 16 rates.
                return MP.PreencheMapaResumo(DataMovimento, CRZ, CRO, GNF, COO, CCF, 0,
                    GT - VendaBruta, GT, VendaBruta, Cancelamentos, Descontos, VendaBruta - Cancelamentos - Descontos + Acrescimos,
                    P[16], P[17], P[18], P[0], P[1], P[2], P[3], P[4], P[5], P[6], P[7], P[8], P[9], P[10], P[11], P[12], P[13], P[14], P[15],
                    Acrescimos, 0, 0, 0, 0);
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Mapa Resumo");
            }
            return false;
        }

        /// <summary>The summary is read while the day's totals are still there, then the Z runs.</summary>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            try
            {
                // The reduction runs whatever the summary returned; the date goes as dd/MM/yy and
                // the time as HH:mm:ss.
                KCMS_MapaResumo(ref MP);
                return RetornoElgin(Elgin.Elgin_ReducaoZ(DataHora.ToString("dd/MM/yy"), DataHora.ToString("HH:mm:ss")));
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Redução Z");
            }
            return false;
        }

        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            return true; //Não implementado na Elgin
        }

        #endregion
    }
}
