/*
 * Drives an Elgin fiscal printer by extending IT_ELG1E.IT_ELG1E, and most KCMS_ calls simply
 * forward to that base. Item sales do not use the base. They are formatted here into fixed-width
 * strings with the SetTamanho overloads and ConvertAliquota, then sent straight to
 * Elgin_VendeItem. Closing, special closing, cancelling, linked documents, management reports and
 * cash withdrawals run the base call first and then fire Elgin_AcionaGuilhotinaMFD, still
 * returning the base's result. Authentication and cheque printing call the Elgin library directly,
 * and their results are turned into a bool by RetornoElgin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IT_ABS;
using ClsSerializar;
using System.Management;
using IT_ELG1E;

namespace IT_ELG2E
{
    public class IT_ELG2E : IT_ELG1E.IT_ELG1E
    {
        #region MÉTODOS PRÓPRIOS

        /// <summary>
        /// Maps the caller's tax codes to the printer's codes: TA to TF become "01" to "06", and I,
        /// N and F become "II", "NN" and "FF". Any other code, including null, falls to default and
        /// yields an empty string.
        /// </summary>
        private string ConvertAliquota(string Tipo)
        {
            string AliqRetorno = "";
            try
            {
                switch (Tipo)
                {
                    case "TA":
                        AliqRetorno = "01";
                        break;
                    case "TB":
                        AliqRetorno = "02";
                        break;
                    case "TC":
                        AliqRetorno = "03";
                        break;
                    case "TD":
                        AliqRetorno = "04";
                        break;
                    case "TE":
                        AliqRetorno = "05";
                        break;
                    case "TF":
                        AliqRetorno = "06";
                        break;
                    case "I":
                        AliqRetorno = "II";
                        break;
                    case "N":
                        AliqRetorno = "NN";
                        break;
                    case "F":
                        AliqRetorno = "FF";
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                ExibeErro("ConvertAliquota");
            }
            return (AliqRetorno);
        }

        #endregion

        #region SET TAMANHO
        /// <summary>
        /// Cuts text to its first Tamanho characters, so a 15-character code becomes 13 in
        /// VenderItem. Shorter text is not padded. A null Texto throws on Length, which the
        /// caller's catch handles.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho)
        {
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(0, Tamanho);
            }
            return Texto;
        }

        private string SetTamanho(decimal Valor, int Tamanho)
        {
            // Rounds to two decimals using the current culture's separator. This overload does not
            // replace the comma, so the separator stays as the culture gives it.
            var RetornoString = Valor.ToString("0.00");
            if (RetornoString.Length > Tamanho)
            {
                // A value wider than the field throws, so the sale fails instead of sending it
                // without its highest digits (123456.78 does not fit 8 characters).
                throw new OverflowException(RetornoString);
            }
            return RetornoString;
        }


        /// <summary>
        /// Builds the mask "0." followed by Digitos zeros, so Digitos 3 gives "0.000", and 1.5
        /// formats as "1.500" (seven characters). With Digitos 0 the mask ends at the dot, so a
        /// whole quantity such as 3 prints as "3".
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho, int Digitos)
        {
            string Mascara = "0.";
            for (int i = 1; i <= Digitos; i++)
            {
                Mascara += "0";
            }

            var RetornoString = Valor.ToString(Mascara);
            if (RetornoString.Length > Tamanho)
            {
                throw new OverflowException(RetornoString);
            }
            // The dot replaces the culture's decimal comma only after the length check, so the
            // limit counts the comma.
            RetornoString = RetornoString.Replace(",", ".");

            return RetornoString;
        }
        #endregion

        #region MÉTODOS PÚBLICOS 2ª GERAÇÃO


        public override bool KCMS_AbrirPorta(string porta)
        {
            return base.KCMS_AbrirPorta(porta);
        }

        public override bool KCMS_AbrirGaveta()
        {
            return base.KCMS_AbrirGaveta();
        }

        public override bool KCMS_FecharPorta(string porta)
        {
            return base.KCMS_FecharPorta(porta);
        }

        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            return base.KCMS_LerStatus(Status, ref RetornoStatus);
        }


        public override bool KCMS_LerValor(_TipoValor TipoValor, ref Decimal Valor)
        {
            return base.KCMS_LerValor(TipoValor, ref Valor);
        }

        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            return base.KCMS_VerificaPapel(ref statusPapel);
        }

        /// <summary>
        /// Forwards to the base's three-argument version, so only the document number and name are
        /// supplied here.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            return base.KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            return base.KCMS_AbrirCupom(ref NrCupom);
        }

        /// <summary>
        /// Formats every field before talking to the printer. If any field fails, an exception
        /// reaches the catch and no item is sent.
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
        {
            bool Retorno = false;
            try
            {

                string CodigoTmp = SetTamanho(Codigo, 13);
                string DescrTmp = SetTamanho(Descricao, 29);


                string TipoQtdeTmp = "";
                string QtdeTmp = "";

                // Convert.ToInt16 rounds the quantity, so a zero difference means it is whole. For
                // example, 2 takes the "I" path as "2", while 1.5 takes the "F" path as "1.500". A
                // quantity outside Int16 range throws and ends in the catch. A whole quantity
                // needs at most 4 characters, so 10000 overflows.
                if ((Convert.ToInt16(Qtde) - Qtde) == 0)
                {
                    TipoQtdeTmp = "I";
                    QtdeTmp = SetTamanho(Qtde, 4, 0);
                }
                else
                {
                    TipoQtdeTmp = "F";
                    QtdeTmp = SetTamanho(Qtde, 7, 3);
                }
                
                string AliqTmp = ConvertAliquota(Aliquota);
                // The same Cfg.NrCasasVlrUnit decides both the decimals in the string and the
                // count passed to Elgin_VendeItem, so the two agree. The 8-character limit
                // includes the separator, so with 2 decimals 99999.99 is the largest price that
                // fits.
                string VlrUnitTmp = SetTamanho(VlrUntario, 8, Cfg.NrCasasVlrUnit);
                string VlrAdicTmp = SetTamanho(VlrAdicional, 8);


                int RetElgin = Elgin.Elgin_VendeItem(
                    CodigoTmp,
                    DescrTmp,
                    AliqTmp,
                    TipoQtdeTmp,
                    QtdeTmp,
                    Cfg.NrCasasVlrUnit,
                    VlrUnitTmp,
                    "$",
                    VlrAdicTmp);

                // Any return other than 1 counts as failure. The printer's status is then read
                // into StatusImpIf, with a 1024-character buffer for its reply, and the result
                // comes from RetornoElgin of that status rather than from RetElgin.
                if (RetElgin != 1)
                {
                    int StatusImpIf = 0;
                    StringBuilder ProtResp = new StringBuilder(1024);
                    int StatusRetElgin = Elgin.Elgin_RetornoImpressora(ref StatusImpIf, ProtResp);
                    Retorno = RetornoElgin(StatusImpIf);
                }
                else
                {
                    Retorno = true;
                }
            }
            catch
            {
                // Reached on OverflowException from SetTamanho, null text or Int16 overflow. The
                // method then returns false after showing the message.
                ExibeErro("Erro ao Vender um Item");
            }
            return (Retorno);
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            return base.KCMS_CancelarItem(NrItem);
        }

        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            return base.KCMS_TotalizarCupom(VlrCompra, VlrAdicional);
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            return base.KCMS_PagandoCupom(VlrPago, FormaPGTO);
        }

        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            // The coupon is closed by the base before the paper is cut. The cutter's status goes
            // through RetornoElgin, but only the base's result is returned.
            var RetornoTmp = base.KCMS_FecharCupom(MensagemPromocional);

            int StatusImpTmp = 1;
            RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp));

            return RetornoTmp;
        }


        public override bool KCMS_FechamentoEspecial()
        {
            // Same order as closing: base call, then cut, and the cutter's return value is not
            // checked.
            var RetornoTmp = base.KCMS_FechamentoEspecial();

            int StatusImpTmp = 1;
            Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp);


            return RetornoTmp;
        }

        public override bool KCMS_CancelarCupom()
        {
            // Cutting follows the base cancel, and a cutter failure does not change the returned
            // value.
            var RetornoTmp = base.KCMS_CancelarCupom();

            int StatusImpTmp = 1;
            Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp);


            return RetornoTmp;
        }


        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Treats the linked document as having a single installment.
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            // Only the lines and coupon number reach the base here, and the cut follows.
            var RetornoTmp = base.KCMS_EmitirDocVinculado(Linhas, NrCupom);

            int StatusImpTmp = 1;
            Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp);


            return RetornoTmp;
        }

        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            // The report is printed by the base before the cutter fires, and the report's result
            // is what the caller gets.
            var RetornoTmp = base.KCMS_EmitirRelatGerencial(Linhas);

            int StatusImpTmp = 1;
            Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp);

            return RetornoTmp;
        }


        public override bool KCMS_Sangria(decimal Valor)
        {
            // Only the withdrawal is followed by a cut. KCMS_Suprimento and KCMS_ContraVale just
            // forward to the base.
            var RetornoTmp = base.KCMS_Sangria(Valor);

            int StatusImpTmp = 1;
            Elgin.Elgin_AcionaGuilhotinaMFD(StatusImpTmp);

            return RetornoTmp;
        }


        public override bool KCMS_Suprimento(decimal Valor)
        {
            return base.KCMS_Suprimento(Valor);
        }

        public override bool KCMS_ContraVale(decimal Valor)
        {
            return base.KCMS_ContraVale(Valor);
        }


        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            return base.KCMS_ReducaoZ(DataHora, ref MP);
        }


        public override bool KCMS_LeituraX()
        {
            return base.KCMS_LeituraX();
        }

        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            return base.KCMS_MapaResumo(ref MP);
        }


        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            return base.KCMS_Nfp(DtMovto);
        }

        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            bool Retorno = false;
            try
            {


                // Keeps the first 49 characters, so a 60-character text loses its last 11. A null
                // text throws and the catch returns false.
                if (TextoAutenticacao.Length > 49)
                {
                    TextoAutenticacao = TextoAutenticacao.Remove(49);
                }

                var RetornoTmp = "1";//Autenticar Documento
                // The first argument "1" selects authentication, and RetornoElgin turns the
                // library's return into the bool result.
                Retorno = RetornoElgin(Elgin.Elgin_AutenticacaoMFD(RetornoTmp, TextoAutenticacao));
            }
            catch
            {
                Retorno = false;
            }

            return Retorno;
        }

        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade,
            string Mensagem)
        {
            bool Retorno = false;

            try
            {
                // Each field is checked against its limit before anything prints, and a length
                // equal to the limit passes. A failing field shows its message and returns false
                // from inside the try, so no cheque is printed. For example, a 15-character Valor
                // is rejected.
                if (Valor.Length > 14) { ExibeErro("Campo valor inválido!\nCampo valor deve possuir 14 digitos!"); return false; }
                if (Favorecido.Length > 45) { ExibeErro("Campo favorecido inválido!\nCampo favorecido deve possuir 45 caracteres!"); return false; }
                if (Cidade.Length > 27) { ExibeErro("Campo Cidade inválido!\nCampo cidade deve possuir 27 caracteres!"); return false; }
                if (Mensagem.Length > 120) { ExibeErro("Campo Mensagem inválido!\nCampo mensagem deve possuir 120 caracteres!"); return false; }

                // The cheque is dated with the machine's current local date. The "/" in the format
                // is the culture's date separator.
                string DataTmp = DateTime.Now.ToString("dd/MM/yyyy");

                Retorno = RetornoElgin(Elgin.Elgin_ImprimeCheque(NumeroBanco, Valor, Favorecido, Cidade, DataTmp, Mensagem));

                // Retorno comes only from the print call, so the status query after it does not
                // change what is returned.
                int Ret = 0;
                int Ret2 = Elgin.Elgin_VerificaStatusCheque(ref Ret);
            }
            catch
            {
                Retorno = false;
            }
            return Retorno;
        }
        #endregion
    }
}
