/*
 * Picks a TdmDriver for a port from its TDM scheme, depending on whether locking to Madi over
 * Blacklight is enabled.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;

namespace Blacklight
{
    internal static class TdmDriverFactory
    {
        public static TdmDriver Create(TdmScheme tdmScheme, int portIndex, SampleRateStatus sampleRateStatus)
        {
            // With the option on, each scheme gets its own driver, and an unknown scheme throws
            // ArgumentException.
            if (Options.Options.CanLockToMadiOverBlacklight)
            {
                switch (tdmScheme)
                {
                    case TdmScheme.Madi:
                        return new StoreSettings();

                    case TdmScheme.Blacklight:
                        // A missing sample rate is passed on as its type's default value.
                        return new LineOptions(sampleRateStatus.SampleRate.GetValueOrDefault());

                    default:
                        throw new ArgumentException("Unexpected TdmScheme.");
                }
            }

            // With the option off, Madi yields null, so callers must handle a missing driver.
            return tdmScheme == TdmScheme.Madi
                ? null
                : new DockingPaneFactory(
                    portIndex,
                    sampleRateStatus.SampleRate.GetValueOrDefault());
        }
    }
}
