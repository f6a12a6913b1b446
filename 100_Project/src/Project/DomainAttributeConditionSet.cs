using System;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Class containing the name and tag data of clients.
    /// </summary>
    class DomainAttributeConditionSet : EventArgs
    {
        #region Private Members
        /// <summary>
        /// The config tag of the change
        /// </summary>
        private string tag;

        /// <summary>
        /// The actual data of the change
        /// </summary>
        private TagAssignmentData data;
        #endregion Private Members

        #region Public Members
        /// <summary>
        /// The config tag of the change
        /// </summary>
        public string Tag{ get => tag; set => tag = value; }

        /// <summary>
        /// The actual data of the change
        /// </summary>
        public TagAssignmentData Data { get => data; set => data = value; }

        #endregion Public Members
    }
}
