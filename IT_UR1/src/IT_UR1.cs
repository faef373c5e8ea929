/*
 * Drives a fiscal receipt printer through the static DLL1EFC3 functions, implementing the KCMS_
 * operations of IT_ABS.DLL_IMP. Each operation turns its arguments into the fixed-width strings
 * the DLL takes (SetTamanho, RetAliquota, RetFormaPGTO) and calls one or more DLL1EFC3 functions.
 * Each integer result goes to RetornoUrano, which logs a readable message through ExibeErro and
 * treats only 0 and 33 as success. KCMS_AbrirPorta initializes the DLL on a port and
 * KCMS_FecharPorta finalizes it. The sale steps (KCMS_AbrirCupom, KCMS_VenderItem,
 * KCMS_TotalizarCupom, KCMS_PagandoCupom, KCMS_FecharCupom) keep no sale state here, so their
 * order is checked only through the printer's result codes. Besides two payment flags read at
 * construction, the state carried between calls is Consumidor, filled by KCMS_IdentificaConsumidor
 * and sent and cleared by KCMS_FecharCupom.
 */
using ClsSerializar;
using Kcms.Class;
using PdvParam;
using System;
using System.Collections.Generic;

namespace IT_UR1
{
    /// <summary>
    /// Every KCMS_ override here that calls DLL1EFC3 catches any exception and returns false. A
    /// caller learns of a failure through the bool result, and also through the error log when the
    /// message is not empty.
    /// </summary>
    public class IT_UR1 : IT_ABS.DLL_IMP
    {
        public struct _UltimoCupom
        {
            public decimal Valor;
            public int FormaPGTO;
        }

        public struct _Var
        {
            public decimal AcumFechamento;
            public _UltimoCupom UltimoCupom;
        }

        /// <summary>
        /// Copied from PdvParam once, when the instance is created, so a later change to
        /// PdvParam.UrVincCartao is not seen by an existing instance. When true, KCMS_PagandoCupom
        /// sends payment form 4 with the Vinculado value "1".
        /// </summary>
        private bool UranoCartao = PdvParam.PdvParam.UrVincCartao;
        /// <summary>
        /// Copied once at construction like UranoCartao. When true, KCMS_PagandoCupom sends payment
        /// form 5 with the Vinculado value "1".
        /// </summary>
        private bool UranoOutros = PdvParam.PdvParam.UrVincOutros;

        public IT_UR1()
        {
        }

        /// <summary>
        /// Logs through IT_ABS.DLL_Logs.AddErro and shows nothing else. An empty message is
        /// dropped, which lets RetornoUrano call it for every code: success codes and codes without
        /// a text leave Texto empty and add nothing to the log.
        /// </summary>
        public void ExibeErro(string MsgErro)
        {
            if (MsgErro != "")
            {
                IT_ABS.DLL_Logs.AddErro(MsgErro);
            }
        }

