using System.ComponentModel.Composition;
using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	/// <summary>
	/// Functions Support class.  This class registers the SrcIn function that the recorder will spit out the SrcIn into signals
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class SrcInFunctionsSupport
	{
		/// <summary>
		/// The regularity of the SrcIn card definition
		/// </summary>
		private const	AssignerRegularity
			SrcInRegularity
			=
				(
					AssignerRegularity.Indirect
					|
					AssignerRegularity.Local
					);
		/// <summary>
		/// Gets the signal generator.
		/// </summary>
		private static AddinEditorRegistryTree SignalGenerator => GroupToken.DisableDrive.ViewActivator;

		/// <summary>
		/// Createss the functions.
		/// </summary>
		public void CreateFunctions()
		{
			// The function is built only for its constructor; the result is never used afterwards.
			var t = new SrcInFunction
				(
				new FunctionId
					(
					"SrcIn",
					SrcInRegularity,
					AssignerRegularityHelper.Min
						(
						SrcInRegularity
						),
					0
					),
				SignalGenerator
				);
		}
	}
}
