namespace IT_SW7I6
{
    public class IT_SW7I6 : IT_SW71.IT_SW71
    {

        /// <summary>
        /// Returns whatever ReturnSweda reports for command "21" built by SWC; any exception is
        /// shown through ExibeErro and yields false.
        /// </summary>
        public override bool KCMS_AbrirGaveta()
        {
            bool F;
            try
            {
                F = base.ReturnSweda(SWC("21"));
            }
            catch
            {
                base.ExibeErro("KCMS_AbrirGaveta");
                return false;
            }

            return F;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            string Cmd;
            bool F;

            try
            {
                // Zero sends the bare "04" command; other numbers are appended as at least three
                // zero-padded digits, so 7 becomes "04007" and 1234 stays "041234".
                if (NrItem == 0)
                {
                    F = base.ReturnSweda(SWC("04"));
                }
                else
                {
                    Cmd = NrItem.ToString("000");
                    F = base.ReturnSweda(SWC("04" + Cmd));
                }

            }
            catch
            {
                base.ExibeErro("KCMS_CancelarItem");
                return false;
            }

            return F;
        }
    }
}