        /// <summary>
        /// Turns a DLL1EFC3 result code into a bool and logs its text. The result is fixed before
        /// the lookup, so the table only decides what is logged, never the return value. Example: 8
        /// logs "Impressora fora de linha, desligada ou desconectada." and returns false. 33 logs
        /// nothing and returns true. 30 has no case, so it logs nothing but still returns false.
        /// </summary>
        public bool RetornoUrano(int Ret)
        {
            // 0 and 33 are the only codes counted as success; any other value, whether listed
            // below or not, gives false.
            bool RetornoUrano = Ret == 0 || Ret == 33;
            try
            {
                string Texto = "";
                // Codes without a case leave Texto empty. These include 0, 33 and gaps such as 30
                // to 32 or 46.
                switch (Ret)
                {
                    case 1:
                        Texto = "DLL já inicializada.";
                        break;
                    case 2:
                        Texto = "DLL não inicializada.";
                        break;
                    case 3:
                        Texto = "Falha no acesso a porta serial.";
                        break;
                    case 4:
                        Texto = "Falha na configuração da porta serial.";
                        break;
                    case 5:
                        Texto = "Porta serial não inicializada";
                        break;
                    case 6:
                        Texto = "Falha na transmissão: outra transmissão em andamento.";
                        break;
                    case 7:
                        Texto = "Tamanho do comando muito grande para a DLL";
                        break;
                    case 8:
                        Texto = "Impressora fora de linha, desligada ou desconectada.";
                        break;
                    case 9:
                        Texto = "Falha geral na transmissão do comando.";
                        break;
                    case 10:
                        Texto = "Timeout na recepção da resposta da impressora.";
                        break;
                    case 11:
                        Texto = "Falha geral na recepção da resposta.";
                        break;
                    case 12:
                        Texto = "Falha no acesso aos buffers internos da porta serial.";
                        break;
                    case 13:
                        Texto = "Erro de frame na comunicação";
                        break;
                    case 14:
                        Texto = "Erro de overrun na comunicação";
                        break;
                    case 15:
                        Texto = "Break detectado na comunicação";
                        break;
                    case 16:
                        Texto = "Erro de acesso a porta serial durante a recepção";
                        break;
                    case 17:
                        Texto = "Tamanho do buffer de recepção da porta serial insuficiente para recepção dos dados.";
                        break;
                    case 18:
                        Texto = "Erro de paridade na comunicação";
                        break;
                    case 19:
                        Texto = "Tamanho do buffer de transmissão da porta serial insuficiente para comunicação.";
                        break;
                    case 20:
                        Texto = "Falha no acesso ao arquivo referenciado como parâmetro";
                        break;
                    case 21:
                        Texto = "Banco inexistente";
                        break;
                    case 22:
                        Texto = "Coordenada(s) do campo Valor inválida(s).";
                        break;
                    case 23:
                        Texto = "Coordenada(s) do campo Extenso inválida(s).";
                        break;
                    case 24:
                        Texto = "Coordenada(s) do campo Favorecido inválida(s).";
                        break;
                    case 25:
                        Texto = "Coordenada(s) do campo Cidade inválida(s).";
                        break;
                    case 26:
                        Texto = "Coordenada(s) do campo Mensagem inválida(s).";
                        break;
                    case 27:
                        Texto = "Coordenada(s) do campo Data inválida(s).";
                        break;
                    case 28:
                        Texto = "Valor do campo Espaçamento inválido.";
                        break;
                    case 29:
                        Texto = "Erro interno na comunicação com a impressora.";
                        break;
                    case 34:
                        Texto = "Cancelamento invalido";
                        break;
                    case 35:
                        Texto = "Abertura do dia invalida";
                        break;
                    case 36:
                        Texto = "Aliquota nao carregada";
                        break;
                    case 37:
                        Texto = "Erro na gravacao da memoria fiscal";
                        break;
                    case 38:
                        Texto = "Numero Maximo de Troca de Estabelecimento alcancado";
                        break;
                    case 39:
                        Texto = "Erro no byte verificador";
                        break;
                    case 40:
                        Texto = "Impressora em intervencao tecnica";
                        break;
                    case 41:
                        Texto = "Memoria Fiscal desconectada";
                        break;
                    case 42:
                        Texto = "Indice da Aliquota invalido";
                        break;
                    case 43:
                        Texto = "Nao houve desconto anterior";
                        break;
                    case 44:
                        Texto = "Desconto invalido";
                        break;
                    case 45:
                        Texto = "Não houve acréscimo no subtotal";
                        break;
                    case 47:
                        Texto = "Violação da memória RAM";
                        break;
                    case 48:
                        Texto = "Comando aceito apenas em intervencao tecnica";
                        break;
                    case 49:
                        Texto = "Memória fiscal já inicializada";
                        break;
                    case 50:
                        Texto = "Fechamento nao realizado";
                        break;
                    case 51:
                        Texto = "Fechamento ja realizado";
                        break;
                    case 52:
                        Texto = "Comando fora de sequencia";
                        break;
                    case 53:
                        Texto = "Não começou venda";
                        break;
                    case 54:
                        Texto = "Não houve pagamento";
                        break;
                    case 55:
                        Texto = "Cupom já totalizado";
                        break;
                    case 56:
                        Texto = "Comando inexistente";
                        break;
                    case 57:
                        Texto = "Timeout de RX";
                        break;
                    case 59:
                        Texto = "Não houve desconto no subtotal";
                        break;
                    case 61:
                        Texto = "Valor do desconto inválido";
                        break;
                    case 63:
                        Texto = "Cancelamento de cupom inválido";
                        break;
                    case 65:
                        Texto = "Atualização do horário de verão não permitida neste horário";
                        break;
                    case 66:
                        Texto = "Alíquota indiponível";
                        break;
                    case 67:
                        Texto = "Troca dos dados do cliche apenas após fechamento";
                        break;
                    case 69:
                        Texto = "Memória fiscal cheia";
                        break;
                    case 70:
                        Texto = "Troca de situação tributária apenas após fechamento";
                        break;
                    case 71:
                        Texto = "Código da mercadoria inválido";
                        break;
                    case 72:
                        Texto = "Limite do valor do item ultrapassado";
                        break;
                    case 73:
                        Texto = "Clichê já impresso";
                        break;
                    case 74:
                        Texto = "Acerto do horário de verão permitido apenas após fechamento";
                        break;
                    case 75:
                        Texto = "Acerto do horário de verão permitido apenas uma vez ao dia";
                        break;
                    case 76:
                        Texto = "Relógio inconsistente";
                        break;
                    case 77:
                        Texto = "Data não pode ser menor que a última gravada na MF";
                        break;
                    case 78:
                        Texto = "Registrador indisponível";
                        break;
                    case 80:
                        Texto = "Registrador inválido";
                        break;
                    case 81:
                        Texto = "Número máximo de troca de símbolo de moeda alcançado";
                        break;
                    case 82:
                        Texto = "Falta papel para autenticar documento";
                        break;
                    case 83:
                        Texto = "Não há item a descontar";
                        break;
                    case 84:
                        Texto = "Transação inexistente";
                        break;
                    case 85:
                        Texto = "Transação já cancelada";
                        break;
                    case 86:
                        Texto = "Não documentado";
                        break;
                    case 87:
                        Texto = "Falta Papel";
                        break;
                    case 88:
                        Texto = "Avréscimo no subtotal inválido";
                        break;
                    case 89:
                        Texto = "Desconto no subtotal inválido";
                        break;
                    case 90:
                        Texto = "Valor do relógio inválido";
                        break;
                    case 91:
                        Texto = "Montante da operação igual a zero";
                        break;
                    case 92:
                        Texto = "Redução não permitida";
                        break;
                    case 93:
                        Texto = "Índice de forma de pagamento inválido";
                        break;
                    case 94:
                        Texto = "Forma de pagamento indisponível";
                        break;
                    case 95:
                        Texto = "Troca de forma de pagamento apenas após fechamento";
                        break;
                    case 96:
                        Texto = "Limite de autenticação alcançado";
                        break;
                    case 97:
                        Texto = "Finalizadora não habilitada";
                        break;
                    case 98:
                        Texto = "valor unitário inválido";
                        break;
                    case 99:
                        Texto = "Quantidade inválida";
                        break;
                    case 100:
                        Texto = "Taxa inválida";
                        break;
                    case 102:
                        Texto = "Índice não vinculado inválido";
                        break;
                    case 103:
                        Texto = "Documento não vinculado indisponível";
                        break;
                    case 104:
                        Texto = "Troca de documento não vinculado apenas após fechamento";
                        break;
                    case 105:
                        Texto = "Vinculado não encontrado";
                        break;
                    case 106:
                        Texto = "Valor da alíquota inválido";
                        break;
                    case 107:
                        Texto = "Inscrição Estadual ou CNPJ inválido";
                        break;
                    case 108:
                        Texto = "Operação inválida";
                        break;
                    case 109:
                        Texto = "Número de vinculados  por cupom excedido";
                        break;
                    case 110:
                        Texto = "Vinculado cheio";
                        break;
                    case 111:
                        Texto = "Acréscimo financeiro não habilitado";
                        break;
                    case 117:
                        Texto = "Intervenção técnica";
                        break;
                    case 118:
                        Texto = "Em período de venda";
                        break;
                    case 119:
                        Texto = "Em venda de item";
                        break;
                    case 120:
                        Texto = "Em pagamento";
                        break;
                    case 121:
                        Texto = "Em linhas comerciais";
                        break;
                    case 124:
                        Texto = "Dia fechado";
                        break;
                    case 125:
                        Texto = "Em documento não vinculado";
                        break;
                    case 126:
                        Texto = "Em relatório gerencial";
                        break;
                    case 127:
                        Texto = "Em documento vinculado";
                        break;
                }
                ExibeErro(Texto);
            }
            catch
            {
                // Reached only if building or logging the text throws. RetornoUrano was already
                // set, so the return value still reflects the code.
                ExibeErro("Erro ao informar o Status");
            }
            return RetornoUrano;
        }

