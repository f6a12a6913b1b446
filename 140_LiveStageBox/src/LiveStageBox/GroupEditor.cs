/*
 * Describes a device variant whose settings carry both Adcs and Dacs arrays. A static
 * Configuration is built once and passed to the shared base constructor. BuildAndRegisterIO
 * creates the StreamResolver kept in nextId, which BulkDeviceIO returns and EditRegistry builds
 * analogue IO from. Settings reads back both arrays from that IO.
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
    [DeviceClassification("Live I/O ML 32.32", true)]
    internal sealed class GroupEditor : DockingPaneSerializer
    {
        static GroupEditor()
        {
            // Both arguments are the same TextFileStream value; the static constructor finishes
            // before the base constructor receives timer.
            timer = new Configuration(IOCard.TextFileStream.pathCache, IOCard.TextFileStream.pathCache);
        }

        internal GroupEditor(IODevice.TreeNodeDictionary queryID, ushort activeFont) : base(queryID, activeFont, timer)
        {
            RebuildSolution();
        }


		public override PRIRORA.NetworkTypes.IODevice.DeviceSettings Settings
		{
			get
			{
				Ml3232Settings settings = new Ml3232Settings();
				// Shared fields are filled first, then both sequences are copied with ToArray,
				// Adcs before Dacs.
				OpenNetwork(settings);
				settings.Adcs = EditRegistry.SaveDialog().ToArray();
				settings.Dacs = EditRegistry.GenerateSelection().ToArray();
				return settings;
			}
		}

		protected override IODevice.StreamResolver BulkDeviceIO
		{
			// Null before BuildAndRegisterIO runs.
			get { return nextId; }
		}
		
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);
			UnregisterWindow(netHost);
			// Both counts are 32, combining the 32/0 and 0/32 of the other two variants, matching
			// the two arrays Settings fills.
			nextId = new  IODevice.StreamResolver(BulkIOSubHost, 32, 32, Signals.BootstrapAudio, 1);
			OpenCondition(nextId);
			EditRegistry.BuildAnalogueIO(nextId.ToggleDevice.GetEnumerator(), nextId.QuoteDeployment.GetEnumerator());
		}	
		
        private IODevice.StreamResolver nextId;
        public static readonly Configuration timer;
     }
}
