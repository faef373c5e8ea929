/*
 * Drives a fiscal printer by sending text commands, each framed as ESC, '.', a code and '}',
 * through a driver object. The driver is chosen from the files present in the working directory.
 * Every command passes through two private senders. Sweda judges the reply, turning it into true
 * or false and logging readable text through FormataErro and ExibeErro. SwedaRetornaResp returns
 * the raw reply to callers, which cut fields out of it at fixed offsets. The KCMS_ overrides
 * follow a sale: open the port, open a coupon, sell or cancel items, totalize, pay, close with
 * footer text, then run the daily X and Z readings. Sangria, suprimento and contra vale all share
 * one non-fiscal slip routine. Shared state is the driver in SwedaDrv, rebuilt on every port open,
 * and Var, which holds operation ids read from PdvParam plus the last coupon number and payment
 * code.
 */
namespace IT_SW91
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using IT_ABS;


    using Kcms.Class;
    using ClsSerializar;
    using Kcms.Functions;

    /// <summary>
    /// Overrides the KCMS_ members of IT_SW71 for this printer. Most overrides wrap their work in
    /// try/catch and report failure as false rather than throwing, and most of those also log a
    /// short label through ExibeErro.
    /// </summary>
    public class IT_SW91 : IT_SW71.IT_SW71
    {
        #region [ Propriedades ]

        /// <summary>
        /// Filled with the operation ids in the constructor, then written by KCMS_AbrirCupom and
        /// KCMS_PagandoCupom. As a struct field, its members are updated in place through Var.
        /// </summary>
        protected _Var Var;

        /// <summary>
        /// Holds the coupon number read back in KCMS_AbrirCupom and the payment code last passed to
        /// KCMS_PagandoCupom.
        /// </summary>
        protected struct _UltimoCupom
        {
            public int NrCupom;
            public int FormaPGTO;
        }

        /// <summary>
        /// The sangria, suprimento and contra vale ids reach DocNaoVinculado, which sends them as
        /// the two-digit accumulator after command 07.
        /// </summary>
        protected struct _Var
        {
            public Int32 IdEntrada; // Identificador da op. de entrada 
            public Int32 IdSaida; // Identificador da op. de saída 
            public Int32 IdSangria; // Identificador da op. de sangria 
            public Int32 IdSuprimento; // Identificador da op. de suprimento
            public Int32 IdContraVale; // Identificador da op. de contra vale
            public IT_SW91._UltimoCupom UltimoCupom;
        }
        #endregion Propriedades

        /// <summary>
        /// Created in the constructor; ExibeErro logs through the static DLL_Logs.AddErro rather
        /// than through this instance.
        /// </summary>
        private IT_ABS.DLL_Logs MSG;

        /// <summary>
        /// P/Invoke declaration of the Win32 BlockInput function; true blocks keyboard and mouse
        /// input events from reaching applications, false releases the block.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("USER32.DLL")]
        public static extern void BlockInput(bool ABlockInput);

        #region [ Sweda ]

        /// <summary>
        /// Every command goes through this transport. It is null until InicializaSweda runs, which
        /// the constructor does, and KCMS_AbrirPorta replaces it on each call.
        /// </summary>
        private IT_SW71._AbsSweda SwedaDrv=null;

        /// <summary>
        /// The ids and the log flag are read from PdvParam before InicializaSweda because the
        /// driver constructors take LogECF, compared with "S", to decide whether they log.
        /// </summary>
        public IT_SW91()
        {
            {
                MSG = new IT_ABS.DLL_Logs();


                // Sangria 
                Var.IdSangria = PdvParam.PdvParam.SwSangria;
                // Suprimento 
                Var.IdSuprimento = PdvParam.PdvParam.SwSuprimento;
                Var.IdContraVale = PdvParam.PdvParam.SwContraVale;
                Var.IdEntrada = PdvParam.PdvParam.SwEntrada;
                Var.IdSaida = PdvParam.PdvParam.SwSaida;

                // logar
                this.LogECF = PdvParam.PdvParam.LogEcf.ToString();

                InicializaSweda();
            }
        }

        /// <summary>
        /// Picks the driver by probing the current working directory in a fixed order: a log-file
        /// marker first, then one DLL, then a pair of DLLs that must both exist, and the
        /// serial-port driver when none match. Because the probe uses
        /// Directory.GetCurrentDirectory, starting the process from another folder can change which
        /// driver is picked. The log flag is compared after ToUpper, so "s" and "S" both turn
        /// logging on.
        /// </summary>
        private void InicializaSweda()
        {
            // Cleared first, so the previous driver object is dropped before a new one is chosen.
            SwedaDrv = null;
            // verifica se a classe dos2win esta na pasta
            if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Dos2Win16.log")) { IT_SW71._Dos2Win16 d = new IT_SW71._Dos2Win16(); SwedaDrv = d; }
            // caso contrario verificar SWecf
            else if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\SWecf.dll")) { IT_SW71._SWecf d = new IT_SW71._SWecf(this.LogECF.ToUpper() == "S"); SwedaDrv = d; }
            // caso contrario verificar SerSweda e SwedaNet
            else if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\SerSweda.dll") && System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\SwedaNet.dll")) { IT_SW71._SerSweda d = new IT_SW71._SerSweda(this.LogECF.ToUpper() == "S"); SwedaDrv = d; }
            // como ultima opção seleciona a porta serial
            else { IT_SW71._SwedaRs232 d = new IT_SW71._SwedaRs232(this.LogECF.ToUpper() == "S"); SwedaDrv = d; }
        }

        #endregion Sweda

        /// <summary>
        /// Convey a forma de pagamento para a da impressora
        /// </summary>
        /// <param name="CodFormaPGTO"></param>
        /// <returns></returns>
        protected virtual string ConvertFormaPGTO(int CodFormaPGTO) // converte o codigo da forma de pgto caso necessite
        {
            string retorno = "";
            try
            {
                // This default stands for any code outside 1 to 5, so 0 or 7 are paid as "01";
                // codes 1 to 5 map to the same number written as two digits.
                retorno = "01";
                switch (CodFormaPGTO)
                {
                    // 1 - Dinheiro
                    case 1:
                        retorno = "01";
                        break;
                    // 2 - TEF - Cartões de crédito

                    case 2:
                        retorno = "02";
                        break;
                    //  3 - TEF - Cartões de Débito

                    case 3:
                        retorno = "03";
                        break;
                    // 4 - Cartão de Crédito

                    case 4:
                        retorno = "04";
                        break;
                    //  5 - Cartão de Débito

                    case 5:
                        retorno = "05";
                        break;
                }
            }
            catch
            {
                ExibeErro("ConvertFormaPGTO");
            }
            return retorno;
        }
        /// <summary>
        /// Convert a Aliquota e verificar se esta configurado uma que esta no config
        /// </summary>
        /// <param name="Tipo"></param>
        /// <returns></returns>
        protected string ConvertAliquota(string Tipo)
        {
            // The value configured in PdvParam wins. An empty setting, an unknown type or an
            // exception while reading falls through to the fixed table below.
            try
            {
                string _Retorno="";
                switch (Tipo)
                {
                    case "TA": _Retorno = PdvParam.PdvParam.TA; break;
                    case "TB": _Retorno = PdvParam.PdvParam.TB; break;
                    case "TC": _Retorno = PdvParam.PdvParam.TC; break;
                    case "TD": _Retorno = PdvParam.PdvParam.TD; break;
                    case "TE": _Retorno = PdvParam.PdvParam.TE; break;
                    case "TF": _Retorno = PdvParam.PdvParam.TF; break;
                    case "I": _Retorno = PdvParam.PdvParam.I; break;
                    case "N": _Retorno = PdvParam.PdvParam.N; break;
                    case "F": _Retorno = PdvParam.PdvParam.F; break;
                }

                if (!string.IsNullOrEmpty(_Retorno))
                    return _Retorno;

            }
            catch { }

            try
            {
                // Fixed table: TA to TF become T01 to T06, and I, N and F are padded with two
                // spaces to three characters. Example: "TC" with no configured value returns
                // "T03".
                switch (Tipo)
                {
                    case "TA": return "T01";
                    case "TB": return "T02";
                    case "TC": return "T03";
                    case "TD": return "T04";
                    case "TE": return "T05";
                    case "TF": return "T06";
                    case "I": return "I  ";
                    case "N": return "N  ";
                    case "F": return "F  ";
                    default: break;
                }
            }
            catch
            {
                ExibeErro("ConvertAliquota");
            }
            // Unknown types, such as "TG" or an empty string, fall to the first tax slot.
            return "T01";
        }

        #region [ Funções de Tamanho ]

        /// <summary>
        /// Keeps the first Tamanho characters; shorter text comes back unpadded. Example: "ABCDEFG"
        /// with 4 gives "ABCD".
        /// </summary>
        private string SetTamanho(string Texto, Int32 Tamanho)
        {
            if (Texto.Length > Tamanho)
                Texto = Texto.Substring(0, Tamanho);
            return Texto;
        }

        /// <summary>
        /// Formats with two decimals and keeps the rightmost Tamanho characters. It then turns a
        /// comma decimal separator into a dot, so the output is the same under a comma or dot
        /// culture. Example: 1234.5 with Tamanho 6 formats as "1234.50" (or "1234,50") and is cut
        /// to "234.50".
        /// </summary>
        private string SetTamanho(decimal Valor, Int32 Tamanho)
        {
            string S = Valor.ToString("0.00");

            if (S.Length > Tamanho)
                S = S.Substring(S.Length - Tamanho, Tamanho);

            S = S.Replace(",", ".");

            return S;
        }

        /// <summary>
        /// Builds the mask with Digitos zeros after the point (Digitos 3 gives "0.000"), then cuts
        /// from the left and normalises the separator like the two-decimal overload.
        /// </summary>
        private string SetTamanho(decimal Valor, Int32 Tamanho, Int32 Digitos)
        {
            string Mask = "0.";
            for (Int32 i = 1; i <= Digitos; i++)
                Mask += "0";

            string S = Valor.ToString(Mask);

            if (S.Length > Tamanho)
                S = S.Substring(S.Length - Tamanho, Tamanho);

            S = S.Replace(",", ".");

            return S;
        }

        /// <summary>
        /// Keeps the rightmost Tamanho characters: 12345 with 3 gives "345".
        /// </summary>
        private string SetTamanho(Int32 Valor, Int32 Tamanho)
        {
            string S = Valor.ToString();
            if (S.Length > Tamanho)
                S = S.Substring(S.Length - Tamanho, Tamanho);
            return S;
        }

        #endregion

        /// <summary>
        /// Error text from this class is funnelled here, so changing the log target means changing
        /// only this method.
        /// </summary>
        protected void ExibeErro(string MSGErro)
        {
            // Manda para o Log proprio do ECF 
            // ***** 
            DLL_Logs.AddErro(MSGErro);
        }
        /// <summary>
        /// Returns true when the reply has no ".-" marker. On a ".-" reply it logs the text after
        /// the first 11 characters, minus the final one; a 20-character reply logs characters 11 to
        /// 18. A ".-" reply shorter than 12 characters makes Substring throw. The catch then logs
        /// the raw reply, and false is still returned because it was assigned before the throw.
        /// </summary>
        protected bool ReturnSweda(string ValorRetornoImpressora)
        {
            bool erroRetorno = true;
            try
            {
                erroRetorno = (ValorRetornoImpressora.IndexOf(".-") == -1);
                if (!erroRetorno)
                {
                    ExibeErro(ValorRetornoImpressora.Substring(
                       11,
                       ValorRetornoImpressora.Length - 12));
                }
            }
            catch
            {
                // Erro no Display 
                ExibeErro("Erro ao ler o Retorno da Sweda. Valor = " + ValorRetornoImpressora);
            }

            return erroRetorno;
        }

        /// <summary>
        /// Sends 28 on the raw driver and treats a blank reply, or one containing -P006 or -P002,
        /// as busy. Sweda reports the same blank and -P006 replies as the printer being off or out
        /// of paper.
        /// </summary>
        private bool EstaImprimindo()
        {
            String retorno = SwedaDrv.EnviarComando(Convert.ToChar(0x1B) + ".28}");
            if (retorno.Trim() == "" || retorno.IndexOf("-P006") != -1)
                return true;
            if (retorno.IndexOf("-P002") != -1) // Esta gravando na mem. 
                return true;
            return false;
        }

        /// <summary>
        /// Sends one framed command and maps the reply to success or failure. Exact replies are
        /// checked first, in this order, each with its own message; the two ".-P111" forms marked
        /// in their comments count as success. Any other reply succeeds only when it has no ".-"
        /// marker.
        /// </summary>
        private bool Sweda(String Comando)
        {
            bool retorno = true;
            string resposta = SwedaDrv.EnviarComando(Convert.ToChar(0x1B) + "." + Comando + "}");
            // An empty reply is caught here as a failure. Without this check it would reach the
            // generic branch, find no ".-" and count as success.
            if (resposta == ".-P006}" || resposta == "")
            {
                ExibeErro("Verifique se o ECF está desligado ou \n sem papel.");
                return retorno = false;
            }
            else if (resposta == ".-P111.+0001}" || resposta == ".-P111.+0004}")
            {
                ExibeErro("Verifique se a tampa do ECF não está aberta.");
                return retorno = false;
            }
            else if (resposta == ".-P115.+0001}")
            {
                ExibeErro("Sem papel.");
                return retorno = false;
            }
            else if (resposta == ".-P111.+0004}.+0005}") // Comando sendo enviado antes do fim de algum comando e2 (recebe duas vezes).
            {
                return retorno = true;
            }
            else if (resposta == ".-P550.+0042}" || resposta == ".-P556.+0002}")
            {
                ExibeErro("Sem folha de cheque. \n Posicione a folha de cheque corretamente.");
                return retorno = false;
            }
            else if (resposta == ".-P111.+0002}") // tempo inf para resposta (ok, os 4 comandos foram executados depois).
            {
                return retorno = true;
            }
            else
            {
                retorno = (resposta.IndexOf(".-") == -1);
                if (!retorno)
                {
                    // For a generic error, the '}' characters are removed and the first six
                    // characters dropped before the lookup. Example: ".-XXXXERRO-COO INVALIDO}"
                    // becomes "ERRO-COO INVALIDO", which FormataErro translates. A reply shorter
                    // than six characters at this point makes Substring throw, and the exception
                    // reaches the caller's catch.
                    resposta = resposta.Replace("}", "");
                    resposta = FormataErro(resposta.Substring(6, resposta.Length - 6));
                    ExibeErro(resposta);
                    return retorno = false;
                }
                else
                    return retorno = true;
            }
        }

        /// <summary>
        /// Same framing as Sweda but with no checks. Callers parse the raw reply themselves,
        /// usually after trimming it to start at a ".+" or "+" marker so their offsets count from
        /// there.
        /// </summary>
        private string SwedaRetornaResp(String Comando)
        {
            return SwedaDrv.EnviarComando(Convert.ToChar(0x1B) + "." + Comando + "}");
        }

        /// <summary>
        /// Matches the printer's error text exactly and case-sensitively, including the leading '^'
        /// and trailing punctuation of some entries. Any text not listed, even one differing only
        /// in spacing, gets the generic "VERIFIQUE A IMPRESSORA !" message.
        /// </summary>
        private string FormataErro(string erro)
        {
            string retorno = "";

            switch (erro)
            {
                case "^CHAMAR ASSISTENCIA TECNICA": retorno = "Aviso para realizar Intervenção Técnica."; break;
                case "^CMOS:ERRO-MEMORIA TAXAS/PARAMET": retorno = "Inconsistência da área de cabeçalho/taxas/legendas da memória."; break;
                case "^CMOS:ERRO-MEMORIA TOT. FISCAIS": retorno = "Inconsistência da área de totais da memória."; break;
                case "^CMOS:MEMORIA -RECUPERANDO GT": retorno = "O Grande Total é recuperado da Memória Fiscal."; break;
                case "^CMOS:TAXAS/PARAM/DATA INIC": retorno = "Indica inicialização do ECF em placa que apresentou problemas de memória."; break;
                case "^CMOS:INIC VIA INTERVENCAO": retorno = "Indica inicialização do ECF em placa que apresentou problemas de memória."; break;
                case "^DESLIGUE O ECF/TIRE STRAP": retorno = "A Impressora fica inativa após a Inicialização."; break;
                case "DIA ENCERRADO": retorno = "Após a Redução Z, a impressora fica bloqueada até o próximo dia."; break;
                case "ENCERRAR O DIA !": retorno = "Redução Z pendente."; break;
                case "ERRO-ACRES: SEM LANCAMENTOS": retorno = "Não há itens registrados para efetuar o rateio do imposto."; break;
                case "ERRO-ALTERACAO DE DATA-NAO FEZ REDUCAO": retorno = "Deve efetuar redução antes de alterar a data."; break;
                case "ERRO-ASSINATURA INVALIDA": retorno = "Erro na leitura da assinatura da Memória Fiscal."; break;
                case "ERRO-ATRIBUTO INVALIDO": retorno = "Erro de sequência de comandos."; break;
                case "ERRO-BANCO NAO CADASTRADO": retorno = "Banco não cadastrado."; break;
                case "ERRO-BANCO NAO NUMERICO": retorno = "Banco não númerico."; break;
                case "ERRO-CAD CNPJ/IE-NAO FEZ REDUCAO": retorno = "É necessário Redução para o cadastro de novos CNPJ/IE."; break;
                case "ERRO-CANC: NAO HOUVE LANCAMENTO": retorno = "Não há item ou cupom a cancelar."; break;
                case "ERRO-CENTAVOS INVALIDO": retorno = "Parâmetro errado."; break;
                case "ERRO-CNPJ NAO EXISTE": retorno = "Será aceito apenas a inclusão da Inscrição Municipal se o \n CNPJ atual existir e for válido"; break;
                case "ERRO-CODIGO INVALIDO": retorno = "Código informado não cadastrado no ECF"; break;
                case "ERRO-CODIGO DA MODALIDADE INCORRETO": retorno = "Forma de pagamento informada não cadastrada\nou forma de pagamento informada não foi lançada no cupom/comprovante."; break;
                case "ERRO-COLUNA": retorno = "Número da coluna especificada deve ser numérica limite para valor é 79,\n para extenso é 39 e para município é 49."; break;
                case "ERRO-COMANDO INVALIDO": retorno = "O comando enviado não existe."; break;
                case "ERRO-COMANDO NAO PERMITIDO": retorno = "Comando não-permitido dentro do modo de funcionamento atual (modo intervenção ou modo venda)."; break;
                case "ERRO-CONFIGURACAO DO DIP INVALIDA": retorno = "Uma ou mais das chaves “sem uso” do dip-switch estão na posição “ON”."; break;
                case "ERRO-COO INVALIDO": retorno = "Campo “COO” foi informado, mas não é numérico."; break;
                case "ERRO-COO NAO EXISTE": retorno = "Número informado não existe na memória do ECF.\nAté 5 cupons fiscais podem ter um comprovante vinculado.\n O sexto cupom fiscal com comprovante excluirá o COO mais antigo da tabela do ECF."; break;
                case "ERRO-CUPOM NAO TOTALIZADO": retorno = "Falta totalizar o cupom."; break;
                case "ERRO-CUPOM TOTALIZADO": retorno = "Já totalizou o cupom.\n Somente será aceito fechar ou cancelar este cupom."; break;
                case "ERRO-DATA INFORMADA NAO CONFERE COM A DATA-ECF-CORRIGIR VIA INTERVENCAO (OU INFORMAR CORRETAMENTE)": retorno = "A data informada no comando de redução não é igual à data do ECF e por isso o ECF não emitirá a redução."; break;
                case "ERRO-DATA INICIAL MAIOR": retorno = "O intervalo da data informada no relatorio de MF está inválido."; break;
                case "ERRO-DESC: NAO HOUVE LANCAMENTO": retorno = "Não há item lançado para efetuar desconto."; break;
                case "ERRO-DESCONTO REPETIDO": retorno = "Somente um desconto por item é válido."; break;
                case "ERRO-DESC: VALOR INVALIDO": retorno = "O desconto deve ser numérico e menor que o valor de venda."; break;
                case "ERRO-DEVE ENCERRAR": retorno = "Após registrar o acréscimo, não aceita mais registrar o\ncancelar ítem. No entanto aceitará acréscimo ou desconto\nno cupom desde que o subtotal não tenha sido impresso."; break;
                case "ERRO-FALTA NOME": retorno = "Não foi informada a descrição do produto."; break;
                case "ERRO-HORA INVALIDA": retorno = "O formato da hora fornecida é invalido."; break;
                case "ERRO-HOUVE LANCAMENTO EM ACUMULADOR NEGATIVO": retorno = "Não aceita totalizar um cupom não-fiscal se houve registro em acumulador negativo."; break;
                case "ERRO-HOUVE LANCAMENTO EM ACUMULADOR POSITIVO": retorno = "O comando não aceita misturar o registro de parcial \ncom sinal positivo (ou sem sinal) com um parcial de sinal\nnegativo previamente registrado no mesmo comprovante."; break;
                case "ERRO-INDICADOR TRIB. INVALIDO": retorno = "Código de Tributação inválido. \n Tributação não cadastrada na impressora."; break;
                case "ERRO-ITEM INEXISTE": retorno = "No comando <ESC>.04, o item informado é maior que a quantidade \nde itens impressos. Exemplo: Imprimiu 5 itens e deseja cancelar \no item 006."; break;
                case "ERRO-MODALIDADES NAO CADASTRADAS": retorno = "Não há modalidades de pagamento cadastradas."; break;
                case "ERRO NA GRAVACAO": retorno = "Não conseguiu realizar gravação na Memória Fiscal.\nChamar Assistência Técnica."; break;
                case "ERRO - NAO FEZ REDUCAO": retorno = "Não efetuou redução antes de entrar no modo INTERVENÇÃO."; break;
                case "ERRO-OPERACAO FISCAL": retorno = "Não aceita registro fiscal em operação não-fiscal ou\nquando iniciou a totalização."; break;
                case "ERRO-OPERACAO NAO ABERTA": retorno = "Não registra itens sem antes abrir o cupom."; break;
                case "ERRO-OPERACAO NAO ENCERRADA": retorno = "Não inicia outra operação sem fechar o cupom anterior."; break;
                case "ERRO-PARCELAS ENCERRADAS.": retorno = "Tentando abrir mais um comprovante vinculado que excede a\nquantidade de comprovantes informados"; break;
                case "ERRO – VERIFICAR PAPEL": retorno = "Não aceita abrir comprovante não-fiscal vinculado\nse ocorrer proximidade de fim de papel ou sem papel."; break;
                case "JA FEZ REDUCAO": retorno = "Não aceita repetição da redução."; break;

                // Differs from "DIA ENCERRADO" above only by the trailing "!!", so both forms are
                // matched.
                case "DIA ENCERRADO !!": retorno = "Já foi emitida a redução Z de hoje. \n Impressora bloqueada até o dia seguinte."; break;
                case "ERRO-SEM PAPEL NAO EMITE RELATORIO GERENCIAL": retorno = "ECF sem papel."; break;

                default: retorno = "VERIFIQUE A IMPRESSORA !"; break;
            }

            return retorno;
        }

        /// <summary>
        /// Inicializa
        /// </summary>
        /// <param name="porta">COM1 ou COM2, COM3, COM4, COM5</param>
        public override bool KCMS_AbrirPorta(string porta)
        {
            // Inicializar a impressora 
            // ************************ 

            try
            {
                // sempre inicializar os dados antes 
                InicializaSweda();

                // Conectar o driver 
                bool erroRetorno = SwedaDrv.AbrirPorta(Convert.ToInt32(porta.Substring(3, 1)));
                // Imprimir a inicialização do driver 
                erroRetorno = Sweda("23");

                // When command 23 is refused, the port is closed again so a failed open does not
                // keep it held; the value returned is that command's outcome. Each call first
                // rebuilds SwedaDrv through InicializaSweda. The port number is the fourth
                // character of the name, so "COM3" gives 3, and only COM1 to COM9 can be
                // expressed.
                if (!erroRetorno)
                    SwedaDrv.FecharPorta(Convert.ToInt32(porta.Substring(3, 1)));

                return erroRetorno;
            }
            catch
            {
                ExibeErro("KCMS_InicializarImpressora");
                return false;
            }
        }

        /// <summary>
        /// Finaliza Driver do ECF
        /// </summary>
        /// <returns>Indica sucesso ou Falha</returns>
        public override bool KCMS_FecharPorta(string porta)
        {
            // Finalizar a impressora 
            // ********************** 

            try
            {
                // Finalizar o driver 
                SwedaDrv.FecharPorta(Convert.ToInt32(porta.Substring(3, 1)));
                // Parses the port like KCMS_AbrirPorta; a name shorter than four characters, or
                // with a non-digit there, throws, is logged and returns false.
                return true;
            }
            catch
            {
                ExibeErro("KCMS_FinalizarImpressora");
            }

            return false;
        }

        /// <summary>
        /// Abrir Gaveta do ECF.
        /// </summary>
        /// <returns></returns>
        public override bool KCMS_AbrirGaveta()
        {
            // Abrir a gaveta 
            //***************** 

            try
            {
                // Sends command 42 through Sweda; an exception returns false without logging.
                return Sweda("42");
            }
            catch
            { return false; }
        }

        #region [ Inicializar Cupom ]

        /// <summary>
        /// Abre um Cupom Fiscal
        /// </summary>
        /// <param name="NrCupom"></param>
        /// <returns></returns>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                // Command 17 carries the consumer's CPF or CNPJ from Consumidor directly after the
                // code; a null or empty document sends "17" alone.
                string S = "17" + Consumidor.Cpf_Cnpj;

                if (Sweda(S))
                {
                    decimal aux = 0;
                    // After a successful open, the coupon number is read back from the printer
                    // rather than counted locally. If that read fails, the method returns false
                    // even though the printer accepted the open.
                    if (KCMS_LerValor(_TipoValor.COO, ref aux))
                    {
                        NrCupom = Convert.ToInt32(aux);
                        // Stored in Var for later use; the caller also gets the number back
                        // through the ref parameter.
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
        #endregion

        /// <summary>
        /// Delegates to the three-argument overload with an empty third field.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

        #region [ Vender Item ]

        /// <summary>
        /// Vende um Item no cupom
        /// </summary>
        /// <param name="Codigo"></param>
        /// <param name="Descricao"></param>
        /// <param name="Aliquota"></param>
        /// <param name="Qtde"></param>
        /// <param name="Unidade"></param>
        /// <param name="VlrUntario"></param>
        /// <param name="VlrDesconto"></param>
        /// <returns></returns>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto)
        {

            try
            {
                // Fields go to ConvertValue.ToString with these arguments: code 13, line total
                // with 2 decimals and width 12, description 23, tax code 3, quantity with 3
                // decimals and width 7, unit price with 3 decimals and width 8. Example: Qtde 2
                // and VlrUntario 1.50 give a line total of 3.00.
                string cod = ConvertValue.ToString(Codigo, 13);
                string valor = ConvertValue.ToString((Qtde * VlrUntario), 2, 12); // VlrTotal
                string nome = ConvertValue.ToString(Descricao, 23);
                string iss = ConvertValue.ToString(ConvertAliquota(Aliquota), 3);
                string quant = ConvertValue.ToString(Qtde, 3, 7);
                string valorunitario = ConvertValue.ToString(VlrUntario, 3, 8);
                // Field order for command 01: code, quantity, a literal "0", unit price, line
                // total, then '~', description and tax code. VlrDesconto is not part of this
                // command.
                string parametro = "01" + cod + quant + "0" + valorunitario + valor + "~" + nome + iss;

                Kcms.Functions.Utils.Sleep(1);
                return Sweda(parametro);
            }
            catch
            {
                ExibeErro("KCMS_VenderItem");
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Cancela um item do cupom
        /// </summary>
        /// <param name="NrItem"></param>
        /// <returns></returns>
        public override bool KCMS_CancelarItem(int NrItem)
        {

            try
            {
                // The item number is zero-padded to three digits, so 5 becomes "005"; numbers
                // above 999 keep all their digits.
                string item = NrItem.ToString("000");
                return Sweda("04" + item);
            }
            catch
            {
                ExibeErro("KCMS_CancelarItem");
            }

            return false;
        }

        /// <summary>
        /// Sends the same command 05 as KCMS_CancelarCupom; the only difference is the longer pause
        /// after success.
        /// </summary>
        public override bool KCMS_FechamentoEspecial()
        {

            try
            {
                if (Sweda("05")) // Cancelar a venda anterior 
                {
                    Kcms.Functions.Utils.Sleep(7);
                    return true;
                }

            }
            catch
            {
                ExibeErro("KCMS_FechamentoEspecial");
            }

            return false;
        }

        #region [ Totalizar Cupom ]
        /// <summary>
        /// Totaliza o cupom Fiscal
        /// </summary>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {

            try
            {
                // A zero adjustment sends nothing and reports success.
                if (VlrAdicional != 0)
                {
                    string Tipo;
                    decimal Acrescimo;
                    string Valor;
                    string S_Tipo;

                    // The sign picks the operation: negative is a discount and positive an
                    // addition. Only the magnitude is used after this.
                    Tipo = (VlrAdicional < 0) ? "D" : "A";
                    
                    Acrescimo = Math.Round(Math.Abs(VlrAdicional), 2);
                    
                    // Se for acrescimo deve ter 10 digitos mais 2 centavos, se for desconto o sweda exige 11 digitos mais 2 centavos
                    if (Tipo == "A") Valor = ConvertValue.ToString(Acrescimo, 2, 11);
                    else Valor = ConvertValue.ToString(Acrescimo, 2, 12);

                    S_Tipo = "0000"; //valor em R$
                    string P_ExibeTotal = "S";
                    string param = "";

                    // Rounding can reach zero, for example 0.004 rounds to 0.00; in that case
                    // nothing is sent and the method reports success.
                    if (Acrescimo == 0) return true;

                    // Example: VlrAdicional -5.257 gives type "D" and amount 5.26 at width 12,
                    // sent as "03" + "0000" + value + "S". +5.257 uses width 11 and the "1151"
                    // prefix instead.
                    if (Tipo == "A") param = "1151" + S_Tipo + Valor + P_ExibeTotal;// acréscimo
                    else param = "03" + S_Tipo + Valor + P_ExibeTotal; // desconto

                    return Sweda(param);
                }
                return true;
            }
            catch
            {
                ExibeErro("Erro ao Totalizar o Cupom");
            }

            return false;
        }
        #endregion

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {

            try
            {
                // Recorded before the command is sent, so Var keeps this payment code even when
                // the printer refuses it.
                Var.UltimoCupom.FormaPGTO = FormaPGTO;

                // The code goes through ConvertFormaPGTO, so an unmapped code is paid as "01"; the
                // amount is passed with width 12.
                string parametro = "10" + ConvertFormaPGTO(FormaPGTO) + ConvertValue.ToString(VlrPago, 12);
                return Sweda(parametro);
            }
            catch
            {
                ExibeErro("Erro ao inserir um valor no cupom");
            }

            return false;
        }

        #region [ Fechar Cupom ]
        /// <summary>
        /// Imprime Promoções / Mensagens Publicitarias / CNPJ / Trns Banco / Trns Cartao / Totais CCD / ECF / COO / CCF ....
        /// </summary>
        /// <param name="MensagemPromocional"></param>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            bool retorno = false;
            try
            {
                Kcms.Functions.Utils.Sleep(3);
                // The footer text starts with the base class's info block. Each non-empty
                // promotional line is appended with a '\n', so it is flushed as its own printed
                // line below.
                string s = base.KCMS_getInfoSup();

                // Adiciona as mensagens
                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        if(MensagemPromocional[i] != null && MensagemPromocional[i] != "")  
                            s = s + MensagemPromocional[i] + '\n';
                    } catch {}
                }

                // Printed lines are 40 characters wide. Each line added to the block is "0"
                // followed by exactly 40 characters, short lines padded with spaces.
                int nLin = 40;

                int sLenght, cont, nCaract;
                nCaract = 1;

                sLenght = s.Length;
                
                int index = 0;

                // The block starts with a rule of 40 dashes, added without the "0" prefix.
                string aux = "----------------------------------------";
                string param = "";

                for (int i = 0; i < sLenght; i++)
                {

                    // nCaract is the 1-based position of s[i] within the current line. A '\n'
                    // flushes the text before it; reaching position 40 without a newline flushes a
                    // full line.
                    if (nCaract < nLin || s[i] == '\n')
                    {
                        if (s[i] == '\n')
                        {
                            // nCaract - 1 characters come before the newline and 41 - nCaract
                            // spaces follow them, giving 40 in all. Example: "AB\n" reaches the
                            // newline with nCaract 3, so it takes "AB" and adds 38 spaces.
                            param = "0" + s.Substring(index, nCaract - 1);
                            cont = 0;
                            while (cont <= nLin - nCaract)
                            {
                                param = param + " ";
                                cont++;
                            }

                            aux = aux + param;
                            index = i + 1;
                            nCaract = 0;
                        }
                    }
                    else
                    {
                        // A line longer than 40 characters is split. The first 40 go out, and
                        // counting restarts at the next character. So 45 characters followed by
                        // '\n' give one full line and one line of 5 characters plus 35 spaces.
                        param = "0" + s.Substring(index, nLin);
                        aux = aux + param;
                        nCaract = 0;


                        // After a full 40-character line, a '\n' immediately following is skipped
                        // so it does not produce an empty line.
                        if (i + 1 >= sLenght || s[i + 1] != '\n')
                            index = i + 1;
                        else { index = i + 2; i++; }

                    }

                    // After a flush nCaract is 0, and this step makes the next character position
                    // 1. Text after the last '\n' that does not reach 40 characters is never
                    // flushed.
                    nCaract = nCaract + 1;
                }
                // ********** 

                string parametro = "12N0" + aux;
                // "12N0" plus the block closes the coupon. The method returns this command's
                // outcome; an exception anywhere above leaves false.
                retorno = Sweda(parametro);
                // ********** 

                Kcms.Functions.Utils.Sleep(1);
            }
            catch
            {
                ExibeErro("Erro ao fechar o cupom");
            }

            return retorno;
        }
        #endregion

        /// <summary>
        /// Imprime a copia NAO FISCAL VINCULADA (nao usar)
        /// </summary>
        /// <param name="Linhas"></param>
        /// <param name="NrCupom"></param>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Defaults to one installment. Both overloads end in KCMS_EmitirRelatGerencial, which
            // receives only the lines.
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// Imprime a copia NAO FISCAL VINCULADA (nao usar)
        /// </summary>
        /// <param name="Linhas"></param>
        /// <param name="NrCupom"></param>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            // Emitir a copia não fiscal (vinculado) 
            // *********** 

            return (KCMS_EmitirRelatGerencial(Linhas));
        }

        #region [ Cancelar cupom]
        /// <summary>
        /// Cancela o cupom fiscal
        /// </summary>
        /// <returns></returns>
        public override bool KCMS_CancelarCupom()
        {

            try
            {
                // Sends the same command as KCMS_FechamentoEspecial but with a shorter pause after
                // success.
                if (Sweda("05")) // Cancelar a venda anterior 
                {
                    Kcms.Functions.Utils.Sleep(2);
                    return true;
                }

            }
            catch
            {
                ExibeErro("CancelarCupom");
            }

            return false;
        }
        #endregion

        #region [ Mapa Resumo ]
        /// <summary>
        /// Mapa Resumo - Totais Diários
        /// </summary>
        /// <returns></returns>
        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            bool resultado;
            try
            {
                // Six register replies are read: 271, 273, 274, 275, 276 and 27G. Each is cut at
                // fixed offsets after trimming, so a reply shorter than the largest offset used
                // makes Substring throw, and the map fails with false.
                String reducaoZ, TotDiario, totTrans, desAcr, aliquota, contador;

                // FAZ O LOOP POIS AS REGISTRADORAS DEVEM ESTAR COMPLETAS
                // At most five reads: a printer that does not answer fails the map.
                int tentativas = 0;
                while (SwedaRetornaResp("271").IndexOf(".+C") == -1)
                {
                    if (++tentativas == 5)
                        return false;
                }

                // **********
                // grava o retorno do mapa no log.
                reducaoZ = SwedaRetornaResp("271");
                TotDiario = SwedaRetornaResp("273");
                totTrans = SwedaRetornaResp("274");
                desAcr = SwedaRetornaResp("275");
                aliquota = SwedaRetornaResp("276");
                contador = SwedaRetornaResp("27G");
                // The raw replies are written to MapaSweda.log in the working directory, with a
                // timestamp, before any parsing. A later parse failure therefore still leaves the
                // replies on disk.
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", " **** Registradores ***** ", true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "271 : " + reducaoZ, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "273 : " + TotDiario, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "274 : " + totTrans, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "275 : " + desAcr, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "276 : " + aliquota, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", "27G : " + contador, true);
                Files.Write(Directory.GetCurrentDirectory() + "\\MapaSweda.log", " ");

                // monta a string conforme o resultado do algoritímo anterior
                if (reducaoZ.IndexOf(".+C") != -1) { reducaoZ = reducaoZ.Remove(0, reducaoZ.IndexOf(".+C")); }
                // Each reply is trimmed to begin at ".+C", so the offsets below count from that
                // marker; a reply without the marker is parsed as read.
                if (TotDiario.IndexOf(".+C") != -1) { TotDiario = TotDiario.Remove(0, TotDiario.IndexOf(".+C")); }
                if (totTrans.IndexOf(".+C") != -1) { totTrans = totTrans.Remove(0, totTrans.IndexOf(".+C")); }
                if (desAcr.IndexOf(".+C") != -1) { desAcr = desAcr.Remove(0, desAcr.IndexOf(".+C")); }
                if (aliquota.IndexOf(".+C") != -1) { aliquota = aliquota.Remove(0, aliquota.IndexOf(".+C")); }
                if (contador.IndexOf(".+C") != -1) { contador = contador.Remove(0, contador.IndexOf(".+C")); }

                // Three two-character fields joined with slashes and converted later by
                // ConvertValue.ToDateTime.
                string data = reducaoZ.Substring(7, 2) + "/" + reducaoZ.Substring(9, 2) + "/" + reducaoZ.Substring(11, 2);

                //cortar string com CRO
                string cro = reducaoZ.Substring(36, 4);

                string cont_ordem = reducaoZ.Substring(40, 4);

                //Variaveis a enviar
                string COO = TotDiario.Substring(3, 3);
                string num_reducao_z = contador.Substring(7, 4);
                string reinicios_operacao = reducaoZ.Substring(13, 4);
                string ordem = contador.Substring(15, 4);
                // Money fields are ten integer digits plus two cents, joined with a comma; the
                // daily total uses fifteen integer digits. Example: "0000001234" and "56" give
                // "0000001234,56".
                string total_geral_diario = reducaoZ.Substring(19, 15) + "," + reducaoZ.Substring(34, 2);
                string grande_total = reducaoZ.Substring(44, 10) + "," + reducaoZ.Substring(54, 2);
                string cancelamento = reducaoZ.Substring(76, 10) + "," + reducaoZ.Substring(86, 2);
                string desconto = reducaoZ.Substring(60, 10) + "," + reducaoZ.Substring(70, 2);
                string isencao = reducaoZ.Substring(92, 10) + "," + reducaoZ.Substring(102, 2);
                string nao_incidencia = reducaoZ.Substring(104, 10) + "," + reducaoZ.Substring(114, 2);
                string suprimento = TotDiario.Substring(21, 10) + "," + TotDiario.Substring(31, 2);
                string sangria = TotDiario.Substring(33, 10) + "," + TotDiario.Substring(43, 2);
                string ccf = TotDiario.Substring(45, 10) + "," + TotDiario.Substring(55, 2);
                string cbp = TotDiario.Substring(96, 10) + "," + TotDiario.Substring(106, 2);
                // Tax slots in reply 274 sit every 15 characters from offset 10, each a 10-digit
                // integer part and 2 cents followed by three more characters; reply 275 uses the
                // same spacing.
                string ICMS_A_valor = totTrans.Substring(10, 10) + "," + totTrans.Substring(20, 2);
                string ICMS_B_valor = totTrans.Substring(25, 10) + "," + totTrans.Substring(35, 2);
                string ICMS_C_valor = totTrans.Substring(40, 10) + "," + totTrans.Substring(50, 2);
                string ICMS_D_valor = totTrans.Substring(55, 10) + "," + totTrans.Substring(65, 2);
                string ICMS_E_valor = totTrans.Substring(70, 10) + "," + totTrans.Substring(80, 2);
                string ICMS_F_valor = totTrans.Substring(85, 10) + "," + totTrans.Substring(95, 2);
                string ICMS_N_valor = totTrans.Substring(100, 10) + "," + totTrans.Substring(110, 2);
                string ISS_F_valor = desAcr.Substring(10, 10) + "," + desAcr.Substring(20, 2);
                string ISS_I_valor = desAcr.Substring(25, 10) + "," + desAcr.Substring(35, 2);
                string ISS_N_valor = desAcr.Substring(40, 10) + "," + desAcr.Substring(50, 2);
                string acrescimo_icms_f = desAcr.Substring(55, 10) + "," + desAcr.Substring(65, 2);
                string acrescimo_icms_i = desAcr.Substring(70, 10) + "," + desAcr.Substring(80, 2);
                string acrescimo_icms_n = desAcr.Substring(85, 10) + "," + desAcr.Substring(95, 2);
                string acrescimo_iss_f = desAcr.Substring(100, 10) + "," + desAcr.Substring(110, 2);

                //ENVIAR PARAMETROS PARA A CLASSE DE MAPA RESUMO
                resultado = MP.PreencheMapaResumo
                (
                        ConvertValue.ToDateTime(data),
                        ConvertValue.ToInt(COO),
                        ConvertValue.ToInt(cont_ordem),
                        ConvertValue.ToInt(ordem),
                        ConvertValue.ToInt(num_reducao_z),
                        ConvertValue.ToInt(reinicios_operacao),
                        ConvertValue.ToInt(cro),
                        ConvertValue.ToDecimal(total_geral_diario) - ConvertValue.ToDecimal(grande_total),
                        ConvertValue.ToDecimal(total_geral_diario),
                        ConvertValue.ToDecimal(grande_total),
                        ConvertValue.ToDecimal(cancelamento) + ConvertValue.ToDecimal(desconto),
                        ConvertValue.ToDecimal(isencao),
                        ConvertValue.ToDecimal(nao_incidencia),
                        ConvertValue.ToDecimal(suprimento),
                        ConvertValue.ToDecimal(sangria),
                        ConvertValue.ToDecimal(ccf),
                        ConvertValue.ToDecimal(cbp),
                        ConvertValue.ToDecimal(ICMS_A_valor),
                        ConvertValue.ToDecimal(ICMS_B_valor),
                        ConvertValue.ToDecimal(ICMS_C_valor),
                        ConvertValue.ToDecimal(ICMS_D_valor),
                        ConvertValue.ToDecimal(ICMS_E_valor),
                        ConvertValue.ToDecimal(ICMS_F_valor),
                        ConvertValue.ToDecimal(ICMS_N_valor),
                        ConvertValue.ToDecimal(ISS_F_valor),
                        ConvertValue.ToDecimal(ISS_I_valor),
                        ConvertValue.ToDecimal(ISS_N_valor),
                        ConvertValue.ToDecimal(acrescimo_icms_f),
                        ConvertValue.ToDecimal(acrescimo_icms_i),
                        ConvertValue.ToDecimal(acrescimo_icms_n),
                        ConvertValue.ToDecimal(acrescimo_iss_f),
                        0m,
                        0m,
                        0m,
                        0m,
                        0m,
                        0m
                );
            }
            catch
            {
                ExibeErro("KCMS_MapaResumo");
                return false;
            }


            // resultado is whatever PreencheMapaResumo returns. It received total_geral_diario
            // minus grande_total as its first amount, cancelamento plus desconto as a single
            // amount, and zero for the last six amounts.
            return resultado;
        }
        #endregion

        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {

            try
            {
                // Command 13S opens the report; if it is refused, nothing is printed and false is
                // returned.
                if (Sweda("13S"))
                {
                    Kcms.Functions.Utils.Sleep(20);

                    for (int nLinha = 0; nLinha < Linhas.Count; nLinha++)
                    {
                        // An exception on a single line skips that line, and the loop goes on to
                        // the next.
                        try
                        {
                            // Each line is sent as "080" plus the text at width 40. A refused line
                            // still closes the report with 08 before the method returns false.
                            if (!Sweda("080" + ConvertValue.ToString(Linhas[nLinha], 40)))
                            {
                                Sweda("08"); // Finaliza a operacao 
                                return false;
                            }

                        }
                        catch { }
                    }

                    // An empty list still opens and then closes the report.
                    bool r = Sweda("08"); // Finaliza a operacao 
                    return r;
                }
            }
            catch
            {
                ExibeErro("KCMS_EmitirRelatGerencial");
            }
            return false;
        }

        #region [ Leituras X, Z ]
        /// <summary>
        /// Imprime a leitura X
        /// </summary> 
        /// <returns></returns>
        public override bool KCMS_LeituraX()
        {
            try
            {
                // Command 13N; KCMS_EmitirRelatGerencial opens its report with 13S instead.
                return Sweda("13N");
            }
            catch
            {
                ExibeErro("KCMS_LeituraX");
                return false;
            }
        }

        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {

            try
            {
                // The map is read before the reduction command so the day's registers are captured
                // first. The map's result does not gate the 14N command, which carries the date as
                // ddMMyy.
                KCMS_MapaResumo(ref MP); // Pega os TOTAIS para o Mapa Resumo 
                // Termina a Venda 
                return Sweda("14N" + DataHora.ToString("ddMMyy"));
            }
            catch
            {
                ExibeErro("KCMS_ReducaoZ");
            }

            return false;
        }
        #endregion

        /// <summary>
        /// This emits a non-fiscal slip in the order open (1901), register value, payment, close.
        /// Every step must succeed; once the open succeeds, each later step is sent even after a
        /// refused one.
        /// </summary>
        protected virtual bool DocNaoVinculado(decimal Valor, int acumuladorNaoFilscal, int formaPagamento)
        {


            try
            {
                bool Retorno = true;
                // Abrir Documento Vinculado 
                if (Sweda("1901"))
                {
                    Kcms.Functions.Utils.Sleep(1);
                    // One amount string, with 2 decimals and width 12, is used for both the
                    // register step and the payment step.
                    string ValorNT = ConvertValue.ToString(Valor, 2, 12);

                    // Command 07 takes the accumulator id as two digits (3 becomes "03"), then the
                    // amount, then 40 spaces.
                    Retorno = Sweda("07" + acumuladorNaoFilscal.ToString("00") + ValorNT + "                                        ");
                    Kcms.Functions.Utils.Sleep(1);
                    // formaPagamento is sent directly as two digits, without going through
                    // ConvertFormaPGTO.
                    Retorno &= Sweda("10" + formaPagamento.ToString("00") + ValorNT); // forma de pagamento 01 
                    Kcms.Functions.Utils.Sleep(1);
                    Retorno &= Sweda("12N"); // Finalizar a venda 
                    Kcms.Functions.Utils.Sleep(1);
                }
                else
                {
                    // When the open is refused, no further command is sent.
                    Retorno = false;
                }

                // ********** 
                return Retorno;
            }
            catch
            {
                ExibeErro("KCMS_Suprimento");
                return false;
            }
        }


        #region [ Movimentação Financeira ]

        /// <summary>
        /// Realiza a operação de sangria
        /// </summary>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public override bool KCMS_Sangria(decimal Valor)
        {

            try
            {
                // Uses the sangria id from PdvParam and payment form 1, which DocNaoVinculado
                // sends as "01".
                return (DocNaoVinculado(Valor, Var.IdSangria, 1));
            }
            catch
            {
                ExibeErro("KCMS_Sangria");
                return false;
            }
        }

        /// <summary>
        /// Realiza a operação de Suprimento seja ele em DIN ou CHQV
        /// </summary>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public override bool KCMS_Suprimento(decimal Valor)
        {
            bool retorno = true;
            try
            {
                // Same slip, with the suprimento id; the initial true is always replaced, either
                // by DocNaoVinculado's result or by the catch.
                retorno = DocNaoVinculado(Valor, Var.IdSuprimento, 1);
            }
            catch
            {
                ExibeErro("KCMS_Suprimento");
                retorno = false;
            }

            return retorno;
        }

        /// <summary>
        /// Emite um Documento de Contra Vale
        /// </summary>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public override bool KCMS_ContraVale(decimal Valor)
        {

            try
            {
                // Same slip, with the contra vale id.
                return (DocNaoVinculado(Valor, Var.IdContraVale, 1));
            }
            catch
            {
                ExibeErro("Erro ao emitir o contra vale");
                return false;
            }

        }
        #endregion

        #region [ Obter informações da Impressora ]
        /// <summary>
        /// Retorna o valor do registrador desejado
        /// </summary>
        /// <param name="TipoValor"></param>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {

            try
            {
                if (TipoValor == _TipoValor.COO)
                {
                    // COO makes up to five reads of register 27 and stops at the first reply
                    // containing ".+C". The value is the four characters at offset 13 from that
                    // marker, so "0123" there gives 123. A parse failure still returns true, with
                    // Valor 0. Five misses fall through to the final false.
                    for (int i = 0; i < 5; i++)
                    {
                        Valor = 0;
                        String R_Parcial = SwedaRetornaResp("27");
                        if (R_Parcial.IndexOf(".+C") != -1)
                        {
                            R_Parcial = R_Parcial.Remove(0, R_Parcial.IndexOf(".+C"));
                            try { Valor = Convert.ToDecimal(R_Parcial.Substring(13, 4)); } catch { Valor = 0; }
                            return true;
                        }
                    }
                }

                if (TipoValor == _TipoValor.GNF)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Valor = 0;

                        // GNF makes up to five reads of 28. The reply is trimmed to the first
                        // ".+", and the twelve characters at offset 97 are read as ten integer
                        // digits and two cents. Example: "000000123456" becomes "0000001234,56".
                        String R_Parcial = SwedaRetornaResp("28");
                        if (R_Parcial.IndexOf(".+") != -1)
                        {
                            R_Parcial = R_Parcial.Remove(0, R_Parcial.IndexOf(".+"));

                            try
                            {
                                String aux = Convert.ToString(R_Parcial.Substring(97, 12));

                                // Convert.ToDecimal uses the current culture, so the inserted
                                // comma acts as the decimal point only under a culture that uses a
                                // comma, such as pt-BR.
                                Valor = Convert.ToDecimal(aux.Insert(10, ","));
                            }
                            catch { Valor = 0; }
                            return true;
                        }
                    }
                    // When all five tries fail, false is returned with Valor left at 0.
                    return false;
                }

                if (TipoValor == _TipoValor.CancelamentosDiarios)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Valor = 0;

                        String R_Parcial = SwedaRetornaResp("28");
                        if (R_Parcial.IndexOf(".+") != -1)
                        {
                            R_Parcial = R_Parcial.Remove(0, R_Parcial.IndexOf(".+"));

                            try
                            {
                                String aux = Convert.ToString(R_Parcial.Substring(21, 12));
                                String aux2 = Convert.ToString(R_Parcial.Substring(33, 12));

                                String auxG = Convert.ToString(R_Parcial.Substring(97, 12));
                                String auxGA = Convert.ToString(R_Parcial.Substring(109, 12));

                                decimal Dec1 = Convert.ToDecimal(aux.Insert(10, ","));
                                decimal Dec2 = Convert.ToDecimal(aux2.Insert(10, ","));

                                decimal DecG = Convert.ToDecimal(auxG.Insert(10, ","));
                                decimal DecGA = Convert.ToDecimal(auxGA.Insert(10, ","));

                                // Cancellations come from the same 28 reply: the value at offset
                                // 109 minus the value at offset 21, both in the ten-plus-two form.
                                // Example: 150,00 and 40,00 give 110.
                                Valor = DecGA - Dec1;

                            }
                            catch { Valor = 0; }

                            return true;
                        }
                    }
                    return false;
                }
            }
            catch
            {
                ExibeErro("KCMS_LerValor");
            }
            // Reached for any other _TipoValor, after five COO misses, and after a logged
            // exception.
            return false;
        }

        /// <summary>
        /// Retorna o Status do Registrado desejado
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="RetornoStatus"></param>
        /// <returns></returns>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            try
            {
                // Preset so that a Status value no branch handles reports INATIVA, as does an
                // exception thrown before another assignment.
                RetornoStatus = _RetornoStatus.StatusImpressoraINATIVA;
                if (Status == _Status.ModoFiscal)
                {
                    // ModoFiscal reads reply 28 trimmed to the first '+'. The character at offset
                    // 8 is the mode: "P" reads as ready, and any other character as busy.
                    string R_Parcial = SwedaRetornaResp("28");
                    if (R_Parcial.IndexOf("+") != -1) { R_Parcial = R_Parcial.Remove(0, R_Parcial.IndexOf("+")); }
                    string auxModoFiscal = R_Parcial.Substring(8, 1);
                    if (auxModoFiscal == "")
                    {
                        RetornoStatus = _RetornoStatus.StatusImpressoraINATIVA;
                    }
                    else
                    {
                        if (auxModoFiscal == "P") // Pronto 
                            RetornoStatus = _RetornoStatus.StatusImpressoraATIVA;
                        else
                            RetornoStatus = _RetornoStatus.StatusImpressoraOCUPADA;
                    }

                    string auxMSG;
                    try
                    {
                        // Eight characters from offset 8; a shorter reply leaves an empty text,
                        // which never equals "E VENDAS".
                        auxMSG = R_Parcial.Substring(8, 8);
                    }
                    catch
                    {
                        auxMSG = "";
                    }

                    // Mode "E" with the text "E VENDAS" counts as ready. Any other "E" state
                    // starts a recovery: the open coupon is closed with a one-line message, and
                    // cancelled if closing fails. Either way the call returns true.
                    if (auxModoFiscal == "E")
                    {

                        if (auxMSG.ToUpper() == "E VENDAS")
                        {
                            RetornoStatus = _RetornoStatus.StatusImpressoraATIVA;
                        }
                        else
                        {
                            List<string> list = new List<string>();
                            list.Add("Correção de Erros em sistema");
                            if (!KCMS_FecharCupom(list))
                                KCMS_CancelarCupom();
                        }
                        return true;
                    }
                    else return true;
                }
                else if (Status == _Status.Gaveta)
                {
                    // Gaveta reports true without querying the device, so the status stays
                    // INATIVA.
                    return true;
                }
                else if (Status == _Status.Fiscal)
                {
                    String r = SwedaRetornaResp("28");
                    if (r.IndexOf("+") != -1) { r = r.Remove(0, r.IndexOf("+")); }
                    // Fiscal: 'F' at offset 19 after the '+' means a fiscal document; any other
                    // character means a non-fiscal one.
                    if (r.Substring(19, 1) == "F")
                        RetornoStatus = _RetornoStatus.TipoDocumentoFiscal;
                    else
                        RetornoStatus = _RetornoStatus.TipoDocumentoNaoFiscal;
                    return true;
                }
                else if (Status == _Status.Papel)
                {
                    RetornoStatus = _RetornoStatus.StatusGeralFaltaPapel;
                    // Papel uses a different query, 43, and reads offset 5 of the raw, untrimmed
                    // reply. "1" gives the ATOLAR status; anything else keeps FaltaPapel.
                    String r = SwedaRetornaResp("43");
                    if (r.Substring(5, 1) == "1")
                        RetornoStatus = _RetornoStatus.StatusGeralFaltaPapelATOLAR;
                    return true;
                }
            }
            catch
            {
                ExibeErro("Impressora desligada ou sem comunicação");
            }

            return false;
        }

        /// <summary>
        /// Verifica se existe papel ou não no ECF
        /// </summary>
        /// <param name="statusPapel"></param>
        /// <returns></returns>
        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            // This method has no try block, so an exception from the driver reaches the caller.
            String s = SwedaRetornaResp("28");
            statusPapel = _RetornoStatus.StatusGeralSemPapel;
            // Offset 95 is counted from the '+'. "S" means paper is present. Any other value
            // reports no paper.
            // A reply without the '+' or too short to hold the flag (printer off) fails the check.
            if (s.IndexOf("+") == -1 || s.Length - s.IndexOf("+") < 96)
                return false;
            s = s.Remove(0, s.IndexOf("+"));

            if (s.Substring(95, 1) == "N")
            {
                statusPapel = _RetornoStatus.StatusGeralSemPapel;
            }
            if (s.Substring(95, 1) == "S")
            {
                statusPapel = _RetornoStatus.StatusGeralPapelOk;
            }

            return true;
        }

        #endregion

        #region [ Nota fiscal de Produtor ]
        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            // Returns true without sending any command.
            return true;
        }
        #endregion

        #region [ Autenticação / Cheque ]
        /// <summary>
        /// Autentica um texto qualquer passado como parâmetro
        /// </summary>
        /// <param name="TextoAutenticacao"></param>
        /// <returns></returns>
        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            // Returns true and prints nothing; TextoAutenticacao is not sent.
            return true;
        }

        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco,
                                                    string Valor,
                                                    string Favorecido,
                                                    string Cidade,
                                                    string Mensagem)
        {
            // Command 24 fields, in order: bank 3, amount with 2 decimals and width 12, receipt
            // flag "N", message 120, format "4", and the date as ddMMyyyy. The date comes from the
            // computer's clock, not from the printer.
            try
            {
                //Número do Banco 3 
                string num = ConvertValue.ToString(NumeroBanco, 3, ' ');

                //Valor 
                string valor = ConvertValue.ToString(Convert.ToDecimal(Valor), 2, 12);

                //Comprovante de Pagamento 'S'= Sim 'N'= Não 1 
                string pag = "N";

                //Mensagem de Vinculação do Comprovante 120 
                string msg = ConvertValue.ToString(Mensagem, 120, ' ');

                //Formato de Emissão 1 
                string formatoEmissao = "4";

                //Data Inteira 8 ddmmaaaa 
                string data = System.DateTime.Now.ToString("ddMMyyyy");

                return Sweda("24" + num + valor + pag + msg + formatoEmissao + data);
            }
            catch
            {
                // Any failure returns false without logging, including a Valor that
                // Convert.ToDecimal cannot parse under the current culture.
                return false;
            }
        }
        #endregion
    }
}
