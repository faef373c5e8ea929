/*
 * Drives a fiscal printer through a native driver handle for the point-of-sale interface this
 * class overrides. Nearly every operation runs the same steps on the shared handle: clear the
 * driver's parameter list, add named parameters, execute a named command, then hand the command's
 * return value to RetornoDataRegis. That method reads the driver's last error code, picks a
 * Portuguese message and logs it on failure. KCMS_AbrirPorta has to run first, because it creates
 * the handle the other commands use. A sale moves through opening, item sales, totalizing, payment
 * and closing, and the last payment is kept so a linked card receipt can be opened against it
 * later; device values are read through LeDTG, and the indicator word is unpacked into the
 * situacaoLog flags for status and paper checks.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using IT_ABS;
using System.IO;
using System.Threading;
using Kcms.Class;
using ClsSerializar;
using PdvParam;
using System.Text;



namespace DataregisEcf
{
    /// <summary>
    /// Keeps per-connection state: the driver handle, the port name, the unpacked indicator flags
    /// and the last payment. All commands share one handle and one driver-side parameter list.
    /// Parameters added for one command must therefore be executed before anything else clears or
    /// adds to that list, including the reads done by LeDTG.
    /// </summary>
    public class DataregisFiscalPrinter : IT_ABS.DLL_IMP
    {
        // Est. de Reducao
        private _UltimoPGTO UltimoPGTO;
        /// <summary>
        /// Report generator in a separate native library, resolved by name when it is first called.
        /// It takes the port name or a file name, a model string, an output file name and a date as
        /// text. KCMS_Nfp treats a return of 0 as success and any other value as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DLLG2_Gerador.dll")]
        public static extern int Gera_AtoCotepe1704(string ComPortOrFileName, string Modelo, string RegFileName,string DataReducao);
        /// <summary>
        /// Driver handle returned by DLLG2_IniciaDriver. It stays 0 until a port is opened, and
        /// KCMS_AbrirPorta accepts any value of 0 or more as a working handle. It is not reset when
        /// the port is closed.
        /// </summary>
        private int Ihandle = 0;
        /// <summary>
        /// Port name saved by KCMS_AbrirPorta before any check, so it is kept even after a failed
        /// open, and passed later to the report generator in KCMS_Nfp.
        /// </summary>
        private string PortaCom = "";
        /// <summary>
        /// Fifteen flags filled by VerificaFlags from the indicator word, index 0 for the highest
        /// bit and index 14 for bit value 1. They keep their last values between reads, so they
        /// only describe the printer right after VerificaFlags has run.
        /// </summary>
        private bool[] situacaoLog = new bool[15];
        public DataregisFiscalPrinter()
        {

        }
        /// <summary>
        /// Sends non-empty text to the shared error log and drops empty text, so RetornoDataRegis
        /// and the other callers can pass a message without checking it first. It also carries
        /// notices that are not errors, as KCMS_Nfp does after a successful generation.
        /// </summary>
        public void ExibeErro(string MsgErro)
        {
            if (MsgErro != "")
            {
                IT_ABS.DLL_Logs.AddErro(MsgErro);
            }

        }
        /// <summary>
        /// Called by KCMS_LerStatus and KCMS_VerificaPapel right after they read the Indicadores
        /// integer. Every call rewrites all fifteen flags, so no flag keeps a value from an earlier
        /// read.
        /// </summary>
        private void VerificaFlags(int vlflag)
        {
            // Reads the device "Indicadores" integer as 15 bit flags, highest first: 16384 sets
            // situacaoLog[0] and 1 sets situacaoLog[14]. Each step subtracts the bit it found, so
            // the order from high to low is required. Example: 16640 = 16384 + 256 sets
            // situacaoLog[0] and situacaoLog[6] and clears all the others. Values of 32768 or more
            // are not masked, so they still set situacaoLog[0], and negative values clear every
            // flag.
            if (vlflag >= 16384)
            {
                vlflag -= 16384;
                situacaoLog[0] = true;
            }
            else
                situacaoLog[0] = false;
            if (vlflag >= 8192)
            {
                vlflag -= 8192;
                situacaoLog[1] = true;
            }
            else
                situacaoLog[1] = false;
            if (vlflag >= 4096)
            {
                vlflag -= 4096;
                situacaoLog[2] = true;
            }
            else
                situacaoLog[2] = false;
            if (vlflag >= 2048)
            {
                vlflag -= 2048;
                situacaoLog[3] = true;
            }
            else
                situacaoLog[3] = false;
            if (vlflag >= 1024)
            {
                vlflag -= 1024;
                situacaoLog[4] = true;
            }
            else
                situacaoLog[4] = false;
            if (vlflag >= 512)
            {
                vlflag -= 512;
                situacaoLog[5] = true;
            }
            else
                situacaoLog[5] = false;
            if (vlflag >= 256)
            {
                vlflag -= 256;
                situacaoLog[6] = true;
            }
            else
                situacaoLog[6] = false;
            if (vlflag >= 128)
            {
                vlflag -= 128;
                situacaoLog[7] = true;
            }
            else
                situacaoLog[7] = false;
            if (vlflag >= 64)
            {
                vlflag -= 64;
                situacaoLog[8] = true;
            }
            else
                situacaoLog[8] = false;
            if (vlflag >= 32)
            {
                vlflag -= 32;
                situacaoLog[9] = true;
            }
            else
                situacaoLog[9] = false;
            if (vlflag >= 16)
            {
                vlflag -= 16;
                situacaoLog[10] = true;
            }
            else
                situacaoLog[10] = false;
            if (vlflag >= 8)
            {
                vlflag -= 8;
                situacaoLog[11] = true;
            }
            else
                situacaoLog[11] = false;
            if (vlflag >= 4)
            {
                vlflag -= 4;
                situacaoLog[12] = true;
            }
            else
                situacaoLog[12] = false;
            if (vlflag >= 2)
            {
                vlflag -= 2;
                situacaoLog[13] = true;
            }
            else
                situacaoLog[13] = false;
            if (vlflag >= 1)
            {
                situacaoLog[14] = true;
            }
            else
                situacaoLog[14] = false;
        }
        /// <summary>
        /// Shorthand that logs any failure message; callers that must stay silent, such as the
        /// first query in KCMS_AbrirPorta or the item cancels in Emite_Comprovante_Nao_Fiscal, use
        /// the three-argument form.
        /// </summary>
        public bool RetornoDataRegis(string Funcao, int Ret)
        {
            return RetornoDataRegis(Funcao, Ret, false);
        }
        /// <summary>
        /// Returns true only when the driver reports success. Callers pass the raw result of
        /// DLLG2_ExecutaComando or another driver call as Ret, and Funcao only names the command in
        /// the default message. With supressMessage set, the result is the same but nothing is
        /// logged.
        /// </summary>
        public bool RetornoDataRegis(string Funcao, int Ret, bool supressMessage)
        {

            // Any exception, for example from the driver call or from the nested device reads in
            // the timeout branch, is logged with a fixed text and turned into false, regardless of
            // supressMessage.
            try
            {
                bool OK = false;
                // Default text used when the error code is 0 but Ret is 0 or less, and for codes
                // with no case below. Example: AbreGaveta returning 0 with error code 0 logs
                // "Falha no envio da função: AbreGaveta".
                string MsgErro = "Falha no envio da função: " + Funcao;
                // The outcome is taken from the driver's last error code, not from Ret alone. Ret
                // only counts when the code is 0, and then it must be greater than zero. Any
                // nonzero code leaves OK false, except the timeout case below.
                int TestErr = DataregisNative.DLLG2_ObtemCodErro(Ihandle);
                switch (TestErr)
                {
                    // Worked cases for a clean error code: Ret 1 gives true, Ret 0 or -1 gives
                    // false with the default message naming the function.
                    case 0:
                        OK = Ret > 0;
                        break;
                    // Read from the message texts, the codes come in groups by thousands: memory
                    // at 1000, devices at 2000 and 4000, transactions at 3000, context at 5000,
                    // clock at 6000, print mechanism at 7000, command rules at 8000, MFD at 9000,
                    // Logger at 10000, protocol at 11000 and device mode at 15000. Each case only
                    // chooses the text.
                    case 1:
                        MsgErro = "Não foi possível alocar mais memória.";
                        break;
                    case 2:
                        MsgErro = "Memória RAM foi corrompida.";
                        break;
                    case 1000:
                        MsgErro = "Memória Fiscal foi desconectada.";
                        break;
                    case 1001:
                        MsgErro = "Erro de leitura na Memória Fiscal.";
                        break;
                    case 1002:
                        MsgErro = "Memória está setada apenas para leitura.";
                        break;
                    case 1003:
                        MsgErro = "Registro fora dos padrões (erro interno).";
                        break;
                    case 1004:
                        MsgErro = "Memória Fiscal está lotada.";
                        break;
                    case 1005:
                        MsgErro = "Número máximo de cartuchos excedidos.";
                        break;
                    case 1006:
                        MsgErro = "Tentativa de gravar novo modelo de ECF.";
                        break;
                    case 1007:
                        MsgErro = "Tentativa de gravação de qualquer dado antes da inicialização da Memória Fiscal.";
                        break;
                    case 1008:
                        MsgErro = "Número máximo de usuários foi atingido.";
                        break;
                    case 1009:
                        MsgErro = "Número máximo de intervenções foi atingido.";
                        break;
                    case 1010:
                        MsgErro = "Número máximo de versões foi atingido.";
                        break;
                    case 1011:
                        MsgErro = "Número máximo de reduções foi atingido.";
                        break;
                    case 1012:
                        MsgErro = "Erro na gravação de registro na memória fiscal.";
                        break;
                    case 2000:
                        MsgErro = "Erro de leitura no dispositivo físico.";
                        break;
                    case 2001:
                        MsgErro = "Erro de leitura no dispositivo.";
                        break;
                    case 2002:
                        MsgErro = "Dispositivo de transações foi desconectado.";
                        break;
                    case 3000:
                        MsgErro = "Tipo de registro a ser gravado inválido.";
                        break;
                    case 3001:
                        MsgErro = "Registro de transações está esgotado.";
                        break;
                    case 3002:
                        MsgErro = "Tentativa de abrir nova transação com transação já aberta.";
                        break;
                    case 3003:
                        MsgErro = "Tentativa de fechar uma transação que não se encontrava.";
                        break;
                    case 4000:
                        MsgErro = "Erro de leitura no dispositivo físico.";
                        break;
                    case 4001:
                        MsgErro = "Erro de escrita no dispositivo.";
                        break;
                    case 4002:
                        MsgErro = "Dispositivo de contexto foi desconectado.";
                        break;
                    case 4003:
                        MsgErro = "Leitura após final do arquivo.";
                        break;
                    case 4004:
                        MsgErro = "Escrita após final do arquivo.";
                        break;
                    case 5000:
                        MsgErro = "Versão de contexto fiscal no dispositivo não foi reconhecida.";
                        break;
                    case 5001:
                        MsgErro = "CRC do dispositivo está incorreto.";
                        break;
                    case 5002:
                        MsgErro = "Tentativa de escrita fora da área de contexto.";
                        break;
                    case 6000:
                        MsgErro = "Relógio do ECF inconsistente.";
                        break;
                    case 6001:
                        MsgErro = "Data/hora informadas não estão consistentes.";
                        break;
                    case 7000:
                        MsgErro = "Nenhum mecanismo de impressão presente.";
                        break;
                    case 7001:
                        MsgErro = "Atual mecanismo de impressão está desconectado.";
                        break;
                    case 7002:
                        MsgErro = "Mecanismo não possui capacidade suficiente para realizar esta operação.";
                        break;
                    case 7003:
                        MsgErro = "Impressora está sem papel para imprimir.";
                        break;
                    case 7004:
                        MsgErro = "Faltou papel durante a impressão do comando.";
                        break;
                    case 8000:
                        MsgErro = "Comando fora de seqüência.";
                        break;
                    case 8001:
                        MsgErro = "Código mercadoria não válido.";
                        break;
                    case 8002:
                        MsgErro = "Descrição inválida.";
                        break;
                    case 8003:
                        MsgErro = "Quantidade inválida.";
                        break;
                    case 8004:
                        MsgErro = "Índice da alíquota não válido.";
                        break;
                    case 8005:
                        MsgErro = "Alíquota não carregada.";
                        break;
                    case 8006:
                        MsgErro = "Valor contém caracter inválido.";
                        break;
                    case 8007:
                        MsgErro = "Total da operação igual a 0 (zero).";
                        break;
                    case 8008:
                        MsgErro = "Alíquota não disponível para carga.";
                        break;
                    case 8009:
                        MsgErro = "Valor da alíquota não válido.";
                        break;
                    case 8010:
                        MsgErro = "Troca de situação tributária somente após Redução Z.";
                        break;
                    case 8011:
                        MsgErro = "Índice do Meio de Pagamento não válido.";
                        break;
                    case 8012:
                        MsgErro = "Meio de Pagamento indisponível para carga.";
                        break;
                    case 8013:
                        MsgErro = "Cupom totalizado em 0 (zero).";
                        break;
                    case 8014:
                        MsgErro = "Meio de Pagamento não definido.";
                        break;
                    case 8015:
                        MsgErro = "Carga de usuário permitido somente após Redução Z.";
                        break;
                    case 8016:
                        MsgErro = "Dia sem movimento.";
                        break;
                    case 8017:
                        MsgErro = "Total pago inferior ao total do cupom.";
                        break;
                    case 8018:
                        MsgErro = "Gerencial não definido.";
                        break;
                    case 8019:
                        MsgErro = "Índice do Gerencial fora da faixa.";
                        break;
                    case 8020:
                        MsgErro = "Gerencial não disponível para carga.";
                        break;
                    case 8021:
                        MsgErro = "Nome do Gerencial inválido.";
                        break;
                    case 8022:
                        MsgErro = "Esgotado número de Gerenciais.";
                        break;
                    case 8023:
                        MsgErro = "Acerto do horário de verão somente após a Redução Z.";
                        break;
                    case 8024:
                        MsgErro = "Já acertou horário de verão.";
                        break;
                    case 8025:
                        MsgErro = "Sem Alíquotas disponíveis para carga.";
                        break;
                    case 8026:
                        MsgErro = "Item não vendido no cupom.";
                        break;
                    case 8027:
                        MsgErro = "Quantidade a ser cancelada maior do que a quantidade vendida.";
                        break;
                    case 8028:
                        MsgErro = "Cabeçalho possui campo(s) inválido(s).";
                        break;
                    case 8029:
                        MsgErro = "Nome do Departamento não válido.";
                        break;
                    case 8030:
                        MsgErro = "Departamento não encontrado.";
                        break;
                    case 8031:
                        MsgErro = "Departamento não definido.";
                        break;
                    case 8032:
                        MsgErro = "Não há Meio de Pagamento disponível.";
                        break;
                    case 8033:
                        MsgErro = "Alteração de Meio de Pagamento somente após a Redução Z.";
                        break;
                    case 8034:
                        MsgErro = "Nome do Documento Não Fiscal não pode ser vazio.";
                        break;
                    case 8035:
                        MsgErro = "Não há mais Documentos Não Fiscais disponíveis.";
                        break;
                    case 8036:
                        MsgErro = "Documento Não Fiscal indisponível para carga.";
                        break;
                    case 8037:
                        MsgErro = "Número da redução inicial inválida.";
                        break;
                    case 8038:
                        MsgErro = "Cabeçalho do documento já foi impresso.";
                        break;
                    case 8039:
                        MsgErro = "Número máximo de linhas de propaganda excedidas.";
                        break;
                    case 8040:
                        MsgErro = "Relógio já está no estado desejado.";
                        break;
                    case 8041:
                        MsgErro = "Valor do acréscimo inconsistente.";
                        break;
                    case 8042:
                        MsgErro = "Não há meio de pagamento definido.";
                        break;
                    case 8043:
                        MsgErro = "COO do documento vinculado inválido.";
                        break;
                    case 8044:
                        MsgErro = "Índice do item inexistente no contexto.";
                        break;
                    case 8045:
                        MsgErro = "Código de item não encontrado no cupom atual.";
                        break;
                    case 8046:
                        MsgErro = "Percentual do desconto ultrapassou 100%.";
                        break;
                    case 8047:
                        MsgErro = "Desconto do item inválido.";
                        break;
                    case 8048:
                        MsgErro = "Falta definir valor percentual ou absoluto em operação de desconto/acréscimo.";
                        break;
                    case 8049:
                        MsgErro = "Tentativa de operação sobre item cancelado.";
                        break;
                    case 8050:
                        MsgErro = "Cancelamento de acréscimo/desconto inválidos.";
                        break;
                    case 8051:
                        MsgErro = "Operação de acréscimo/desconto inválida.";
                        break;
                    case 8052:
                        MsgErro = "Número de Departamentos esgotados.";
                        break;
                    case 8053:
                        MsgErro = "Índice de Documento Não Fiscal fora da faixa.";
                        break;
                    case 8054:
                        MsgErro = "Troca de Documento Não Fiscal somente após a Redução Z.";
                        break;
                    case 8055:
                        MsgErro = "CNPJ e/ou Inscrição Estadual inválida(s).";
                        break;
                    case 8056:
                        MsgErro = "Falta(m) parâmetro(s) no comando de abertura de Comprovante Crédito ou Débito.";
                        break;
                    case 8057:
                        MsgErro = "Código e Nome do Documento Não Fiscal indefinidos.";
                        break;
                    case 8058:
                        MsgErro = "Alíquota não definida no comando de venda.";
                        break;
                    case 8059:
                        MsgErro = "Código e Nome do Meio de Pagamento não definidos.";
                        break;
                    case 8060:
                        MsgErro = "Parâmetro de comando não informado.";
                        break;
                    case 8061:
                        MsgErro = "Não há Documentos Não Fiscais definidos.";
                        break;
                    case 8062:
                        MsgErro = "Acréscimo/Desconto de item já cancelado.";
                        break;
                    case 8063:
                        MsgErro = "Não há acréscimo/desconto em item.";
                        break;
                    case 8064:
                        MsgErro = "Item já possui acréscimo.";
                        break;
                    case 8065:
                        MsgErro = "Operação de acréscimo em item ou subtotal só é valido para ICMS.";
                        break;
                    case 8066:
                        MsgErro = "Valor do Comprovante Crédito ou Débito não informado.";
                        break;
                    case 8067:
                        MsgErro = "COO inválido.";
                        break;
                    case 8068:
                        MsgErro = "Índice do Meio de Pagamento no cupom inválido.";
                        break;
                    case 8069:
                        MsgErro = "Documento Não Fiscal não encontrado.";
                        break;
                    case 8070:
                        MsgErro = "Seqüência de pagamento não encontrada no cupom.";
                        break;
                    case 8071:
                        MsgErro = "Meio de pagamento não permite CDC.";
                        break;
                    case 8072:
                        MsgErro = "Valor insuficiente para pagar o cupom.";
                        break;
                    case 8073:
                        MsgErro = "Meio de pagamento origem ou destino não encontrado no último cupom emitido.";
                        break;
                    case 8074:
                        MsgErro = "Valor do estorno não pode exceder o valor do pagamento no meio origem.";
                        break;
                    case 8075:
                        MsgErro = "Meios de pagamento origem e destino devem ser diferentes no estorno.";
                        break;
                    case 8076:
                        MsgErro = "Percentual da alíquota inválido.";
                        break;
                    case 8077:
                        MsgErro = "Não houve operação em subtotal para ser cancelada.";
                        break;
                    case 8078:
                        MsgErro = "Só é permitida uma operação de acréscimo em subtotal por cupom.";
                        break;
                    case 8079:
                        MsgErro = "Texto adicional do meio de pagamento deve ter no máximo 2 linhas.";
                        break;
                    case 8080:
                        MsgErro = "Preço unitário ultrapassou o número máximo de dígitos permitido.";
                        break;
                    case 8081:
                        MsgErro = "Código do departamento fora da faixa.";
                        break;
                    case 8082:
                        MsgErro = "O valor do desconto não pode zerar o valo do cupom ou ser maior que o item.";
                        break;
                    case 8083:
                        MsgErro = "Percentual de acréscimo não pode ser superior a 999,99%.";
                        break;
                    case 8084:
                        MsgErro = "Valor do acréscimo ultrapassa o número máximo de dígitos permitido (13 dígitos).";
                        break;
                    case 8085:
                        MsgErro = "Cupom sem venda em alíquota de ICMS.";
                        break;
                    case 8086:
                        MsgErro = "Cancelamento inválido.";
                        break;
                    case 8087:
                        MsgErro = "Texto de cliche do usuário deve ter no máximo três linhas.";
                        break;
                    case 8088:
                        MsgErro = "Não houve venda de item não fiscal.";
                        break;
                    case 8089:
                        MsgErro = "A data não pode ser inferior a data do último documento emitido.";
                        break;
                    case 8090:
                        MsgErro = "A hora informada no comando não pode ser inferior ao horário do último documento.";
                        break;
                    case 8091:
                        MsgErro = "Sem função.";
                        break;
                    case 8092:
                        MsgErro = "Estado inválido para ajuste de relogio ou horário de verão.";
                        break;
                    case 8093:
                        MsgErro = "A operação de CDC deve preceder as operações de estorno de meio de pagamento.";
                        break;
                    case 8094:
                        MsgErro = "Senha inválida para inicialização do proprietário.";
                        break;
                    case 8095:
                        MsgErro = "Erro gerado pelo mecanismo de cheques.";
                        break;
                    case 8096:
                        MsgErro = "Comando válido somente após a abertura do dia.";
                        break;
                    case 9000:
                        MsgErro = "Não foi encontrado nenhum cartucho de dados vazio para ser inicializado.";
                        break;
                    case 9001:
                        MsgErro = "Cartucho com o número de série informado não foi encontrado.";
                        break;
                    case 9002:
                        MsgErro = "Número de série do ECF é inválido na inicialização.";
                        break;
                    case 9003:
                        MsgErro = "Cartucho de MFD desconectado ou com problemas.";
                        break;
                    case 9004:
                        MsgErro = "Erro de escrita no dispositivo de MFD.";
                        break;
                    case 9005:
                        MsgErro = "Erro na tentativa de posicionar ponteiro de leitura.";
                        break;
                    case 9006:
                        MsgErro = "Endereço do Bad Sector informado é inválido.";
                        break;
                    case 9007:
                        MsgErro = "Erro de leitura na MFD.";
                        break;
                    case 9008:
                        MsgErro = "Tentativa de leitura além dos limites da MFD.";
                        break;
                    case 9009:
                        MsgErro = "MFD não possui mais espaço para escrita.";
                        break;
                    case 9010:
                        MsgErro = "Leitura da MFD serial é interrompida por comando diferente de LeImpressão.";
                        break;
                    case 10000:
                        MsgErro = "Estado inválido para registro sendo codificado.";
                        break;
                    case 10001:
                        MsgErro = "Inconsistência nos parâmetros lidos no Logger.";
                        break;
                    case 10002:
                        MsgErro = "Registro inválido detectado no Logger.";
                        break;
                    case 10003:
                        MsgErro = "Erro interno.";
                        break;
                    case 11000:
                        MsgErro = "Parâmetro repassado ao comando é inválido.";
                        break;
                    case 11001:
                        MsgErro = "Erro de sintaxe na lista de parâmetros.";
                        break;
                    case 11002:
                        MsgErro = "Valor inválido para parâmetro do comando.";
                        break;
                    case 11003:
                        MsgErro = "String contém seqüência de caracteres inválidos.";
                        break;
                    case 11004:
                        MsgErro = "Parâmetro foi declarado 2 ou mais vezes na lista.";
                        break;
                    case 11005:
                        MsgErro = "Parâmetro obrigatório ausente na lista.";
                        break;
                    case 11006:
                        MsgErro = "Não existe o comando no protocolo.";
                        break;
                    case 11007:
                        MsgErro = "Estado atual não permite a execução deste comando.";
                        break;
                    case 11008:
                        MsgErro = "Sinalização indicando que comando aborta a impressão da segunda via.";
                        break;
                    case 11009:
                        MsgErro = "Sinalização indicando que comando não possui retorno.";
                        break;
                    case 11010:
                        MsgErro = "Tempo de execução esgotado.";
                        // On a timeout the command may still have finished. The printer gets a
                        // short pause and is then asked which document is open. If it reports none
                        // (0) the call counts as a success, and if it gives no answer (-1) the
                        // link is reported as lost.
                        Thread.Sleep(200);
                        // TipoDocEmEmissao runs its own LeInteiro on the same handle with 100 ms
                        // pauses, so together with the 200 ms above this branch waits at least 300
                        // ms before it decides the outcome.
                        switch (this.TipoDocEmEmissao())
                        {
                            case (int)_tipo_documento.NENHUM:
                                OK = true;
                                break;
                            case (int)_tipo_documento.ERRO:
                                // This text replaces the timeout message instead of adding to it,
                                // so the log shows only the lost-link notice for this case.
                                MsgErro = "\nPDV sem comunicação com o ECF! \n Verifique se o ECF está ligado.";
                                OK = false;
                                break;
                            default:
                                // SemPapel issues another command on the same handle. The driver's
                                // error code now belongs to that query and no longer to the
                                // original function.
                                if (this.SemPapel())
                                {
                                    // Appended to "Tempo de execução esgotado.", so the log shows
                                    // both the timeout and the missing paper in one message.
                                    MsgErro += "\nSem bobina de papel na estação de documento fiscal.";
                                }
                                OK = false;
                                break;
                        }

                        break;
                    case 11011:
                        MsgErro = "Nome de registrador inválido.";
                        break;
                    case 11012:
                        MsgErro = "Tipo de registrador inválido.";
                        break;
                    case 11013:
                        MsgErro = "Tentativa de escrita em registrador de apenas leitura.";
                        break;
                    case 11014:
                        MsgErro = "Tentativa de leitura em registrador de apenas escrita.";
                        break;
                    case 11015:
                        MsgErro = "Comando recebido diferente do anterior no buffer de recepção.";
                        break;
                    case 11016:
                        MsgErro = "Fila de comandos cheia.";
                        break;
                    case 11017:
                        MsgErro = "Índice de registrador indexado fora dos limites.";
                        break;
                    case 11018:
                        MsgErro = "Número de emissões do Logger foi excedido na Intervenção Técnica.";
                        break;
                    case 11019:
                        MsgErro = "Divisão por 0 (zero) nas rotinas de BDC.";
                        break;
                    case 15001:
                        MsgErro = "Comando aceito apenas em modo de Intervencao Técnica.";
                        break;
                    case 15002:
                        MsgErro = "Comando não pode ser executado em modo de Intervenção Técnica.";
                        break;
                    case 15003:
                        MsgErro = "Já existe MFD presente neste ECF.";
                        break;
                    case 15004:
                        MsgErro = "Não existe MFD neste ECF.";
                        break;
                    case 15005:
                        MsgErro = "Memória RAM do ECF não está consistente.";
                        break;
                    case 15006:
                        MsgErro = "Memória fiscal não encontrada.";
                        break;
                    case 15007:
                        MsgErro = "Dia já Fechado.";
                        break;
                    case 15008:
                        MsgErro = "Dia aberto.";
                        break;
                    case 15009:
                        MsgErro = "Falta reducao Z.";
                        break;
                    case 15010:
                        MsgErro = "Mecanismo impressor não selecionado.";
                        break;
                    case 15011:
                        MsgErro = "Sem bobina de papel na estação de documento fiscal.";
                        break;
                    case 15012:
                        MsgErro = "Tentativa de finalizar documento já encerrado.";
                        break;
                    case 15013:
                        MsgErro = "Não há sinal de DTR.";
                        break;
                    case 15014:
                        MsgErro = "Sem inscrições do usuário no ECF.";
                        break;
                    case 15015:
                        MsgErro = "Sem dados do proprietário no ECF.";
                        break;
                    case 15016:
                        MsgErro = "ECF encontra-se indevidamente em linha.";
                        break;
                    case 15017:
                        MsgErro = "ECF não encontra-se em linha para executar o comando.";
                        break;
                    // Unlisted codes keep the generic "Falha no envio" text and leave OK false.
                    default:
                        break;
                }




                // A message is logged only on failure, and only when the caller has not suppressed
                // it.
                if (!OK)
                {
                    if (!supressMessage)
                        ExibeErro(MsgErro);
                }
                return OK;
            }
            catch
            {
                this.ExibeErro("Erro ao informar o Status");
                return false;
            }
        }

        /// <summary>
        /// Used only by KCMS_VenderItem to build CodAliquota. The match is exact and
        /// case-sensitive, so "ta" or " TA" falls through to "-99"; a null code matches no case and
        /// also gives "-99".
        /// </summary>
        private string RetAliquota(string Aliquota)
        {
            // Codes TA to TP map to indices 00 to 15. I, N and F map to the negative special
            // codes. Any other value yields "-99" for the device to reject.
            string ret = "-99";
            try
            {
                switch (Aliquota)
                {
                    case "TA":
                        ret = "00";
                        break;

                    case "TB":
                        ret = "01";
                        break;
                    case "TC":
                        ret = "02";
                        break;

                    case "TD":
                        ret = "03";
                        break;
                    case "TE":
                        ret = "04";
                        break;
                    case "TF":
                        ret = "05";
                        break;
                    case "TG":
                        ret = "06";
                        break;
                    case "TH":
                        ret = "07";
                        break;
                    case "TI":
                        ret = "08";
                        break;
                    case "TJ":
                        ret = "09";
                        break;
                    case "TK":
                        ret = "10";
                        break;
                    case "TL":
                        ret = "11";
                        break;
                    case "TM":
                        ret = "12";
                        break;
                    case "TN":
                        ret = "13";
                        break;
                    case "TO":
                        ret = "14";
                        break;
                    case "TP":
                        ret = "15";
                        break;
                    case "I":
                        ret = "-3";
                        break;
                    case "N":
                        ret = "-4";
                        break;
                    case "F":
                        ret = "-2";
                        break;
                }
            }
            catch (Exception)
            {
                this.ExibeErro("Erro na conversão da Alíquota!");
            }
            return ret;
        }

        /// <summary>
        /// Called by KCMS_PagandoCupom and by EmitirDocVinculado, so a payment and the linked
        /// receipt opened for it always send the same device code for the same caller code.
        /// </summary>
        private string RetFormaPGTO(int FormaPGTO)
        {
            // Maps caller payment codes to device meio codes: 0 to 00, 3 to 01, 4 to 02, 2 to 03
            // and 5 to 04. Code 1 and unknown codes fall back to 00.
            switch (FormaPGTO)
            {
                case 0:
                    return "00";
                case 2:
                    return "03";
                case 3:
                    return "01";
                case 4:
                    return "02";
                case 5:
                    return "04";
            }
            return "00";
        }
        /// <summary>
        /// Cuts text to at most Tamanho characters from the left and leaves shorter text unpadded.
        /// Example: 400 characters with Tamanho 384 keep the first 384. KCMS_FecharCupom uses it to
        /// bound the promotional text; a null Texto throws on Length.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho)
        {
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(0, Tamanho);
            }
            return Texto;
        }
        private string SetTamanho(Decimal Valor, int Tamanho)
        {
            // The "0.00" format always gives two decimal places with the current culture's decimal
            // separator, which the Replace below turns into a point. Grouping separators are not
            // part of this format.
            string Texto = Valor.ToString("0.00");
            // Overlong numbers keep their rightmost characters, so the high digits are lost.
            // Example: 12345.67 with Tamanho 6 becomes "345.67". A comma separator is changed to a
            // point afterwards.
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(Texto.Length - Tamanho, Tamanho);
            }
            Texto = Texto.Replace(",", ".");
            return Texto;
        }
        /// <summary>
        /// Same steps as the two-place form, with Digitos decimal places built into the format.
        /// Example: Digitos 3 builds "0.000", so 1.5 prints as "1.500" before the trim and the
        /// comma swap.
        /// </summary>
        private string SetTamanho(Decimal Valor, int Tamanho, int Digitos)
        {
            string aux = "0.";
            for (int i = 1; i <= Digitos; i++)
            {
                aux += "0";

            }
            string Texto = Valor.ToString(aux);
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(Texto.Length - Tamanho, Tamanho);
            }
            Texto = Texto.Replace(",", ".");
            return Texto;
        }

        /// <summary>
        /// Keeps the rightmost Tamanho digits of an integer, like the decimal forms. Example:
        /// 123456 with Tamanho 4 becomes "3456". A negative value counts its minus sign in the
        /// length, and the sign is lost when the cut reaches it.
        /// </summary>
        private string SetTamanho(int Valor, int Tamanho)
        {
            string Texto = Valor.ToString();
            if (Texto.Length > Tamanho)
            {
                Texto = Texto.Substring(Texto.Length - Tamanho, Tamanho);
            }
            return Texto;
        }
        private DateTime ConvetDate(string sData)
        {
            // Unparseable text becomes the current time, not an error.
            DateTime dData = DateTime.Now;
            try
            {
                // Convert.ToDateTime parses with the current culture, so the same text can give
                // different dates on machines with other settings, and a null string gives
                // DateTime.MinValue rather than the current time.
                dData = Convert.ToDateTime(sData);
            }
            catch
            {
                dData = DateTime.Now;
            }
            return dData;
        }
        private int ConvetInt(string sInt)
        {
            // Unparseable text becomes 0, which cannot be told apart from a real zero.
            int iRet = 0;
            try
            {
                // A null string gives 0 without an exception, while text with decimals or outside
                // the int range throws and also ends as 0.
                iRet = Convert.ToInt32(sInt);
            }
            catch
            {
                iRet = 0;
            }
            return iRet;
        }
        /// <summary>
        /// Same fallback rule as ConvetInt: null and unparseable text both become 0. Parsing
        /// follows the current culture, so "1,50" is 1.50 where the comma is the decimal separator
        /// and 150 where it groups thousands.
        /// </summary>
        private decimal ConvetDecimal(string sDec)
        {
            decimal iRet = 0;
            try
            {
                iRet = Convert.ToDecimal(sDec);
            }
            catch
            {
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// Used after closing a receipt, after cancels, after linked documents and after the X and
        /// Z readings. Several of those callers return its result, so a failed advance makes the
        /// whole operation report false even when the document itself was accepted.
        /// </summary>
        private bool Avanca()
        {
            try
            {
                // Clearing first keeps parameters from the previous command out of the advance
                // command.
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Feeds the paper by an Avanco value of 200 after a document.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Avanco", "200", 4);
                return RetornoDataRegis("Avanca_Papel", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AvancaPapel"));
            }
            catch
            {
                this.ExibeErro("Erro no Avanço de Linhas");
            }
            return false;
        }


        /// <summary>
        /// Reads one named value from the device by command family: the DTGCmd value chooses the
        /// command name, the parameter that carries the value's name and the return field that
        /// holds the answer. The raw text is wrapped in ConvertValue, and the caller picks ToInt,
        /// ToDecimal, ToBool or ToDateTime. It never calls RetornoDataRegis, so a failed read is
        /// not logged.
        /// </summary>
        private ConvertValue LeDTG(DTGCmd Comando, string Param)
        {
            try
            {
                string sComando = "";
                string sParam = "";
                string sValor = "";
                switch (Comando)
                {
                    case DTGCmd.LeInteiro:
                        sComando = "LeInteiro";
                        sParam = "NomeInteiro";
                        sValor = "ValorInteiro";
                        break;
                    case DTGCmd.LeData:
                        sComando = "LeData";
                        sParam = "NomeData";
                        sValor = "ValorData";
                        break;
                    case DTGCmd.LeMoeda:
                        sComando = "LeMoeda";
                        sParam = "NomeDadoMonetario";
                        sValor = "ValorMoeda";
                        break;
                    case DTGCmd.LeIndicador:
                        sComando = "LeIndicador";
                        sParam = "NomeIndicador";
                        sValor = "ValorTextoIndicador";
                        break;
                }
                // The buffer holds 101 characters and the driver is given 100 as its limit. A
                // failed command or an exception yields an empty value, never an error.
                StringBuilder Campo = new StringBuilder(101);
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Each read replaces the parameter list, so a LeDTG call placed between another
                // command's AdicionaParam and ExecutaComando wipes that command's parameters and
                // leaves NomeInteiro, NomeData or a similar name in their place.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, sParam, Param, 7);
                int ret = DataregisNative.DLLG2_ExecutaComando(Ihandle, sComando);
                // The 100 ms pauses around each read give the printer time between commands. Every
                // LeDTG call takes at least 100 ms, and 200 ms when it succeeds.
                Thread.Sleep(100);
                // Example: on a printer that does not answer, ExecutaComando returns 0 or less,
                // the empty ConvertValue below is returned after one 100 ms pause, and
                // TipoDocEmEmissao turns it into ERRO, -1.
                if (ret > 0)
                {
                    DataregisNative.DLLG2_Retorno(Ihandle, 0, sValor, 100, Campo, 100);
                    Thread.Sleep(100);
                    // Campo holds whatever text the driver wrote into the buffer; it is not
                    // trimmed or checked here before conversion.
                    return new ConvertValue(Campo.ToString());
                }
                else
                {
                    return new ConvertValue("");
                }

            }
            catch
            {
                return new ConvertValue("");
            }

        }

        private decimal TotalDiaTroco()
        {
            return LeDTG(DTGCmd.LeMoeda, "TotalDiaTroco").ToDecimal();
        }
        /// <summary>
        /// Supplies both the TotalBrutoDocumento and the StatusMFD answers in KCMS_LerValor.
        /// </summary>
        private decimal TotalDocBruto()
        {
            return LeDTG(DTGCmd.LeMoeda, "TotalDocBruto").ToDecimal();
        }
        /// <summary>
        /// Reads the DocumentoAberto indicator. KCMS_LerStatus uses it for the fiscal status, and
        /// Emite_Comprovante_Nao_Fiscal uses it to decide whether a blocking document must be
        /// closed before a retry.
        /// </summary>
        private bool CupomAberto()
        {
            return LeDTG(DTGCmd.LeIndicador, "DocumentoAberto").ToBool();

        }
        /// <summary>
        /// Used by the timeout branch of RetornoDataRegis and by Emite_Comprovante_Nao_Fiscal; both
        /// compare the number with _tipo_documento members.
        /// </summary>
        private int TipoDocEmEmissao()
        {
            ConvertValue Tp = LeDTG(DTGCmd.LeInteiro, "TipoDocEmEmissao");
            // An empty answer means the device did not reply, and it becomes -1. Code 0 means no
            // document is in emission.
            if (Tp.ToString() != string.Empty)
                return Tp.ToInt();
            else
                return (int)_tipo_documento.ERRO;
        }
        /// <summary>
        /// Gives Emite_Comprovante_Nao_Fiscal the highest item index to cancel when a non-fiscal
        /// entry receipt will not close.
        /// </summary>
        private int ContadorDocUltimoItemVendido()
        {
            return LeDTG(DTGCmd.LeInteiro, "ContadorDocUltimoItemVendido").ToInt();
        }
        /// <summary>
        /// Reads the SemPapel indicator; it is called only from the timeout branch of
        /// RetornoDataRegis, to add a paper message.
        /// </summary>
        private bool SemPapel()
        {
            return LeDTG(DTGCmd.LeIndicador, "SemPapel").ToBool();
        }
        /// <summary>
        /// Opens the driver on the given port and checks the link with a query before accepting it.
        /// Returns true only when the DLL file is found, the driver gives a handle of 0 or more,
        /// the first query succeeds and the timeout is set. Later driver commands use the Ihandle
        /// set here.
        /// </summary>
        public override bool KCMS_AbrirPorta(string porta)
        {
            try
            {
                // Stored before any check, so KCMS_Nfp sees this port even after a failed open.
                PortaCom = porta;
                bool retu = false;
                // The native driver DLL must be in the current working directory, not merely
                // beside the executable.
                if (!File.Exists(Directory.GetCurrentDirectory() + "\\DLLG2_Dataregis.dll"))
                {
                    this.ExibeErro("Ausência da DLL do ECF");
                    retu = false;
                }
                else
                {
                    // A negative handle means the driver did not start on this port and goes to
                    // the no-communication branch below.
                    Ihandle = DataregisNative.DLLG2_IniciaDriver(porta);
                    if (Ihandle >= 0)
                    {

                        // The first status query runs with messages suppressed. When it fails, one
                        // readable "no communication" message is logged and the handle is
                        // released.
                        if (RetornoDataRegis("DLLG2_TotalRetornos", DataregisNative.DLLG2_TotalRetornos(Ihandle), true))
                        {
                            retu = true;
                        }
                        else
                        {
                            this.ExibeErro("PDV sem comunicação com o ECF! \n Verifique se o ECF está ligado.");
                            retu = false;


                            // Closes the handle just obtained. A failure to close is rethrown to
                            // the outer handler, which logs "Erro ao Abrir a Porta" and returns
                            // false, skipping the driver log setup below. Ihandle keeps its value
                            // after this close.
                            try
                            {
                                this.KCMS_FecharPorta(Ihandle);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                    else
                    {
                        this.ExibeErro("PDV sem comunicação com o ECF! \n Verifique se o ECF está ligado.");
                        retu = false;
                    }
                }
                // On failure, driver file logging is switched on when the parameter asks for it,
                // writing to LOGS\LogDataregis.log under the current directory, which is created
                // if missing. The timeout below is set only after a successful open.
                if (!retu)
                {
                    if (PdvParam.PdvParam.LogDataRegis)
                    {

                        string dir = Directory.GetCurrentDirectory() + "\\LOGS";
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        DataregisNative.DLLG2_SetaArquivoLog(dir + "\\LogDataregis.log");
                    }
                    return false;
                }
                // The driver timeout is 40.
                DataregisNative.DLLG2_DefineTimeout(Ihandle, 40);


                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir a Porta " + porta);
            }
            return false;
        }
        /// <summary>
        /// Ignores Port and closes the handle stored by KCMS_AbrirPorta. A driver result of 0 or
        /// more counts as success; an exception is logged and gives false.
        /// </summary>
        public override bool KCMS_FecharPorta(string Port)
        {
            try
            {
                return DataregisNative.DLLG2_EncerraDriver(Ihandle) >= 0;
            }
            catch
            {
                this.ExibeErro("Erro ao Desconectar ECF!");
            }
            return false;
        }
        /// <summary>
        /// Closes the handle passed in rather than the stored one. KCMS_AbrirPorta uses it to
        /// release a handle whose first query failed.
        /// </summary>
        public virtual bool KCMS_FecharPorta(int PortHandler)
        {
            try
            {
                return DataregisNative.DLLG2_EncerraDriver(PortHandler) >= 0;
            }
            catch
            {
                this.ExibeErro("Erro ao Desconectar ECF!");
            }
            return false;
        }
        /// <summary>
        /// Reads the Indicadores integer first for every status kind, so each call sends at least
        /// one device command even for kinds that ignore the flags. When that read fails, false is
        /// returned whatever Status asks for.
        /// </summary>
        public override bool KCMS_LerStatus(IT_ABS.DLL_IMP._Status Status, ref IT_ABS.DLL_IMP._RetornoStatus RetornoStatus)
        {
            try
            {
                StringBuilder Campo = new StringBuilder(50);
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeInteiro", "Indicadores", 7);
                // The same LeInteiro read that LeDTG performs, done inline so the return value
                // passes through RetornoDataRegis and a failure is logged.
                int ret = DataregisNative.DLLG2_ExecutaComando(Ihandle, "LeInteiro");
                if (ret > 0)
                {
                    // A failed read of the return value fails the whole status call. An empty
                    // return field leaves RetornoStatus unchanged and still returns true.
                    if (RetornoDataRegis("DLLG2_Retorno", DataregisNative.DLLG2_Retorno(Ihandle, 0, "ValorInteiro", 100, Campo, 50)))
                    {
                        if (Campo.ToString().Trim() != "")
                        {
                            // Text that is not a whole number makes Convert.ToInt32 throw; the
                            // catch below logs "Erro ao ler o Status da Impressora" and returns
                            // false.
                            VerificaFlags(Convert.ToInt32(Campo.ToString().Trim()));
                            if (Status == IT_ABS.DLL_IMP._Status.FiscalStatus)
                            {
                                // CupomAberto runs another LeDTG on the handle, adding 100 to 200
                                // ms to a fiscal status call.
                                if (this.CupomAberto())
                                {
                                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.CupomAberto;
                                }
                                else
                                {
                                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.SemErro;
                                }
                            }
                            else if (Status == IT_ABS.DLL_IMP._Status.ECFStatus)
                            {
                                // situacaoLog[7] is the 128 bit of the indicator word. When it is
                                // set the printer is reported as off.
                                if (situacaoLog[7])
                                {
                                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.ECFDesligada;
                                }
                                else
                                {
                                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.ECFLigada;
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                // DrawerStatus always reports the drawer as open, and PaperStatus always reports
                // no error, whatever the indicator word contains. Any other status is not read
                // and returns false.
                if (Status == IT_ABS.DLL_IMP._Status.DrawerStatus)
                {
                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.GavetaAberta;
                }
                else if (Status == IT_ABS.DLL_IMP._Status.PaperStatus)
                {
                    RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.SemErro;
                }
                else if (Status != IT_ABS.DLL_IMP._Status.FiscalStatus && Status != IT_ABS.DLL_IMP._Status.ECFStatus)
                    return false;
                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao ler o Status da Impressora");
            }
            return false;
        }
        public override bool KCMS_LerValor(IT_ABS.DLL_IMP._TipoValor TipoValor, ref decimal Valor)
        {
            try
            {
                // TotalBrutoDocumento and StatusMFD return the document gross total. Any other
                // type leaves Valor unchanged and returns false.
                if (TipoValor == IT_ABS.DLL_IMP._TipoValor.COO)
                {
                    // COO is read with LeInteiro and widened to decimal here; KCMS_AbrirCupom and
                    // KCMS_CancelarCupom convert it back to int and fall back to 0 when it does
                    // not fit.
                    Valor = LeDTG(DTGCmd.LeInteiro, "COO").ToDecimal();
                }
                else if (TipoValor == IT_ABS.DLL_IMP._TipoValor.TotalBrutoDocumento)
                {
                    Valor = this.TotalDocBruto();
                }

                else if (TipoValor == IT_ABS.DLL_IMP._TipoValor.StatusMFD)
                {
                    Valor = this.TotalDocBruto();
                }
                else
                    return false;

                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao Ler Valores da Impressora");
                return false;
            }
        }

        public override bool KCMS_AbrirGaveta()
        {
            try
            {

                _RetornoStatus StatusGaveta = _RetornoStatus.SemErro;

                if (this.KCMS_LerStatus(_Status.DrawerStatus, ref StatusGaveta))
                {

                    // The drawer status read above is always GavetaAberta, so the drawer is pulsed
                    // for 1000 every time. If the status read fails, it is pulsed too.
                    if (StatusGaveta == _RetornoStatus.GavetaAberta)
                    {
                        DataregisNative.DLLG2_LimpaParams(Ihandle);
                        DataregisNative.DLLG2_AdicionaParam(Ihandle, "TempoAcionamentoGaveta", "1000", 4);
                        return RetornoDataRegis("AbreGaveta", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreGaveta"));
                    }

                }
                else
                {
                    DataregisNative.DLLG2_LimpaParams(Ihandle);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "TempoAcionamentoGaveta", "1000", 4);
                    return RetornoDataRegis("AbreGaveta", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreGaveta"));
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir a Gaveta");
            }
            return false;
        }
        /// <summary>
        /// Has no try block, unlike KCMS_LerStatus, so non-numeric indicator text throws to the
        /// caller. statusPapel is set whenever text came back, even when RetornoDataRegis judged
        /// the read a failure, and the return value reflects only that judgment. When the LeInteiro
        /// command fails, statusPapel is left unchanged and false is returned.
        /// </summary>
        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            StringBuilder Campo = new StringBuilder(50);
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeInteiro", "Indicadores", 7);
            int ret = DataregisNative.DLLG2_ExecutaComando(Ihandle, "LeInteiro");
            bool retu = false;
            if (ret > 0)
            {
                retu = (RetornoDataRegis("VerificaPapel", DataregisNative.DLLG2_Retorno(Ihandle, 0, "ValorInteiro", 100, Campo, 50)));
                // Example: an indicator of 256 sets situacaoLog[6] and reports paper present,
                // while 128 alone leaves it clear and reports paper absent.
                if (Campo.ToString().Trim() != "")
                {
                    VerificaFlags(Convert.ToInt32(Campo.ToString().Trim()));
                    // situacaoLog[6] is the 256 bit of the indicator word. When it is set paper is
                    // reported present, when it is clear paper is reported absent.
                    if (situacaoLog[6])
                    {
                        statusPapel = _RetornoStatus.PAPEL_PRESENTE;
                    }
                    else
                    {
                        statusPapel = _RetornoStatus.PAPEL_AUSENTE;
                    }
                }
            }
            return retu;
        }

        /// <summary>
        /// Called by KCMS_FecharCupom before closing; its true result tells that method to leave
        /// out the promotional text. When the consumer data was already sent and cleared by
        /// KCMS_AbrirCupom, it returns false without sending anything.
        /// </summary>
        public bool IdentificaConsumidor()
        {
            try
            {
                // Runs only when both CPF/CNPJ and name are set. The stored consumer is cleared
                // before the command runs, so a failed identification is not retried.
                if (this.Consumidor.Cpf_Cnpj != "" && this.Consumidor.Nome != "")
                {
                    DataregisNative.DLLG2_LimpaParams(Ihandle);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "IdConsumidor", ConvertValue.ToString(this.Consumidor.Cpf_Cnpj, 29), 7);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeConsumidor", ConvertValue.ToString(this.Consumidor.Nome, 30), 7);
                    this.Consumidor.Cpf_Cnpj = "";
                    this.Consumidor.Nome = "";
                    bool retu = RetornoDataRegis("IdentificaConsumidor", DataregisNative.DLLG2_ExecutaComando(Ihandle, "IdentificaConsumidor"));

                    return retu;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Stores the consumer with an empty address; nothing reaches the printer until a receipt
        /// is opened or closed.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            return this.KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }
        /// <summary>
        /// Opens a fiscal receipt and reports its number through NrCupom. Once the receipt is open,
        /// the result is that of the COO read. When opening fails, false is returned and NrCupom
        /// keeps its value.
        /// </summary>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            try
            {
                decimal nr = 0;
                // Cleared before the optional consumer parameters, so the open command carries
                // only those or nothing.
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Consumer data is attached to the opening command. It is cleared only when the
                // receipt opens, so after a failed open it stays for the next attempt.
                if (this.Consumidor.Cpf_Cnpj != "" && this.Consumidor.Nome != "")
                {
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "IdConsumidor", ConvertValue.ToString(this.Consumidor.Cpf_Cnpj, 29), 7);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeConsumidor", ConvertValue.ToString(this.Consumidor.Nome, 30), 7);
                }

                if (RetornoDataRegis("AbreCupomFiscal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreCupomFiscal")))
                {
                    this.Consumidor.Cpf_Cnpj = "";
                    this.Consumidor.Nome = "";
                    // The receipt number is the current COO. Values outside the int range become
                    // 0.
                    bool retu = KCMS_LerValor(_TipoValor.COO, ref nr);
                    try
                    {
                        NrCupom = Convert.ToInt32(nr);
                    }
                    catch
                    {
                        NrCupom = 0;
                    }
                    return retu;
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Abrir o Cupom");
            }
            return false;
        }


        /// <summary>
        /// Opens a non-fiscal receipt with no parameters. Emite_Comprovante_Nao_Fiscal and
        /// KCMS_AbrirRecebimentoNaoFiscal rely on its RetornoDataRegis result to decide whether to
        /// continue.
        /// </summary>
        private bool Abre_Cupom_Nao_Fiscal()
        {
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            return RetornoDataRegis("AbreCupomNaoFiscal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreCupomNaoFiscal"));

        }
        /// <summary>
        /// Adds one non-fiscal line: cod_operacao picks the device totalizer and val_operacao is
        /// sent as given, so the caller decides the number format.
        /// </summary>
        private bool Emite_Item_Nao_Fiscal(string cod_operacao, string val_operacao)
        {
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodNaoFiscal", cod_operacao, 4);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "Valor", val_operacao, 10);
            return RetornoDataRegis("EmiteItemNaoFiscal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EmiteItemNaoFiscal"));
        }
        /// <summary>
        /// Pays with meio code "0" for the whole given value. This overload writes the code as "0",
        /// while RetFormaPGTO produces two-digit codes such as "00".
        /// </summary>
        private bool Paga_Cupom(string val_operacao)
        {
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodMeioPagamento", "0", 4);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "Valor", val_operacao, 10);
            return RetornoDataRegis("PagaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "PagaCupom"));
        }
        /// <summary>
        /// Pays by method name instead of code, for callers that know the payment method's
        /// description rather than its device index.
        /// </summary>
        private bool Paga_Cupom(string val_operacao, string formaPgto)
        {
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeMeioPagamento", formaPgto, 7);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "Valor", val_operacao, 10);

            return RetornoDataRegis("PagaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "PagaCupom"));
        }
        /// <summary>
        /// Closes the open document with an empty parameter list, so no operator or promotional
        /// text goes with it.
        /// </summary>
        private bool Encerra_Documento()
        {
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            return RetornoDataRegis("EncerraDocumento", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento"));
        }
        private bool Cancela_Item_Nao_Fiscal()
        {
            return Cancela_Item_Nao_Fiscal(0);
        }
        /// <summary>
        /// NumItem is sent as plain decimal text. Failures are not logged, and the loop in
        /// Emite_Comprovante_Nao_Fiscal ignores the result.
        /// </summary>
        private bool Cancela_Item_Nao_Fiscal(int indice_item)
        {
            string nr = indice_item.ToString();
            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "NumItem", nr, 10);
            return RetornoDataRegis("CancelaItemNaoFiscal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "CancelaItemNaoFiscal"), true);

        }
        private bool CancelaCupom()
        {
            return CancelaCupom(false);
        }
        /// <summary>
        /// Sends CancelaCupom without clearing the parameter list, so whatever the previous command
        /// left in the list goes with it.
        /// </summary>
        private bool CancelaCupom(bool supress)
        {
            return RetornoDataRegis("CancelaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "CancelaCupom"), supress);

        }
        /// <summary>
        /// Issues a whole non-fiscal receipt (open, one item, optional payment, close) for a
        /// withdrawal, supply or voucher. Codigo becomes CodNaoFiscal through its enum number, so
        /// SANGRIA sends "1". When the open fails and a document is still open, the method closes
        /// or cancels that document and calls itself again.
        /// </summary>
        private bool Emite_Comprovante_Nao_Fiscal(_tipo_comprovante Codigo, Decimal Valor)
        {
            bool Retorno = false;
            // Valor.ToString() uses the current culture, so the decimal separator can be a comma.
            // The callers that format amounts themselves use "0.00".
            string aux = Valor.ToString();
            string codigo = ((int)Codigo).ToString();
            string formaPGTO = ((int)_forma_pagamento.DINHEIRO).ToString();
            // Opening comes first: the item, payment and close below are sent only after the open
            // was accepted.
            if (this.Abre_Cupom_Nao_Fiscal())
            {
                // Example: KCMS_Suprimento(25) sends CodNaoFiscal "2" and Valor "25", pays "25"
                // with meio 0 and closes the document.
                if (this.Emite_Item_Nao_Fiscal(codigo, aux))
                {
                    Retorno = true;
                    // A withdrawal (SANGRIA) is closed without a payment line. The other receipt
                    // types are paid with meio 0 for the full value, and the result of that
                    // payment is not checked.
                    if (Codigo != _tipo_comprovante.SANGRIA)
                    {
                        this.Paga_Cupom(aux);
                    }
                }
                else
                {
                    Retorno = false;
                }

                // The document is closed either way, and Retorno is true only when the item was
                // accepted and the document closed.
                Retorno &= this.Encerra_Documento();
            }
            else
            {
                // Path taken when the non-fiscal receipt could not be opened. If a document is
                // still open, it is closed and cancelled, and the whole receipt is retried by
                // calling this method again, whose result is returned.
                if (CupomAberto())
                {
                    // CUPOM_NAO_FISCAL_ENTRADA is 5. For this type a failed close leads to
                    // cancelling its items one by one before another close.
                    if (TipoDocEmEmissao() == (int)_tipo_documento.CUPOM_NAO_FISCAL_ENTRADA)
                    {
                        if (this.Encerra_Documento())
                        {
                            // The cancel follows a successful close, using the empty list that
                            // EncerraDocumento left, and its result is ignored before the retry.
                            CancelaCupom();
                            Retorno = Emite_Comprovante_Nao_Fiscal(Codigo, Valor);
                        }
                        else
                        {
                            // Reached only when the open document is a non-fiscal entry receipt
                            // that refused to close.
                            int min = 0;
                            int max = ContadorDocUltimoItemVendido();
                            while (min <= max)
                            {
                                // Cancels the non-fiscal items from the last counter value down to
                                // index 0. With max = 3 the indices sent are 3, 2, 1 and 0. The
                                // cancels are sent with suppressed messages and their results are
                                // ignored.
                                Cancela_Item_Nao_Fiscal(max - min);
                                min++;
                            }
                            if (this.Encerra_Documento())
                            {
                                CancelaCupom();
                                Retorno = Emite_Comprovante_Nao_Fiscal(Codigo, Valor);
                            }
                            else
                            {
                                // When the second close also fails, the error is logged, nothing
                                // is retried and Retorno stays false.
                                this.ExibeErro("PDV sem comunicação com o ECF! \n Verifique se o ECF está ligado.");
                            }
                        }
                    }
                    else
                    {
                        // Any other open document type gets a single close attempt before the
                        // retry.
                        if (this.Encerra_Documento())
                        {
                            CancelaCupom();
                            Retorno = Emite_Comprovante_Nao_Fiscal(Codigo, Valor);
                        }
                        else
                        {
                            this.ExibeErro("PDV sem comunicação com o ECF! \n Verifique se o ECF está ligado.");
                        }
                    }
                }
            }
            // False here also covers the case where the open failed and no document was reported
            // open; nothing is retried then, and only RetornoDataRegis has logged the failure.
            return Retorno;
        }


        /// <summary>
        /// Any Tipo_Acresc_Desc other than "%" selects ValorAcrescimo, so "$" and unexpected text
        /// both send an absolute amount. Example: "%" with "-10" sends ValorPercentual "-10".
        /// </summary>
        private bool Acresce_Sub_total(bool cancelar, string valorVariacao, string Tipo_Acresc_Desc)
        {
            string param = Tipo_Acresc_Desc == "%" ? "ValorPercentual" : "ValorAcrescimo";

            DataregisNative.DLLG2_LimpaParams(Ihandle);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, "Cancelar", "false", 0);
            DataregisNative.DLLG2_AdicionaParam(Ihandle, param, valorVariacao, 10);
            return RetornoDataRegis("AcresceSubtotal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AcresceSubtotal"));
        }



        /// <summary>
        /// Exceptions from the whole receipt sequence, retries included, end here as a logged error
        /// and false.
        /// </summary>
        public override bool KCMS_Sangria(decimal Valor)
        {
            try
            {
                return Emite_Comprovante_Nao_Fiscal(_tipo_comprovante.SANGRIA, Valor);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Sangria");
            }
            return false;
        }

        /// <summary>
        /// Same sequence as KCMS_Sangria, with CodNaoFiscal 2 and a payment line for the full
        /// amount before closing.
        /// </summary>
        public override bool KCMS_Suprimento(decimal Valor)
        {
            try
            {
                return Emite_Comprovante_Nao_Fiscal(_tipo_comprovante.SUPRIMENTO, Valor);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir um Suprimento");
            }
            return false;
        }

        /// <summary>
        /// Uses CodNaoFiscal 3 and pays like a supply receipt; on an exception it logs the same
        /// text as KCMS_Suprimento.
        /// </summary>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            try
            {
                return Emite_Comprovante_Nao_Fiscal(_tipo_comprovante.CONTRAVALE, Valor);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir um Suprimento");
            }
            return false;
        }

        /// <summary>
        /// Sells one item on the open fiscal receipt. The rate code goes through RetAliquota, the
        /// department is always "0", the price uses "0.00" and the quantity the culture's default
        /// format, and VlrAdicional is not sent. Example: "TB", price 2.5 and quantity 3 send
        /// CodAliquota "01", PrecoUnitario "2.50" ("2,50" under a comma culture) and Quantidade
        /// "3".
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
        {
            try
            {
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodAliquota", this.RetAliquota(Aliquota), 4);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodDepartamento", "0", 4);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodProduto", ConvertValue.ToString(Codigo, 13), 7);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "NomeProduto", Descricao, 7);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "PrecoUnitario", VlrUntario.ToString("0.00"), 6);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Quantidade", Qtde.ToString(), 6);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Unidade", Unidade, 7);
                return RetornoDataRegis("VendaDeItem", DataregisNative.DLLG2_ExecutaComando(Ihandle, "VendaDeItem"));

            }
            catch
            {
                this.ExibeErro("Erro ao Vender um Item");
            }
            return false;
        }

        /// <summary>
        /// Cancels a sold item by the number the caller gives, sent as plain decimal text; a
        /// rejected number is logged through RetornoDataRegis.
        /// </summary>
        public override bool KCMS_CancelarItem(int NrItem)
        {
            try
            {
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "NumItem", NrItem.ToString(), 4);
                return RetornoDataRegis("CancelaItemFiscal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "CancelaItemFiscal"));
            }
            catch
            {
                this.ExibeErro("Erro ao Cancelar o Item");
            }
            return false;
        }

        /// <summary>
        /// Cancels the current receipt instead of closing it and clears the stored consumer
        /// address, so no address carries over to the next sale.
        /// </summary>
        public override bool KCMS_FechamentoEspecial()
        {
            try
            {

                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // A blank Operador is sent with the cancel. Success is then reported through the
                // paper advance.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Operador", " ", 7);
                this.Consumidor.Endereco = "";
                if (RetornoDataRegis("CancelaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "CancelaCupom")))
                {
                    return this.Avanca();
                }
            }
            catch
            {
                this.ExibeErro("Não foi possível encerrar o cupom");
            }
            return false;
        }
        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            try
            {
                // The purchase total is kept for later, and only a nonzero extra amount sends a
                // subtotal increase. The increase is formatted with the current culture, not
                // "0.00".
                this.UltimoPGTO.VlrCompra = VlrCompra;
                if (VlrAdicional != 0)
                {
                    DataregisNative.DLLG2_LimpaParams(Ihandle);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "Cancelar", "0", 10);
                    string xvalor = VlrAdicional.ToString();
                    // The amount follows the culture's default format, so 1.5 goes out as "1.5" or
                    // "1,5" depending on the machine.
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "ValorAcrescimo", VlrAdicional.ToString(), 6);
                    return RetornoDataRegis("AcresceSubtotal", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AcresceSubtotal"));
                }
                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao totalizar os valores do cupom");
            }
            return false;
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            try
            {
                // The method and amount of the most recent payment are kept, because the linked
                // card receipt later opens against that same method and value.
                this.UltimoPGTO.CodForma = FormaPGTO;
                this.UltimoPGTO.VlrUltimaForma = VlrPago;

                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Example: FormaPGTO 3 with 50 sends CodMeioPagamento "01" and Valor "50.00"
                // ("50,00" under a comma culture). UltimoPGTO is updated before the command runs,
                // so a rejected payment still becomes the last payment.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodMeioPagamento", this.RetFormaPGTO(FormaPGTO), 4);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Valor", VlrPago.ToString("0.00"), 6);
                return RetornoDataRegis("PagaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "PagaCupom"));
            }
            catch
            {
                this.ExibeErro("Erro ao inserir um valor no cupom");
            }
            return false;
        }

        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            try
            {
                // TextoPromocional is sent only when the consumer was not identified here, because
                // retu is false exactly in that case. The text is at most 384 characters, eight
                // lines of 48.
                bool retu = this.IdentificaConsumidor();
                // The text from the base class's KCMS_getInfoSup starts the promotional block, and
                // the messages are appended after it.
                string infSup = base.KCMS_getInfoSup();
                this.Consumidor.Endereco = "";
                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    try
                    {
                        // Each promotional message is appended at its 48-character width. A
                        // message that throws is skipped.
                        infSup += ConvertValue.ToString(MensagemPromocional[i].ToString(), 48);
                    }
                    catch
                    {

                    }
                }
                // Example: 100 characters of base text plus six 48-character messages make 388
                // characters, cut to the first 384, which drops the end of the last message.
                infSup = this.SetTamanho(infSup, 384);
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                if (retu == false && infSup != "")
                {
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "TextoPromocional", infSup, 7);
                }
                // The receipt closes with the promotional text when it was added; the paper then
                // advances, and false from either step is the result.
                if (RetornoDataRegis("EncerraDocumento", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento")))
                {
                    return this.Avanca();
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Fechar o Cupom");
            }
            return false;
        }

        public override bool KCMS_CancelarCupom()
        {
            try
            {
                // The linked credit/debit receipt for the current COO is reversed first, and its
                // result is ignored. EncerraDocumento then runs with the COO parameter still
                // loaded, and only the final CancelaCupom decides the outcome.
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                this.Consumidor.Endereco = "";
                int nrcupom = 0;
                decimal nrc = 0;
                bool retu = this.KCMS_LerValor(_TipoValor.COO, ref nrc);
                try
                {
                    // A COO outside the int range becomes 0 and is sent as "0".
                    nrcupom = Convert.ToInt32(nrc);
                }
                catch
                {
                    nrcupom = 0;
                }
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "COO", nrcupom.ToString(), 4);
                DataregisNative.DLLG2_ExecutaComando(Ihandle, "EstornaCreditoDebito");
                
                bool cupomEncerrado = RetornoDataRegis("EncerraDocumento", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento"));
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Operador", " ", 7);
                if (RetornoDataRegis("CancelaCupom", DataregisNative.DLLG2_ExecutaComando(Ihandle, "CancelaCupom")))
                {
                    return this.Avanca();
                }
            }
            catch
            {
                this.ExibeErro("Erro ao Cancelar o Cupom");
            }
            return false;
        }


        /// <summary>
        /// Prints the body of a linked or management document that is already open and then closes
        /// it with operator "KCMS". nrCupom is not read. The result is true only when the close
        /// succeeds; the advance result does not count.
        /// </summary>
        private bool EmitirCorpoDocVinculado(List<string> linhas, int nrCupom)
        {

            try
            {

                // Pause before the first print command, after the caller opened the document.
                Thread.Sleep(100);
                string corpo = "";
                // The first batch holds indices 0 to 8, nine lines, and later batches hold eight
                // each. Example: 20 lines go out as indices 0 to 8, 9 to 16, then 17 to 19 from
                // the loop below.
                for (int i = 0; i < linhas.Count; i++)
                {
                    // Null and empty entries add no text, yet they still count toward the batch
                    // positions.
                    if (linhas[i] != null)
                    {
                        if (linhas[i].ToString() != "")
                        {
                            string aux = linhas[i].ToString() + '\r' + '\n';
                            // Each line keeps its CRLF and is then cut to 48 characters, so the
                            // CRLF itself falls off a line of 47 characters or more. Example: a
                            // 50-character line becomes its first 48 characters with no line
                            // break.
                            if (aux.Length > 48)
                            {
                                aux = aux.Substring(0, 48);
                            }
                            corpo += aux;
                        }
                    }
                    // The text built so far is sent to the printer after lines 8, 16, 24, 32 and
                    // 40. Lines after line 40 go out in the loop below.
                    if (i == 8 || i == 16 || i == 24 || i == 32 || i == 40)
                    {

                        DataregisNative.DLLG2_LimpaParams(Ihandle);
                        DataregisNative.DLLG2_AdicionaParam(Ihandle, "TextoLivre", corpo, 7);

                        // A rejected ImprimeTexto stops further printing, but the document is
                        // still closed below.
                        if (!RetornoDataRegis("ImprimeTexto", DataregisNative.DLLG2_ExecutaComando(Ihandle, "ImprimeTexto")))
                        {
                            break;
                        }
                        Thread.Sleep(100);
                        corpo = "";

                    }

                }
                // After a rejected send in the loop above, the text that failed is offered once
                // more here, and the lines that followed it are not added.
                while (corpo != "")
                {
                    string aux2 = "";

                    // Remaining text is sent in pieces of at most 480 characters, ten lines of 48.
                    // Example: 1000 characters go out as 480, 480 and 40.
                    if (corpo.Length > 480)
                    {
                        aux2 = corpo.Substring(0, 480);
                        corpo = corpo.Remove(0, 480);
                    }
                    else
                    {
                        aux2 = corpo;
                        corpo = "";
                    }
                    DataregisNative.DLLG2_LimpaParams(Ihandle);
                    DataregisNative.DLLG2_AdicionaParam(Ihandle, "TextoLivre", aux2, 7);
                    if (!RetornoDataRegis("ImprimeTexto", DataregisNative.DLLG2_ExecutaComando(Ihandle, "ImprimeTexto")))
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Closing names the operator "KCMS". The pauses around the advance give the
                // printer time between commands.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Operador", "KCMS", 7);
                if (RetornoDataRegis("EncerraDocumento", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EncerraDocumento")))
                {
                    Thread.Sleep(100);
                    this.Avanca();
                    Thread.Sleep(100);
                    return true;

                }

            }
            catch (Exception)
            {
                this.ExibeErro("Erro ao Emitir documento vinculado");
            }
            return false;
        }

        private bool EmitirDocVinculado(List<string> linhas, int nrCupom)
        {
            try
            {
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // Uses the last payment recorded by KCMS_PagandoCupom. If none was made this
                // session, the default struct gives method "00" and value 0.00.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodMeioPagamento", "" + this.RetFormaPGTO(this.UltimoPGTO.CodForma), 4);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Valor", this.UltimoPGTO.VlrUltimaForma.ToString("0.00"), 6);
                if (RetornoDataRegis("AbreCreditoDebito", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreCreditoDebito")))
                {
                    // The body gets 0 as its number; nrCupom is not passed on.
                    return this.EmitirCorpoDocVinculado(linhas, 0);
                }

            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Documento Vinculado");
            }
            return false;
        }

        /// <summary>
        /// Opens management report Posicao, sent with "00", then prints Linhas with the same
        /// batching as linked receipts. Example: Posicao 3 sends CodGerencial "03", and 100 prints
        /// as "100".
        /// </summary>
        public bool EmitirRelatorio(List<string> Linhas, int Posicao)
        {
            try
            {
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "CodGerencial", Posicao.ToString("00"), 4);
                if (RetornoDataRegis("AbreGerencial", DataregisNative.DLLG2_ExecutaComando(Ihandle, "AbreGerencial")))
                {
                    return this.EmitirCorpoDocVinculado(Linhas, Posicao);
                }

            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Relatório Gerencial");
            }
            return false;
        }



        /// <summary>
        /// Uses one instalment as the default.
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            return this.KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// NrParcelas and nrCupom do not change the document: the linked receipt always uses the
        /// last recorded payment.
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> linhas, int nrCupom, int NrParcelas)
        {

            try
            {
                return this.EmitirDocVinculado(linhas, nrCupom);
            }
            catch
            {
                this.ExibeErro("Erro ao emitir o Documento Vinculado");
            }
            return false;
        }

        /// <summary>
        /// Always opens management report 0.
        /// </summary>
        public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
        {
            try
            {
                return this.EmitirRelatorio(Linhas, 0);
            }
            catch
            {
                this.ExibeErro("Erro ao Emitir o Relatório Vinculado");
            }
            return false;
        }

        /// <summary>
        /// C# evaluates the arguments left to right, so the 37 reads run in the listed order, each
        /// through LeDTG with its 100 to 200 ms pauses; a full map takes at least 3.7 seconds. A
        /// value that fails to read arrives as the conversion of empty text, and the result is what
        /// PreencheMapaResumo returns.
        /// </summary>
        public override bool KCMS_MapaResumo(ref ClsSerializar.MapaResumo MP)
        {
            try
            {
                return MP.PreencheMapaResumo(

                      this.LeDTG(DTGCmd.LeData, "data").ToDateTime(),
                      this.LeDTG(DTGCmd.LeInteiro, "ECF").ToInt(),
                      this.LeDTG(DTGCmd.LeInteiro, "CRZ").ToInt(),
                      this.LeDTG(DTGCmd.LeInteiro, "CRO").ToInt(),
                      this.LeDTG(DTGCmd.LeInteiro, "COOInicioDia").ToInt(),
                      this.LeDTG(DTGCmd.LeInteiro, "COO").ToInt(),
                      this.LeDTG(DTGCmd.LeInteiro, "CFC").ToInt(),
                      this.LeDTG(DTGCmd.LeMoeda, "GTInicial").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "GT").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaVendaBruta").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaCancelamentosICMS").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaDescontos").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaVendaLiquida").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaIsencaoICMS").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaNaoTributadoICMS").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaSubstituicaoTributariaICMS").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[00]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[01]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[02]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[03]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[04]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[05]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[06]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[07]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[08]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[09]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[10]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[11]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[12]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[13]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[14]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaValorAliquota[15]").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaAcrescimos").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaOperacoesNaoFiscais").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaAcrescimosNaoFiscais").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaDescontosNaoFiscais").ToDecimal(),
                      this.LeDTG(DTGCmd.LeMoeda, "TotalDiaCancelamentosNaoFiscais").ToDecimal());
            }
            catch
            {
                this.ExibeErro("Erro ao exibir o mapa resumo");
            }
            return false;
        }
        public override bool KCMS_LeituraX()
        {
            try
            {
                bool retu = false;
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // The single & makes the paper advance run even when the X reading failed. Success
                // requires both.
                retu = (RetornoDataRegis("EmiteLeituraX", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EmiteLeituraX")) & this.Avanca());
                return retu;

            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Leitura X");
            }
            return false;
        }

        /// <summary>
        /// Does not use the open driver handle; the separate generator receives the port name saved
        /// by KCMS_AbrirPorta and the model string "3202DT".
        /// </summary>
        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            try
            {
                try
                {
                    // Any existing output file is deleted before generation, and a failed delete
                    // is ignored. A return of 0 from the generator means success, and the path is
                    // written to the error log as a notice.
                    if (File.Exists(IT_ABS.Cfg.ArqNfpLocal))
                    {
                        File.Delete(IT_ABS.Cfg.ArqNfpLocal);
                    }
                }
                catch
                {

                }
                // The date is passed as dd/MM/yyyy text.
                int ret = Gera_AtoCotepe1704(PortaCom, "3202DT", IT_ABS.Cfg.ArqNfpLocal,DtMovto.ToString("dd/MM/yyyy"));
                if (ret == 0)
                {
                    this.ExibeErro("Arquivo NFP gerado com sucesso em :" + IT_ABS.Cfg.ArqNfpLocal);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public override bool KCMS_ReducaoZ(DateTime DataHora, ref ClsSerializar.MapaResumo MP)
        {
            try
            {
                // The summary map is filled from the device counters before the Z reduction resets
                // them, and its result is ignored.
                this.KCMS_MapaResumo(ref MP);
                DataregisNative.DLLG2_LimpaParams(Ihandle);
                // DataHora is not sent with the command; only the operator name goes with it.
                DataregisNative.DLLG2_AdicionaParam(Ihandle, "Operador", "KCMS", 7);
                // Like the X reading, the advance runs even when the reduction fails.
                return RetornoDataRegis("EmiteReducaoZ", DataregisNative.DLLG2_ExecutaComando(Ihandle, "EmiteReducaoZ")) & this.Avanca();

            }
            catch
            {
                this.ExibeErro("Erro ao Emitir a Redução Z");
            }
            return false;

        }
        /// <summary>
        /// Returns true without printing anything.
        /// </summary>
        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            return true;
        }
        /// <summary>
        /// Returns true without printing a cheque.
        /// </summary>
        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            return true;
        }
        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            List<string> cLista = new List<string>();
            return cLista;

        }

        /// <summary>
        /// Returns true without sending anything to the printer.
        /// </summary>
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            return true;
        }
        /// <summary>
        /// Returns true without sending anything to the printer.
        /// </summary>
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            return true;
        }

        /// <summary>
        /// Only stores the data. KCMS_AbrirCupom sends it with the opening when CPF/CNPJ and name
        /// are both non-empty; otherwise IdentificaConsumidor can send it at closing. No command
        /// here sends the address, and closing or cancelling clears it.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            try
            {
                this.Consumidor.Nome = RazaoSocial;
                this.Consumidor.Cpf_Cnpj = CNPJ_CPF;
                this.Consumidor.Endereco = Endereco;


                return true;
            }
            catch
            {
                this.ExibeErro("Erro ao identificar o consumidor");
            }
            return false;
        }

        /// <summary>
        /// Opens a non-fiscal receipt for the flow that continues with
        /// KCMS_DescontoAcrescimoRecebimentoNaoFiscal, KCMS_PagarRecebimentoNaoFiscal and
        /// KCMS_FecharRecebimentoNaoFiscal.
        /// </summary>
        public override bool KCMS_AbrirRecebimentoNaoFiscal()
        {
            return this.Abre_Cupom_Nao_Fiscal();
        }
        /// <summary>
        /// The totalizer index becomes CodNaoFiscal and Valor_Recebimento the item amount. The
        /// subtotal change is tried only after the item line was accepted, and a zero change is
        /// still sent.
        /// </summary>
        public override bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, IT_ABS.enmTipoDescontoAcrescimo Acresc_ou_Desc, IT_ABS.enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento)
        {
            // The amount is formatted with the current culture.
            bool retu = this.Emite_Item_Nao_Fiscal(Indice_do_Totalizador_Nao_Fiscal.ToString(), Valor_Recebimento.ToString());
            if (retu)
            {
                // The amount is passed as the value, negative for a discount, and the percent or
                // dollar sign selects the parameter name. Acresce_Sub_total always sends Cancelar
                // "false".
                string aux = (Acresc_ou_Desc == enmTipoDescontoAcrescimo.Desconto ? -Valor_Acresc_Desc : Valor_Acresc_Desc).ToString();
                string aux2 = Tipo_Acresc_Desc == enmTipoValorPercentual.ValorAbsoluto ? "$" : "%";
                retu = this.Acresce_Sub_total(false, aux, aux2);
            }
            return retu;
        }
        /// <summary>
        /// Texto_Livre is not sent. The amount uses the culture's default format, and the method is
        /// named by its description.
        /// </summary>
        public override bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre)
        {
            return this.Paga_Cupom(
                Valor_da_Forma_Pagamento.ToString(),
                Descricao_da_Forma_Pagamento);
        }
        /// <summary>
        /// Mensagem is not sent; the receipt closes with no promotional text and no paper advance.
        /// </summary>
        public override bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem)
        {
            return this.Encerra_Documento();
        }

        /// <summary>
        /// Cancels through CancelaCupom without clearing parameters first, and logs any failure.
        /// </summary>
        public override bool KCMS_CancelarCupomNF()
        {
            return this.CancelaCupom();
        }

        /// <summary>
        /// Values start at 1 and are sent as the CodNaoFiscal of the receipt item, so their order
        /// must match the device's non-fiscal totalizers.
        /// </summary>
        private enum _tipo_comprovante
        {
            SANGRIA = 1,
            SUPRIMENTO,
            CONTRAVALE
        }

        /// <summary>
        /// Numbered 0 to 4 starting at DINHEIRO; these numbers are separate from the caller codes
        /// that RetFormaPGTO translates.
        /// </summary>
        private enum _forma_pagamento
        {
            DINHEIRO,
            CHEQUE,
            CARTAO,
            TICKET,
            OUTROS
        }

        /// <summary>
        /// Because it is a struct held in a field, assigning through this.UltimoPGTO changes the
        /// field itself. Copying it to a local first and assigning there would leave the stored
        /// payment unchanged.
        /// </summary>
        private struct _UltimoPGTO
        {
            private int _CodForma;
            /// <summary>
            /// Set by KCMS_TotalizarCupom; EmitirDocVinculado reads only CodForma and
            /// VlrUltimaForma.
            /// </summary>
            private decimal _VLRCOMPRA;
            private decimal _VlrUltimaForma;
            public int CodForma
            {
                get { return this._CodForma; }
                set { this._CodForma = value; }
            }
            public decimal VlrCompra
            {
                get { return this._VLRCOMPRA; }
                set { this._VLRCOMPRA = value; }
            }
            public decimal VlrUltimaForma
            {
                get { return this._VlrUltimaForma; }
                set { this._VlrUltimaForma = value; }
            }
        }

        /// <summary>
        /// LeDTG handles only LeInteiro, LeData, LeMoeda and LeIndicador. Any other member sends an
        /// empty command name.
        /// </summary>
        private enum DTGCmd
        {
            LeInteiro,
            LeData,
            LeMoeda,
            LeMeioPagamento,
            LeIndicador,
            LeImpressao,
            LeHora,
            LeGerencial,
            LeDepartamento,
            LeAliquota,
            LeNaoFiscal,
            LeTexto

        }

        /// <summary>
        /// The numbering is compared with TipoDocEmEmissao, so the order of members must match the
        /// device codes. CUPOM_NAO_FISCAL_ENTRADA is 5.
        /// </summary>
        private enum _tipo_documento
        {
            /// <summary>
            /// -1 is what TipoDocEmEmissao returns for an empty answer, not a code the device
            /// reports.
            /// </summary>
            ERRO = -1,
            NENHUM = 0,
            LX,
            RZ,
            CUPOM_FISCAL,
            CUPOM_NAO_FISCAL,
            CUPOM_NAO_FISCAL_ENTRADA,
            CUPOM_NAO_FISCAL_SAIDA,
            CUPOM_FISCAL_CANCELADO,
            CUPOM_FISCAL_CANCELAMENTO,
            CUPOM_NAO_FISCAL_CANCELAMENTO,
            CUPOM_ADICIONAL,
            LMF,
            COMPROVANTE_CREDITO_DEBITO,
            COMPROVANTE_VINCULADO,
            COMPROVANTE_NAO_VINCULADO,
            RELATORIO_GERENCIAL,
            ESTORNO_MEIO_PAGTO,
            ESTORNO_COMPROVANTE_CREDITO_DEBITO
        }


    }
}