        /// <summary>
        /// Maps the caller's tax code to the two-digit index sent to DLL1EFC3.VendaItem. "TA" to
        /// "TG" give "00" to "06", "F" gives "07", "I" gives "08", "N" gives "09", and "TH" to "TP"
        /// give "10" to "18". The match is exact and case-sensitive. "ta", "T1", an empty code or
        /// null falls to the default "00", the same index as "TA", and no error is raised.
        /// </summary>
        private string RetAliquota(string Aliquota)
        {
            switch (Aliquota)
            {
                case "TA":
                    return "00";
                case "TB":
                    return "01";
                case "TC":
                    return "02";
                case "TD":
                    return "03";
                case "TE":
                    return "04";
                case "TF":
                    return "05";
                case "TG":
                    return "06";
                case "I":
                    return "08";
                case "N":
                    return "09";
                case "F":
                    return "07";
                case "TH":
                    return "10";
                case "TI":
                    return "11";
                case "TJ":
                    return "12";
                case "TK":
                    return "13";
                case "TL":
                    return "14";
                case "TM":
                    return "15";
                case "TN":
                    return "16";
                case "TO":
                    return "17";
                case "TP":
                    return "18";
                default:
                    return "00";
            }
        }

        /// <summary>
        /// Maps the caller's payment form to the index sent to DLL1EFC3.Pagamento: 2 gives "03", 3
        /// gives "01", 4 gives "02" and 5 gives "04". Any other number, such as 0, 1 or 9, keeps
        /// the initial "00".
        /// </summary>
        private string RetFormaPGTO(int FormaPGTO)
        {
            string RetFormaPGTO = "00";
            switch (FormaPGTO)
            {
                case 2:
                    RetFormaPGTO = "03";
                    break;
                case 3:
                    RetFormaPGTO = "01";
                    break;
                case 4:
                    RetFormaPGTO = "02";
                    break;
                case 5:
                    RetFormaPGTO = "04";
                    break;
            }
            return RetFormaPGTO;
        }

        /// <summary>
        /// Cuts text to at most Tamanho characters and keeps the start; shorter text is returned as
        /// is, not padded. A 40-character description cut to 30 keeps its first 30 characters. A
        /// null Texto throws on Length, and the calling KCMS_ method's catch turns that into false.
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
        /// Tamanho counts the decimal point, because the width is applied before the point is
        /// removed. The result is therefore at most Tamanho - 1 characters. For example, 12.5 with
        /// width 9 gives "12.50" and then "1250".
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho)
        {
            // Amounts go to the DLL as digits with two implied decimals, without the point.
            return SetTamanho(Valor, Tamanho, 2).Replace(".", "");
        }

