using System;
using System.Collections.Generic;
using System.Text;

using IT_ABS;
using ClsSerializar;

namespace IT_UR1L
{
    /// <summary>
    /// Driver for the fiscal printer, sending every command through DLLG2 on the handle in Ihandle.
    /// Most public methods catch every exception, log a message and return false, so callers see a
    /// boolean rather than an exception.
    /// </summary>
    public class IT_UR1L : IT_ABS.DLL_IMP
    {
        /// <summary>
        /// Holds the last payment code and purchase total. Being a struct, it is written in place
        /// and never null.
        /// </summary>
        private _UltimoPGTO UltimoPGTO;
        /// <summary>
        /// Every DLLG2 call uses this handle, the one DLLG2_IniciaDriver returned.
        /// </summary>
        private int Ihandle = 0;
        /// <summary>
        /// Flag array filled by VerificaFlags. Only indexes 1 to 14 are written, and index 0 is
        /// never set.
        /// </summary>
        private bool[] situacaoLog = new bool[15];


        /// <summary>
        /// Método construtor da classe.
        /// </summary>
        public IT_UR1L() { }

        // Funções para Storm
        #region Funções Storm

        // <summary>
        // Exibe log de erros
        // </summary>
        // <param name="MsgErro">Mensagem de erro a ser exibida.</param>
        public void ExibeErro(string MsgErro)
        {
            // Empty messages are dropped, so callers can pass "" to mean nothing to log.
            if (MsgErro != "")
            {
                IT_ABS.DLL_Logs.AddErro(MsgErro);
            }
        }

        /// <summary>
        /// Splits the status integer into situacaoLog by subtracting weights from largest to
        /// smallest. An index is set when its weight still fits in what remains. Example: 1152 =
        /// 1024 + 128, which sets [5] and [7] and clears the rest. A negative value clears every
        /// flag.
        /// </summary>
        private void VerificaFlags(int vlflag)
        {


            // The order of these checks matters. Each one relies on the larger weights having been
            // removed already, so moving a block changes which flags come out true.
            if ((vlflag - 16384) >= 0)
            {
                vlflag = vlflag - 16384;
                situacaoLog[1] = true;
            }
            else situacaoLog[1] = false;

            if ((vlflag - 8192) >= 0)
            {
                vlflag = vlflag - 8192;
                situacaoLog[2] = true;
            }
            else situacaoLog[2] = false;

            if ((vlflag - 4096) >= 0)
            {
                vlflag = vlflag - 4096;
                situacaoLog[3] = true;
            }
            else situacaoLog[3] = false;

            if ((vlflag - 2048) >= 0)
            {
                vlflag = vlflag - 2048;
                situacaoLog[4] = true;
            }
            else situacaoLog[4] = false;

            if ((vlflag - 1024) >= 0)
            {
                vlflag = vlflag - 1024;
                situacaoLog[5] = true;
            }
            else situacaoLog[5] = false;

            if ((vlflag - 512) >= 0)
            {
                vlflag = vlflag - 512;
            }

            if ((vlflag - 256) >= 0)
            {
                vlflag = vlflag - 256;
                situacaoLog[6] = true;
            }
            else situacaoLog[6] = false;

            if ((vlflag - 128) >= 0)
            {
                vlflag = vlflag - 128;
                situacaoLog[7] = true;
            }
            else situacaoLog[7] = false;

            if ((vlflag - 64) >= 0)
            {
                vlflag = vlflag - 64;
                situacaoLog[8] = true;
            }
            else situacaoLog[8] = false;

            if ((vlflag - 32) >= 0)
            {
                vlflag = vlflag - 32;
                situacaoLog[9] = true;
            }
            else situacaoLog[9] = false;

            if ((vlflag - 16) >= 0)
            {
                vlflag = vlflag - 16;
                situacaoLog[10] = true;
            }
            else situacaoLog[10] = false;

            if ((vlflag - 8) >= 0)
            {
                vlflag = vlflag - 8;
                situacaoLog[11] = true;
            }
            else situacaoLog[11] = false;

            if ((vlflag - 4) >= 0)
            {
                vlflag = vlflag - 4;
                situacaoLog[12] = true;
            }
            else situacaoLog[12] = false;

            if ((vlflag - 2) >= 0)
            {
                vlflag = vlflag - 2;
                situacaoLog[13] = true;
            }
            else situacaoLog[13] = false;

            // This is the last weight, so vlflag is not reduced any further.
            if ((vlflag - 1) >= 0)
            {
                situacaoLog[14] = true;
            }
            else situacaoLog[14] = false;


        }

