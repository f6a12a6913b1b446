/*
 * Creates one SrcIn function on demand, bound to the audio engine's DanteBrooklynSrcController.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class NetworkProviderDatabaseEditor
	{
		private const AssignerRegularity Regularity = AssignerRegularity.AudioServer;

		public NetworkProviderDatabaseEditor() {}

		private static IControlsSrc SrcController
		{
			get { return AudioEngine.Instance.DanteBrooklynSrcController; }
		}

		public void EnableQueue()
		{
			var functionId = new FunctionId("SrcIn", Regularity, AssignerRegularityHelper.Min(Regularity), 0);
			// The new function is not stored, and each EnableQueue call constructs another one
			// with the same FunctionId.
			new SrcInFunction(functionId, SrcController);
		}
	}
}
