/*
 * Exposes functions exported by the native library ECF32M.DLL to managed code through platform
 * invoke, as one class of static extern methods. Callers use the class name and never build an
 * instance, because the class has no state or managed logic. Each call goes straight to the native
 * export named in EntryPoint and passes back its int result unchanged. Strings go in under the
 * default ANSI marshaling, and the two StringBuilder parameters are the only way data comes back
 * other than the return value.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace IT_DBIF113
{
#region Impressora ECF32M
    /// <summary>
    /// Every member is a static extern declaration, so the class holds no fields and has no order
    /// of calls built into it. Any sequencing or checking of results is left to the callers.
    /// </summary>
    public class FiscalPrinterBridge
    {
        /// <summary>
        /// The DLL is found and loaded the first time any of these methods is called, not when the
        /// class loads. If the file or a single export is missing, that call throws
        /// DllNotFoundException or EntryPointNotFoundException.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "OpenCif")]
        public static extern int OpenCif();
        [DllImport("ECF32M.DLL", EntryPoint = "CloseCif")]
        public static extern void CloseCif();
        [DllImport("ECF32M.DLL", EntryPoint = "AbreCupomFiscal")]
        public static extern int AbreCupomFiscal();
        /// <summary>
        /// Both strings are converted to null-terminated ANSI copies for the call. A null reference
        /// is passed as a null pointer rather than an empty string.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint="AbreCupomFiscalCPF_CNPJ_NOME")]
        public static extern int AbreCupomFiscalCPF_CNPJ_NOME(string CPFCNPJ,string RAZAOSOCIAL);
        /// <summary>
        /// The native side sees only the order of arguments, not their names. All eleven must stay
        /// in this order, or values would reach the wrong slots without any error from the
        /// compiler.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "VendaItemStr")]
        public static extern int VendaItemStr(string fmt, string qtd, string punit,
            string trib, string tdesc, string valor,
            string unid, 
            string cod, string ex, string descr,
            string legendaOP);
        [DllImport("ECF32M.DLL", EntryPoint = "DescontoItem")]
        public static extern int DescontoItem(string toper,string valor,string legop);        
        /// <summary>
        /// With the default ANSI character set, this char is marshaled as a single byte. A
        /// character outside the current ANSI code page is replaced during conversion.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "LeituraX")]
        public static extern int LeituraX(char RelGer);
        [DllImport("ECF32M.DLL", EntryPoint = "ReducaoZ")]
        public static extern int ReducaoZ(char Relger);
        [DllImport("ECF32M.DLL", EntryPoint = "DescontoItemPorcentagem")]
        public static extern int DescontoItemPorcentagem(string porcentagem,string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "DescontoItemValor")]
        public static extern int DescontoItemValor(string valor, string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "TotalizarCupom")]
        public static extern int TotalizarCupom(string oper,string toper,string valor,string legendaOp);
        [DllImport("ECF32M.DLL", EntryPoint = "TotCupomSemDescAcres")]
        public static extern int TotCupomSemDescAcres();
        [DllImport("ECF32M.DLL", EntryPoint = "TotCupomAcresValor")]
        public static extern int TotCupomAcresValor(string valor,string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "TotCupomAcresPorcentagem")]
        public static extern int TotCupomAcresPorcentagem(string porcentagem,string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "TotCupomDescValor")]
        public static extern int TotCupomDescValor(string valor,string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "TotCupomDescPorcentagem")]
        public static extern int TotCupomDescPorcentagem(string porcentagem,string legop);
        [DllImport("ECF32M.DLL", EntryPoint = "TotalizarCupomParcial")]
        public static extern int TotalizarCupomParcial();
        [DllImport("ECF32M.DLL", EntryPoint = "Pagamento")]
        public static extern int Pagamento(string reg,string vpagto,char subtr);
        [DllImport("ECF32M.DLL", EntryPoint = "CancelamentoItem")]
        public static extern int CancelamentoItem(string numitem);
        [DllImport("ECF32M.DLL", EntryPoint = "FechaCupomFiscal")]
        public static extern int FechaCupomFiscal(string tam_msg, string msg);
        [DllImport("ECF32M.DLL", EntryPoint = "CancelaCupomFiscal")]
        public static extern int CancelaCupomFiscal();
        [DllImport("ECF32M.DLL", EntryPoint = "LeituraXComRelGer")]
        public static extern int LeituraXComRelGer();
        [DllImport("ECF32M.DLL", EntryPoint = "ReducaoZComRelGer")]
        public static extern int ReducaoZComRelGer();
        /// <summary>
        /// Ordinary string parameters are marshaled in one direction only. Anything the native
        /// function writes into the buffer behind res does not appear in the managed string.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "LeMemFiscalData")]
        public static extern int LeMemFiscalData(string datai,string dataf,string res);
        [DllImport("ECF32M.DLL", EntryPoint = "TransMemFiscalData")]
        public static extern int TransMemFiscalData(string dataI,string dataF);
        [DllImport("ECF32M.DLL", EntryPoint = "LeMemFiscalReducaoA")]
        public static extern int LeMemFiscalReducaoA(string redi,string redf,string res);
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeValidacao")]
        public static extern int ImprimeValidacao(string leg,string LinhaOp);
        [DllImport("ECF32M.DLL", EntryPoint = "ModoChequeValidacao")]
        public static extern int ModoChequeValidacao(string tipo,string load);
        /// <summary>
        /// The nineteen parameters are positional, like those of VendaItemStr. The names skip
        /// numbers in places, for example c4, c6 and c7 are absent, so matching arguments by their
        /// names alone is not enough.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeCheque")]
        public static extern int ImprimeCheque(
            string l1,string c1,string l2,string c2,string l3,string c3,string l4,
            string l5,string c5,string l6,string l7,string c8,string valor,string favorecido,string local,
            string setano,string data,string coment1,string coment2); 
        [DllImport("ECF32M.DLL", EntryPoint = "CancelaChequeValidacao")]
        public static extern int CancelaChequeValidacao(); 
        [DllImport("ECF32M.DLL", EntryPoint = "AbreCupomVinculado")]
        public static extern int AbreCupomVinculado(); 
        [DllImport("ECF32M.DLL", EntryPoint = "AbreCupomNaoVinculado")]
        public static extern int AbreCupomNaoVinculado();
        [DllImport("ECF32M.DLL", EntryPoint = "EncerraCupomNaoFiscal")]
        public static extern int EncerraCupomNaoFiscal();
        [DllImport("ECF32M.DLL", EntryPoint = "CancelaCupomNaoFiscal")]
        public static extern int CancelaCupomNaoFiscal();
        [DllImport("ECF32M.DLL", EntryPoint = "OperRegNaoVinculado")]
        public static extern int OperRegNaoVinculado(string reg, string valor, Char oper,char toper,string valorOp,string legOp);
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeLinhaNaoFiscal")]
        public static extern int ImprimeLinhaNaoFiscal(Char par, string msg);
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeLinhaNaoFiscalTexto")]
        public static extern int ImprimeLinhaNaoFiscalTexto(string par, string msg);
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeNaoFiscal")]
        public static extern int ImprimeNaoFiscal(string par, string msg);
        [DllImport("ECF32M.DLL", EntryPoint = "ProgramaLegenda")]
        public static extern int ProgramaLegenda(string reg, string leg);
        [DllImport("ECF32M.DLL", EntryPoint = "AcionarGaveta")]
        public static extern int AcionarGaveta();
        [DllImport("ECF32M.DLL", EntryPoint = "ProgramaHorarioVeraoStr")]
        public static extern int ProgramaHorarioVeraoStr(string hv);
        [DllImport("ECF32M.DLL", EntryPoint = "ImprimeTotalizadores")]
        public static extern int ImprimeTotalizadores(string reg);
        [DllImport("ECF32M.DLL", EntryPoint = "TransTabAliquotas")]
        public static extern int TransTabAliquotas();
        [DllImport("ECF32M.DLL", EntryPoint = "TransTotCont")]
        public static extern int TransTotCont();
        /// <summary>
        /// The StringBuilder is marshaled as an in/out buffer whose size comes from its Capacity.
        /// The caller must give it enough capacity before the call, because the native code can
        /// write only into that space and the managed side reads back up to the first null.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "TransStatus")]        
        public static extern int TransStatus(int bittest, StringBuilder bufStat);
        [DllImport("ECF32M.DLL", EntryPoint = "TransDataHora")]
        public static extern int TransDataHora();
        [DllImport("ECF32M.DLL", EntryPoint = "EcfPar")]
        public static extern int EcfPar(string par);
        [DllImport("ECF32M.DLL", EntryPoint = "ProgLinhaAdicional")]
        public static extern int ProgLinhaAdicional(string reg);
        [DllImport("ECF32M.DLL", EntryPoint = "AjusteHora")]
        public static extern int AjusteHora(string dir, string hora);
        [DllImport("ECF32M.DLL", EntryPoint = "EcfID")]
        public static extern int EcfID();
        /// <summary>
        /// The same buffer rules as TransStatus apply. Its capacity has to be set before the call
        /// for the native function to return text through it.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "EsperaResposta")]
        public static extern int EsperaResposta(StringBuilder bufret);
        [DllImport("ECF32M.DLL", EntryPoint = "ProgRelogio")]
        public static extern int ProgRelogio(string hora, string data);
        [DllImport("ECF32M.DLL", EntryPoint = "GravaDados")]
        public static extern int GravaDados(string cgc, string ie, string ccm);
        [DllImport("ECF32M.DLL", EntryPoint = "RecompoeDadosNOVRAM")]
        public static extern int RecompoeDadosNOVRAM();
        [DllImport("ECF32M.DLL", EntryPoint = "ProgAliquotas")]
        public static extern int ProgAliquotas(string tot, string aliq);
        /// <summary>
        /// Eleven separate string parameters, passed in this exact order.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "ProgSimbolo")]
        public static extern int ProgSimbolo(string s1, string s2, string s3,string s4, string s5, string s6,
            string s7, string s8, string s9,string s10, string s11);
        [DllImport("ECF32M.DLL", EntryPoint = "ProgRazaoSocial")]
        public static extern int ProgRazaoSocial(string razsoc, string numseq);
        [DllImport("ECF32M.DLL", EntryPoint = "Prog_Moeda")]
        public static extern int Prog_Moeda(string sing,string plur);
        /// <summary>
        /// EntryPoint must match the export's spelling character for character, so this name stays
        /// as written here and in the DLL.
        /// </summary>
        [DllImport("ECF32M.DLL", EntryPoint = "ProgArredondaemnto")]
        public static extern int ProgArredondaemnto(string par);

    }
#endregion

}
