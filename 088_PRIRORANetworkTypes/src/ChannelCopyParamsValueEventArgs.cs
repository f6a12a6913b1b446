using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The arguments for setting up the Params.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ChannelCopyParamsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Automation sections for the channels.
        /// </summary>
        public IReadOnlyCollection<AutoSection> AutoSections => m_autoSections;
        /// <summary>
        /// HashSet removes duplicate sections, so each section is sent at most once.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        HashSet<AutoSection> m_autoSections;
        
        /// <summary>
        /// Processing sections.
        /// </summary>
        public IReadOnlyCollection<ProcessingSection> ProcessingSections => m_processingSections;
        [DataMember]
        [ProtoMember(2)]
        HashSet<ProcessingSection> m_processingSections;
        
        /// <summary>
        /// Argument for just the automation.
        /// </summary>
        /// <param name="autoSections"></param>
        public ChannelCopyParamsValueEventArgs(IReadOnlyCollection<AutoSection> autoSections)
        {
            // Only the automation set is filled; ProcessingSections stays null. A null
            // autoSections argument throws here.
            m_autoSections = autoSections.ToHashSet();
        }

        /// <summary>
        /// Argument for just the processing.
        /// </summary>
        /// <param name="processingSections"></param>
        public ChannelCopyParamsValueEventArgs(IReadOnlyCollection<ProcessingSection> processingSections)
        {
            // Only the processing set is filled; AutoSections stays null. A null
            // processingSections argument throws here.
            m_processingSections = processingSections.ToHashSet();
        }

        // Default ctor
        public ChannelCopyParamsValueEventArgs():base()
        {}
    }
}
