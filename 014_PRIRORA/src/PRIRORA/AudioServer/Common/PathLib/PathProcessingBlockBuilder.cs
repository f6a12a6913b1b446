/*
 * Base factory for the processing blocks of a path, holding the PathConfig that subclasses
 * consult; the base MakeBlock builds nothing.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public class PathProcessingBlockBuilder
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProcessingBlockBuilder", SourceLevels.Information);

        private readonly PathConfig m_PathConfig;

        public PathConfig PathConfig
        {
            get { return m_PathConfig; }
        }

        protected PathProcessingBlockBuilder(PathConfig pathConfig)
        {
            m_PathConfig = pathConfig;
        }

        /// <summary>
        /// The base returns null with blockDeliberatelyNotMade false, reporting no block and no
        /// deliberate skip; subclasses override this to build blocks.
        /// </summary>
        public virtual ProcessingBlock MakeBlock(Path.ProcessingBlockType blockType, AssignerRegularity regularity, int regular,
                                                 Path parentPath, out bool blockDeliberatelyNotMade)
        {
            blockDeliberatelyNotMade = false;
            return null;
        }
    }
}
