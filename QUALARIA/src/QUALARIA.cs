/*
 * Drives a fiscal receipt printer through static OEM calls by overriding the KCMS_ methods of
 * DLL_IMP. Each command formats its arguments into fixed-width strings with SetTamanho,
 * RetAliquota and RetFormaPGTO, calls an OEM function, and passes the returned int to RetornoOEM.
 * RetornoOEM blocks until a status poll reports the printer idle, logs a Portuguese message for
 * known negative codes through ExibeErro, and returns true only for codes of zero or more.
 * KCMS_AbrirPorta must succeed before other commands are sent. The printer's own codes, such as
 * -22, -51 and -52, reject receipt steps given out of the open, item, total, payment and close
 * order.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text;
using IT_ABS;
using System.Windows.Forms;
using Kcms.Class;
using System.IO;

#endregion

namespace QUALARIA
{
   
    /// <summary>
    /// Most overrides catch their own exceptions, log a message and return false, so callers see a
    /// failure only as a false result plus a log entry, never as an exception.
    /// </summary>
    public class QUALARIA : IT_ABS.DLL_IMP
    {
        /// <summary>
        /// The class holds no fields, so the instance carries no connection state; every command
        /// goes straight to the static OEM calls.
        /// </summary>
        public QUALARIA()
        {
            
        }

        #region Funções Basicas

        //Registra a Mensagem de Erro
        public void ExibeErro(string MsgErro)
        {
            // An empty string stands for no error. RetornoOEM passes "" for non-negative and
            // unlisted codes, so those write nothing to the log.
            if (MsgErro != "")
            {
                DLL_Logs.AddErro(MsgErro);
            }
        }//Fim do ExibeErro

        //Aguarda o Término do Comando
        private void AguardaProcessamento()
        {
            try
            {
                // Counts polls, and the count picks the sleep length before each status read.
                int i = 0;
                StringBuilder sb;
                do
                {
                    i++;
                    // Polling backoff: the first 20 polls run back to back, then 0.5 s each up to
                    // poll 40, 1 s up to 80, 2 s up to 160 and 4 s after that. The loop exits once
                    // position 16 reads '0', or at once when TransStatus fails (the printer is
                    // disconnected or the port is not open).
                    if (i > 160)
                        System.Threading.Thread.Sleep(4000);
                    else
                        if (i > 80)
                            System.Threading.Thread.Sleep(2000);
                        else
                            if (i > 40)
                                System.Threading.Thread.Sleep(1000);
                            else
                                if (i > 20)
                                    System.Threading.Thread.Sleep(500);

                    // The 39 '8' characters fill every position, so position 16 reads '0' only
                    // when TransStatus actually wrote a '0' there.
                    sb = new StringBuilder("888888888888888888888888888888888888888", 39);
                    // The || short-circuits, so when TransStatus returns a negative code, sb[16]
                    // is never read and the loop ends at once.
                    if (OEM.TransStatus(0, sb) < 0 || sb[16] == '0')
                        break;

                } while (true);
                // While the loop sleeps, the calling thread pumps no window messages; this single
                // DoEvents processes whatever queued up during the wait.
                Application.DoEvents();
            }
            catch
            {
                // Any exception during polling ends the wait early with this message, and
                // RetornoOEM still goes on to decode Ret.
                ExibeErro("Comando em Execução");
            }
        }//Fim do AguardaProcessamento

        //Retorno do Comando
        public bool RetornoOEM(int Ret)
        {
            // The result depends only on the sign of Ret and is fixed before the wait, so nothing
            // observed during polling changes the return value.
            bool func = (Ret >= 0);

            // Every command result passes through here, so each command blocks until the printer
            // reports position 16 as '0' or its status cannot be read, even when Ret is already an
            // error.
            AguardaProcessamento();
            try
            {

                string sMsg = "";
                // Only the listed codes produce a message. Codes such as -8, -14, -34, -35 and -63
                // to -82, along with zero and positive values, fall to default, which logs
                // nothing.
                switch (Ret)
                {
                    case -1:
                        sMsg = "O cabeçalho contém caracteres inválidos";
                        break;
                    case -2:
                        sMsg = "Comando inexistente";
                        break;
                    case -3:
                        sMsg = "Valor não numérico em campo numérico";
                        break;
                    case -4:
                        sMsg = "Valor fora da faixa entre 20h e 7Fh";
                        break;
                    case -5:
                        sMsg = "Campo deveria iniciar com @, & ou %";
                        break;
                    case -6:
                        sMsg = "Troco já realizado.";
                        break;
                    case -7:
                        sMsg = "O intervalo é inconsistente. No caso de datas, valores anteriores a 01/01/1995 serão considerados como pertencentes ao intervalo 2000-2094";
                        break;
                    case -9:
                        sMsg = "A string TOTAL não é aceita";
                        break;
                    case -10:
                        sMsg = "A sintaxe do comando está errada";
                        break;
                    case -11:
                        sMsg = "Execedeu o número máximo de linhas permitido pelo comando";
                        break;
                    case -12:
                        sMsg = "O terminador enviado não está obedecendo o protocolo de comunicação";
                        break;
                    case -13:
                        sMsg = "O checksum enviado está incorreto";
                        break;
                    case -15:
                        sMsg = "A situação tributária deve iniciar com T, F ou N";
                        break;
                    case -16:
                        sMsg = "Data inválida";
                        break;
                    case -17:
                        sMsg = "Hora inválida";
                        break;
                    case -18:
                        sMsg = "Alîquota não programada ou fora da intervalo";
                        break;
                    case -19:
                        sMsg = "O campo de sinal está incorreto";
                        break;
                    case -20:
                        sMsg = "Comando só aceito durante Intervenção Fiscal";
                        break;
                    case -21:
                        sMsg = "Comando só aceito durante Modo Normal";
                        break;
                    case -22:
                        sMsg = "Necessário abrir Cupom Fiscal";
                        break;
                    case -23:
                        sMsg = "Comando não aceito durante Cupom Fiscal";
                        break;
                    case -24:
                        sMsg = "Necessário abrir Cupom Não Fiscal";
                        break;
                    case -25:
                        sMsg = "Comando não aceito durante Cupom Não Fiscal";
                        break;
                    case -26:
                        sMsg = "O relógio já está em horário de verão";
                        break;
                    case -27:
                        sMsg = "O relógio não está em horário de verão";
                        break;
                    case -28:
                        sMsg = "Necessário realizar Redução Z";
                        break;
                    case -29:
                        sMsg = "Fechamento do dia (Redução Z) já executado";
                        break;
                    case -30:
                        sMsg = "Necessário programar legenda";
                        break;
                    case -31:
                        sMsg = "Item já cancelado ou item inexistente";
                        break;
                    case -32:
                        sMsg = "Cupom anterior não pode ser cancelado";
                        break;
                    case -33:
                        sMsg = "Detectado Falta de Papel";
                        break;
                    case -36:
                        sMsg = "Necessário programar os dados do estabelecimento";
                        break;
                    case -37:
                        sMsg = "Necessário realizar Intervenção Fiscal";
                        break;
                    case -38:
                        sMsg = "A Memória Fiscal não permite mais realizar vendas Só é possível executar Leitura X ou Leitura da Memória Fiscal";
                        break;
                    case -39:
                        sMsg = "A Memória Fiscal não permite mais realizar vendas Só é possível executar Leitura X ou Leitura da Memória Fiscal ocorreu algum problema na memória NOVRAM. Será necessário realizar uma Intervenção Fiscal";
                        break;
                    case -40:
                        sMsg = "Necessário programar a data do relógio";
                        break;
                    case -41:
                        sMsg = "Número máximo de itens por cupom ultrapassado";
                        break;
                    case -42:
                        sMsg = "Já foi realizado o ajuste de hora diário";
                        break;
                    case -43:
                        sMsg = "Comando válido ainda em execução";
                        break;
                    case -44:
                        sMsg = "Está em estado de impressão de cheques";
                        break;
                    case -45:
                        sMsg = "Não está em estado de impressão de cheques";
                        break;
                    case -46:
                        sMsg = "Necessário inserir o cheque";
                        break;
                    case -47:
                        sMsg = "Necessário inserir nova bobina";
                        break;
                    case -48:
                        sMsg = "Necessário executar uma Leitura X";
                        break;
                    case -49:
                        sMsg = "Detectado algum problema na impressora (paper jam, sobretensão, etc)";
                        break;
                    case -50:
                        sMsg = "Cupom já foi totalizado";
                        break;
                    case -51:
                        sMsg = "Necessário totalizar Cupom antes de fechar";
                        break;
                    case -52:
                        sMsg = "Necessário finalizar Cupom antes de fechar";
                        break;
                    case -53:
                        sMsg = "Ocorreu erro de gravação da memória fiscal";
                        break;
                    case -54:
                        sMsg = "Excedeu número máximo de estabelecimentos";
                        break;
                    case -55:
                        sMsg = "Memória Fiscal não iniciada";
                        break;
                    case -56:
                        sMsg = "Ultrapassou valor do pagamento";
                        break;
                    case -57:
                        sMsg = "Registrador não programado ou troco já realizado";
                        break;
                    case -58:
                        sMsg = "Falta completar valor do pagamento";
                        break;
                    case -59:
                        sMsg = "Campo somente de caracteres não-numéricos";
                        break;
                    case -60:
                        sMsg = "Excedeu campo máximo de caracteres";
                        break;
                    case -61:
                        sMsg = "Troco não realizado";
                        break;
                    case -62:
                        sMsg = "Comando desabilitado";
                        break;
                    case -83:
                        sMsg = "Ocorreu Fim de Papel";
                        break;
                    case -84:
                        sMsg = "Falha Geral";
                        break;
                    case -85:
                        sMsg = "Comando nao recebido pelo ECF";
                        break;
                    case -86:
                        sMsg = "Erro no arquivo Cif.ini";
                        break;
                    case -87:
                        sMsg = "Erro na abertura da serial";
                        break;
                    case -88:
                        sMsg = "Erro na alocacao de recursos do windows";
                        break;
                    case -89:
                        sMsg = "Retorno nao identificado";
                        break;
                    case -90:
                        sMsg = "Falha na leitura da serial";
                        break;
                    case -91:
                        sMsg = "Temperatura da cabeça está alta";
                        break;
                    case -92:
                        sMsg = "Detectado pouco papel";
                        break;
                    case -93:
                        sMsg = "Erro Irrecuperavel";
                        break;
                    case -94:
                        sMsg = "Erro Mecânico";
                        break;
                    case -95:
                        sMsg = "A tampa está aberta. Verifique a impressora";
                        break;
                    case -96:
                        sMsg = "Ainda não obteve retorno";
                        break;
                    case -97:
                        sMsg = "Overflow";
                        break;
                    case -98:
                        sMsg = "TimeOut na execucao do comando";
                        break;
                    default:
                        sMsg = "";
                        break;
                }
                // Logging happens once, after the switch, so each command result yields at most
                // one log entry from here.
                ExibeErro(sMsg);
            }
            catch
            {
                ExibeErro("Erro ao informar o Status");
            }
            // Returned even when the logging above threw, so a logging failure never turns a
            // success into false.
            return func;
        }//Fim do RetornoOEM

        //Retorno da Aliquota
        private string RetAliquota(string Aliquota)
        {
            // Starts at "" but every branch assigns, so the method never returns an empty string.
            string strAliquota = "";

            // Maps the caller's tax code to the printer's three-character form: "I", "N" and "F"
            // become that letter plus "00", and "TA" to "TP" become "T01" to "T16". For example,
            // "TC" gives "T03". The match is case-sensitive, so "tc", "" or null fall to default
            // and give "I00".
            switch (Aliquota)
            {
                case "I":
                    strAliquota = "I00";
                    break;
                case "N":
                    strAliquota = "N00";
                    break;
                case "F":
                    strAliquota = "F00";
                    break;
                case "TA":
                    strAliquota = "T01";
                    break;
                case "TB":
                    strAliquota = "T02";
                    break;
                case "TC":
                    strAliquota = "T03";
                    break;
                case "TD":
                    strAliquota = "T04";
                    break;
                case "TE":
                    strAliquota = "T05";
                    break;
                case "TF":
                    strAliquota = "T06";
                    break;
                case "TG":
                    strAliquota = "T07";
                    break;
                case "TH":
                    strAliquota = "T08";
                    break;
                case "TI":
                    strAliquota = "T09";
                    break;
                case "TJ":
                    strAliquota = "T10";
                    break;
                case "TK":
                    strAliquota = "T11";
                    break;
                case "TL":
                    strAliquota = "T12";
                    break;
                case "TM":
                    strAliquota = "T13";
                    break;
                case "TN":
                    strAliquota = "T14";
                    break;
                case "TO":
                    strAliquota = "T15";
                    break;
                case "TP":
                    strAliquota = "T16";
                    break;
                default:
                    strAliquota = "I00";
                    break;
            }//Fim do Switch
            return strAliquota;
        }//Fim do RetAliquota

        //Retorno da Forma de Pagamento
        private string RetFormaPGTO(int FormaPGTO)
        {
            // Maps payment form numbers to two-digit printer codes: 2→"03", 3→"01", 4→"02",
            // 5→"04". Any other value, including 0, 1 and negatives, gives "00".
            string RetForma = "00";
            switch (FormaPGTO)
            {
                case 2:
                    RetForma = "03";
                    break;
                case 3:
                    RetForma = "01";
                    break;
                case 4:
                    RetForma = "02";
                    break;
                case 5:
                    RetForma = "04";
                    break;
                default:
                    RetForma = "00";
                    break;
            }
            return RetForma;
        }//Fim do RetFormaPGTO

        //Formata o Tamanho do Valor
        private string SetTamanho(string Texto, int Tamanho, _SetLadoTamanho SetLadoTamanho, char Complemento)
        {
            // Text longer than Tamanho keeps only its leftmost Tamanho characters. Shorter text is
            // padded on the chosen side. For example, ("ABC", 5, Left, '0') gives "00ABC" and
            // ("ABCDEFG", 5, ...) gives "ABCDE". A null Texto throws here.
            if (Texto.Length > Tamanho)
                Texto = Texto.Substring(0, Tamanho);
            else
                if (SetLadoTamanho == _SetLadoTamanho.Left)
                    Texto = Texto.PadLeft(Tamanho, Complemento);
                else
                    if (SetLadoTamanho == _SetLadoTamanho.Rigth)
                        Texto = Texto.PadRight(Tamanho, Complemento);
            return Texto;
        }//Fim do SetTamanho

        private string SetTamanho(string Texto, int Tamanho)
        {
            // The text-field form: right-pads with spaces or truncates to exactly Tamanho
            // characters.
            return SetTamanho(Texto, Tamanho, _SetLadoTamanho.Rigth, ' ');
        }//Fim do SetTamanho

        private string SetTamanho(decimal Valor, int Tamanho, string Format)
        {
            // Formats with the current culture and removes only commas, so under a comma-decimal
            // culture the digits carry implied decimals. For example, 12.5 with "0.00" gives
            // "12,50", then "1250", then left-padded to width 11 as "00000001250". A minus sign
            // stays in the string.
            string Ret = Valor.ToString(Format).Replace(",", "");
            return SetTamanho(Ret, Tamanho, _SetLadoTamanho.Left, '0');
        }//Fim do SetTamanho

        //Converte uma String p Data
        private DateTime ConvetDate(string sData)
        {
            // Any parse failure yields the current time, so a bad string and a real current
            // timestamp look the same to the caller.
            DateTime ret = DateTime.Now;
            try
            {
                ret = Convert.ToDateTime(sData);
            }
            catch
            {
                ret = DateTime.Now;
            }
            return ret;
        }//Fim do ConvetDate

        //Converte uma String p Int
        private int ConvetInt(string sInt)
        {
            // Returns 0 on any conversion failure, so "abc" and "0" give the same result.
            int ret = 0;
            try
            {
                ret = Convert.ToInt32(sInt);
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }//Fim do ConvetInt

        //Conerte uma String p Decimal
        private decimal ConvetDecimal(string sDec)
        {
            // Returns 0 on any conversion failure, so invalid text and a real zero cannot be told
            // apart.
            decimal ret = 0;
            try
            {
                ret = Convert.ToDecimal(sDec);
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }//Fim do ConvertDecimal

        #endregion


        #region Comandos Basicos
        //Avança Linhas
        private bool Avanca()
        {
            bool func = false;
            try
            {

            }
            catch
            {
                ExibeErro("Erro no Avanço de Linhas");
            }
            return func;
        }//Fim do Avanca
        #endregion

        #region Coisas do Kcms
        public override bool KCMS_AbrirPorta(string porta)
        {
            try
            {
                // The path is built from the process's current working directory, not from the
                // assembly's folder. A missing file is only logged, and OpenCif is still
                // attempted.
                string dllPath = Directory.GetCurrentDirectory() + @"\ECF32M.dll";
                if (!File.Exists(dllPath))
                    ExibeErro("Ausência da DLL do ECF");

                // No port is passed to OpenCif; the porta argument appears only in the error
                // message below.
                int Ret = OEM.OpenCif();
                return (RetornoOEM(Ret));
            }
            catch
            {
                ExibeErro("Erro ao Abrir a Porta " + porta);
            }
            return false;
        }//Fim do KCMS_AbrirPorta

        public override bool KCMS_FecharPorta(string porta)
        {
            try
            {
                // The return value of CloseCif is not checked, so this reports true unless the
                // call throws.
                OEM.CloseCif();
                return true;
            }
            catch
            {
                ExibeErro("Erro ao Finalizar a DLL");
            }
            return false;
        }//Fim do KCMS_FecharPorta

        public override bool KCMS_LerStatus(DLL_IMP._Status Status, ref DLL_IMP._RetornoStatus RetornoStatus)
        {
            try
            {
                // One status read serves every branch; each _Status value checks a single
                // character position ('1' means the flag is set). A failed read returns false.
                StringBuilder sb = new StringBuilder("888888888888888888888888888888888888888", 39);
                // The flags tested below come from this first read. The polls that RetornoOEM runs
                // inside AguardaProcessamento use their own buffers and do not refresh sb.
                if (!RetornoOEM(OEM.TransStatus(0, sb)))
                    return false;

                // Each recognised _Status value checks one position: ECF checks 7, FAB checks 22,
                // ALERTAUT checks 2 and COMPL checks 6. Any other _Status value falls through to
                // return false.
                if (Status == _Status.ECF)
                {
                    if (sb[7] == '1')
                        RetornoStatus = _RetornoStatus.Erro;
                    else
                        RetornoStatus = _RetornoStatus.OK;
                    return true;
                }
                else
                    if (Status == _Status.FAB)
                    {
                        if (sb[22] == '1')
                            RetornoStatus = _RetornoStatus.MfdExaurido;
                        else
                            RetornoStatus = _RetornoStatus.MFDOk;
                        return true;
                    }
                    else
                        if (Status == _Status.ALERTAUT)
                        {
                            if (sb[2] == '1')
                                RetornoStatus = _RetornoStatus.EcfSemPapel;
                            else
                                RetornoStatus = _RetornoStatus.Aguardando;
                            return true;
                        }
                        else
                            if (Status == _Status.COMPL)
                            {
                                if (sb[6] == '1')
                                {
                                    RetornoStatus = _RetornoStatus.Erro;
                                    // This call is not wrapped in RetornoOEM, so there is no busy
                                    // wait and its failure is neither logged nor reflected in the
                                    // true returned below.
                                    OEM.EncerraCupomNaoFiscal();
                                }
                                else
                                    RetornoStatus = _RetornoStatus.OK;
                                return true;
                            }

            }
            catch
            {
                ExibeErro("Erro ao ler o Status da Impressora");
            }
            return false;
        }//Fim do KCMS_LerStatus

        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                // Reset first, so every path except a successful counter read leaves Valor at 0.
                Valor = 0;
                if (TipoValor == _TipoValor.ContCupons)
                {   //Acesso a Parametros com Valores
                    try
                    {
                        // Reading a parameter takes two steps: EcfPar sends the request and
                        // EsperaResposta fetches the reply. Both pass through RetornoOEM, so each
                        // step waits for the printer and logs its own errors.
                        if (RetornoOEM(OEM.EcfPar("41")))
                        {
                            StringBuilder sb = new StringBuilder("", 2000);
                            if (RetornoOEM(OEM.EsperaResposta(sb)))
                            {
                                // Takes the six characters starting at offset 5 of the reply. For
                                // example, a reply whose characters 5 to 10 are "000123" gives
                                // 123. A shorter or non-numeric reply throws and is handled by the
                                // inner catch.
                                Valor = Convert.ToInt32(sb.ToString().Substring(5, 6));
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        // This swallows the parse failure without logging it, and execution falls
                        // through to return false.
                        Valor = 0;
                    }
                }
                else
                    if (TipoValor == _TipoValor.CupomFiscal)
                    {
                        // Reading this value type is not supported: it returns false and leaves
                        // Valor at 0.
                        return false;
                    }
                    else
                        if (TipoValor == _TipoValor.CupomNaoFiscal)
                        {
                            // Reports success while leaving Valor at 0, since nothing is read from
                            // the printer for this type.
                            return true;
                        }
            }
            catch
            {
                ExibeErro("Erro ao Ler Valores da Impressora");
            }
            return false;
        }//Fim do KCMS_LerValor

        public override bool KCMS_AbrirGaveta()
        {
            try
            {
                return RetornoOEM(OEM.AcionarGaveta());
            }
            catch
            {
                ExibeErro("Erro ao abrir a gaveta!");
            }
            return false;
        }//Fim do KCMS_AbrirGaveta

        public override bool KCMS_VerificaPapel(ref DLL_IMP._RetornoStatus statusPapel)
        {
            statusPapel = _RetornoStatus.PoucoPapel;
            return true;
        }//Fim do KCMS_VerificaPapel

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            // Forwards to the three-argument overload with an empty address.
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }//Fim do KCMS_IdentificaConsumidor
        #endregion

        #region Comandos Cupom Fiscal

        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                decimal COO = 0;
                // The receipt is opened only when the counter read succeeds. A failed read skips
                // AbreCupomFiscal entirely and returns false.
                if (KCMS_LerValor(_TipoValor.ContCupons, ref COO))
                {
                    try
                    {
                        // The counter holds the last receipt, so the one opened here is the next
                        // number. A counter that does not fit an int leaves NrCupom at 0 but still
                        // opens the receipt.
                        NrCupom = Convert.ToInt32(COO) + 1;
                    }
                    catch
                    {
                        NrCupom = 0;
                    }
                    // The receipt is opened after the counter read, so NrCupom reflects the
                    // counter as it stood before this receipt.
                    return RetornoOEM(OEM.AbreCupomFiscal());
                }
            }
            catch
            {
                ExibeErro("Erro ao Abrir o Cupom");
            }
            return false;
        }//Fim do KCMS_AbrirCupom

        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
        {
            bool func = false;
            try
            {
                #region Dados do Item
                // Field widths are fixed. Quantity uses 6 digits with 3 implied decimals, so 1.5
                // becomes "001500". Unit price uses 11 digits with 2 implied decimals, so 3.99
                // becomes "00000000399". The tax code is 3 characters, the unit is 2 lower-case
                // characters, the code is 13 and the description is 38, with text fields
                // space-padded or truncated. A null Unidade throws at ToLower, and that is logged
                // below.
                func = RetornoOEM(OEM.VendaItemStr("0", SetTamanho(Qtde, 6, "0.000"), SetTamanho(VlrUntario, 11, "0.00"),
                    SetTamanho(RetAliquota(Aliquota), 3), "%", "0000", SetTamanho(Unidade.ToLower(), 2),
                    SetTamanho(Codigo, 13), "1", SetTamanho(Descricao, 38), ""));
                #endregion
            }
            catch
            {
                ExibeErro("Erro ao Vender um Item");
            }
            return func;
        }//Fim do KCMS_VenderItem

        public override bool KCMS_CancelarItem(int NrItem)
        {
            try
            {

                // Item numbers are zero-padded to three digits, so 7 becomes "007".
                // ToString("000") never truncates, so 1000 stays "1000".
                return RetornoOEM(OEM.CancelamentoItem(NrItem.ToString("000")));
            }
            catch
            {
                ExibeErro("Erro ao Cancelar o Item");
            }
            return false;
        }//Fim do KCMS_CancelarItem

        public override bool KCMS_FechamentoEspecial()
        {
            try
            {
                return RetornoOEM(OEM.CancelaCupomFiscal());
            }
            catch
            {
                ExibeErro("Erro no fechamento especial");
            }
            return false;
        }
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            try
            {
                // The sign of VlrAdicional picks the command. Zero means a plain total, a positive
                // value adds a surcharge and a negative value applies a discount. Both labels are
                // space-padded to 14 characters.
                if (VlrAdicional == 0)
                {
                    //TOT; Total Cupom s/ Desconto ou Acréscimo
                    return RetornoOEM(OEM.TotCupomSemDescAcres());
                }//Fim do if (VlrAdicional==0)
                else
                    if (VlrAdicional > 0)
                    {
                        return RetornoOEM(OEM.TotCupomAcresValor(SetTamanho(VlrAdicional, 15, "0.00"), "ACRESCIMO     "));
                    }
                    else
                    {
                        // Math.Abs is needed because SetTamanho keeps a minus sign in the digits.
                        // With it, -2.50 is sent as "000000000000250".
                        return RetornoOEM(OEM.TotCupomDescValor(SetTamanho(Math.Abs(VlrAdicional), 15, "0.00"), "DESCONTO      "));
                    }
            }
            catch
            {
                ExibeErro("Erro ao totalizar os valores do cupom");
            }
            return false;
        }//Fim do KCMS_TotalizarCupom

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            bool func = false;
            try
            {
                // The value goes as 15 digits with 2 implied decimals, so 100 becomes
                // "000000000010000". The form number is translated by RetFormaPGTO first.
                return RetornoOEM(OEM.Pagamento(RetFormaPGTO(FormaPGTO), SetTamanho(VlrPago, 15, "0.00"), '1'));
            }
            catch
            {
                ExibeErro("Erro ao inserir um valor no cupom");
            }
            return func;
        }//Fim do KCMS_PagandoCupom

        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            try
            {
                // Sends a zero-value payment with form "01" and flag '0' before closing. Its
                // result is only logged through RetornoOEM and does not stop the close.
                RetornoOEM(OEM.Pagamento("01", "000000000000000", '0'));

                string Mensagem = "";
                // Text from KCMS_getInfoSup comes first, ahead of the promotional lines.
                Mensagem += this.KCMS_getInfoSup();
                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        // Each line goes through ConvertValue.ToString with 47 and gets a newline.
                        // An exception on one line skips only that line.
                        Mensagem += (ConvertValue.ToString(MensagemPromocional[i], 47) + "\n");
                    }
                    catch
                    {
                    }
                }
                // This makes Mensagem exactly 380 characters, by truncating or space-padding. The
                // length field below is therefore always "S380".
                Mensagem = SetTamanho(Mensagem, 380);
                return RetornoOEM(OEM.FechaCupomFiscal("S" + Mensagem.Length.ToString("000"), Mensagem));
            }
            catch
            {
                ExibeErro("Erro ao Fechar o Cupom");
            }
            return false;
        }//Fim do KCMS_FecharCupom

        public override bool KCMS_CancelarCupom()
        {
            try
            {
                return RetornoOEM(OEM.CancelaCupomFiscal());
            }
            catch
            {
                ExibeErro("Erro ao Cancelar o Cupom");
            }
            return false;
        }//Fim do KCMS_CancelarCupom

        #endregion

        #region Comandos Nao Fiscais

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }//Fim do KCMS_EmitirDocVinculado

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            try
            {
                // Lines are printed only after the linked receipt opens. Empty lines are skipped,
                // and every other line is padded or truncated to 48 characters.
                if (RetornoOEM(OEM.AbreCupomVinculado()))
                {
                    for (int i = 0; i < Linhas.Count; i++)
                    {
                        string Linha = ConvertValue.ToString(Linhas[i]);
                        if (Linha != "")
                            RetornoOEM(OEM.ImprimeLinhaNaoFiscalTexto("0", SetTamanho(Linha, 48)));
                    }
                    return RetornoOEM(OEM.EncerraCupomNaoFiscal());
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Relatório Vinculado");
            }
            return false;
        }//Fim do KCMS_EmitirDocVinculado

        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            try
            {
                // Uses the same line loop and closing call as KCMS_EmitirDocVinculado, but the
                // document is opened with LeituraXComRelGer.
                if (RetornoOEM(OEM.LeituraXComRelGer()))
                {
                    for (int i = 0; i < Linhas.Count; i++)
                    {
                        string Linha = ConvertValue.ToString(Linhas[i]);
                        if (Linha != "")
                            RetornoOEM(OEM.ImprimeLinhaNaoFiscalTexto("0", SetTamanho(Linha, 48)));
                    }
                    return RetornoOEM(OEM.EncerraCupomNaoFiscal());
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Relatório Gerencial");
            }
            return false;
        }//Fim do KCMS_EmitirRelatGerencial
        #endregion

        #region Comandos Emissão de Documentos

        private string RetStrECFPar(_TipoECFPar Tipo, int NrPar, int Inicio, int Tamanho)
        {
            try
            {
                // The parameter number is sent as two digits, so 1 becomes "01". Unlike
                // KCMS_LerValor, these calls do not go through RetornoOEM, so there is no busy
                // wait and negative codes are not turned into messages; they only skip to return
                // "".
                int Ret = OEM.EcfPar(NrPar.ToString("00"));
                if (Ret >= 0)
                {
                    StringBuilder sb = new StringBuilder(2000);

                    try
                    {
                        int Ret3 = OEM.EsperaResposta(sb);
                        if (Ret3 >= 0)
                        {
                            // Throws when the reply is shorter than Inicio + Tamanho. The inner
                            // catch then logs the parameter number and "" is returned.
                            string Ret4 = sb.ToString().Substring(Inicio, Tamanho);
                            switch (Tipo)
                            {
                                case _TipoECFPar.Numero:
                                    return Ret4;
                                case _TipoECFPar.Valor:
                                    // Inserts a comma before the last two digits, so
                                    // "000000000012345" becomes "0000000000123,45". RetDcmECFPar
                                    // then parses this with the current culture, which must treat
                                    // ',' as the decimal separator.
                                    return Ret4.Insert(Ret4.Length - 2, ",");
                                case _TipoECFPar.Data:
                                    // Turns six characters "ABCDEF" into "AB/CD/EF": the first
                                    // Insert gives "AB/CDEF" and the second, at index 5, adds the
                                    // next slash.
                                    return Ret4.Insert(2, "/").Insert(5, "/");
                            }
                        }
                    }
                    catch
                    {
                        ExibeErro("Erro param ECF Nr " + NrPar.ToString());
                    }
                }
            }
            catch
            {
                ExibeErro("Erro ao capturar o valor do ECF Param " + NrPar);
            }
            // Every failure path ends here. The typed wrappers then get "", which fails to convert
            // and yields their fallback values.
            return "";
        }//Fim do RetStrECFPar

        private int RetIntECFPar(int NrPar, int Inicio, int Tamanho)
        {
            try
            {
                string ret = RetStrECFPar(_TipoECFPar.Numero, NrPar, Inicio, Tamanho);
                // Convert.ToInt32("") throws, so a failed read returns 0, the same as a genuine
                // zero counter.
                return Convert.ToInt32(ret);
            }
            catch
            {
                return 0;
            }
        }//Fim do RetIntECFPar

        private decimal RetDcmECFPar(int NrPar, int Inicio, int Tamanho)
        {
            try
            {
                string ret = RetStrECFPar(_TipoECFPar.Valor, NrPar, Inicio, Tamanho);
                // A failed read returns 0, indistinguishable from a genuine zero total.
                return Convert.ToDecimal(ret);
            }
            catch
            {
                return 0;
            }
        }//Fim do RetDcmECFPar

        private DateTime RetDtECFPar(int NrPar, int Inicio, int Tamanho)
        {
            try
            {
                string ret = RetStrECFPar(_TipoECFPar.Data, NrPar, Inicio, Tamanho);
                // A failed read returns the current time rather than a printer date.
                return Convert.ToDateTime(ret);
            }
            catch
            {
                return DateTime.Now;
            }
        }//Fim do RetDtECFPar

        public override bool KCMS_MapaResumo(ref ClsSerializar.MapaResumo MP)
        {
            // Reads every counter and total with a separate request. A failed read only logs and
            // contributes 0, or the current time for the date, so the summary is still filled in
            // with those values.
            try
            {
                //Data da Leitura X
                DateTime HoraLeitura = RetDtECFPar(83, 5, 6);

                //Numero da Última Fita Detalhe Emitida
                int PAR48 = RetIntECFPar(48, 5, 6);

                //Contador de Operações Fiscais
                int COF = RetIntECFPar(42, 5, 4);

                //Qtde de Reduções Z
                int CRZ = RetIntECFPar(43, 5, 4);

                // No parameter is read for this field; it is always passed as 0.
                int FitaMestre = 0;

                //Contador de Cupom Fiscal
                int CCF = RetIntECFPar(41, 5, 6);

                //Contador de Operações não Fiscais
                int CNF = RetIntECFPar(44, 5, 4);

                //Venda Bruta Diária
                decimal PAR38 = RetDcmECFPar(38, 5, 15);

                //Subtotal
                decimal PAR36 = RetDcmECFPar(36, 5, 15);

                //Descontos Diários
                decimal PAR32 = RetDcmECFPar(32, 5, 15);

                //Cancelamento em ISSQN
                decimal PAR33 = RetDcmECFPar(33, 5, 15);

                //Descontos em ISSQN
                decimal PAR34 = RetDcmECFPar(34, 5, 15);

                decimal PAR1 = RetDcmECFPar(1, 5, 15);
                decimal PAR2 = RetDcmECFPar(2, 5, 15);
                decimal PAR3 = RetDcmECFPar(3, 5, 15);
                decimal PAR4 = RetDcmECFPar(4, 5, 15);
                decimal PAR5 = RetDcmECFPar(5, 5, 15);
                decimal PAR6 = RetDcmECFPar(6, 5, 15);
                decimal PAR7 = RetDcmECFPar(7, 5, 15);
                decimal PAR8 = RetDcmECFPar(8, 5, 15);
                decimal PAR9 = RetDcmECFPar(9, 5, 15);
                decimal PAR10 = RetDcmECFPar(10, 5, 15);
                decimal PAR11 = RetDcmECFPar(11, 5, 15);
                decimal PAR12 = RetDcmECFPar(12, 5, 15);
                decimal PAR13 = RetDcmECFPar(13, 5, 15);
                decimal PAR14 = RetDcmECFPar(14, 5, 15);
                decimal PAR15 = RetDcmECFPar(15, 5, 15);

                // ValorTotal adds the subtotal (36), the gross sale (38), parameters 1 to 15 and
                // 32 to 34. For example, with 36 = 10, 38 = 100 and each of the other 18 equal to
                // 1, ValorTotal is 128.
                decimal ValorTotal = PAR36 + PAR38 + PAR1 + PAR2 + PAR3 + PAR4 + PAR5 + PAR6 + PAR7 + PAR8 + PAR9 + PAR10 + PAR11 + PAR12 + PAR13 + PAR14 + PAR15 + PAR32 + PAR33 + PAR34;
                // This removes 36 and 38 again, leaving the sum of parameters 1 to 15 and 32 to
                // 34. In the example above that gives 18.
                decimal Cancelamentos = ValorTotal - PAR36 - PAR38;
                // Lets queued window messages run once between the long run of reads above and the
                // final read.
                Application.DoEvents();
                decimal GrandeTotal = RetDcmECFPar(39, 5, 15);
                // The grand total from parameter 39 minus ValorTotal. In the example, a grand
                // total of 200 gives 72.
                decimal Diferenca = GrandeTotal - ValorTotal;

                // The result is whatever PreencheMapaResumo returns. The six trailing zeros fill
                // its remaining arguments.
                return MP.PreencheMapaResumo(HoraLeitura,//Leitura X
                                  PAR48, //Fita Detalhe
                                  COF,   //COO
                                  CRZ,   //CRZ
                                  FitaMestre,	//FitaMestre
                                  CCF,   //CCF
                                  CNF,   //CNF
                                  Diferenca, //ContQuebraL
                                  GrandeTotal, //ContGerRel
                                  ValorTotal, //Grande Total
                                  PAR38, //ValorTotal
                                  PAR36,
                                  Cancelamentos, //Cancelamentos
                                  PAR32,
                                  PAR33,
                                  PAR34,
                                  PAR1,
                                  PAR2,
                                  PAR3,
                                  PAR4,
                                  PAR5,
                                  PAR6,
                                  PAR7,
                                  PAR8,
                                  PAR9,
                                  PAR10,
                                  PAR11,
                                  PAR12,
                                  PAR13,
                                  PAR14,
                                  PAR15,
                                  0,
                                  0,
                                  0,
                                  0,
                                  0,
                                  0);
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Mapa Resumo");
            }
            return false;
        }//Fim do KCMS_MapaResumo

        public override bool KCMS_LeituraX()
        {
            try
            {
                return RetornoOEM(OEM.LeituraX('0'));
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Leitura X");
            }
            return false;
        }//Fim do KCMS_LeituraX

        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            return true;
        }

        public override bool KCMS_ReducaoZ(DateTime DataHora, ref ClsSerializar.MapaResumo MP)
        {
            try
            {
                // The summary is read before the reduction command is sent, so it reflects the
                // counters as they stood before it. A false result from the summary does not stop
                // the reduction.
                KCMS_MapaResumo(ref MP);
                return RetornoOEM(OEM.ReducaoZ('0'));
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Redução Z");
            }
            return false;
        }//Fim do KCMS_ReducaoZ

        public override bool KCMS_Sangria(decimal Valor)
        {
            try
            {
                // Passes register number 17 to ImprimeNaoFiscal, which sends it as "17".
                return ImprimeNaoFiscal(17, Valor);
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Sangria");
            }
            return false;
        }//Fim do KCMS_Sangria

        public override bool KCMS_Suprimento(decimal Valor)
        {
            try
            {
                // Passes register number 16 to ImprimeNaoFiscal, which sends it as "16".
                return ImprimeNaoFiscal(16, Valor);
            }
            catch
            {
                ExibeErro("Erro ao Emitir um Suprimento");
            }
            return false;
        }//Fim do KCMS_Suprimento

        public override bool KCMS_ContraVale(decimal Valor)
        {
            return false;
        }

        private bool ImprimeNaoFiscal(int Reg, decimal Valor)
        {
            try
            {
                // Each step runs only when the previous one's RetornoOEM is true: open, then the
                // register operation, then close. The result is true only when all three succeed.
                if (RetornoOEM(OEM.AbreCupomNaoVinculado()))
                {
                    #region Dados do Item
                    // The register goes as two digits and the value as 15 digits with 2 implied
                    // decimals, so 50 becomes "000000000005000".
                    if (RetornoOEM(OEM.OperRegNaoVinculado(Reg.ToString("00"), SetTamanho(Valor, 15, "0.00"), '\0', '%', "0000", "")))
                        return RetornoOEM(OEM.EncerraCupomNaoFiscal());
                    #endregion
                }
            }
            catch
            {
                ExibeErro("Erro ao emitir um cupom não fiscal");
            }
            return false;
        }//Fim do ImprimeNaoFiscal
        
        //Retorna os Totalizadores Não Fiscais
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            List<string> re = new List<string>();
            return re;
        }

        #region Vai passar do UPDATE

        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            return true;
        }

        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            return true;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            return true;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            return true;
        }
        #endregion

        #region UPDATE 3.2.2
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            return true;
        }
        #endregion
        #endregion

        #region Enumerados

        private enum _SetLadoTamanho
        {
            /// <summary>
            /// Vai Inserir o Complemento a Esquerda
            /// </summary>
            Left,
            /// <summary>
            /// Vai Inseir o Complemento a Direita
            /// </summary>
            Rigth
        }

        /// <summary>
        /// Selects how RetStrECFPar reshapes the extracted substring: returned as is, given a comma
        /// before the last two digits, or given slashes after the second and fourth characters.
        /// </summary>
        private enum _TipoECFPar
        {
            Numero,
            Valor,
            Data
        }


        #endregion
    }
}
