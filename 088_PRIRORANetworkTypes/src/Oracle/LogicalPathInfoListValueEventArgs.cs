/*
 * Groups logical path descriptions under one path regularity as a serialisable event payload;
 * PathsList exposes them read-only, and ToString prints a count line followed by one line per
 * path.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle
{
    [DataContract,ProtoContract]
    public class LogicalPathInfoListValueEventArgs : ValueEventArgs 
    {
        [DataMember, ProtoMember(1)]
        private AssignerRegularity m_pathRegularity;
        [DataMember, ProtoMember(2)]
        private List<LogicalPathInfoValueEventArgs> m_pathsList;

        // This is needed for ProtoBuf to work - do not remove it
        public LogicalPathInfoListValueEventArgs()
        {
            // The list starts empty so ToString and PathsList work on an instance built this way
            // before any paths are added.
            m_pathsList = new List<LogicalPathInfoValueEventArgs>();
        }

        public LogicalPathInfoListValueEventArgs(AssignerRegularity pathRegularity,List<LogicalPathInfoValueEventArgs> pathsList)
        {
            m_pathRegularity = pathRegularity;
            m_pathsList = pathsList;
        }

        public AssignerRegularity PathRegularity
        {
            get {return m_pathRegularity;}
        }

        public IReadOnlyList<LogicalPathInfoValueEventArgs> PathsList
        {
            get { return m_pathsList; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // For two paths the output is a line "2 Paths" followed by each path's own ToString on
            // separate lines.
            sb.AppendLine(string.Format("{0} Paths", m_pathsList.Count));
            foreach (LogicalPathInfoValueEventArgs path in m_pathsList)
            {
                sb.AppendLine(path.ToString());
            }
            return sb.ToString();
        }
    }
}
