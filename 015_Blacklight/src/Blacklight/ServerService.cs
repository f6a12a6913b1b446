/*
 * Defines a disposable base for server services and a factory that picks which subclass to build
 * from a global option and the TDM scheme.
 */
using System.Collections.Generic;

using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using Options;

namespace Blacklight
{
    #region ServerService

    internal abstract class ServerService : DisposableObject
    {
        /// <summary>
        /// Each subclass supplies its own handling of the given MADI connectors.
        /// </summary>
        public abstract void CheckServerAndExtractControl(IEnumerable<MadiConnector> madiConnectors);
    }

    #endregion

    #region ComponentCollection

    internal static class ComponentCollection
    {
        #region Public ComponentCollection API

        /// <summary>
        /// This can return null: with the option off and TdmScheme.Off there is no service, so
        /// callers must check. A null SampleRate becomes 0; for example, option on, TdmScheme.On
        /// and no rate give an AddinStream built with 0. channelCount is used only when the option
        /// is off, where any scheme but Off yields a ToolboxEditor and nothing throws.
        /// </summary>
        public static ServerService RegisterTreeNode(TdmScheme tdmScheme, int channelCount, SampleRateStatus sampleRateStatus)
        {
            if (Options.Options.CanLockToMadiOverBlacklight)
            {
                switch (tdmScheme)
                {
                    case TdmScheme.Off:
                        return new PathSerializer();
                    case TdmScheme.On:
                        return new AddinStream(sampleRateStatus.SampleRate ?? 0);
                    default:
                        throw new System.ArgumentException("Unexpected TdmScheme.");
                }
            }
            else
            {
                switch (tdmScheme)
                {
                    case TdmScheme.Off:
                        return null;
                    default:
                        return new ToolboxEditor(channelCount, sampleRateStatus.SampleRate ?? 0);
                }
            }
        }

        #endregion
    }

    #endregion
}
