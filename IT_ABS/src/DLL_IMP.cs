/*
 * Defines the contract every fiscal printer driver fills. A host holds a DLL_IMP, opens the port
 * and reads status and values. It then drives a receipt through opening, items, totalling, payment
 * and closing, and can print linked slips, management reports, cash movements and the day's
 * readings. Values read come back through ref parameters, and the bool says whether the call
 * succeeded. The consumer identified for a receipt lives in Consumidor, which KCMS_getInfoSup
 * turns into printable lines. The non-fiscal receipt steps refuse by default, so a driver
 * overrides only those its printer supports.
 */
using System;
using System.Collections.Generic;
using ClsSerializar;

namespace IT_ABS
{
    /// <summary>
    /// Base of every fiscal printer driver. The host creates a driver and calls its KCMS_* methods;
    /// each method returns whether the printer did what was asked.
    /// </summary>
    public abstract class DLL_IMP
    {
        /// <summary>
        /// Says which reading KCMS_LerStatus is asked for. Members are numbered by position, so
        /// inserting or reordering one changes the number of every later member. Names that differ
        /// only in case, such as Gaveta and GAVETA, are distinct members. IT_ELG1E answers only
        /// Impressora, Gaveta, Papel and StatusCupom.
        /// </summary>
        public enum _Status
        {
            Status_Ecf, Status_Papel, Status_Impressao, Status_Tampa,
            Impressora, StatusCupom, StatusGaveta, StatusMecanico,
            ModoFiscal, Gaveta, Fiscal, Papel,
            IMPRESSORA, GAVETA, PAPEL, CUPONAFISCAL,
            OutrosPeriféricos, Desconhecido,
            FiscalStatus, ECFStatus, DrawerStatus, PaperStatus,
            ECF, FAB, ALERTAUT, COMPL
        }

        /// <summary>
        /// Holds the answers a status read writes back; the same numbering rule as _Status applies.
        /// IT_ELG1E uses GavetaAberta and GavetaFechada, OK and Erro, SEM_PAPEL, PoucoPapel and
        /// PapelOk, and CupomAberto and Livre.
        /// </summary>
        public enum _RetornoStatus
        {
            Livre, Ocupado, Erro, Impressora_Desligada_ou_Sem_Comunicacao, Ecf_Bloqueada_Fiscalmente,
            Impressora_Operante, Impressora_Com_Defeito, Papel_Presente,
            SemRetorno, Desligada, AceitaProxCmd, Fechada, Aberta, OperacionalSemDourado, Dourado,
            StatusImpressoraINATIVA, StatusImpressoraATIVA, StatusImpressoraOCUPADA,
            TipoDocumentoFiscal, TipoDocumentoNaoFiscal,
            StatusGeralFaltaPapel, StatusGeralFaltaPapelATOLAR, StatusGeralSemPapel, StatusGeralPapelOk,
            SIM, NAO, INVERTIDO, VERIFICADO, NAO_VERIFICADO, SEM_PAPEL, COM_PAPEL, DESCONHECIDO,
            GavetaAberta, GavetaFechada, PapelInsuficiente, PapelSuficiente, Todos, Desconhecido, PapelOk,
            CupomAberto, SemErro, ECFDesligada, ECFLigada, PAPEL_PRESENTE, PAPEL_AUSENTE,
            OK, MfdExaurido, MFDOk, EcfSemPapel, Aguardando, PoucoPapel
        }

        /// <summary>
        /// Says which value KCMS_LerValor writes into its decimal, counters such as the receipt
        /// number included. IT_ELG1E reads only NumeroDoCupom and SubTotal and returns false for
        /// every other member.
        /// </summary>
        public enum _TipoValor
        {
            NumeroDoCupom, SubTotal, ValorTotalVenda,
            NrCFDI,
            COO, GNF, CancelamentosDiarios,
            SUBTOTAL_CUPOM, STATUS_DOCUMENTO, STATUS_ECF,
            CUPOMFISCAL, SUBTOTAL, SANGRIAS,
            NrCupom,
            TotalBrutoDocumento, StatusMFD,
            ContCupons, CupomFiscal, CupomNaoFiscal
        }