        /// <summary>
        /// Funcao para tradução de erros da Urano
        /// </summary>
        /// <param name="Ret">valor de retorno da biblioteca</param>
        /// <returns>Verdadeiro ou falso</returns>
        public bool RetornoUrano(int Ret)
        {
            // Success comes only from the sign of the command's own return value, captured before
            // Ret is reused below. A negative return is a failure even when no message follows.
            bool Result = Ret >= 0;
            try
            {
                string Erro = "";
                // The message comes from the device's last error code, not from the value passed
                // in. The switch keys are those codes, and the trailing comments show the manual's
                // numbering.
                Ret = DLLG2.DLLG2_ObtemCodErro(Ihandle);
                switch (Ret)
                {
                    case 2: // 002 = Memória RAM foi corrompida: Total alterado!
                        Erro = "Memória RAM foi corrompida.";
                        break;
                    case 1000: // 500 = Memória Fiscal foi desconectada.
                        Erro = "Memória Fiscal foi desconectada.";
                        break;
                    case 1001: // 501 = Erro de leitura na Memória Fiscal.
                        Erro = "Erro de leitura na Memória Fiscal.";
                        break;
                    case 1002: // 502 = Memória está setada apenas para leitura.
                        Erro = "Memória está setada apenas para leitura.";
                        break;
                    case 1003: // 503 = Registro fora dos padrões (erro interno).
                        Erro = "Registro fora dos padrões (erro interno).";
                        break;
                    case 1004: // 504 = Memória Fiscal está lotada.
                        Erro = "Memória Fiscal está lotada.";
                        break;
                    case 1005: // 505 = Número máximo de cartuchos excedidos.
                        Erro = "Número máximo de cartuchos excedidos.";
                        break;
                    case 1006: // 506 = Tentativa de gravar novo modelo de ECF.
                        Erro = "Tentativa de gravar novo modelo de ECF.";
                        break;
                    case 1007: // 507 = Tentativa de gravação de qualquer dado antes da inicialização da Memória Fiscal.
                        Erro = "Tentativa de gravação de qualquer dado antes da inicialização da Memória Fiscal.";
                        break;
                    case 1008: // 508 = Número máximo de usuários foi atingido.
                        Erro = "Número máximo de usuários foi atingido.";
                        break;
                    case 1009: // 509 = Número máximo de intervenções foi atingido.
                        Erro = "Número máximo de intervenções foi atingido.";
                        break;
                    case 1010: // 50a = Número máximo de versões foi atingido.
                        Erro = "Número máximo de versões foi atingido.";
                        break;
                    case 1011: // 50b = Número máximo de reduções foi atingido.
                        Erro = "Número máximo de reduções foi atingido.";
                        break;
                    case 1012: // 50c = Erro na gravação de registro na memória fiscal.
                        Erro = "Erro na gravação de registro na memória fiscal.";
                        break;
                    case 2000: // 600 = Erro de leitura no dispositivo físico.
                        Erro = "Erro de leitura no dispositivo físico.";
                        break;

                    case 2001: // 601 = Erro de leitura no dispositivo.
                        Erro = "Erro de leitura no dispositivo.";
                        break;

                    case 2002: // 602 = Dispositivo de transações foi desconectado.
                        Erro = "Dispositivo de transações foi desconectado.";
                        break;
                    case 3000: // 700 = Tipo de registro a ser gravado inválido.
                        Erro = "Tipo de registro a ser gravado inválido.";
                        break;
                    case 3001: // 701 = Registro de transações está esgotado.
                        Erro = "Registro de transações está esgotado.";
                        break;
                    case 3002: // 702 = Tentativa de abrir nova transação com transação já aberta.
                        Erro = "Tentativa de abrir nova transação com transação já aberta.";
                        break;
                    case 3003: // 703 = Tentativa de fechar uma transação que não se encontrava.
                        Erro = "Tentativa de fechar uma transação que não se encontrava.";
                        break;
                    case 4000: // 800 = Erro de leitura no dispositivo físico.
                        Erro = "Erro de leitura no dispositivo físico.";
                        break;
                    case 4001: // 801 = Erro de escrita no dispositivo.
                        Erro = "Erro de escrita no dispositivo.";
                        break;
                    case 4002: // 802 = Dispositivo de contexto foi desconectado.
                        Erro = "Dispositivo de contexto foi desconectado.";
                        break;
                    case 4003: // 803 = Leitura após final do arquivo.
                        Erro = "Leitura após final do arquivo.";
                        break;
                    case 4004: // 804 = Escrita após final do arquivo.
                        Erro = "Escrita após final do arquivo.";
                        break;

                    case 5000: // 900 = Versão de contexto fiscal no dispositivo não foi reconhecida.
                        Erro = "Versão de contexto fiscal no dispositivo não foi reconhecida.";
                        break;

                    case 5001: // 901 = CRC do dispositivo está incorreto.
                        Erro = "CRC do dispositivo está incorreto.";
                        break;

                    case 5002: // 902 = Tentativa de escrita fora da área de contexto.
                        Erro = "Tentativa de escrita fora da área de contexto.";
                        break;

                    case 6000: // 1000 = Relógio do ECF inconsistente.
                        Erro = "Relógio do ECF inconsistente.";
                        break;
                    case 6001: // 1001 = Data/hora informadas não estão consistentes.
                        Erro = "Data/hora informadas não estão consistentes.";
                        break;
                    case 7000: // 1100 = Nenhum mecanismo de impressão presente.
                        Erro = "Nenhum mecanismo de impressão presente.";
                        break;
                    case 7001: // 1101 = Atual mecanismo de impressão está desconectado.
                        Erro = "Atual mecanismo de impressão está desconectado.";
                        break;
                    case 7002: // 1102 = Mecanismo não possui capacidade suficiente para realizar esta operação.
                        Erro = "Mecanismo não possui capacidade suficiente para realizar esta operação.";
                        break;

                    case 7003: // 1103 = Impressora está sem papel para imprimir.	  
                        Erro = "Impressora está sem papel para imprimir.";
                        break;

                    case 7004: // 1104 = Faltou papel durante a impressão do comando.
                        Erro = "Faltou papel durante a impressão do comando.";
                        break;
                    case 8000: // 2000 = Comando fora de seqüência.
                        Erro = "Comando fora de seqüência.";
                        break;
                    case 8001: // 2001 = Código mercadoria não válido.
                        Erro = "Código mercadoria não válido.";
                        break;
                    case 8002: // 2002 = Descrição inválida.
                        Erro = "Descrição inválida.";
                        break;
                    case 8003: // 2003 = Quantidade inválida.
                        Erro = "Quantidade inválida.";
                        break;
                    case 8004: // 2004 = Índice da alíquota não válido.
                        Erro = "Índice da alíquota não válido.";
                        break;
                    case 8005: // 2005 = Alíquota não carregada.
                        Erro = "Alíquota não carregada.";
                        break;
                    case 8006: // 2006 = Valor contém caracter inválido.
                        Erro = "Valor contém caracter inválido.";
                        break;
                    case 8007: // 2007 = Total da operação igual a 0 (zero).
                        Erro = "Total da operação igual a 0 (zero).";
                        break;
                    case 8008: // 2008 = Alíquota não disponível para carga.
                        Erro = "Alíquota não disponível para carga.";
                        break;
                    case 8009: // 2009 = Valor da alíquota não válido.
                        Erro = "Valor da alíquota não válido.";
                        break;
                    case 8010: // 2010 = Troca de situação tributária somente após Redução Z.
                        Erro = "Troca de situação tributária somente após Redução Z.";
                        break;
                    case 8011: // 2011 = Índice do Meio de Pagamento não válido.
                        Erro = "Índice do Meio de Pagamento não válido.";
                        break;
                    case 8012: // 2012 = Meio de Pagamento indisponível para carga.
                        Erro = "Meio de Pagamento indisponível para carga.";
                        break;
                    case 8013: // 2013 = Cupom totalizado em 0 (zero).
                        Erro = "Cupom totalizado em 0 (zero).";
                        break;
                    case 8014: // 2014 = Meio de Pagamento não definido.
                        Erro = "Meio de Pagamento não definido.";
                        break;
                    case 8015: // 2015 = Carga de usuário permitido somente após Redução Z.
                        Erro = "Carga de usuário permitido somente após Redução Z.";
                        break;
                    case 8016: // 2016 = Dia sem movimento.
                        Erro = "Dia sem movimento.";
                        break;
                    case 8017: // 2017 = Total pago inferior ao total do cupom.
                        Erro = "Total pago inferior ao total do cupom.";
                        break;
                    case 8018: // 2018 = Gerencial não definido.
                        Erro = "Gerencial não definido.";
                        break;
                    case 8019: // 2019 = Índice do Gerencial fora da faixa.
                        Erro = "Índice do Gerencial fora da faixa.";
                        break;
                    case 8020: // 201a = Gerencial não disponível para carga.
                        Erro = "Gerencial não disponível para carga.";
                        break;
                    case 8021: // 201b = Nome do Gerencial inválido.
                        Erro = "Nome do Gerencial inválido.";
                        break;
                    case 8022: // 201c = Esgotado número de Gerenciais.
                        Erro = "Esgotado número de Gerenciais.";
                        break;
                    case 8023: // 201d = Acerto do horário de verão somente após a Redução Z.
                        Erro = "Acerto do horário de verão somente após a Redução Z.";
                        break;
                    case 8024: // 201e = Já acertou horário de verão.
                        Erro = "Já acertou horário de verão.";
                        break;
                    case 8025: // 201f = Sem Alíquotas disponíveis para carga.
                        Erro = "Sem Alíquotas disponíveis para carga.";
                        break;
                    case 8026: // 2020 = Item não vendido no cupom.
                        Erro = "Item não vendido no cupom.";
                        break;
                    case 8027: // 2021 = Quantidade a ser cancelada maior do que a quantidade vendida.
                        Erro = "Quantidade a ser cancelada maior do que a quantidade vendida.";
                        break;
                    case 8028: // 2022 = Cabeçalho possui campo(s) inválido(s).
                        Erro = "Cabeçalho possui campo(s) inválido(s).";
                        break;
                    case 8029: // 2023 = Nome do Departamento não válido.
                        Erro = "Nome do Departamento não válido.";
                        break;
                    case 8030: // 2024 = Departamento não encontrado.
                        Erro = "Departamento não encontrado.";
                        break;
                    case 8031: // 2025 = Departamento não definido.
                        Erro = "Departamento não definido.";
                        break;
                    case 8032: // 2026 = Não há Meio de Pagamento disponível.
                        Erro = "Não há Meio de Pagamento disponível.";
                        break;
                    case 8033: // 2027 = Alteração de Meio de Pagamento somente após a Redução Z.
                        Erro = "Alteração de Meio de Pagamento somente após a Redução Z.";
                        break;
                    case 8034: // 2028 = Nome do Documento Não Fiscal não pode ser vazio.
                        Erro = "Nome do Documento Não Fiscal não pode ser vazio.";
                        break;
                    case 8035: // 2029 = Não há mais Documentos Não Fiscais disponíveis.
                        Erro = "Não há mais Documentos Não Fiscais disponíveis.";
                        break;
                    case 8036: // 202a = Documento Não Fiscal indisponível para carga.
                        Erro = "Documento Não Fiscal indisponível para carga.";
                        break;
                    case 8037: // 202b = Número da redução inicial inválida.
                        Erro = "Número da redução inicial inválida.";
                        break;
                    case 8038: // 202c = Cabeçalho do documento já foi impresso.
                        Erro = "Cabeçalho do documento já foi impresso.";
                        break;
                    case 8039: // 202d = Número máximo de linhas de propaganda excedidas.
                        Erro = "Número máximo de linhas de propaganda excedidas.";
                        break;
                    case 8040: // 202e = Relógio já está no estado desejado.
                        Erro = "Relógio já está no estado desejado.";
                        break;
                    case 8041: // 202f = Valor do acréscimo inconsistente.
                        Erro = "Valor do acréscimo inconsistente.";
                        break;
                    case 8042: // 2030 = Não há meio de pagamento definido.
                        Erro = "Não há meio de pagamento definido.";
                        break;
                    case 8043: // 2031 = COO do documento vinculado inválido.
                        Erro = "COO do documento vinculado inválido.";
                        break;
                    case 8044: // 2032 = Índice do item inexistente no contexto.
                        Erro = "Índice do item inexistente no contexto.";
                        break;
                    case 8045: // 2033 = Código de item não encontrado no cupom atual.
                        Erro = "Código de item não encontrado no cupom atual.";
                        break;
                    case 8046: // 2034 = Percentual do desconto ultrapassou 100%.
                        Erro = "Percentual do desconto ultrapassou 100%.";
                        break;
                    case 8047: // 2035 = Desconto do item inválido.
                        Erro = "Desconto do item inválido.";
                        break;
                    case 8048: // 2036 = Falta definir valor percentual ou absoluto em operação de desconto/acréscimo.
                        Erro = "Falta definir valor percentual ou absoluto em operação de desconto/acréscimo.";
                        break;
                    case 8049: // 2037 = Tentativa de operação sobre item cancelado.
                        Erro = "Tentativa de operação sobre item cancelado.";
                        break;
                    case 8050: // 2038 = Cancelamento de acréscimo/desconto inválidos.
                        Erro = "Cancelamento de acréscimo/desconto inválidos.";
                        break;
                    case 8051: // 2039 = Operação de acréscimo/desconto inválida.
                        Erro = "Operação de acréscimo/desconto inválida.";
                        break;
                    case 8052: // 203a = Número de Departamentos esgotados.
                        Erro = "Número de Departamentos esgotados.";
                        break;
                    case 8053: // 203b = Índice de Documento Não Fiscal fora da faixa.
                        Erro = "Índice de Documento Não Fiscal fora da faixa.";
                        break;
                    case 8054: // 203c = Troca de Documento Não Fiscal somente após a Redução Z.
                        Erro = "Troca de Documento Não Fiscal somente após a Redução Z.";
                        break;
                    case 8055: // 203d = CNPJ e/ou Inscrição Estadual inválida(s).
                        Erro = "CNPJ e/ou Inscrição Estadual inválida(s).";
                        break;
                    case 8056: // 203e = Falta(m) parâmetro(s) no comando de abertura de Comprovante Crédito ou Débito.
                        Erro = "Falta(m) parâmetro(s) no comando de abertura de Comprovante Crédito ou Débito.";
                        break;
                    case 8057: // 203f = Código e Nome do Documento Não Fiscal indefinidos.
                        Erro = "Código e Nome do Documento Não Fiscal indefinidos.";
                        break;
                    case 8058: // 2040 = Alíquota não definida no comando de venda.
                        Erro = "Alíquota não definida no comando de venda.";
                        break;
                    case 8059: // 2041 = Código e Nome do Meio de Pagamento não definidos.
                        Erro = "Código e Nome do Meio de Pagamento não definidos.";
                        break;
                    case 8060: // 2042 = Parâmetro de comando não informado.
                        Erro = "Parâmetro de comando não informado.";
                        break;
                    case 8061: // 2043 = Não há Documentos Não Fiscais definidos.
                        Erro = "Não há Documentos Não Fiscais definidos.";
                        break;
                    case 8062: // 2044 = Acréscimo/Desconto de item já cancelado.
                        Erro = "Acréscimo/Desconto de item já cancelado.";
                        break;
                    case 8063: // 2045 = Não há acréscimo/desconto em item.
                        Erro = "Não há acréscimo/desconto em item.";
                        break;
                    case 8064: // 2046 = Item já possui acréscimo.
                        Erro = "Item já possui acréscimo.";
                        break;
                    case 8065: // 2047 = Operação de acréscimo em item ou subtotal só é valido para ICMS.
                        Erro = "Operação de acréscimo em item ou subtotal só é valido para ICMS.";
                        break;
                    case 8066: // 2048 = Valor do Comprovante Crédito ou Débito não informado.
                        Erro = "Valor do Comprovante Crédito ou Débito não informado.";
                        break;
                    case 8067: // 2049 = COO inválido.
                        Erro = "COO inválido.";
                        break;
                    case 8068: // 204a = Índice do Meio de Pagamento no cupom inválido.
                        Erro = "Índice do Meio de Pagamento no cupom inválido.";
                        break;
                    case 8069: // 204b = Documento Não Fiscal não encontrado.
                        Erro = "Documento Não Fiscal não encontrado.";
                        break;
                    case 8070: // 204c = Seqüência de pagamento não encontrada no cupom.
                        Erro = "Seqüência de pagamento não encontrada no cupom.";
                        break;
                    case 8071: // 204d = Meio de pagamento não permite CDC.
                        Erro = "Meio de pagamento não permite CDC.";
                        break;
                    case 8072: // 204e = Valor insuficiente para pagar o cupom.
                        Erro = "Valor insuficiente para pagar o cupom.";
                        break;
                    case 8073: // 204f = Meio de pagamento origem ou destino não encontrado no último cupom emitido.
                        Erro = "Meio de pagamento origem ou destino não encontrado no último cupom emitido.";
                        break;
                    case 8074: // 2050 = Valor do estorno não pode exceder o valor do pagamento no meio origem.
                        Erro = "Valor do estorno não pode exceder o valor do pagamento no meio origem.";
                        break;
                    case 8075: // 2051 = Meios de pagamento origem e destino devem ser diferentes no estorno.
                        Erro = "Meios de pagamento origem e destino devem ser diferentes no estorno.";
                        break;
                    case 8076: // 2052 = Percentual da alíquota inválido.
                        Erro = "Percentual da alíquota inválido.";
                        break;
                    case 8077: // 2053 = Não houve operação em subtotal para ser cancelada.
                        Erro = "Não houve operação em subtotal para ser cancelada.";
                        break;
                    case 8078: // 2054 = Só é permitida uma operação de acréscimo em subtotal por cupom.
                        Erro = "Só é permitida uma operação de acréscimo em subtotal por cupom.";
                        break;
                    case 8079: // 2055 = Texto adicional do meio de pagamento deve ter no máximo 2 linhas.
                        Erro = "Texto adicional do meio de pagamento deve ter no máximo 2 linhas.";
                        break;
                    case 8080: // 2056 = Preço unitário ultrapassou o número máximo de dígitos permitido.
                        Erro = "Preço unitário ultrapassou o número máximo de dígitos permitido.";
                        break;
                    case 8081: // 2057 = Código do departamento fora da faixa.
                        Erro = "Código do departamento fora da faixa.";
                        break;
                    case 8082: // 2058 = O valor do desconto não pode zerar o valo do cupom ou ser maior que o item.
                        Erro = "O valor do desconto não pode zerar o valo do cupom ou ser maior que o item.";
                        break;
                    case 8083: // 2059 = Percentual de acréscimo não pode ser superior a 999,99%.
                        Erro = "Percentual de acréscimo não pode ser superior a 999,99%.";
                        break;
                    case 8084: // 205c = Valor do acréscimo ultrapassa o número máximo de dígitos permitido (13 dígitos).
                        Erro = "Valor do acréscimo ultrapassa o número máximo de dígitos permitido (13 dígitos).";
                        break;
                    case 8085: // 205d = Cupom sem venda em alíquota de ICMS.
                        Erro = "Cupom sem venda em alíquota de ICMS.";
                        break;
                    case 8086: // 205e = Cancelamento inválido.
                        Erro = "Cancelamento inválido.";
                        break;
                    case 8087: // 205f = Texto de cliche do usuário deve ter no máximo três linhas.
                        Erro = "Texto de cliche do usuário deve ter no máximo três linhas.";
                        break;
                    case 8088: // 206o = Não houve venda de item não fiscal.
                        Erro = "Não houve venda de item não fiscal.";
                        break;
                    case 8089: // 206e = A data não pode ser inferior a data do último documento emitido.
                        Erro = "A data não pode ser inferior a data do último documento emitido.";
                        break;
                    case 8090: // 206f = A hora informada no comando não pode ser inferior ao horário do último documento.
                        Erro = "A hora informada no comando não pode ser inferior ao horário do último documento.";
                        break;
                    case 8091: // 2070 = Sem função.
                        Erro = "Sem função.";
                        break;
                    case 8092: // 2071 = Estado inválido para ajuste de relogio ou horário de verão.
                        Erro = "Estado inválido para ajuste de relogio ou horário de verão.";
                        break;
                    case 8093: // 2072 = A operação de CDC deve preceder as operações de estorno de meio de pagamento.
                        Erro = "A operação de CDC deve preceder as operações de estorno de meio de pagamento.";
                        break;
                    case 8094: // 2073 = Senha inválida para inicialização do proprietário.
                        Erro = "Senha inválida para inicialização do proprietário.";
                        break;
                    case 8095: // 2074 = Erro gerado pelo mecanismo de cheques.
                        Erro = "Erro gerado pelo mecanismo de cheques.";
                        break;
                    case 8096: // 2075 = Comando válido somente após a abertura do dia.
                        Erro = "Comando válido somente após a abertura do dia.";
                        break;
                    case 9000: // 2100 = Não foi encontrado nenhum cartucho de dados vazio para ser inicializado.
                        Erro = "Não foi encontrado nenhum cartucho de dados vazio para ser inicializado.";
                        break;
                    case 9001: // 2101 = Cartucho com o número de série informado não foi encontrado.
                        Erro = "Cartucho com o número de série informado não foi encontrado.";
                        break;

                    case 9002: // 2102 = Número de série do ECF é inválido na inicialização.
                        Erro = "Número de série do ECF é inválido na inicialização.";
                        break;

                    case 9003: // 2103 = Cartucho de MFD desconectado ou com problemas.
                        Erro = "Cartucho de MFD desconectado ou com problemas.";
                        break;
                    case 9004: // 2104 = Erro de escrita no dispositivo de MFD.
                        Erro = "Erro de escrita no dispositivo de MFD.";
                        break;
                    case 9005: // 2105 = Erro na tentativa de posicionar ponteiro de leitura.
                        Erro = "Erro na tentativa de posicionar ponteiro de leitura.";
                        break;
                    case 9006: // 2106 = Endereço do Bad Sector informado é inválido.
                        Erro = "Endereço do Bad Sector informado é inválido.";
                        break;
                    case 9007: // 2107 = Erro de leitura na MFD.
                        Erro = "Erro de leitura na MFD.";
                        break;
                    case 9008: // 2108 = Tentativa de leitura além dos limites da MFD.
                        Erro = "Tentativa de leitura além dos limites da MFD.";
                        break;
                    case 9009: // 2109 = MFD não possui mais espaço para escrita.
                        Erro = "MFD não possui mais espaço para escrita.";
                        break;
                    case 9010: // 210a = Leitura da MFD serial é interrompida por comando diferente de LeImpressão.
                        Erro = "Leitura da MFD serial é interrompida por comando diferente de LeImpressão.";
                        break;
                    case 10000: // 2400 = Estado inválido para registro sendo codificado.
                        Erro = "Estado inválido para registro sendo codificado.";
                        break;
                    case 10001: // 2401 = Inconsistência nos parâmetros lidos no Logger.
                        Erro = "Inconsistência nos parâmetros lidos no Logger.";
                        break;
                    case 10002: // 2402 = Registro inválido detectado no Logger.
                        Erro = "Registro inválido detectado no Logger.";
                        break;
                    case 10003: // 2403 = Erro interno.
                        Erro = "Erro interno.";
                        break;
                    case 11000: // 2500 = Parâmetro repassado ao comando é inválido.
                        Erro = "Parâmetro repassado ao comando é inválido.";
                        break;
                    case 11001: // 2501 = Erro de sintaxe na lista de parâmetros.
                        Erro = "Erro de sintaxe na lista de parâmetros.";
                        break;
                    case 11002: // 2502 = Valor inválido para parâmetro do comando.
                        Erro = "Valor inválido para parâmetro do comando.";
                        break;
                    case 11003: // 2503 = String contém seqüência de caracteres inválidos.
                        Erro = "String contém seqüência de caracteres inválidos.";
                        break;
                    case 11004: // 2504 = Parâmetro foi declarado 2 ou mais vezes na lista.
                        Erro = "Parâmetro foi declarado 2 ou mais vezes na lista.";
                        break;

                    case 11005: // 2505 = Parâmetro obrigatório ausente na lista.
                        Erro = "Parâmetro obrigatório ausente na lista.";
                        break;

                    case 11006: // 2506 = Não existe o comando no protocolo.
                        Erro = "Não existe o comando no protocolo.";
                        break;

                    case 11007: // 2507 = Estado atual não permite a execução deste comando.
                        Erro = "Estado atual não permite a execução deste comando.";
                        break;
                    case 11008: // 2508 = Sinalização indicando que comando aborta a impressão da segunda via.
                        Erro = "Sinalização indicando que comando aborta a impressão da segunda via.";
                        break;

                    case 11009: // 2509 = Sinalização indicando que comando não possui retorno.
                        Erro = "Sinalização indicando que comando não possui retorno.";
                        break;
                    case 11010: // 250a = Tempo de execução esgotado.
                        Erro = "Tempo de execução esgotado.";
                        break;

                    case 11011: // 250b = Nome de registrador inválido.
                        Erro = "Nome de registrador inválido.";
                        break;
                    case 11012: // 250c = Tipo de registrador inválido.
                        Erro = "Tipo de registrador inválido.";
                        break;
                    case 11013: // 250d = Tentativa de escrita em registrador de apenas leitura.
                        Erro = "Tentativa de escrita em registrador de apenas leitura.";
                        break;

                    case 11014: // 250f = Tentativa de leitura em registrador de apenas escrita.
                        Erro = "Tentativa de leitura em registrador de apenas escrita.";
                        break;

                    case 11015: // 2510 = Comando recebido diferente do anterior no buffer de recepção.
                        Erro = "Comando recebido diferente do anterior no buffer de recepção.";
                        break;

                    case 11016: // 2511 = Fila de comandos cheia.
                        Erro = "Fila de comandos cheia.";
                        break;

                    case 11017: // 2512 = Índice de registrador indexado fora dos limites.
                        Erro = "Índice de registrador indexado fora dos limites.";
                        break;
                    case 11018: // 2513 = Número de emissões do Logger foi excedido na Intervenção Técnica.
                        Erro = "Número de emissões do Logger foi excedido na Intervenção Técnica.";
                        break;

                    case 11019: // 2514 = Divisão por 0 (zero) nas rotinas de BDC.
                        Erro = "Divisão por 0 (zero) nas rotinas de BDC.";
                        break;

                    case 15001: // 3A99 = Comando aceito apenas em modo de Intervencao Técnica.
                        Erro = "Comando aceito apenas em modo de Intervencao Técnica.";
                        break;

                    case 15002:// 3A9A = Comando não pode ser executado em modo de Intervenção Técnica.
                        Erro = "Comando não pode ser executado em modo de Intervenção Técnica.";
                        break;

                    case 15003:// 3A9B = Já existe MFD presente neste ECF. 
                        Erro = "Já existe MFD presente neste ECF.";
                        break;
                    case 15004:// 3A9C = Não existe MFD neste ECF. 
                        Erro = "Não existe MFD neste ECF.";
                        break;
                    case 15005:// 3A9D = Memória RAM do ECF não está consistente.
                        Erro = "Memória RAM do ECF não está consistente.";
                        break;
                    case 15006:// 3A9E = Memória fiscal não encontrada.
                        Erro = "Memória fiscal não encontrada.";
                        break;
                    case 15007:// 3A9F = Dia já Fechado. 
                        Erro = "Dia já Fechado.";
                        break;
                    case 15008:// 3AA0 = Dia aberto.
                        Erro = "Dia aberto.";
                        break;
                    case 15009:// 3AA1 = Falta reducao Z.
                        Erro = "Falta reducao Z.";
                        break;
                    case 15010:// 3AA2 = Mecanismo impressor não selecionado.
                        Erro = "Mecanismo impressor não selecionado.";
                        break;
                    case 15011:// 3AA3 = Sem bobina de papel na estação de documento fiscal.
                        Erro = "Sem bobina de papel na estação de documento fiscal.";
                        break;
                    case 15012:// 3AA4 = Tentativa de finalizar documento já encerrado.
                        Erro = "Tentativa de finalizar documento já encerrado.";
                        break;
                    case 15013:// 3AA5 = Não há sinal de DTR.
                        Erro = "Não há sinal de DTR.";
                        break;
                    case 15014:// 3AA6 = Sem inscrições do usuário no ECF.
                        Erro = "Sem inscrições do usuário no ECF.";
                        break;
                    case 15015:// 3AA7 = Sem dados do proprietário no ECF.
                        Erro = "Sem dados do proprietário no ECF.";
                        break;
                    case 15016:// 3AA8 = ECF encontra-se indevidamente em linha.
                        Erro = "ECF encontra-se indevidamente em linha.";
                        break;
                    case 15017:// 3AA9 = ECF não encontra-se em linha para executar o comando.
                        Erro = "ECF não encontra-se em linha para executar o comando.";
                        break;
                    case 15018:// 3AAA = Mecanismo estpa indisponível para impressão.
                        Erro = "Mecanismo estpa indisponível para impressão.";
                        break;
                    case 15019:
                        Erro = "Gabinete do ECF foi aberto.";
                        break;
                }
                // A code not listed leaves Erro empty, and ExibeErro ignores empty text, so
                // unknown codes are not logged.
                this.ExibeErro(Erro);
            }
            catch
            {
                // If reading the error code throws, the caller still gets the success flag
                // computed above.
                this.ExibeErro("Erro ao informar o Status");
            }
            return Result;
        }

