using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Controls the emulation of an external chassis
    /// for devices that can support it.
    /// </summary>
    abstract class DriveEditor : DisposableObject
    {
        /// <summary>
        /// Change the BNC MADI.
        /// </summary>
        /// <param name="bncPorts">The new ports.</param>
        public abstract void DisconnectImageAndReplaceBuilder(IEnumerable<MadiConnector> bncPorts);
    }

    /// <summary>
    /// Use this when managing the emulation of an external chassis.
    /// </summary>
    static class EmulatorHelper
    {
        /// <summary>
        /// Returns null when chassis emulation is not needed. This happens only if locking to MADI
        /// over Blacklight is disabled and the scheme is Master. number is used only in that
        /// disabled case.
        /// </summary>
        public static DriveEditor ChangeProcess(TdmScheme tdmScheme, int number, SampleRateStatus sampleRateStatus)
        {
            if (Options.Options.CanLockToMadiOverBlacklight)
            {
                switch (tdmScheme)
                {
                    case TdmScheme.Master:
                        return new CommandResolver();
                    case TdmScheme.Slave:
                        // A missing sample rate becomes the default value of its type, not an
                        // exception.
                        return new AddinProvider(sampleRateStatus.SampleRate.GetValueOrDefault());
                    default:
                        // When MADI locking is enabled, an unknown scheme throws. When it is
                        // disabled, any scheme other than Master falls through to
                        // DockingPaneScope.
                        throw new System.ArgumentException("Unexpected TdmScheme.");
                }
            }
            else
            {
                return tdmScheme == TdmScheme.Master ? null : new DockingPaneScope(number, sampleRateStatus.SampleRate.GetValueOrDefault());
            }
        }
    }
}
