/*
 * A path that carries its own sibling formatting state, created empty along with the path and
 * exposed only through explicit interface members.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    public class SiblingFormattedPath : Path, ISiblingFormattedPath, IHasFormatComponentAware
    {
        #region Private Vars - - - - - - - -

        private readonly SiblingFormattingInfo m_siblingFormattingInfo;

        #endregion

        #region Constructors etc. - - - - -

        public SiblingFormattedPath(AssignerRegularity regularity, int regular) : base(regularity, regular)
        {
            m_siblingFormattingInfo = new SiblingFormattingInfo();
        }

        #endregion

        #region ISiblingFormattedPath implementation - - - -

        /// <summary>
        /// Format-component queries are answered by that same SiblingFormattingInfo, so whatever a
        /// sibling formatter writes there is what component-aware readers see.
        /// </summary>
        IFormatComponentAware IHasFormatComponentAware.FormatComponentAware => ((ISiblingFormattedPath) this).SiblingFormattingInfo;

        Path ISiblingFormattedPath.AsPath => this;

        SiblingFormattingInfo ISiblingFormattedPath.SiblingFormattingInfo => m_siblingFormattingInfo;

        #endregion
    }
}
