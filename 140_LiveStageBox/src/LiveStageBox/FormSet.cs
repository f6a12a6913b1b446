/*
 * Describes a device variant whose settings carry only a Dacs array. A Configuration built once in
 * the static constructor goes to the shared base constructor. BuildAndRegisterIO creates the
 * StreamResolver stored in nextId, which BulkDeviceIO returns and EditRegistry uses to build its
 * analogue IO. The Settings getter reads back from that IO.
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
    [DeviceClassification("Live I/O ML O.32", true)]
    internal sealed class FormSet : DockingPaneSerializer
    {
        static FormSet()
        {
            // The same TextFileStream value is passed twice; timer is assigned before any
            // instance, so the base constructor never sees it unset.
            timer = new Configuration(IOCard.TextFileStream.previousHandler, IOCard.TextFileStream.previousHandler);
        }

        internal FormSet(IODevice.TreeNodeDictionary queryID, ushort activeFont) : base(queryID, activeFont, timer)
        {
            RebuildSolution();
        }


		public override PRIRORA.NetworkTypes.IODevice.DeviceSettings Settings
		{
			get
			{
				MlO32Settings settings = new MlO32Settings();
				OpenNetwork(settings);
				// OpenNetwork fills the shared fields first, then ToArray captures the current
				// Dacs sequence.
				settings.Dacs = EditRegistry.GenerateSelection().ToArray();
				return settings;
			}
		}

		protected override IODevice.StreamResolver BulkDeviceIO
		{
			// Stays null until BuildAndRegisterIO assigns it.
			get { return nextId; }
		}
		
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);
			UnregisterWindow(netHost);
			// The counts 0 and 32 mirror ConnectionScope's 32 and 0; this class reports Dacs where
			// that one reports Adcs.
			nextId = new IODevice.StreamResolver(BulkIOSubHost, 0, 32, Signals.BootstrapAudio, 1);
			OpenCondition(nextId);
			EditRegistry.BuildAnalogueIO(nextId.ToggleDevice.GetEnumerator(), nextId.QuoteDeployment.GetEnumerator());
		}
		
        private IODevice.StreamResolver nextId;
        public static readonly Configuration timer;
    }
}
