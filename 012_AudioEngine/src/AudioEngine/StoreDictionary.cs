/*
 * Registers a handler for DSP message group 65 that reads four version words and turns them into
 * two Blacklight device status updates, one for port 0 (A) and one for port 1 (B). Messages from
 * any connection other than the active one are dropped before anything is read. Both updates carry
 * the sending DSP's redundancy rank.
 */
namespace AudioEngine
{
	/// <summary>
	/// Mixed use of domainProvider for board 041, 053_A, 053_B, 023_A and 023_B
	/// </summary>
	class StoreDictionary : DomainProvider
	{
		/// <summary>
		/// The five device types this provider serves, passed to the base constructor.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<PRIRORA.Blacklight.HcDeviceType> supportedDeviceTypes = new System.Collections.Generic.HashSet<PRIRORA.Blacklight.HcDeviceType> { PRIRORA.Blacklight.HcDeviceType.lockCache, PRIRORA.Blacklight.HcDeviceType.lastLog, PRIRORA.Blacklight.HcDeviceType.userDataMap, PRIRORA.Blacklight.HcDeviceType.parentPath, PRIRORA.Blacklight.HcDeviceType.currentTimer };

		internal StoreDictionary(PRIRORA.AudioEngineLib.DspConnections dspConnections)
			: base(dspConnections, supportedDeviceTypes)
		{
			DspConnections.CheckGroup(65, BuildMethod);
		}

		internal override void BuildMethod(PRIRORA.AudioEngineLib.Connection.TemplateSet message)
		{
			if (!DspConnections.MessageSourceIsActiveConnection(message.OpenAction))
			{
				return;
			}

			// The read order is fixed: both lower words first, then both upper words. Reading them
			// in any other order would mix up the A and B values.
			uint lowerVerA, lowerVerB, upperVerA, upperVerB;
			lowerVerA = message.TestToolbox();
			lowerVerB = message.TestToolbox();
			upperVerA = message.TestToolbox();
			upperVerB = message.TestToolbox();

			var redundancyRank = message.OpenAction.DspRedundancyRank;

			EditTextFile(new PRIRORA.Blacklight.BlacklightDeviceStatus { BlacklightPortIndex = 0, 
				LowerVer = lowerVerA,
				UpperVer = upperVerA,
				DspCoreRedundancyRank = redundancyRank });

			EditTextFile(new PRIRORA.Blacklight.BlacklightDeviceStatus { BlacklightPortIndex = 1, 
				LowerVer = lowerVerB,
				UpperVer = upperVerB,
				DspCoreRedundancyRank = redundancyRank });
		}
	}
}
