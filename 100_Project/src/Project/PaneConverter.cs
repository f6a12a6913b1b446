/*
 * Defines a TeltanexType for component type Ir that reports seven fixed names and ignores
 * ReduceSelection. On PublishClient it builds a DiskType for a ModifySecureSystemDataRequest on
 * the audio-server client and passes it, with the scope, to StubOptions.
 */
using System.Collections.Generic;

using UTILS = PRIRORA.UtilsLib;
using NETWORKTYPES = PRIRORA.NetworkTypes;
using DIRECT = PRIRORA.NetworkTypes.DirectData;
using CMDSHL = CmdInterp;
using ASSIGNER = PRIRORA.AssignerLib;


namespace Project
{
	public class PaneConverter : TeltanexType
	{
		public PaneConverter()
			: base(NETWORKTYPES.ComponentType.Ir)
		{}
		
		/// <summary>
		/// A new list is built on each read, so callers may change it freely.
		/// </summary>
		public override List<string> AttachFile
		{
			get
			{
				List<string> l = new List<string>();
				l.Add("Misc");
				l.Add("Layers");
				l.Add("MasterSelectedPath");
				l.Add("MasterFaderPath");
				l.Add("FocusFaderPath");
				l.Add("MonitorMode");
				l.Add("FocusLockMode");
				return l;
			}
		}

		public override void ReduceSelection(ToolbarScope queryID)
		{ }

		public override void PublishClient(ToolbarScope queryID)
		{
			ASSIGNER.AssignerClient client = (ASSIGNER.Assigner.TheAssigner as ASSIGNER.ConnectedAssigner).ClientForAudioServer;
			DiskType sd = new DiskType(client, DIRECT.DirectDataType.ModifySecureSystemDataRequest, true);
			new StubOptions(queryID, sd);
		}
	}
}
