/*
 * Describes a device variant whose settings carry only an Adcs array. The static Configuration is
 * built once and handed to the shared base constructor. BuildAndRegisterIO then creates the
 * StreamResolver kept in nextId, which BulkDeviceIO exposes and EditRegistry uses to build its
 * analogue IO. The Settings getter later copies that IO state out.
 */
using System.Linq;
using System.ComponentModel.Composition;
using IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Compression.Bulk;
using PRIRORA.IODevice.Memory;
using PRIRORA.Network.Devices.AnalogueIO;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Configure;
using PRIRORA.RouterCard.Rendering;
using PRIRORA.Utils;
using PRIRORA.Utils.Serialization;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveStageBox
{
    [DeviceClassification("Live I/O ML I.32", true)]
    internal sealed class ConnectionScope : DockingPaneSerializer
    {
        static ConnectionScope()
        {
            // Both arguments are the same TextFileStream value, and the static constructor runs
            // before the first instance exists, so timer is set when the base constructor receives
            // it.
            timer = new Configuration(IOCard.TextFileStream.uriCache, IOCard.TextFileStream.uriCache);
        }

        internal ConnectionScope(IODevice.TreeNodeDictionary queryID, ushort activeFont) : base(queryID, activeFont, timer)
        {
            RebuildSolution();
        }


        public override PRIRORA.NetworkTypes.IODevice.DeviceSettings Settings
        {
        	get
        	{
           		MlI32Settings settings = new MlI32Settings();
           		OpenNetwork(settings);
				// The base fields are filled first, and ToArray copies the current Adcs sequence
				// into the returned settings.
				settings.Adcs = EditRegistry.SaveDialog().ToArray();
				return settings;
			}
        }

		protected override IODevice.StreamResolver BulkDeviceIO
		{
			// Null until BuildAndRegisterIO has run.
			get { return nextId; }
		}
		
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);
			UnregisterWindow(netHost);
			// The counts here are 32 and 0, and only Adcs appears in Settings; FormSet and
			// GroupEditor pass 0/32 and 32/32.
			nextId = new IODevice.StreamResolver(BulkIOSubHost, 32, 0, Signals.BootstrapAudio, 1);
			OpenCondition(nextId);
			EditRegistry.BuildAnalogueIO(nextId.ToggleDevice.GetEnumerator(), nextId.QuoteDeployment.GetEnumerator());
		}	
		
        private IODevice.StreamResolver nextId;
        public static readonly Configuration timer;
     }
}