        /// <summary>
        /// Maps the caller's tax-rate label to the device's rate index. "I", "N" and "F" map to
        /// negative indexes, which mean exempt, non-taxed and tax substitution. Any other label,
        /// including an unknown one, falls back to index "00".
        /// </summary>
        private string RetAliquota(string Aliquota)
        {
            switch (Aliquota)
            {
                case "TA": return "00"; //18.00
                case "TB": return "01"; //25.00
                case "TC": return "02"; //12.00
                case "TD": return "03"; //0.00
                case "TE": return "04"; //pf
                case "TF": return "05"; //7.00
                case "TG": return "06"; //12.00
                case "TH": return "07"; //22.00
                case "TI": return "08"; //19.00
                case "TJ": return "09"; //17.00
                case "TK": return "10"; //17.00
                case "TL": return "11"; //25.00
                case "TM": return "12"; //27.00
                case "TN": return "13"; //8.00
                case "TO": return "14"; //11.00
                case "TP": return "15"; //25.00
                case "I": return "-3"; //isento
                case "N": return "-4"; //nao tributado
                case "F": return "-2"; //substituicao tributaria
                default: return "00";
            }
        }

        /// <summary>
        /// Maps the caller's payment id to the device's payment index. Id 1 and any id not listed
        /// use "00", marked as cash.
        /// </summary>
        private string RetFormaPGTO(int FormaPGTO)
        {
            string Result = "00"; //DINHEIRO

            switch (FormaPGTO)
            {
                case 2: //CHEQUE
                    Result = "03";
                    break;
                case 3: //CARTÃO DE CREDITO
                    Result = "01";
                    break;
                case 4: //CARTÃO DE CREDITO
                    Result = "02";
                    break;
                case 5: //CARTÃO DE CREDITO
                    Result = "04";
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Cuts text to at most Tamanho characters and keeps the left part. Shorter text is
        /// returned as is, with no padding.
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
        /// Keeps the rightmost Tamanho characters, so an overflowing value loses its high digits
        /// rather than its cents. Example: 12345.67 with Tamanho 6 gives "345.67". The comma is
        /// replaced after the cut, so the length limit counts the comma.
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho)
        {
            string Result = Valor.ToString("0.00");

            if (Result.Length > Tamanho)
            {
                Result = Result.Substring(Result.Length - Tamanho, Tamanho);
            }
            Result = Result.Replace(",", ".");
            return Result;
        }

        /// <summary>
        /// Same as above, with Digitos decimal places. With Digitos 0 the format is "0." and no
        /// decimals are printed.
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho, int Digitos)
        {
            string Formato = "0.";
            for (int i = 1; i <= Digitos; i++)
            {
                Formato += "0";
            }
            string Result = Valor.ToString(Formato);

            if (Result.Length > Tamanho)
            {
                Result = Result.Substring(Result.Length - Tamanho, Tamanho);
            }
            Result = Result.Replace(",", ".");
            return Result;
        }

