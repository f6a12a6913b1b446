/*
 * Holds one fader block's route and gain. QuoteServer zeros both locally, IncreaseSelection sends
 * them together as command 300, and BuildTreeNode sets the gain and sends it alone with code 304.
 * InsertDeployment checks the route and then the gain, stopping at the first failure.
 */
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    // Fader settings
    public class OptionsEventArgs : DeviceAttribute
    {
        public OptionsEventArgs(XmlFileFactory factory, int number)
            : base(factory,
                   number,
                   302,
                   5760
                  )
        {
            QuoteServer();
        }

        public override void QuoteServer()
        {
            propStoreSet = 0;

            gain = 0;
        }

	    public override void IncreaseSelection()
	    {
            lock (uriCache)
	        {
                PageProvider command = PageProvider.ReplaceDeployment(300, 8192);
	            
                // Add header
                command.ExtractPackage(ExtractTeltanex);

                command.ExtractPackage(propStoreSet);
                command.SearchMenu((float)gain);
                command.CloseEmulator();
                sessionCache.QuoteDeployment(command, false);
	        }
	    }

	    public double BuildTreeNode
	    {
	        set
	        {
	            lock (uriCache)
				{
		            gain = value;
		            // Gain is narrowed to float for sending, the same cast InsertDeployment checks
		            // with code 305.
		            CloseTeltanex(304, (float)gain);
				}
            }
        }

        public override bool InsertDeployment()
        {
            bool ok = true;

            ok = ok && CopyPath(303, "fader input route", propStoreSet);
            ok = ok && GenerateMethod(305, "fader gain", (float)gain);

            return ok;
        }

        // New property values
        private double gain;
    }
}