        /// <summary>The consumer named on the next receipt.</summary>
        public class DadosConsumidor
        {
            /// <summary>
            /// Fields start as empty strings, so a fresh instance means nobody was identified and
            /// KCMS_getInfoSup prints nothing for it.
            /// </summary>
            public string Cpf_Cnpj = "";
            public string Nome = "";
            public string Endereco = "";
        }

        /// <summary>
        /// KCMS_IdentificaConsumidor fills this and the receipt calls read it. IT_ELG1E swaps in a
        /// new instance after a receipt closes or is cancelled, so an identification applies to one
        /// receipt only.
        /// </summary>
        public DadosConsumidor Consumidor = new DadosConsumidor();

        /// <summary>"S" turns the drivers' own communication log on.</summary>
        public string LogECF = "N";

        /// <summary>
        /// Supplementary text printed before the promotional lines of a receipt: the consumer's
        /// name and address when the host identified one. Each line ends with a newline.
        /// </summary>
        public virtual string KCMS_getInfoSup()
        {
            string info = "";
            // Worked: with Nome set and Endereco empty, the result is a single line, "Consumidor:
            // " plus the name plus a newline. With both empty or null the result is "", since
            // IsNullOrEmpty treats null like empty.
            if (!string.IsNullOrEmpty(Consumidor.Nome))
                info += "Consumidor: " + Consumidor.Nome + "\n";
            if (!string.IsNullOrEmpty(Consumidor.Endereco))
                info += "Endereco: " + Consumidor.Endereco + "\n";
            return info;
        }

        /// <summary>
        /// Each abstract call returns true only when the printer carried it out; values it reads
        /// come back through its ref parameters.
        /// </summary>
        public abstract bool KCMS_AbrirPorta(string porta);
        public abstract bool KCMS_FecharPorta(string porta);
        public abstract bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus);
        public abstract bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor);
        public abstract bool KCMS_AbrirGaveta();
        public abstract bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel);
        public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial);
        public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco);
        /// <summary>
        /// NrCupom receives the number of the receipt just opened.
        /// </summary>
        public abstract bool KCMS_AbrirCupom(ref int NrCupom);
        public abstract bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto);
        public abstract bool KCMS_CancelarItem(int NrItem);
        public abstract bool KCMS_FechamentoEspecial();
        public abstract bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional);
        public abstract bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO);
        public abstract bool KCMS_FecharCupom(List<string> MensagemPromocional);
        public abstract bool KCMS_CancelarCupom();
        public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom);
        public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas);
        public abstract bool KCMS_EmitirRelatGerencial(List<string> Linhas);
        /// <summary>
        /// MP is passed by ref and filled from the printer's counters and totals; KCMS_ReducaoZ
        /// fills it the same way as part of the reduction.
        /// </summary>
        public abstract bool KCMS_MapaResumo(ref MapaResumo MP);
        public abstract bool KCMS_LeituraX();
        public abstract bool KCMS_Nfp(DateTime DtMovto);
        public abstract bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP);
        public abstract bool KCMS_Sangria(decimal Valor);
        public abstract bool KCMS_Suprimento(decimal Valor);
        public abstract bool KCMS_ContraVale(decimal Valor);
        public abstract bool KCMS_AutenticarDocumento(string TextoAutenticacao);
        public abstract bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem);
        public abstract List<string> KCMS_GetTotalizadoresNaoFiscais();
        public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto);
        public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento);

        // The non-fiscal receipt: only printers that have one override these; the others refuse it.
        public virtual bool KCMS_AbrirRecebimentoNaoFiscal()
        {
            return false;
        }

        public virtual bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, enmTipoDescontoAcrescimo Acresc_ou_Desc, enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento)
        {
            return false;
        }

        public virtual bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre)
        {
            return false;
        }

        public virtual bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem)
        {
            return false;
        }

        public virtual bool KCMS_CancelarCupomNF()
        {
            return false;
        }
    }

    /// <summary>
    /// Says whether KCMS_DescontoAcrescimoRecebimentoNaoFiscal takes the amount off or adds it.
    /// </summary>
    public enum enmTipoDescontoAcrescimo
    {
        Desconto,
        Acrescimo
    }

    /// <summary>
    /// Says whether Valor_Acresc_Desc is an amount of money or a percentage.
    /// </summary>
    public enum enmTipoValorPercentual
    {
        ValorAbsoluto,
        Percentual
    }
}