        /// <summary>
        /// Keeps the rightmost Tamanho digits. Example: 123456 with Tamanho 4 gives "3456". A minus
        /// sign can be cut off.
        /// </summary>
        private string SetTamanho(int Valor, int Tamanho)
        {
            string Result = Valor.ToString();

            if (Result.Length > Tamanho)
            {
                Result = Result.Substring(Result.Length - Tamanho, Tamanho);
            }
            return Result;
        }

        /// <summary>
        /// Text that cannot be parsed gives the current time, so a bad value cannot be told apart
        /// from "now".
        /// </summary>
        private DateTime ConvetDate(string sData)
        {
            DateTime dtResult = DateTime.Now;
            try
            {
                dtResult = Convert.ToDateTime(sData);
            }
            catch
            {
                dtResult = DateTime.Now;
            }
            return dtResult;
        }

        /// <summary>
        /// Text that cannot be parsed gives 0.
        /// </summary>
        private int ConvetInt(string sInt)
        {
            int Result = 0;
            try
            {
                Result = Convert.ToInt32(sInt);
            }
            catch
            {
                Result = 0;
            }
            return Result;
        }

        /// <summary>
        /// Text that cannot be parsed gives 0, with the current culture's decimal separator.
        /// </summary>
        private decimal ConvetDecimal(string sDec)
        {
            decimal Result = 0;
            try
            {
                Result = Convert.ToDecimal(sDec);
            }
            catch
            {
                Result = 0;
            }
            return Result;
        }

