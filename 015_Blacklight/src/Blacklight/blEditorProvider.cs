using System;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>   A base builder. </summary>
    abstract class TdmConfiguration: DisposableObject
    {
        /// <summary>   Check icon and add command. </summary>
        /// <param name="madiConnectors">    The MADI connectors. </param>
        public abstract void ConfigureMadiConnectors(IEnumerable<MadiConnector> madiConnectors);
    }

    /// <summary>   Creates builders for a TDM scheme. </summary>
    static class TdmConfigurationFactory
    {
        /// <summary>   Gets a builder. </summary>
        /// <param name="tdmScheme">                The TDM scheme. </param>
        /// <param name="netConfigurationIndex">    Zero-based index of the network configuration. </param>
        /// <param name="sampleRateStatus">         The sample rate status. </param>
        /// <returns>   The builder. </returns>
        public static TdmConfiguration GetTdmConfiguration(TdmScheme tdmScheme, int netConfigurationIndex, PRIRORA.IODevice.SampleRateStatus sampleRateStatus)
        {
            // The TDM scheme is only fully checked when locking to MADI over blacklight is
            // allowed. Without that option, any scheme other than InterleavedPorts gets a BlacklightTdmConfiguration.
            if(Options.Options.CanLockToMadiOverBlacklight)
            {
                switch(tdmScheme)
                {
                    case TdmScheme.InterleavedPorts:
                    {
                        return new InterleavedPortsTdmConfiguration();
                    }
                    case TdmScheme.Block:
                    {
                        // A missing sample rate falls back to the default value of its type
                        // instead of failing.
                        return new BlockTdmConfiguration(sampleRateStatus.SampleRate.GetValueOrDefault());
                    }
                    default:
                        // Only InterleavedPorts and Block are accepted on this path. Any other enum value
                        // throws.
                        throw new ArgumentException("Unexpected TdmScheme.");
                }
            }
            else 
            {
                // Without the MADI lock option an InterleavedPorts scheme has no builder, so callers must
                // handle null.
                if(tdmScheme == TdmScheme.InterleavedPorts) return null;
                else return new BlacklightTdmConfiguration(netConfigurationIndex, sampleRateStatus.SampleRate.GetValueOrDefault());
            }
        }
    }
}
