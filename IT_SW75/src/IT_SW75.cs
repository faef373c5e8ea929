using System.IO.Ports;

namespace IT_SW75{
    public class IT_SW75: IT_SW71.IT_SW71 {
        public override bool KCMS_AbrirGaveta() {
			bool bRetorno = false;

            try
            {
				// The result is whatever ReturnSweda returns for SWC("42").
				bRetorno = ReturnSweda(SWC("42"));
            }
            catch
            {
                // Any exception goes to ExibeErro and is swallowed, so the method returns false.
                ExibeErro("KCMS_AbrirGaveta");
            }
            return bRetorno;
        }
	}
}