        /// <summary>
        /// Formats Valor with exactly Digitos decimals, using the custom format "0." followed by
        /// Digitos zeros, so Digitos 3 builds "0.000". The value is rounded to that many places. If
        /// the text is still longer than Tamanho, only its rightmost Tamanho characters are kept.
        /// Quantity 1.5 with width 7 and 3 digits gives "1.500", and 12345.5 gives "12345.500",
        /// which is cut to "345.500".
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho, int Digitos)
        {
            string Texto = "0.";
            for (int I = 1; I <= Digitos; I++)
            {
                Texto += "0";
            }
            string Retorno = Valor.ToString(Texto);
            // Decimal.ToString follows the current culture, which may write a comma as the
            // separator. After this step the text uses a point either way, so the Replace(".", "")
            // in the two-argument overload finds it.
            Retorno = Retorno.Replace(',', '.');
            if (Retorno.Length > Tamanho)
            {
                // Keeps the right end so the decimals survive. A value that is too wide loses its
                // highest digits, and a negative one loses its minus sign first.
                Retorno = Retorno.Substring(Retorno.Length - Tamanho, Tamanho);
            }
            return Retorno;
        }

        private string SetTamanho(int Valor, int Tamanho)
        {
            string Texto = Valor.ToString();
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(Texto.Length - Tamanho, Tamanho);
            }
            return Texto;
        }

        /// <summary>
        /// Parses register text as a date in the current culture. On a parse failure it returns the
        /// current date and time, so the caller gets a date and no error. A null string does not
        /// throw and gives DateTime.MinValue.
        /// </summary>
        private DateTime ConvetDate(string sData)
        {
            DateTime ConvetDate = DateTime.Now;
            try
            {
                ConvetDate = Convert.ToDateTime(sData);
            }
            catch
            {
                ConvetDate = DateTime.Now;
            }
            return ConvetDate;
        }

        /// <summary>
        /// Parses register text as an int in the current culture. Text that is empty, holds a
        /// decimal point or is out of range gives 0, which cannot be told apart from a real zero.
        /// </summary>
        private int ConvetInt(string sInt)
        {
            int ConvetInt = 0;
            try
            {
                ConvetInt = Convert.ToInt32(sInt);
            }
            catch
            {
                ConvetInt = 0;
            }
            return ConvetInt;
        }

        /// <summary>
        /// Parses register text as a decimal in the current culture. Empty or malformed text gives
        /// 0 instead of an exception, and the value is taken as the text reads, with no scaling.
        /// </summary>
        private decimal ConvetDecimal(string sDec)
        {
            decimal ConvetDecimal = 0;
            try
            {
                ConvetDecimal = Convert.ToDecimal(sDec);
            }
            catch
            {
                ConvetDecimal = 0;
            }
            return ConvetDecimal;
        }

        /// <summary>
        /// Feeds paper with DLL1EFC3.AvancaLinhas("07") and prints the header with ImprimeCabecalho
        /// only if the feed succeeds. It returns true only when both codes pass RetornoUrano. The
        /// commands that close or cancel a document return this value, so a failed feed makes the
        /// whole operation return false even after its main command succeeded.
        /// </summary>
        private bool Avanca()
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.AvancaLinhas("07")))
                {
                    return RetornoUrano(DLL1EFC3.ImprimeCabecalho());
                }
            }
            catch
            {
                ExibeErro("Erro no Avanço de Linhas");
            }
            return false;
        }

        /// <summary>
        /// Forwards with an empty address, which overwrites any address stored by an earlier call.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

        /// <summary>
        /// Checks for DLL1EFC3.dll in the process's current working directory, which need not be
        /// the program's folder. A missing file is only logged and InicializaDLL is called anyway.
        /// Any exception it raises is caught, logged with the port name, and gives false.
        /// </summary>
        public override bool KCMS_AbrirPorta(string porta)
        {
            bool KCMS_AbrirPorta;
            try
            {
                if (!System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\DLL1EFC3.dll"))
                {
                    ExibeErro("Ausência da DLL do ECF");
                }
                KCMS_AbrirPorta = RetornoUrano(DLL1EFC3.InicializaDLL(porta));
            }
            catch
            {
                ExibeErro("Erro ao Abrir a Porta " + porta);
                KCMS_AbrirPorta = false;
            }
            return KCMS_AbrirPorta;
        }

        /// <summary>
        /// Finalizes the DLL. The result follows RetornoUrano, and an exception is logged and gives
        /// false.
        /// </summary>
        public override bool KCMS_FecharPorta(string porta)
        {
            bool KCMS_FecharPorta;
            try
            {
                KCMS_FecharPorta = RetornoUrano(DLL1EFC3.FinalizaDLL());
            }
            catch
            {
                ExibeErro("Erro ao Finalizar a DLL");
                KCMS_FecharPorta = false;
            }
            return KCMS_FecharPorta;
        }

        /// <summary>
        /// Answers one yes/no question per call, chosen by Status, and returns true when it could
        /// answer. EstadoImpressora is read once before the branches, even for GAVETA, which uses
        /// the sensor instead. That state code is not passed to RetornoUrano, so it is never
        /// logged. A Status with no branch returns false and leaves RetornoStatus unchanged.
        /// </summary>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            try
            {
                int EstadoAtual = DLL1EFC3.EstadoImpressora();
                if (Status == _Status.IMPRESSORA)
                {
                    // 119 and 120 are the codes the error table names "Em venda de item" and "Em
                    // pagamento", so SIM means the printer reports one of those two states.
                    if (EstadoAtual == 119 || EstadoAtual == 120)
                    {
                        RetornoStatus = _RetornoStatus.SIM;
                    }
                    else
                    {
                        RetornoStatus = _RetornoStatus.NAO;
                    }
                    return true;
                }
                else if (Status == _Status.GAVETA)
                {
                    // INVERTIDO stays when the sensor returns anything other than 48 or 49.
                    RetornoStatus = _RetornoStatus.INVERTIDO;
                    int Gaveta = DLL1EFC3.LeSensor("3");
                    if (Gaveta == 48)
                    {
                        RetornoStatus = _RetornoStatus.VERIFICADO;
                    }
                    else if (Gaveta == 49)
                    {
                        RetornoStatus = _RetornoStatus.NAO_VERIFICADO;
                    }
                    return true;
                }
                else if (Status == _Status.PAPEL)
                {
                    // State 87 appears in the error table as "Falta Papel" (out of paper).
                    if (EstadoAtual == 87)
                    {
                        RetornoStatus = _RetornoStatus.SEM_PAPEL;
                    }
                    else
                    {
                        RetornoStatus = _RetornoStatus.COM_PAPEL;
                    }
                    return true;
                }
                else if (Status == _Status.CUPONAFISCAL)
                {
                    // 126 is the code the error table names "Em relatório gerencial".
                    // KCMS_EmitirDocVinculado uses this answer to decide whether to call
                    // FinalizaRelatorio.
                    if (EstadoAtual == 126)
                    {
                        RetornoStatus = _RetornoStatus.SIM;
                    }
                    else
                    {
                        RetornoStatus = _RetornoStatus.NAO;
                    }
                    return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao ler o Status da Impressora");
            }
            return false;
        }

        /// <summary>
        /// Valor is set to 0 first, so any path that reads nothing leaves it at 0. A parse failure
        /// inside a branch is swallowed and still returns true, so a true result does not mean a
        /// value was read. Types without a branch return false.
        /// </summary>
        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                Valor = 0;
                if (TipoValor == _TipoValor.CUPOMFISCAL)
                {
                    try
                    {
                        // Register "18" is parsed as an int, so text with a fraction, or a value
                        // out of range, gives 0. KCMS_AbrirCupom turns that 0 into a failure.
                        Valor = Convert.ToInt32(DLL1EFC3.RetRegistrador("18"));
                    }
                    catch
                    {
                        Valor = 0;
                    }
                    return true;
                }
                else if (TipoValor == _TipoValor.SUBTOTAL)
                {
                    try
                    {
                        // Register "00" is parsed as a decimal in the current culture and used as
                        // read. No scaling is applied to match the implied decimals of the
                        // outgoing amounts.
                        Valor = Convert.ToDecimal(DLL1EFC3.RetRegistrador("00"));
                    }
                    catch
                    {
                        Valor = 0;
                    }
                    return true;
                }
                else if (TipoValor == _TipoValor.SANGRIAS)
                {
                    return true;
                }
            }
            catch
            {
                ExibeErro("Erro ao Ler Valores da Impressora");
            }
            return false;
        }

        /// <summary>
        /// Opens the drawer with AbreGaveta; success follows RetornoUrano.
        /// </summary>
        public override bool KCMS_AbrirGaveta()
        {
            bool KCMS_AbrirGaveta;
            try
            {
                KCMS_AbrirGaveta = RetornoUrano(DLL1EFC3.AbreGaveta());
            }
            catch
            {
                ExibeErro("Erro ao Abrir a Gaveta");
                KCMS_AbrirGaveta = false;
            }
            return KCMS_AbrirGaveta;
        }

        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            statusPapel = _RetornoStatus.DESCONHECIDO;
            return true;
        }

        /// <summary>
        /// Sends no opening command. It reads the CUPOMFISCAL value through KCMS_LerValor and
        /// reports it in NrCupom. KCMS_LerValor returns true even when parsing fails, so the result
        /// is decided by NrCupom != 0. A register that reads as 0 or cannot be parsed gives false
        /// with NrCupom 0.
        /// </summary>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                decimal NrCupomF = 0;
                if (KCMS_LerValor(_TipoValor.CUPOMFISCAL, ref NrCupomF))
                {
                    try
                    {
                        NrCupom = Convert.ToInt32(NrCupomF);
                    }
                    catch
                    {
                        NrCupom = 0;
                    }
                    return (NrCupom != 0);
                }
            }
            catch
            {
                ExibeErro("Erro ao Abrir o Cupom");
            }
            return false;
        }

        /// <summary>
        /// Formats each field to the width VendaItem takes and sends them all in one call. Codigo
        /// keeps its first 13 characters, Descricao its first 30 and Unidade its first 2. Qtde
        /// keeps three decimals and its point within width 7, so 2.5 becomes "2.500" and 1234.5
        /// becomes "234.500". The unit price has no width limit and only a comma is removed, so
        /// under a comma-separator culture 10.5 becomes "1050". The surcharge field is always sent
        /// as "0".
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
        {
            string sCodigo, sDescricao, sQtde, sVlrUnitario, sAliquota, sUnidade, sAcrescimo;
            bool KCMS_VenderItem;
            try
            {
                sCodigo = SetTamanho(Codigo, 13);
                sDescricao = SetTamanho(Descricao, 30);
                sQtde = SetTamanho(Qtde, 7, 3);
                sVlrUnitario = VlrUntario.ToString("0.00").Replace(",", "");
                // RetAliquota already returns two characters, so this cut leaves the index
                // unchanged.
                sAliquota = SetTamanho(RetAliquota(Aliquota), 2);
                sUnidade = SetTamanho(Unidade, 2);
                sAcrescimo = "0";
                KCMS_VenderItem = RetornoUrano(DLL1EFC3.VendaItem(sCodigo, sDescricao, sQtde, sVlrUnitario, sAliquota, sUnidade, sAcrescimo));
            }
            catch
            {
                ExibeErro("Erro ao Vender um Item");
                KCMS_VenderItem = false;
            }
            return KCMS_VenderItem;
        }

        /// <summary>
        /// Sends a fixed reason text and the item number as plain decimal digits, with no padding
        /// or range check. 3 is sent as "3", and a negative number keeps its minus sign.
        /// </summary>
        public override bool KCMS_CancelarItem(int NrItem)
        {
            bool KCMS_CancelarItem;
            try
            {
                KCMS_CancelarItem = RetornoUrano(DLL1EFC3.CancelaItem("ITEM CANCELADO", NrItem.ToString()));
            }
            catch
            {
                ExibeErro("Erro ao Cancelar o Item");
                KCMS_CancelarItem = false;
            }
            return KCMS_CancelarItem;
        }

        /// <summary>
        /// Cancels the open sale with an empty text and, if that is accepted, feeds paper with
        /// Avanca. The catch logs an empty message, which ExibeErro drops, so an exception here
        /// shows only as false.
        /// </summary>
        public override bool KCMS_FechamentoEspecial()
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.CancelaVenda("")))
                {
                    return Avanca();
                }
            }
            catch
            {
                ExibeErro("");
            }
            return false;
        }

        /// <summary>
        /// Sends at most one command, a discount or a surcharge on the subtotal, chosen by the sign
        /// of VlrAdicional. A zero amount sends nothing and returns true. Example: -5.5 picks "D"
        /// and calls DescontoSubtotal with "550", while 2 picks "A" and calls AcrescimoSubtotal
        /// with "200". In those branches the result is the command's RetornoUrano value.
        /// </summary>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            string Tipo, VlrFormatado;
            bool KCMS_TotalizarCupom;
            try
            {
                if (VlrAdicional != 0)
                {
                    Tipo = VlrAdicional < 0 ? "D" : "A";
                    // The absolute value is sent, and its sign picks the command. Values wider
                    // than 7 characters with the point lose their leading digits. For example,
                    // 12345.00 becomes "234500".
                    VlrFormatado = SetTamanho(Math.Abs(VlrAdicional), 7);
                    if (Tipo == "A")
                    {
                        return RetornoUrano(DLL1EFC3.AcrescimoSubtotal("0", "ACRÉSCIMO", VlrFormatado));
                    }
                    else
                    {
                        return RetornoUrano(DLL1EFC3.DescontoSubtotal("0", "DESCONTO", VlrFormatado));
                    }
                }
                else
                {
                    KCMS_TotalizarCupom = true;
                }
            }
            catch
            {
                ExibeErro("Erro ao totalizar os valores do cupom");
                KCMS_TotalizarCupom = false;
            }
            return KCMS_TotalizarCupom;
        }

        /// <summary>
        /// Sends one payment line. The form goes through RetFormaPGTO, and the amount is formatted
        /// like the unit price in KCMS_VenderItem, so under a comma-separator culture 25 becomes
        /// "2500". The last argument is "1" only for form 4 with UranoCartao true or form 5 with
        /// UranoOutros true, and "0" otherwise. Form 4 with UranoCartao false sends "02" with "0".
        /// </summary>
        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            string Vinculado, VlrInf;
            bool KCMS_PagandoCupom;
            try
            {
                Vinculado = "0";
                if ((UranoCartao && FormaPGTO == 4) || (UranoOutros && FormaPGTO == 5))
                {
                    Vinculado = "1";
                }
                VlrInf = VlrPago.ToString("0.00").Replace(",", "");
                KCMS_PagandoCupom = RetornoUrano(DLL1EFC3.Pagamento(RetFormaPGTO(FormaPGTO), "", VlrInf, Vinculado));
            }
            catch
            {
                ExibeErro("Erro ao inserir um valor no cupom");
                KCMS_PagandoCupom = false;
            }
            return KCMS_PagandoCupom;
        }

        /// <summary>
        /// Builds the footer, sends the buyer ID, then closes. The footer is KCMS_getInfoSup()
        /// followed by each promotional line passed through ConvertValue.ToString with 48, and a
        /// line that throws is skipped. The IdComprador and Propaganda results are only logged; the
        /// return value comes from FechaCupom and then Avanca. A null MensagemPromocional throws at
        /// Count before any of this method's DLL1EFC3 calls and gives false.
        /// </summary>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            try
            {
                string Msg = "";
                Msg += KCMS_getInfoSup();
                for (int I = 0; I <= MensagemPromocional.Count - 1; I++)
                {
                    try
                    {
                        Msg += ConvertValue.ToString(MensagemPromocional[I].ToString(), 48);
                    }
                    catch { }
                }
                // The buyer ID is sent once and then cleared. A later receipt has no ID unless
                // KCMS_IdentificaConsumidor is called again. The ID is cleared even when the
                // printer rejects it.
                if (Consumidor.Cpf_Cnpj != "")
                {
                    RetornoUrano(DLL1EFC3.IdComprador(Consumidor.Nome, "0", Consumidor.Cpf_Cnpj, "", ""));
                    Consumidor.Nome = "";
                    Consumidor.Cpf_Cnpj = "";
                    Consumidor.Endereco = "";
                }
                // Only the first 384 characters, eight times the 48 passed per line, go to
                // Propaganda. Text beyond that is dropped without a log entry.
                Msg = SetTamanho(Msg, 384);
                RetornoUrano(DLL1EFC3.Propaganda("0", Msg));
                // The receipt is closed after the buyer ID and footer calls, whether or not those
                // calls succeeded.
                if (RetornoUrano(DLL1EFC3.FechaCupom(" ")))
                {
                    return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Fechar o Cupom");
            }
            return false;
        }

        /// <summary>
        /// Cancels with single-space arguments and then runs Avanca; the result is false if either
        /// step fails.
        /// </summary>
        public override bool KCMS_CancelarCupom()
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.CancelaCupom(" ", " ")))
                {
                    return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Cancelar o Cupom");
            }
            return false;
        }

        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Forwards with one installment.
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// Opens a linked document for NrCupom, written with six digits, with "01" as the second
        /// argument. 123 becomes "000123", numbers above 999999 are longer, and a negative one gets
        /// a minus sign. Lines are sent with one LinhasLivres call each. The document is then
        /// closed with FechaCupom. If the printer then reports state 126, FinalizaRelatorio must
        /// succeed, or the method returns false without calling Avanca.
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.EmiteVinculado(NrCupom.ToString("000000"), "01")))
                {
                    if (Linhas.Count > 0)
                    {
                        for (int I = 0; I <= Linhas.Count - 1; I++)
                        {
                            if (!(RetornoUrano(DLL1EFC3.LinhasLivres(ConvertValue.ToString(Linhas[I].ToString(), 48)))))
                            {
                                // Stops sending further lines. The method still goes on to close
                                // the document, and the result does not reflect the rejected line.
                                break;
                            }
                        }
                    }
                    if (RetornoUrano(DLL1EFC3.FechaCupom(" ")))
                    {
                        // KCMS_LerStatus replaces INVERTIDO with SIM or NAO whenever it succeeds
                        // for CUPONAFISCAL. If that read throws, KCMS_LerStatus returns false,
                        // this check is skipped and the method goes straight to Avanca.
                        _RetornoStatus RetornoStatus = _RetornoStatus.INVERTIDO;
                        if (KCMS_LerStatus(_Status.CUPONAFISCAL, ref RetornoStatus))
                        {
                            if (RetornoStatus == _RetornoStatus.SIM)
                            {
                                if (!(RetornoUrano(DLL1EFC3.FinalizaRelatorio(" "))))
                                {
                                    return false;
                                }
                            }
                        }
                        return Avanca();
                    }
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Relatório Vinculado");
            }
            return false;
        }

        /// <summary>
        /// Sends all lines as one block in a single LinhasLivres call, unlike
        /// KCMS_EmitirDocVinculado, which makes one call per line. FinalizaRelatorio and then
        /// Avanca follow, each only if the step before succeeded.
        /// </summary>
        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            try
            {
                string texto = "";
                if (Linhas.Count > 0)
                {
                    for (int lin = 0; lin < Linhas.Count; lin++)
                    {
                        //inclui no texto a linha que veio do vetor linhas convertida para 48 col
                        texto += ConvertValue.ToString(Linhas[lin].ToString(), 48);
                    }
                }
                else
                {
                    // An empty list still sends one space, so LinhasLivres never receives an empty
                    // string and the report is still finalized.
                    texto = " ";
                }
                // Text past 384 characters is dropped, so the later lines of a long report are
                // lost without any log entry.
                texto = SetTamanho(texto, 384);
                if (RetornoUrano(DLL1EFC3.LinhasLivres(texto)))
                {
                    if (RetornoUrano(DLL1EFC3.FinalizaRelatorio(" ")))
                    {
                        return Avanca();
                    }
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Relatório Gerencial");
            }
            return false;
        }

        /// <summary>
        /// Reads totals from the printer's registers and passes them, with the date and counters,
        /// to MP.PreencheMapaResumo, whose result becomes the return value. Each read goes through
        /// ConvetDecimal, ConvetInt or ConvetDate. An unreadable register therefore becomes 0, or
        /// the current time for the date, instead of a failure. The last fourteen decimal arguments
        /// are always 0m.
        /// </summary>
        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            decimal GTInicial, GTFinal, TFV, TFC, Cancelamentos, Movimento;
            bool KCMS_MapaResumo;
            try
            {
                GTInicial = ConvetDecimal(DLL1EFC3.RetRegistrador("32"));
                GTFinal = ConvetDecimal(DLL1EFC3.RetRegistrador("01"));
                TFV = ConvetDecimal(DLL1EFC3.RetRegistrador("02"));
                TFC = ConvetDecimal(DLL1EFC3.RetRegistrador("04"));
                Cancelamentos = ConvetDecimal(DLL1EFC3.RetRegistrador("05"));
                // Movimento is GTFinal minus GTInicial, and the argument after TFC is Movimento -
                // TFC - TFV + Cancelamentos. Example: GTInicial 1000, GTFinal 1500, TFV 20, TFC 30
                // and Cancelamentos 10 give Movimento 500 and then 500 - 30 - 20 + 10 = 460.
                Movimento = GTFinal - GTInicial;
                KCMS_MapaResumo = MP.PreencheMapaResumo(ConvetDate(DLL1EFC3.RetRegistrador("27")), ConvetInt(DLL1EFC3.RetRegistrador("26")), ConvetInt(DLL1EFC3.RetRegistrador("24")),
                    ConvetInt(DLL1EFC3.RetRegistrador("23")), ConvetInt(DLL1EFC3.RetRegistrador("17")), ConvetInt(DLL1EFC3.RetRegistrador("18")), ConvetInt(DLL1EFC3.RetRegistrador("21")), GTInicial,
                    GTFinal, Movimento, TFV, TFC, Movimento - TFC - TFV + Cancelamentos, ConvetDecimal(DLL1EFC3.RetRegistrador("13")), ConvetDecimal(DLL1EFC3.RetRegistrador("14")),
                    ConvetDecimal(DLL1EFC3.RetRegistrador("15")), ConvetDecimal(DLL1EFC3.RetRegistrador("06")), ConvetDecimal(DLL1EFC3.RetRegistrador("07")), ConvetDecimal(DLL1EFC3.RetRegistrador("08")),
                    ConvetDecimal(DLL1EFC3.RetRegistrador("09")), ConvetDecimal(DLL1EFC3.RetRegistrador("10")), ConvetDecimal(DLL1EFC3.RetRegistrador("11")), ConvetDecimal(DLL1EFC3.RetRegistrador("12")),
                    0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m,
                    0m, 0m, 0m);
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Mapa Resumo");
                KCMS_MapaResumo = false;
            }
            return KCMS_MapaResumo;
        }

        /// <summary>
        /// Calls Relatorio_XZ("0") and then feeds with Avanca. KCMS_ReducaoZ makes the same call
        /// with "1".
        /// </summary>
        public override bool KCMS_LeituraX()
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.Relatorio_XZ("0")))
                {
                    return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Leitura X");
            }
            return false;
        }

        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            return true;
        }

        /// <summary>
        /// Fills MP from the registers first, so they are read before Relatorio_XZ("1") is sent.
        /// The map's own result is ignored, so a failed map does not stop the reduction. The return
        /// value depends only on Relatorio_XZ and Avanca.
        /// </summary>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            try
            {
                KCMS_MapaResumo(ref MP);
                if (RetornoUrano(DLL1EFC3.Relatorio_XZ("1")))
                {
                    return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Redução Z");
            }
            return false;
        }

        /// <summary>
        /// The payment result is only logged. Once the document has opened, the return value depends
        /// on the close and the paper feed.
        /// </summary>
        public override bool KCMS_Sangria(decimal Valor)
        {
            try
            {
                // The amount is sent as digits with two implied decimals. Anything wider than 9
                // characters with the point loses its leading digits, so 1234567.89 is sent as
                // "23456789".
                if (RetornoUrano(DLL1EFC3.EmiteNaoVinculado("00", "SANGRIA", SetTamanho(Valor, 9))))
                {
                    // The payment uses form "00" and the same formatted amount as the opening
                    // call.
                    RetornoUrano(DLL1EFC3.Pagamento("00", "SANGRIA", SetTamanho(Valor, 9), "0"));
                    if (RetornoUrano(DLL1EFC3.FechaCupom(" ")))
                        return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir a Sangria");
            }
            return false;
        }

        /// <summary>
        /// Runs the same sequence as KCMS_Sangria with the text "SUPRIMENTO": open the document,
        /// send the payment, then close and feed. The payment result is only logged. An amount
        /// wider than 9 characters with the point loses its leading digits, and 1.5 is sent as
        /// "150".
        /// </summary>
        public override bool KCMS_Suprimento(decimal Valor)
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.EmiteNaoVinculado("00", "SUPRIMENTO", SetTamanho(Valor, 9))))
                {
                    RetornoUrano(DLL1EFC3.Pagamento("00", "SUPRIMENTO", SetTamanho(Valor, 9), "0"));
                    if (RetornoUrano(DLL1EFC3.FechaCupom(" ")))
                        return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir um Suprimento");
            }
            return false;
        }

        /// <summary>
        /// Runs the same sequence as KCMS_Sangria with the text "CONTRA-VALE". Only the opening,
        /// the close and Avanca decide the result, and 250 is sent as "25000".
        /// </summary>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            try
            {
                if (RetornoUrano(DLL1EFC3.EmiteNaoVinculado("00", "CONTRA-VALE", SetTamanho(Valor, 9))))
                {
                    RetornoUrano(DLL1EFC3.Pagamento("00", "CONTRA-VALE", SetTamanho(Valor, 9), "0"));
                    if (RetornoUrano(DLL1EFC3.FechaCupom(" ")))
                        return Avanca();
                }
            }
            catch
            {
                ExibeErro("Erro ao Emitir o Contra Vale");
            }
            return false;
        }

        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            return true;
        }

        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            return true;
        }

        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            return new List<string>();
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            return true;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            return true;
        }

        /// <summary>
        /// The data is only stored here. It is sent to the printer by KCMS_FecharCupom, and
        /// only when the CPF/CNPJ is not empty. The address is stored but is not sent.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            // A second call before the receipt closes replaces all three values. The values are
            // stored as given, with no length or format check.
            Consumidor.Nome = RazaoSocial;
            Consumidor.Cpf_Cnpj = CNPJ_CPF;
            Consumidor.Endereco = Endereco;
            return true;
        }
    }
}
