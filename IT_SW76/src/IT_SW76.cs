/*
 * Builds two commands for the inherited SWC helper, code "42" and code "04", and reports each
 * result through ReturnSweda; a throw shows an error named after the method and returns false.
 */
using IT_SW71;

namespace IT_SW76
{
    public class IT_SW76 : IT_SW71.IT_SW71
    {
        public override bool KCMS_AbrirGaveta()
        {
            // If SWC or ReturnSweda throws, the error is shown and this returns false.
            bool ret = false;

            try
            {
                ret = this.ReturnSweda(this.SWC("42"));
            }
            catch
            {
                this.ExibeErro("KCMS_AbrirGaveta");
            }

            return ret;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            bool ret = false;

            try
            {
                if (NrItem == 0) { ret = this.ReturnSweda(this.SWC("04")); }
                else
                {
                    // Pads to three digits, e.g. 7 gives "007" and the command "04007"; zero
                    // instead sends bare "04".
                    string Aux = NrItem.ToString("000");
                    ret = this.ReturnSweda(this.SWC("04" + Aux));
                }

            }
            catch
            {
                this.ExibeErro("KCMS_CancelarItem");
            }

            return ret;
        }
    }
}
