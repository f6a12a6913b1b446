/*
 * An immutable description of one work element's place in a job: a job id, a description, a
 * hierarchy position and a child index, all set only in the constructor. A null description
 * becomes "Unknown". OrderDisk joins the position and index with a dot, and ToString puts the job
 * id in front and the quoted description after.
 */
using System.Linq;

namespace Project
{
    public class TemplateTablePaneSite
    {



        private int jobId;
        private int hierarchyPosition;
        private int childIndex;
        private string userDescription;

        public TemplateTablePaneSite(int jobId, string userDescription, int hierarchyPosition, int childIndex)
        {
            this.JobId = jobId;
            this.UserDescription = (userDescription ?? "Unknown");
            this.HierarchyPosition = hierarchyPosition;
            this.ChildIndex = childIndex;
        }

        public int JobId
        {
            get
            {
                return this.jobId;
            }
            private set
            {
                this.jobId = value;
            }
        }

        public int HierarchyPosition
        {
            get
            {
                return this.hierarchyPosition;
            }
            private set
            {
                this.hierarchyPosition = value;
            }
        }

        public int ChildIndex
        {
            get
            {
                return this.childIndex;
            }
            private set
            {
                this.childIndex = value;
            }
        }

        public string UserDescription
        {
            get
            {
                return this.userDescription;
            }
            private set
            {
                this.userDescription = value;
            }
        }

        /// <summary>
        /// For position 2 and index 5 this gives "2.5".
        /// </summary>
        public string OrderDisk
        {
            get
            {
                return string.Concat(new object[]
                {
                    this.HierarchyPosition,
                    ".",
                    this.ChildIndex
                });
            }
        }

        /// <summary>
        /// Job 7 with position 2, index 5 and description Copy prints 7:2.5 'Copy'.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1} '{2}'", this.JobId, this.OrderDisk, this.UserDescription);
        }
    }
}
