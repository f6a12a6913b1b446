using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle
{
    /// <summary>
    /// Describes one logical path for the screens: its regular and regularity, where its processing
    /// was done, stereo legs, fader names and colour.
    /// </summary>
    [DataContract,ProtoContract]
    public class LogicalPathInfoValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private RegularAndRegularity m_pathRegularRegularity;

        // processing regular of the associated path. If the path is Processed i.e PROCESSER or I/O (meaning connected to a processing path), then ProcessingPathRegular is
        // where the processing was done, and the PathRegular is how you can access that path on the console, so if it is a stereo pair, then the processing path regular will derived
        // from the last formatted sibling regular, whereas the PathRegular will be derived from the first
        [DataMember, ProtoMember(2)]
        private int? m_processingPathRegular;

        [DataMember, ProtoMember(3)]
        private bool m_processingHardwareConnected;
       
        // formatted sibling regulars require extra formatting from normal siblings - for back-end connections. Will usually be the same though.
        [DataMember, ProtoMember(4)]
        private List<int> m_formattedSiblingRegulars;
        // formatted names of path stored in Oracle
        [DataMember, ProtoMember(5)]
        private string m_largeFaderName;
        [DataMember, ProtoMember(6)]
        private string m_smallFaderName;
        [DataMember, ProtoMember(7)]
        private LedColourType m_pathColour;
    
        /// <summary>
        /// The sibling list is stored as given; a null list makes IsStereo and ToString throw.
        /// </summary>
        public LogicalPathInfoValueEventArgs(AssignerRegularity pathRegularity, int pathRegular,
            int? processingPathRegular, bool processingConnected, List<int> formattedSiblingRegulars, string largeFaderName, string smallFaderName, LedColourType pathColour)
        {
            m_pathRegularRegularity = new RegularAndRegularity(pathRegularity, pathRegular);
            m_processingPathRegular = processingPathRegular;
            m_processingHardwareConnected = processingConnected;
            m_formattedSiblingRegulars = formattedSiblingRegulars;
            m_largeFaderName = largeFaderName;
            m_smallFaderName = smallFaderName;
            m_pathColour = pathColour;
        }

        // Needed by protobuf-net in order to serialise data contracts
        public LogicalPathInfoValueEventArgs()
        {
            // An empty leg list by default, so IsStereo is false rather than throwing.
            m_formattedSiblingRegulars = new List<int>();
        }

        public string PathLargeFaderName
        {
            get { return m_largeFaderName; }
        }

        public string PathSmallFaderName
        {
            get { return m_smallFaderName; }
        }

        public LedColourType PathColour
        {
            get { return m_pathColour; }
        }

        public AssignerRegularity PathRegularity
        {
            get { return m_pathRegularRegularity.Regularity;}
        }

        public int PathRegular
        {
            get { return m_pathRegularRegularity.Regular; }
        }

        public RegularAndRegularity PathRegularAndRegularity
        {
            get { return m_pathRegularRegularity; }
        }

        public int? ProcessingPathRegular
        {
            get { return m_processingPathRegular; }
        }

        public bool ProcessingHardwareConnected
        {
            get { return m_processingHardwareConnected; }
        }

        /// <summary>
        /// Stereo means exactly two formatted sibling legs; one leg, or three or more, reads as not
        /// stereo.
        /// </summary>
        public bool IsStereo
        {
            get { return m_formattedSiblingRegulars.Count == 2; }
        }

        public IReadOnlyList<int> FormattedSiblingRegulars
        {
            get { return m_formattedSiblingRegulars; }
        }

        public override string ToString()
        {
            // ProcessingPathRegular prints as blank when it is null.
            return string.Format("{0}.{1} Name=\"{2}:{3}\" Processing Path={4} ProcConnected={5} Stereo={6} Colour={7} Leg count={8}",
                PathRegularity, PathRegular, PathLargeFaderName, PathSmallFaderName, ProcessingPathRegular, ProcessingHardwareConnected, IsStereo,
                PathColour, FormattedSiblingRegulars.Count);
        }
    }
}
