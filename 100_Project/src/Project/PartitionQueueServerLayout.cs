using System.Runtime.Serialization;

namespace Project
{
    /// <summary>
    /// Provides unique id for a work element
    /// </summary>
    [DataContract]
    public class PartitionQueueServerLayout
    {
        private int jobId;
        private int hierarchyPosition;
        private int childIndex;
        private string userDescription;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobId">unique id for job</param>
        /// <param name="userDescription">description of the job</param>
        /// <param name="hierarchyPosition">work element's hierarchy position</param>
        /// <param name="childIndex">optional child index for deeper purposes</param>
        public PartitionQueueServerLayout(int jobId, string userDescription, int hierarchyPosition,
            int childIndex)
        {
            JobId = jobId;
            // A null description becomes "Unknown" so ToString always has text.
            UserDescription = userDescription ?? "Unknown";
            HierarchyPosition = hierarchyPosition;
            ChildIndex = childIndex;
        }

        /// <summary>
        /// Unique number identifying a work element
        /// </summary>
        [DataMember]
        public int JobId
        {
            get { return jobId; }
            private set { jobId = value; }
        }

        /// <summary>
        /// Hierarchical relationship between this child id and its parent;
        /// for example:
        /// Third Child of First Child of a parent would show "1.2", etc
        /// </summary>
        [DataMember]
        public int HierarchyPosition
        {
            get { return hierarchyPosition; }
            private set { hierarchyPosition = value; }
        }

        /// <summary>
        /// Number used in tandem with HierarchyPosition to identify a work element;
        /// when this number is 0 the the work element is a parent work element
        /// </summary>
        [DataMember]
        public int ChildIndex
        {
            get { return childIndex; }
            private set { childIndex = value; }
        }

        [DataMember]
        public string UserDescription
        {
            get { return userDescription; }
            private set { userDescription = value; }
        }

        /// <summary>
        /// Position 1 with child 2 gives "1.2"; child 0 marks a parent element.
        /// </summary>
        public string PrintStub => HierarchyPosition + "." + ChildIndex;

        public override string ToString()
        {
            // Job 7 at "1.2" described "Save" gives "7:1.2 'Save'".
            return string.Format("{0}:{1} '{2}'", JobId, PrintStub, UserDescription);
        }
    }
}
