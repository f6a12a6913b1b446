/*
 * Holds a job id, a description and two integer positions, all set once in the constructor because
 * every setter is private. HierarchyPosition comes from the parentId argument and ChildIndex from
 * processId, each kept in the field named after the other argument. UnregisterEditor joins the two
 * positions with a dot, and ToString prefixes the job id and quotes the description.
 */
using System;
using System.Windows;

using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class StubFactoryRegistryTree
    {
        private Int32 _jobId;
        private Int32 _processId;
        private Int32 _parentId;
        private String _userDescription;

        public StubFactoryRegistryTree(Int32 jobId, String userDescription, Int32 parentId, Int32 processId)
	    {
            JobId = jobId;
            // A null description becomes "Unknown", so UserDescription is never null.
            UserDescription = userDescription ?? "Unknown";
            HierarchyPosition = parentId;
            ChildIndex = processId;
	    }

        public Int32 JobId
        {
            get { return _jobId; }
            private set { _jobId = value; }
        }

        public Int32 HierarchyPosition
        {
            get { return _processId; }
            private set { _processId = value; }
        }

        public Int32 ChildIndex
        {
            get { return _parentId; }
            private set { _parentId = value; }
        }

        public String UserDescription
        {
            get { return _userDescription; }
            private set { _userDescription = value; }
        }

        public String UnregisterEditor
        {
            // Example: parentId 2 and processId 5 give "2.5".
            get { return HierarchyPosition + "." + ChildIndex; }
        }

        public override String ToString()
        {
            // Example: jobId 7, parentId 2, processId 5 and a null description give "7:2.5
            // 'Unknown'".
            return String.Format("{0}:{1} '{2}'", JobId, UnregisterEditor, UserDescription);
        }
    }
}
