/*
 * Fixed description of one work element: its job id, its user text and its place in the hierarchy,
 * with a compact text form for logs.
 */
namespace PRIRORA.ProjectLib
{
    public class ElementInfo
    {
        #region WorkElement Fields

        private int jobId;
        private int hierarchyPosition;
        private int childIndex;
        private string userDescription;

        #endregion WorkElement Fields


        #region Constructors

        public ElementInfo(int jobId, string userDescription, int hierarchyPosition, int childIndex)
        {
            JobId = jobId;
            // A null description is stored as "Unknown", so UserDescription and ToString never see
            // null.
            UserDescription = userDescription ?? "Unknown";
            HierarchyPosition = hierarchyPosition;
            ChildIndex = childIndex;
        }

        #endregion Constructors

        #region Accessors

        public int JobId
        {
            get => jobId;
            private set => jobId = value;
        }
        public int HierarchyPosition
        {
            get => hierarchyPosition;
            private set => hierarchyPosition = value;
        }
        public int ChildIndex
        {
            get => childIndex;
            private set => childIndex = value;
        }
        public string UserDescription
        {
            get => userDescription;
            private set => userDescription = value;
        }

        #endregion Accessors

        #region Public Properties

        /// <summary>
        /// Joins depth and child index with a dot; for example, HierarchyPosition 2 and ChildIndex
        /// 3 give "2.3".
        /// </summary>
        public string OrderString => HierarchyPosition.ToString() + "." + ChildIndex.ToString();

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // With JobId 7, OrderString "2.3" and description Load, this yields 7:2.3 'Load'.
            return $@"{JobId}:{OrderString} '{UserDescription}'";
        }

        #endregion
    }
    
}
