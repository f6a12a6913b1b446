/*
 * Builds a SrcIn function each time ConnectToolbox is called, giving it an id named SrcIn at
 * APPLICATION regularity and the audio engine's Dante Brooklyn SRC controller; the new object is
 * not stored by this class.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	/// <summary>
	/// Creates the SrcIn function
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	sealed class VectorDirectoryManager
	{
		private const AssignerRegularity Regularity = AssignerRegularity.APPLICATION;

		public VectorDirectoryManager()
		{
		}

		private static IControlsSrc SrcController
		{
			get { return AudioEngine.Instance.DanteBrooklynSrcController; }
		}

		public void ConnectToolbox()
		{
			new SrcInFunction(
				new FunctionId("SrcIn", AssignerRegularity.APPLICATION,
				               AssignerRegularityHelper.Min(AssignerRegularity.APPLICATION), 0),
				SrcController);
		}
	}
}
