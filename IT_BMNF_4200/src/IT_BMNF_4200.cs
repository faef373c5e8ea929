/*
 * Construction sets two static DLL_NF settings shared by every instance.
 */
using IT_ABS;


namespace IT_BMNF_4200
{
    public class IT_BMNF_4200 : DLL_NF
    {
        public IT_BMNF_4200()
        {
            // Static, so each new instance overwrites these for all users.
            DLL_NF.kcmsW32      = enmKcmsW32.ABIERTO;
            DLL_NF.DualTipo     = 1;
        }
    }
}
