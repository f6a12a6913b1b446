/*
 * Picks which ActivatorManager to build from the TDM scheme, port count and sample rate. When the
 * CanLockToMadiOverBlacklight option is set, F2 yields a TreeNodeManager, F4 a MenuLayout, and any
 * other scheme throws. Otherwise F2 yields null and every other scheme yields an ImageFactory.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;

namespace Blacklight
{
    static class ConditionResolver
    {
        public static ActivatorManager CloseActivator( TdmScheme tdmScheme, int portCount, SampleRateStatus sampleRateStatus )
        {
            if ( Options.Options.CanLockToMadiOverBlacklight )
            {
                switch ( tdmScheme )
                {
                case TdmScheme.F2:
                    return new TreeNodeManager();
                case TdmScheme.F4:
                    // A missing sample rate reaches the constructor as 0.
                    return new MenuLayout( sampleRateStatus.SampleRate.GetValueOrDefault() );
                default:
                    throw new ArgumentException( "Unexpected TdmScheme." );
                }
            }

            // Callers must handle a null manager in this case.
            if ( tdmScheme == TdmScheme.F2 )
                return null;

            return new ImageFactory( portCount, sampleRateStatus.SampleRate.GetValueOrDefault() );
        }
    }
}
