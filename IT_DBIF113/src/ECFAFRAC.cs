/*
 * Declares managed entry points into ECFAFRAC.dll and keeps no state of its own, so each call
 * passes straight through to native code and returns whatever int that code produces. Arguments go
 * in as text, and results come back as text only through StringBuilder parameters. The caller
 * supplies those buffers and reads them after the call. Nothing here serializes calls or checks
 * their order, so calls made from several threads reach the native code at the same time.
 */
using System;

namespace IT_DBIF113
{
    /// <summary>
    /// Static P/Invoke declarations for the native printer driver. Each method maps one-to-one onto
    /// an export of ECFAFRAC.dll, so any change to a signature here must match the native export
    /// exactly. The DLL is loaded on the first call to any of these methods, not when the class is
    /// touched. If it can't be found, that call throws DllNotFoundException. It must also have the
    /// same bitness as the host process, or loading fails with BadImageFormatException.
    /// </summary>
    public class ECFAFRAC
    {

        /// <summary>
        /// Every declaration uses the same attribute settings, so a new export should copy them as
        /// they are. With CharSet.Ansi, each .NET string is converted to the system ANSI code page
        /// before the call. Characters that code page lacks are replaced, which matters for
        /// accented item descriptions. Because ExactSpelling is false, the runtime also tries the
        /// name with an "A" suffix if the plain name is not exported. A missing export only shows
        /// up as EntryPointNotFoundException at the first call, not at startup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirPorta", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirPorta(string sPorta);
        /// <summary>
        /// This method takes no parameters, so its CharSet setting only matters for finding the
        /// entry point: the plain name first, then the name with the "A" suffix.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FecharPorta", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FecharPorta();
        /// <summary>
        /// SetLastError is false on every import, so Marshal.GetLastWin32Error says nothing about
        /// these calls. The int return value is the only status that comes back from each call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LeituraX", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LeituraX();
        /// <summary>
        /// Data arrives on the native side as plain text. Whatever layout it needs has to come from
        /// how the caller formats the string, because nothing in this declaration parses or checks
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_ReducaoZ", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_ReducaoZ(string Data);
        /// <summary>
        /// Tipo, Inicio and Final are positional strings, so if two of them are swapped the
        /// compiler still accepts the call. GravarLeituraMemoriaFiscal below takes the same three
        /// in the same order, followed by a file name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_EmitirLeituraMemoriaFiscal", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int  AFRAC_EmitirLeituraMemoriaFiscal(string Tipo, string Inicio, string Final);
        /// <summary>
        /// For a StringBuilder argument, the marshaler gives native code a buffer sized from the
        /// builder's Capacity. After the call it copies the text back as far as the first null
        /// character. The caller therefore has to set the capacity before the call, because the
        /// Length or content does not size the buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerInformacaoImpressora", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerInformacaoImpressora(string CodInformacao, System.Text.StringBuilder Retorno);
        /// <summary>
        /// No rule about which call may follow which is written into these declarations. Any
        /// sequence the device needs has to be kept by the code that calls them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirCupom", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirCupom();
        /// <summary>
        /// All eleven parameters are strings, so quantities and amounts cross as text in whatever
        /// format the caller produced. For example, 1.50m.ToString() gives "1,50" under a pt-BR
        /// culture and "1.50" under the invariant culture. A culture change in the host can
        /// therefore change what the native side receives.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_VenderItem", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_VenderItem(string Codigo, string Descricao, string Qtde, string Valor_Unitario, string Acres_desc, string Perc_valor, string Valor_acresdesc, string Valor_total, string Aliquota, string Unidade, string ForcarImpressaoUmaLinha);
        /// <summary>
        /// NumeroItem is text, so an integer item number must be converted with ToString before it
        /// is passed, and the conversion follows the same culture rules as the amounts in
        /// VenderItem.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_CancelarItem", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_CancelarItem(string NumeroItem);
        /// <summary>
        /// A null .NET string is marshaled as a null pointer, not as an empty string. Passing null
        /// or "" for Msg can therefore reach native code as two different inputs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FormaPagamento", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FormaPagamento(string FormaPagamento, string Indice, string Valor, string Msg);
        /// <summary>
        /// For an input string, the marshaler makes a temporary ANSI copy and frees it when the
        /// call returns. Native code can read LinhaDeMensagem only during the call and cannot keep
        /// the pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_InformarMensagemCupom", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_InformarMensagemCupom(string LinhaDeMensagem);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_InformarOperador", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_InformarOperador(string Caixa);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_InformarVendedor", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_InformarVendedor(string Vendedor);
        /// <summary>
        /// A StringBuilder made with the parameterless constructor has a capacity of only 16
        /// characters, so the native side gets room for just that much. For a longer result,
        /// allocate it as, for example, new StringBuilder(512).
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_RetornarFeatures", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_RetornarFeatures(System.Text.StringBuilder Retorno);
        /// <summary>
        /// Vinculado and CupomAdicional are both plain input strings. No value comes back through
        /// them, and the int return is the only result of this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FecharCupom", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FecharCupom(string Vinculado,string CupomAdicional);
        /// <summary>
        /// Acre_Desc, Perc_Valor and Valor come in the same order as the Acres_desc, Perc_valor and
        /// Valor_acresdesc trio inside VenderItem, so a value built for one can be reused for the
        /// other.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AcrescimoDescontoItem", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AcrescimoDescontoItem(string Acre_Desc, string Perc_Valor, string Valor);
        /// <summary>
        /// This takes the same three leading parameters as AcrescimoDescontoItem, plus a fourth,
        /// Descricao. Because every parameter is a string, dropping or reordering one in a call
        /// still compiles when the count matches.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AcrescimoDescontoCupom", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AcrescimoDescontoCupom(string Acre_Desc, string Perc_Valor, string Valor,string Descricao);
        /// <summary>
        /// The three parameters are input-only strings, so text that native code writes into them
        /// does not reach the managed caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FecharAcrescimoDesconto", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FecharAcrescimoDesconto(string MsgDesc, string MsgAcre, string Valor);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_CancelarCupom", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_CancelarCupom();
        /// <summary>
        /// COO, Formapagto and valor are all passed as text. A number such as COO has to be
        /// formatted by the caller, with any padding or width the native side expects.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirVinculado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirVinculado(string COO, string Formapagto, string valor);
        /// <summary>
        /// Linha1 and Linha2 are separate ANSI strings, each converted on its own. A character the
        /// code page lacks is replaced in that line only.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_ImprimirVinculado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_ImprimirVinculado(string Linha1, string Linha2);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FecharVinculado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FecharVinculado();
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_CancelarVinculado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_CancelarVinculado();
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirNaoFiscalNaoVinculado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirNaoFiscalNaoVinculado();
        /// <summary>
        /// Indice is a string even though it names a position, so the caller converts any numeric
        /// index, for example 3.ToString() giving "3".
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirRelatorioGerencial", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirRelatorioGerencial(string Indice);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_ImprimirRelatorioGerencial", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_ImprimirRelatorioGerencial(string Linha);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_FecharRelatorioGerencial", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_FecharRelatorioGerencial();
        /// <summary>
        /// Each of the three StringBuilders gets its own native buffer sized from its own Capacity,
        /// so each must be allocated large enough before the call. After the call, each is filled
        /// separately up to its first null character.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_PegarCodigoErro", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_PegarCodigoErro(System.Text.StringBuilder CodigoErro, System.Text.StringBuilder Mensagem, System.Text.StringBuilder AcaoSugerida);
        /// <summary>
        /// The state comes back only as text in Retorno. The caller parses it after checking the
        /// int return value, and this declaration gives it no structure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_VerificarEstado", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_VerificarEstado(System.Text.StringBuilder Retorno);
        /// <summary>
        /// Linha and Msg are input-only strings. Neither carries data back to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_Autenticar", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_Autenticar(string Linha, string Msg);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_RepetirAutenticacao", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_RepetirAutenticacao();
        /// <summary>
        /// nomearq is converted to ANSI like every other string. A path containing characters the
        /// code page lacks reaches the native side with those characters replaced, so it can point
        /// at a different file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_GravarLeituraX", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_GravarLeituraX(string nomearq);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_GravarLeituraMemoriaFiscal", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_GravarLeituraMemoriaFiscal(string Tipo, string Inicio, string Final, string nomearq);
        /// <summary>
        /// Retorno is filled with text that the caller splits and interprets. Its capacity must
        /// cover the full list, or the native write has to fit within a smaller buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerAliquotas", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerAliquotas(System.Text.StringBuilder Retorno);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerTodasFormasPagamento", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerTodasFormasPagamento(System.Text.StringBuilder Retorno);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerFormasDePagamento", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerFormasDePagamento(string Indice, string Descricao);
        /// <summary>
        /// Like LerAliquotas, this returns its whole result as one string in the caller's
        /// StringBuilder, which must be sized before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerValorTotalAliquotas", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerValorTotalAliquotas(System.Text.StringBuilder Retorno);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerTotalizadoresNSICMS", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerTotalizadoresNSICMS(System.Text.StringBuilder Retorno);
        /// <summary>
        /// This takes one input index and returns two results, Descricao and Valor, each in its own
        /// StringBuilder. Both buffers need their capacity set before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerValorTotalizadorNSICMS", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerValorTotalizadorNSICMS(string Indice, System.Text.StringBuilder Descricao, System.Text.StringBuilder Valor);
        /// <summary>
        /// This has the same shape as LerValorTotalizadorNSICMS: Indice goes in as text, and
        /// Descricao and Valor come back in two separately sized StringBuilders.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_LerValorFormaPagamento", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_LerValorFormaPagamento(string Indice, System.Text.StringBuilder Descricao, System.Text.StringBuilder Valor);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_ProgramarTributacao", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_ProgramarTributacao(string Tributacao);
        /// <summary>
        /// Hora is passed as text. Any time taken from DateTime has to be formatted by the caller,
        /// because this declaration does no conversion.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AjustarRelogio", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AjustarRelogio(string Hora);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_EntrarHorarioVerao", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_EntrarHorarioVerao();
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_SairHorarioVerao", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_SairHorarioVerao();
        /// <summary>
        /// The six parameters are strings given by position, so a value such as Valor or Data goes
        /// to the native side exactly as the caller formatted it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_ChequeImprimir", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_ChequeImprimir(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Data, string BomPara);
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirGaveta", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirGaveta();
        /// <summary>
        /// Estado carries the result back as text in a caller-allocated StringBuilder. The int
        /// return and the returned text are two separate results.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_VerificarGaveta", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_VerificarGaveta(System.Text.StringBuilder Estado);
        /// <summary>
        /// Data is sent as a plain string. As with ReducaoZ, its format depends entirely on how the
        /// caller builds it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ECFAFRAC.dll", EntryPoint = "AFRAC_AbrirDia", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern int AFRAC_AbrirDia(string Data);

    }
}
