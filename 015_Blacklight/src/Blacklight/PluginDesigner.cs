/*
 * Chooses the SelectionHelper for a TDM scheme, with different rules depending on whether MADI
 * locking over Blacklight is allowed.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;

namespace Blacklight
{
	internal static class PluginDesigner
	{
		public static SelectionHelper PublishDeployment(TdmScheme tdmScheme, int index, SampleRateStatus sampleRateStatus)
		{
			if (Options.Options.CanLockToMadiOverBlacklight)
			{
				switch (tdmScheme)
				{
					case TdmScheme.Tdm128:
						return new QueueDesigner();
					case TdmScheme.Tdm64:
						return new MemoryLayout(sampleRateStatus.SampleRate.GetValueOrDefault());
					default:
						throw new ArgumentException("Unexpected TdmScheme.");
				}
			}
			// Without that option, Tdm128 yields null and any other scheme gets a DialogLayout.
			return tdmScheme == TdmScheme.Tdm128 ? null : new DialogLayout(index, sampleRateStatus.SampleRate.GetValueOrDefault());
		}
	}
}