        /// <summary>
        /// Feeds paper by sending "200" as the Avanco parameter. Closing, cancelling and the
        /// readings call this after the printer command, so the paper is advanced past the printed
        /// document.
        /// </summary>
        private bool Avanca()
        {
            bool resp = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Avanco", "200", 4);
                resp = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AvancaPapel"));
            }
            catch
            {
                ExibeErro("Erro no Avanço de Linhas");
            }
            return resp;
        }

        #endregion


        // Funções Gerais

        #region Funções

        /// <summary>
        /// Identificação do consumidor
        /// </summary>
        /// <param name="CNPJ_CPF">CPF ou CNPJ do consumidor</param>
        /// <param name="RazaoSocial">Nome/Razão Social do consumidor</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            // Passes an empty address, so the consumer's stored address is overwritten with "".
            return this.KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }
        
        #endregion



        // Funções de Controle
        #region Controle

        /// <summary>
        /// Inicia uma nova conexão com a impressora
        /// </summary>
        /// <param name="porta">Porta que a impressora está conectada</param>
        /// <returns>Se a bibloteca iniciou a impressora</returns>
        public override bool KCMS_AbrirPorta(string porta)
        {
            // The check below only logs a missing DLLG2.dll in the current directory. The driver
            // start is still attempted, and a missing library then surfaces as the exception
            // caught below.
            bool Result = false;
            try
            {
                //Verifica se existe a DLL
                if (!System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\DLLG2.dll"))
                {
                    this.ExibeErro("Ausência da DLL do ECF");
                }
                Result = RetornoUrano(Ihandle = DLLG2.DLLG2_IniciaDriver(porta));
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir a Porta " + porta);
            }
            return Result;
        }

        public override bool KCMS_FecharPorta(string porta)
        {
            bool Result = false;
            try
            {
                // The result of closing the driver is logged through RetornoUrano and returned.
                Result = RetornoUrano(DLLG2.DLLG2_EncerraDriver(Ihandle));
            }
            catch
            {
                this.ExibeErro("Erro ao Finalizar a DLL");
            }
            return Result;
        }

        /// <summary>
        /// Le o status da impressora
        /// </summary>
        /// <param name="Status">Com o tipo de retorno</param>
        /// <param name="RetornoStatus">Retorno do status</param>
        /// <returns>True ou False</returns>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            bool Result = false;
            try
            {
                // The buffer is pre-filled with 50 spaces so that it matches the capacity of 50
                // passed to DLLG2_Retorno.
                StringBuilder sbValor = new StringBuilder("                                                  ");
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "NomeInteiro", "Indicadores", 7);
                int nRes = DLLG2.DLLG2_ExecutaComando(Ihandle, "LeInteiro");
                // If the read fails, Gaveta and Papel requests leave RetornoStatus unchanged and
                // return false.
                if (nRes > 0)
                {
                    RetornoUrano(DLLG2.DLLG2_Retorno(Ihandle, 0, "ValorInteiro", 100, sbValor, 50));
                    if (sbValor.ToString().Trim() != "")
                    {
                        // Index 5 is read as the drawer-open flag and index 7 as the low-paper
                        // flag.
                        VerificaFlags(Convert.ToInt32(sbValor.ToString().Trim()));
                        if (Status == _Status.Gaveta)
                        {
                            if (situacaoLog[5])
                            {
                                RetornoStatus = _RetornoStatus.GavetaAberta;
                                Result = true;
                            }
                            else
                            {
                                RetornoStatus = _RetornoStatus.GavetaFechada;
                                Result = true;
                            }
                        }
                        else if (Status == _Status.Papel)
                        {
                            if (situacaoLog[7])
                            {
                                RetornoStatus = _RetornoStatus.PapelInsuficiente;
                                Result = true;
                            }
                            else
                            {
                                RetornoStatus = _RetornoStatus.PapelSuficiente;
                                Result = true;
                            }
                        }
                    }
                }
                if (Status == _Status.OutrosPeriféricos)
                {
                    RetornoStatus = _RetornoStatus.Todos;
                    Result = true;
                }
                else if (Status == _Status.Desconhecido)
                {
                    RetornoStatus = _RetornoStatus.GavetaFechada;
                    Result = true;
                }
            }
            catch
            {
                this.ExibeErro("Erro ao ler o Status da Impressora");
            }
            return Result;
        }

        /// <summary>
        /// Le determinado tipo de valor da impressora
        /// </summary>
        /// <param name="TipoValor">Tipo de valor a ser lido</param>
        /// <param name="Valor">Retorno do valor</param>
        /// <returns>Se pegar o valor ou não</returns>
        public override bool KCMS_LerValor(_TipoValor TipoValor, ref  decimal Valor)
        {
            // Only NrCupom is read. Every other type returns false and leaves Valor unchanged.
            bool Result = false;

            try
            {
                if (TipoValor == _TipoValor.NrCupom)
                {
                    try
                    {
                        StringBuilder sbValor = new StringBuilder("                                        ");

                        DLLG2.DLLG2_LimpaParams(Ihandle);
                        DLLG2.DLLG2_AdicionaParam(Ihandle, "NomeInteiro", "COO", 7);

                        int nRes = DLLG2.DLLG2_ExecutaComando(Ihandle, "LeInteiro");
                        // If the read fails, Valor keeps the caller's value. If the text does not
                        // parse, Valor becomes 0.
                        if (nRes > 0)
                        {
                            DLLG2.DLLG2_Retorno(Ihandle, 0, "ValorInteiro", 100, sbValor, 50);
                            Valor = Convert.ToInt32(sbValor.ToString());
                        }
                    }
                    catch
                    {
                        Valor = 0;
                    }
                    Result = true;
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Ler Valores da Impressora");
            }
            return Result;
        }

        /// <summary>
        /// Função para enviar um comando a impressora para a abertura da gaveta
        /// </summary>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_AbrirGaveta()
        {
            bool Result = false;
            try
            {
                _RetornoStatus RetornoStatus = _RetornoStatus.Desconhecido;

                if (this.KCMS_LerStatus(_Status.OutrosPeriféricos, ref RetornoStatus))
                {
                    if (RetornoStatus == _RetornoStatus.Todos)
                    {
                        DLLG2.DLLG2_LimpaParams(Ihandle);
                        // Sends the drawer pulse time as "1000".
                        DLLG2.DLLG2_AdicionaParam(Ihandle, "TempoAcionamentoGaveta", "1000", 4);
                        Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AbreGaveta"));
                    }
                }
                else //Manda o Comando sem verificar o status da gaveta
                {
                    DLLG2.DLLG2_LimpaParams(Ihandle);
                    DLLG2.DLLG2_AdicionaParam(Ihandle, "TempoAcionamentoGaveta", "1000", 4);
                    Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AbreGaveta"));
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir a Gaveta");
            }
            return Result;
        }

        /// <summary>
        /// Função para verificar o papel
        /// </summary>
        /// <param name="statusPapel">objeto que trará o status de papel</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            // The printer is not queried here. The status always reports paper ok.
            statusPapel = _RetornoStatus.PapelOk;
            return true;
        }

        #endregion

        // Funções de Venda
        #region Venda

        /// <summary>
        /// Função para abrir o Cupom
        /// </summary>
        /// <param name="NrCupom">Atual Número do Cupom</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            bool Result = false;
            try
            {
                decimal ultimoCupom = 0;
                DLLG2.DLLG2_LimpaParams(Ihandle);
                // Consumer id and name are cut to 29 and 30 characters before being sent with the
                // open command.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "IdConsumidor", Kcms.Class.ConvertValue.ToString(Consumidor.Cpf_Cnpj, 29), 7);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "NomeConsumidor", Kcms.Class.ConvertValue.ToString(Consumidor.Nome, 30), 7);

                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AbreCupomFiscal"));
                //limpado o cliente pois ele só abre o cupom UMA vez.
                Consumidor.Cpf_Cnpj = "";
                // The consumer is cleared after the open. Otherwise it would be printed again on
                // the next receipt, since each receipt takes the consumer only when it opens.
                Consumidor.Nome = "";

                // The receipt number read here is the COO just after opening. If the read fails,
                // NrCupom is 0.
                Result &= KCMS_LerValor(_TipoValor.NrCupom, ref ultimoCupom);
                try
                {
                    NrCupom = Convert.ToInt32(ultimoCupom);
                }
                catch
                {
                    NrCupom = 0;
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir o Cupom");
            }
            return Result;
        }

        /// <summary>
        /// Função que vende um item no Cupom atual
        /// </summary>
        /// <param name="Codigo">Codigo do Item</param>
        /// <param name="Descricao">Descrição do Item</param>
        /// <param name="Aliquota">Aliquota a Cobrar no Item</param>
        /// <param name="Qtde">Quantidade do Item</param>
        /// <param name="Unidade">Unidade do Item</param>
        /// <param name="VlrUntario">Valor unitário do Item</param>
        /// <param name="VlrAdicional">Valor do Acréscimo do Item</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                // Unknown tax labels fall back to rate "00", so an unmapped label is sold at that
                // rate rather than rejected.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "CodAliquota", RetAliquota(Aliquota), 4);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "CodProduto", Codigo, 7);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "NomeProduto", Descricao, 7);
                // The unit price has 2 decimals. The quantity uses decimal.ToString with the
                // current culture and keeps every decimal the caller gave.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "PrecoUnitario", VlrUntario.ToString("0.00"), 6);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Quantidade", Qtde.ToString(), 6);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Unidade", Unidade, 7);
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "VendeItem"));
            }
            catch
            {
                this.ExibeErro("Erro ao Vender um Item");
            }
            return Result;
        }

        /// <summary>
        /// Fração do comando de cancelar um item, pode ser feito todos de uma vez ou por índice
        /// </summary>
        /// <param name="NrItem">Número do item, caso seja zero ele cancela todos os itens</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_CancelarItem(int NrItem)
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                // Item number 0 is passed through unchanged, and the device decides what it means.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "NumItem", NrItem.ToString(), 4);
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "CancelaItemFiscal"));
            }
            catch
            {
                this.ExibeErro("Erro ao Cancelar o Item");
            }
            return Result;
        }

        /// <summary>
        /// Fechamento do Cupom Atual
        /// </summary>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_FechamentoEspecial()
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Operador", " ", 7);
                Consumidor.Endereco = "";
                // Cancels the current receipt, then advances the paper. Both must succeed.
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "CancelaCupom"));
                Result &= Avanca();
            }
            catch
            {
                this.ExibeErro("Erro ao Cancelar o Cupom");
            }
            return Result;
        }

        /// <summary>
        /// Função para totalizar um Cupom sem ter que informar a forma de pagamento
        /// </summary>
        /// <param name="VlrCompra">Valor do Cupom</param>
        /// <param name="VlrAdicional">Valor do Acrescimo</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            bool Result = false;
            try
            {
                // A surcharge is applied to the subtotal only when it is nonzero. If the device
                // refuses it, this method returns false.
                if (VlrAdicional != 0)
                {
                    DLLG2.DLLG2_LimpaParams(Ihandle);
                    DLLG2.DLLG2_AdicionaParam(Ihandle, "Cancelar", "0", 10);
                    DLLG2.DLLG2_AdicionaParam(Ihandle, "ValorAcrescimo", VlrAdicional.ToString(), 6);
                    if (!RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AcresceSubtotal")))
                        return false;
                }
                // Stores the purchase total for later use. Nothing is sent to the printer here.
                UltimoPGTO.VlrCompra = VlrCompra;
                Result = true;
            }
            catch
            {
                this.ExibeErro("Erro ao totalizar os valores do cupom");
            }
            return Result;
        }

        /// <summary>
        /// Função para informar o código de pagamento e totalizar o cupom
        /// </summary>
        /// <param name="VlrPago">Valor Pago</param>
        /// <param name="FormaPGTO">Forma de Pagamento</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            bool Result = false;
            try
            {
                // Stores the caller's payment id before converting it, so UltimoPGTO keeps the
                // caller's id rather than the device index.
                UltimoPGTO.CodForma = FormaPGTO;
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "CodMeioPagamento", RetFormaPGTO(FormaPGTO), 4);
                // Formatted with 2 decimals using the current culture's separator. SetTamanho's
                // comma replacement is not applied here.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Valor", VlrPago.ToString("0.00"), 6);
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "PagaCupom"));
            }
            catch
            {
                this.ExibeErro("Erro ao inserir um valor no cupom");
            }
            return Result;

        }

        /// <summary>
        /// Função que fecha o Cupom atual
        /// </summary>
        /// <param name="MensagemPromocional">Mensagem de Promoção</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            bool Result = false;
            try
            {
                // The supplementary info from the base class comes first. Promotional lines follow,
                // each fitted to a 48-column line.
                string Msg = base.KCMS_getInfoSup();
                Consumidor.Endereco = "";

                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        Msg += Kcms.Class.ConvertValue.ToString(MensagemPromocional[i], 48);
                    }
                    catch { }
                }
                // The whole text is limited to 384 characters, and anything past that is dropped
                // silently.
                Msg = SetTamanho(Msg, 384);
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "TextoPromocional", Msg, 7);

                // Closes the document, then advances the paper. Both must succeed.
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento"));
                Result &= Avanca();
            }
            catch
            {
                this.ExibeErro("Erro ao Fechar o Cupom");
            }
            return Result;
        }

        /// <summary>
        /// Funcao que Cancela o Cupom Atual
        /// </summary>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_CancelarCupom()
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Operador", " ", 7);
                Consumidor.Endereco = "";
                // Cancels the current receipt, then advances the paper. Both must succeed.
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "CancelaCupom"));
                Result &= Avanca();
            }
            catch
            {
                this.ExibeErro("Erro ao Cancelar o Cupom");
            }
            return Result;
        }

        #endregion

        // Funções de Documento Vinculado
        #region Doc. Vinculado

        /// <summary>
        /// Função para emitir um Documento Não fiscal Vinculado
        /// </summary>
        /// <param name="Linhas">As linhas a serem emitidas</param>
        /// <param name="NrCupom">O número do Cupom em si</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            // Uses a single installment.
            return this.KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// Função para emitir um Documento Não fiscal Vinculado
        /// </summary>
        /// <param name="Linhas">As linhas a serem emitidas</param>
        /// <param name="NrCupom">O número do Cupom em si</param>
        /// <param name="NrParcelas">O número das parcelas</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            bool Result = false;
            try
            {
                // The linked document is printed as a management report, so the receipt number and
                // installments are not sent to the printer.
                Result = this.KCMS_EmitirRelatGerencial(Linhas);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Relatório Vinculado");
            }
            return Result;
        }

        /// <summary>
        /// Função para emitir um relatório Gerencial
        /// </summary>
        /// <param name="Linhas">As linhas a serem emitidas</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                // Always opens management report "01". The pauses after each command give the
                // device time between commands.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "CodGerencial", "01", 4);
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "AbreGerencial"));
                System.Threading.Thread.Sleep(100);
                string Texto = "";
                for (int i = 0; i < Linhas.Count; i++)
                {
                    if (Linhas[i] != null)
                    {
                        if (Linhas[i].ToString() != "")
                        {
                            // Each line gets CRLF and is then cut to 48 characters, so line text
                            // over 46 characters loses its line break. Null and empty entries are
                            // skipped, but they still count toward the flush positions below.
                            string Valor = Linhas[i].ToString() + '\r'.ToString() + '\n'.ToString();

                            if (Valor.Length > 48)
                            {
                                Valor = Valor.Substring(0, 48);
                            }
                            Texto += Valor;
                        }
                    }
                    // Text is sent in batches after list indexes 8, 16, 24, 32 and 40. Example: a
                    // list of 10 lines sends entries 0 to 8 together, and entry 9 is left for the
                    // loop below.
                    switch (i)
                    {
                        case 8:
                        case 16:
                        case 24:
                        case 32:
                        case 40:
                            DLLG2.DLLG2_LimpaParams(Ihandle);
                            DLLG2.DLLG2_AdicionaParam(Ihandle, "TextoLivre", Texto, 7);
                            Result &= RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "ImprimeTexto"));
                            System.Threading.Thread.Sleep(100);
                            Texto = "";
                            break;
                    }
                }
                string Retorno;
                // Any remaining text is sent in pieces of at most 480 characters. A single piece
                // can split a line in the middle.
                while (Texto != "")
                {
                    Retorno = "";
                    if (Texto.Length > 480)
                    {
                        Retorno = Texto.Substring(0, 480);
                        Texto = Texto.Remove(0, 480);
                    }
                    else
                    {
                        Retorno = Texto;
                        Texto = "";
                    }
                    DLLG2.DLLG2_LimpaParams(Ihandle);
                    DLLG2.DLLG2_AdicionaParam(Ihandle, "TextoLivre", Retorno, 7);
                    Result &= RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "ImprimeTexto"));
                    System.Threading.Thread.Sleep(100);                   
                }

                DLLG2.DLLG2_LimpaParams(Ihandle);
                // Closes the report with "KCMS" as the operator. Result reflects the open, the
                // text and this close, not the paper advance.
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Operador", "KCMS", 7);
                Result &= RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento"));
                System.Threading.Thread.Sleep(100);
                Avanca();
                System.Threading.Thread.Sleep(100);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Relatório Gerencial");
            }
            return Result;
        }

        

        #endregion

        // Funções de Redução Z
        #region Redução Z

        private enum DTGCmd
        {
            LeInteiro,
            LeData,
            LeMoeda
        }

        /// <summary>
        /// Reads one named device value with the matching Le* command and return field. A failed
        /// command or an exception gives an empty ConvertValue, which is handed to the conversions
        /// below.
        /// </summary>
        private Kcms.Class.ConvertValue LeDTG(DTGCmd Comando, string Param)
        {
            try
            {
                string sCmd = "";
                string sNomeRet = "";
                string sValor = "";
                switch (Comando)
                {
                    case DTGCmd.LeInteiro:
                        sCmd = "LeInteiro";
                        sNomeRet = "NomeInteiro";
                        sValor = "ValorInteiro";
                        break;
                    case DTGCmd.LeData:
                        sCmd = "LeData";
                        sNomeRet = "NomeData";
                        sValor = "ValorData";
                        break;
                    case DTGCmd.LeMoeda:
                        sCmd = "LeMoeda";
                        sNomeRet = "NomeDadoMonetario";
                        sValor = "ValorMoeda";
                        break;
                }
                // The buffer is 40 spaces while 50 is passed as the capacity. Values longer than
                // the buffer depend on how the library writes into it.
                StringBuilder Valor = new StringBuilder("                                        ");
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, sNomeRet, Param, 7);

                int Ret = DLLG2.DLLG2_ExecutaComando(Ihandle, sCmd);
                if (Ret > 0)
                {
                    DLLG2.DLLG2_Retorno(Ihandle, 0, sValor, 100, Valor, 50);
                    return new Kcms.Class.ConvertValue(Valor.ToString());
                }
                return new Kcms.Class.ConvertValue("");
            }
            catch
            {
                return new Kcms.Class.ConvertValue("");
            }
        }

        /// <summary>
        /// Função para pegar o Mapa Resumo
        /// </summary>
        /// <param name="MP">Mapa Resumo</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            bool Result = false;
            try
            {
                // Arguments are read one after another in this order. Each value that fails to
                // read comes in as an empty conversion rather than stopping the fill.
                Result = MP.PreencheMapaResumo(
                    LeDTG(DTGCmd.LeData, "data").ToDateTime(),
                    LeDTG(DTGCmd.LeInteiro, "ECF").ToInt(),
                    LeDTG(DTGCmd.LeInteiro, "CRZ").ToInt(),
                    LeDTG(DTGCmd.LeInteiro, "CRO").ToInt(),
                    LeDTG(DTGCmd.LeInteiro, "COOInicioDia").ToInt(),
                    LeDTG(DTGCmd.LeInteiro, "COO").ToInt(),
                    LeDTG(DTGCmd.LeInteiro, "CFC").ToInt(),
                    LeDTG(DTGCmd.LeMoeda, "GTInicial").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "GT").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaVendaBruta").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaCancelamentosICMS").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaDescontos").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaVendaLiquida").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaIsencaoICMS").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaNaoTributadoICMS").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaSubstituicaoTributariaICMS").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[00]").ToDecimal(), //"TA"
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[01]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[02]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[03]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[04]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[05]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[06]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[07]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[08]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[09]").ToDecimal(), //"TJ"
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[10]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[11]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[12]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[13]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[14]").ToDecimal(),
                    LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[15]").ToDecimal(), //"TP"
                    0, 0, 0, 0, 0 // mais aliquotas não suportadas
                );
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Mapa Resumo");
            }
            return Result;
        }

        /// <summary>
        /// Função para emitir a Leitura X
        /// </summary>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_LeituraX()
        {
            bool Result = false;
            try
            {
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Destino", "I", 7);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Operador", " ", 7);
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "EmiteLeituraX"));
                Result &= Avanca();
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Leitura X");
            }
            return Result;
        }

        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            return true;
        }

        /// <summary>
        /// Função para realizar a redução Z
        /// </summary>
        /// <param name="DataHora">Data e Hora a ser utilizada na impressão</param>
        /// <param name="MP">MapaResumo a ser retornado</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            bool Result = false;
            try
            {
                // The map is read before the Z reduction, so its totals are the day's figures
                // before the reduction closes them. Its result is not checked.
                this.KCMS_MapaResumo(ref MP);
                DLLG2.DLLG2_LimpaParams(Ihandle);
                DLLG2.DLLG2_AdicionaParam(Ihandle, "Operador", "KCMS", 7);
                // Result reflects the reduction command. The paper advance that follows does not
                // change it.
                Result = RetornoUrano(DLLG2.DLLG2_ExecutaComando(Ihandle, "EmiteReducaoZ"));
                Avanca();
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Redução Z");
            }
            return Result;
        }

        #endregion

        // Funções de Sangria e Suprimento
        #region Sangria e Suprimento

        /// <summary>
        /// Função para realizar uma Sangria de um determinado valor
        /// </summary>
        /// <param name="Valor">Valor a ser sangrado</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_Sangria(decimal Valor)
        {
            bool Result = false;
            try
            {
                List<String> Linha = new List<string>();
                // Withdrawals are printed only as a management report with a fixed-width label.
                // The amount uses thousands grouping and 2 decimals in the current culture.
                Linha.Add("Sangria                       " + Valor.ToString("#,##0.00"));
                Result = this.KCMS_EmitirRelatGerencial(Linha);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Sangria");
            }
            return Result;
        }

        /// <summary>
        /// Função para realizar um Suprimento de um determinado Valor
        /// </summary>
        /// <param name="Valor">Valor a ser suprido</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_Suprimento(decimal Valor)
        {
            bool Result = false;
            try
            {
                List<String> Linha = new List<string>();
                // Deposits are printed the same way as withdrawals, with only the label changed.
                Linha.Add("Suprimento                    " + Valor.ToString("#,##0.00"));
                Result = this.KCMS_EmitirRelatGerencial(Linha);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir um Suprimento");
            }
            return Result;
        }

        /// <summary>
        /// Função para realizar um contra-vale
        /// </summary>
        /// <param name="Valor">Valor do Contra-Vale</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            // Not supported here. It always returns false.
            return false;
        }

        #endregion

        // Funções de Cheque
        #region Cheque

        /// <summary>
        /// Função para Autenticar um Documento
        /// </summary>
        /// <param name="TextoAutenticacao">Texto a ser autenticado</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            // Nothing is printed. It returns true anyway.
            return true;
        }

        /// <summary>
        /// Função para Imprimir um Cheque
        /// </summary>
        /// <param name="NumeroBanco">Código do Banco</param>
        /// <param name="Valor">Valor do Cheque</param>
        /// <param name="Favorecido">Nome do Favorecido</param>
        /// <param name="Cidade">Nome da Cidade</param>
        /// <param name="Mensagem">Mensagem a ser enviada</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            // Nothing is printed. It returns true anyway.
            return true;
        }

        #endregion

        // Funções de Recebimento não Fiscal
        #region Recebimento não Fiscal

        /// <summary>
        /// Função para emitir uma lista de totalizadores não fiscais
        /// </summary>
        /// <returns>Uma lista de totalizadores não fiscais</returns>
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            // Always an empty list.
            return new List<string>();
        }

        /// <summary>
        /// Função para emitir recebimento não fiscal
        /// </summary>
        /// <param name="indiceTotalizador">Indice do totalizador</param>
        /// <param name="valorRecebimento">Valor do recebimento</param>
        /// <param name="formaPagto">Forma de pagto</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            // Nothing is printed. It returns true anyway.
            return true;
        }

        /// <summary>
        /// Função para emitir recebimento não fiscal
        /// </summary>
        /// <param name="indiceTotalizador">Indice do totalizador</param>
        /// <param name="valorRecebimento">Valor do recebimento</param>
        /// <param name="idFormaPagamento">Forma de pagto</param>
        /// <returns>Verdadeiro ou falso</returns>
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            // Nothing is printed. It returns true anyway.
            return true;
        }

        #endregion







        /// <summary>
        /// Identificação do consumidor.
        /// </summary>
        /// <param name="CNPJ_CPF">CPF ou CNPJ do consumidor.</param>
        /// <param name="RazaoSocial">Nome/Razão Social do consumidor.</param>
        /// <param name="Endereco">Endereço do consumidor.</param>
        /// <returns>Verdadeiro ou falso.</returns>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            try
            {
                // Only stores the consumer data. It is sent when the next receipt opens, which
                // then clears the name and id.
                Consumidor.Nome = RazaoSocial;
                Consumidor.Cpf_Cnpj = CNPJ_CPF;
                Consumidor.Endereco = Endereco;
                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao identificar o consumidor");
                return false;
            }
        }

        /// <summary>
        /// Last payment data. CodForma is the caller's id, and VlrCompra is the total given to
        /// KCMS_TotalizarCupom.
        /// </summary>
        private struct _UltimoPGTO
        {
            public Int32 CodForma;
            public decimal VlrCompra;
        }
    }
}
