/*
 * Holds one order line as a plain data object. The fourteen-argument constructor fills the product
 * fields in one call, while the parameterless one leaves every field at its declared default for
 * callers that set properties one at a time. Each property is a direct get/set over its backing
 * field with no validation or conversion, so calls can come in any order.
 */
using System;
using System.Xml.Serialization;

namespace MobComDataTransfer
{
    public class PedidoItem
    {
        /// <summary>
        /// Copies each argument into its backing field. DataHora, the combo fields, IdPedemais,
        /// Separa_Unidades and Pesavel are not parameters, so they keep their defaults:
        /// DateTime.MinValue, null, 0 or false.
        /// </summary>
        public PedidoItem(string aCodBarra, string aQtde, int aIdMontagem, int[] aObs, string aObsAdd, string aDescricao, int aLugarMesa, string[] aFiltroComSem, decimal aPrecoVenda, decimal aPrecoWeb, bool aProdAux, int aCodProd, string aUnidade, bool aEmbalagem)
        {
            _codBarra = aCodBarra;
            _idMontagem = aIdMontagem;
            // The array reference is stored, not copied, so later changes the caller makes to aObs
            // show through obs; the same holds for aFiltroComSem and Filtrocomsem.
            _obs = aObs;
            _obsAdd = aObsAdd;
            _qtde = aQtde;
            _descricao = aDescricao;
            _lugarMesa = aLugarMesa;
            _filtrocomsem = aFiltroComSem;
            _precovenda = aPrecoVenda;
            _precoweb = aPrecoWeb;
            _prodAux = aProdAux;
            _codProd = aCodProd;
            _unidade = aUnidade;
            _embalagem = aEmbalagem;
        }
        
        /// <summary>
        /// Leaves codBarra, descricao, obsAdd, qtde and unidade as empty strings, obs and
        /// Filtrocomsem as null, and CodProd at -1, so code reading an instance built this way must
        /// allow for null arrays.
        /// </summary>
        public PedidoItem() { }
        
        private DateTime _dataHora;
        public DateTime DataHora
        {
            get { return _dataHora; }
            set { _dataHora = value; }
        }

        private int _idCombo;
        public int IdCombo
        {
            get { return _idCombo; }
            set { _idCombo = value; }
        }

        /// <summary>
        /// Unlike the product strings further down, which start as empty strings, NomeCombo,
        /// ObsCombo and IdPedemais are null until assigned.
        /// </summary>
        private string _nomeCombo;
        public string NomeCombo
        {
            get { return _nomeCombo; }
            set { _nomeCombo = value; }
        }

        private string _obsCombo;
        public string ObsCombo
        {
            get { return _obsCombo; }
            set { _obsCombo = value; }
        }

        private decimal _qtdeCombo;
        public decimal QtdeCombo
        {
            get { return _qtdeCombo; }
            set { _qtdeCombo = value; }
        }

        private string _idPedemais;
        public string IdPedemais
        {
            get { return _idPedemais; }
            set { _idPedemais = value; }
        }        
        
        private string _codBarra = "";
        public string codBarra
        {
            get { return _codBarra; }
            set { _codBarra = value; }
        }

        private string _descricao = "";
        public string descricao
        {
            get { return _descricao; }
            set { _descricao = value; }
        }

        private int[] _obs = null;
        public int[] obs
        {
            get { return _obs; }
            set { _obs = value; }
        }

        private string _obsAdd = "";
        public string obsAdd
        {
            get { return _obsAdd; }
            set { _obsAdd = value; }
        }
        
        /// <summary>
        /// The quantity is kept as text and never parsed here, whereas QtdeCombo is a decimal; any
        /// numeric conversion is left to the code that reads it.
        /// </summary>
        private string _qtde = "";
        public string qtde
        {
            get { return _qtde; }
            set { _qtde = value; }
        }

        private int _idMontagem = 0;
        public int idMontagem
        {
            get { return _idMontagem; }
            set { _idMontagem = value; }
        }

        private int _lugarMesa = 0;
        public int LugarMesa
        {
            get { return _lugarMesa; }
            set { _lugarMesa = value; }
        }

        private string[] _filtrocomsem = null;
        public string[] Filtrocomsem
        {
            get { return _filtrocomsem; }
            set { _filtrocomsem = value; }
        }

        private decimal _precovenda = 0;
        public decimal PrecoVenda
        {
            get { return _precovenda; }
            set { _precovenda = value; }
        }

        private decimal _precoweb = 0;
        public decimal PrecoWeb
        {
            get { return _precoweb; }
            set { _precoweb = value; }
        }


        private bool _prodAux = false;
        public bool ProdAux
        {
            get { return _prodAux; }
            set { _prodAux = value; }
        }

        /// <summary>
        /// Starts at -1 rather than 0, so an unassigned CodProd can be told apart from one set to
        /// 0.
        /// </summary>
        private int _codProd = -1;
        public int CodProd
        {
            get { return _codProd; }
            set { _codProd = value; }
        }

        private string _unidade = "";
        public string unidade
        {
            get { return _unidade; }
            set { _unidade = value; }
        }

        private Boolean _embalagem = false;
        public bool Embalagem
        {
            get { return _embalagem; }
            set { _embalagem = value; }
        }

        /// <summary>
        /// Neither constructor sets this or _pesavel, so both stay false until assigned through
        /// their setters.
        /// </summary>
        private Boolean _separa_unidades = false;
        public bool Separa_Unidades
        {
            get { return _separa_unidades; }
            set { _separa_unidades = value; }
        }

        private bool _pesavel = false;
        public bool Pesavel
        {
            get { return _pesavel; }
            set { _pesavel = value;  }
        }
    }
}
