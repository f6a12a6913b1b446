/*
 * Bootstrap component that re-registers TDM channel assignments whenever the environment's sample
 * rate changes, except in the broadcast family. Only primary port drivers whose DSP core
 * redundancy rank is Main are passed to the assigner held in deviceScope, and registration happens
 * on change events alone, not at construction.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.Blacklight
{
	[Export(typeof (IServerBootstrapComponent))]
	internal class ResourceStream
	: ServerBootstrapComponent
	{
		private
	readonly
	BlacklightTdmChannelAssigner deviceScope;
	
		private
	readonly
	BlacklightPortDriversManager portDriversManager;
	
		[ImportingConstructor]
		public
		ResourceStream (
	BlacklightTdmChannelAssigner
	deviceScope, 
	BlacklightPortDriversManager
	portDriversManager, 
	IBlacklightEnvironment
	environment)
		{
			this. deviceScope =
	deviceScope;
			this. portDriversManager =
	portDriversManager;
			environment. SampleRateStatus. SampleRateChanged +=
	delegate (
	object
	sender, 
	SampleRateEventArgs
	e)
			{
				if (!
	Options.Options.IsBroadcastFamily)
					AttachPrimaryDrivers();
			};
		}
	
		private
	void
		AttachPrimaryDrivers ()
		{
			// Where is lazy, so the rank filter runs only as the sequence is enumerated.
			this. deviceScope.RegisterAssignments(this. portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(
				driver => driver.DspCoreRedundancyRank == RedundancyRank.Main));
		}
	}
	
}
