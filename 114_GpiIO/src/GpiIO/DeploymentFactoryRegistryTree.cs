using System;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Event args for GPO state changes
    /// </summary>
    public class DeploymentFactoryRegistryTree : EventArgs
    {
        #region Fields
        private readonly int index;
        private readonly bool isOn;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentFactoryRegistryTree"/> class.
        /// </summary>
        /// <param name="index">The index of the GPIO state which changed</param>
        /// <param name="isOn">if set to <c>true</c> if the GPO is on.</param>
        public DeploymentFactoryRegistryTree(int index, bool isOn)
        {
            this.index = index;
            this.isOn = isOn;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the index of the GPO state which changed.
        /// </summary>
        /// <value>The index.</value>
        public int DetachBookmark
        {
            get { return index; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DeploymentFactoryRegistryTree"/> is on.
        /// </summary>
        /// <value><c>true</c> if on; otherwise, <c>false</c>.</value>
        public bool JoinAspect
        {
            get { return isOn; }
        }
        #endregion
    }
}
