/*
 * Initialise starts the OscDevices singleton with the fixed value 16004, then runs diagnostics
 * initialisation, in that order.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    public class OscInitialiser : Singleton<OscInitialiser>
    {
        public void Initialise()
        {
            OscDevices.Instance.Initialise(16004);
            Diagnostics.DiagnosticsInit.Init();
        }
    }
}
