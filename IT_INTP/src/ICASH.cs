/*
 * Declares bindings to native functions exported by ICASH.DLL and exposes each one as a static
 * method, with no managed logic of its own. Callers pass codes, amounts and messages as text, and
 * every call returns an int status from the native side. All functions except ICASH_Abre and
 * ICASH_Fecha take an ICASH_Estado argument. Text comes back only through the StringBuilder
 * parameters of ICASH_LeEstado and ICASH_LeDadosFiscais, and the caller must allocate those with
 * enough capacity before calling.
 */
using System.Text;

namespace IT_INTP
{
    /// <summary>
    /// Has no fields or state, and each member is a static extern, so calls never need an instance.
    /// The DLL is located and loaded on the first call, so a missing file shows up as
    /// DllNotFoundException at that call rather than at startup.
    /// </summary>
    class iCash
    {
        /// <summary>
        /// No CharSet is set, so strings are marshaled as null-terminated ANSI copies. The entry
        /// point is looked up by the method name, so renaming a method breaks the binding unless
        /// EntryPoint is given, and the runtime may also try that name with an A suffix.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_Abre(string ICASH_PortaSerial);

        /// <summary>
        /// Takes no arguments, so the returned int is the only sign of success or failure. A
        /// failing native call does not throw, so callers must check this value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_Fecha();

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_LeituraX(string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_ReducaoZ(string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_AbreCupom(string ICASH_Estado);

        /// <summary>
        /// Amounts travel as strings, so their format, such as the decimal separator or padding,
        /// must already be what the native side expects; no conversion happens here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_TotalizaCupom(string ICASH_Finalizadora, string ICASH_Valor, string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_PromoveCupom(string ICASH_Atributo,
                                                    string ICASH_Mensagem_1,
                                                    string ICASH_Mensagem_2,
                                                    string ICASH_Mensagem_3,
                                                    string ICASH_Mensagem_4,
                                                    string ICASH_Estado);

        /// <summary>
        /// Parameters are matched by position, not by name, so these twelve strings must keep this
        /// exact order to line up with the native export. Each string is copied in only, so none of
        /// them carries native output back to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_VendeItem(string ICASH_Codigo,
                                                 string ICASH_Descricao,
                                                 string ICASH_Quantidade,
                                                 string ICASH_Unidade,
                                                 string ICASH_Preco,
                                                 string ICASH_Decimal,
                                                 string ICASH_Situacao,
                                                 string ICASH_Estado,
                                                 string ICASH_Numero,
                                                 string ICASH_ReQuantidade,
                                                 string ICASH_TotalItem,
                                                 string ICASH_TotalCupom);

        /// <summary>
        /// A StringBuilder is marshaled as a writable buffer sized by its Capacity, and the native
        /// text is copied back into it after the call. For example, new StringBuilder(64) lets at
        /// most 64 characters plus the terminator come back, so set the capacity to what the native
        /// side writes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_LeEstado(System.Text.StringBuilder ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_EncerraCupom(string ICASH_Estado);

        /// <summary>
        /// A reordering of these six strings still compiles but hands values to the wrong native
        /// slots.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_CancelaQualquerItem(string ICASH_Numero,
                                                           string ICASH_Estado,
                                                           string ICASH_ReNumero,
                                                           string ICASH_Quantidade,
                                                           string ICASH_TotalItem,
                                                           string ICASH_TotalCupom);
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_CancelaUltimoItem(string ICASH_Estado,
                                                         string ICASH_Numero,
                                                         string ICASH_Quantidade,
                                                         string ICASH_TotalItem,
                                                         string ICASH_TotalCupom);
        

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_ImprimeCupomAdicional(string ICASH_Estado);
        
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")] 
        public static extern int ICASH_CancelaCupomAtual(string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_CancelaCupomAnterior(string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_AbreCupom_NF(string ICASH_Estado);

        /// <summary>
        /// With the default ANSI charset, a char marshals as one byte, so 'A' reaches native code
        /// as 0x41. Characters outside the ANSI code page may be replaced during conversion.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")] 
        public static extern int ICASH_ImprimeCupom_NF_Vinculado(char ICASH_Atributo,
                                  string ICASH_Mensagem,
                                  string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_FechaCupom_NF_Vinculado(string ICASH_Estado);
        
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_AbreGaveta(string ICASH_Estado);
        
        /// <summary>
        /// A null string arrives on the native side as a null pointer, not as an empty string, so
        /// pass "" where empty text is meant.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_DescontoAcrescimoSubtotal(string ICASH_Tipo,
                                                                 string ICASH_Percentual,
                                                                 string ICASH_Valor,
                                                                 string ICASH_Estado,
                                                                 string ICASH_Sinal,
                                                                 string ICASH_RePercentual,
                                                                 string ICASH_Aliquotas);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")] 
        public static extern int ICASH_AbreRelatorioGerencial(string ICASH_Numero,
                                      string ICASH_Estado);

        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_ImprimeRelatorioGerencial(char ICASH_Atributo,
                                                                 string ICASH_Mensagem,
                                                                 string ICASH_Estado);


        [System.Runtime.InteropServices.DllImport("ICASH.DLL")] 
        public static extern int ICASH_FechaRelatorioGerencial(string ICASH_Estado);

        /// <summary>
        /// These nine strings are input only, and the attribute, four messages and state follow the
        /// same order as the tail of ICASH_PromoveCupom.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_ImprimeCupom_NF_NaoVinculado(
                                                        string ICASH_Totalizador,
                                                        string ICASH_Finalizadora,
                                                        string ICASH_Valor,
                                                        string ICASH_Atributo,
                                                        string ICASH_Mensagem_1,
                                                        string ICASH_Mensagem_2,
                                                        string ICASH_Mensagem_3,
                                                        string ICASH_Mensagem_4,
                                                        string ICASH_Estado);

        
        /// <summary>
        /// Directions are mixed here: ICASH_Numero and ICASH_Estado go in, and the five
        /// StringBuilder buffers receive text back, each needing its own sufficient Capacity.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_LeDadosFiscais(string ICASH_Numero, 
                                            string ICASH_Estado,
                                            System.Text.StringBuilder ICASH_Resposta_1,
                                            System.Text.StringBuilder ICASH_Resposta_2,
                                            System.Text.StringBuilder ICASH_Resposta_3, 
                                            System.Text.StringBuilder ICASH_Resposta_4,
                                            System.Text.StringBuilder ICASH_Resposta_5);


        /// <summary>
        /// The default calling convention is Winapi, which is stdcall on 32-bit Windows. If the DLL
        /// exports cdecl, CallingConvention must be set on this and every other declaration.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ICASH.DLL")]
        public static extern int ICASH_AbreCreditoDebito(
                    string ICASH_Finalizadora,
                    string ICASH_Parcelas,
                    string ICASH_Valor,
                    string ICASH_Sequencial,
                    string ICASH_Estado);
   }
}
