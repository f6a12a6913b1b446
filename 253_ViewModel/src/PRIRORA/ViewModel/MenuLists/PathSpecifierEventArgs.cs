using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// Triggers based on a specific path being modified.
    /// </summary>
    public class PathSpecifierEventArgs : EventArgs
    {
        private readonly AssignerRegularity regularity;
        private readonly int regular;

        public PathSpecifierEventArgs(AssignerRegularity regularity, int regular)
        {
            this.regularity = regularity;
            this.regular = regular;
        }

        /// <summary>
        /// The AssignerRegularity of the modified path.
        /// </summary>
        public AssignerRegularity Regularity
        {
            get
            {
                return regularity;
            }
        }

        /// <summary>
        /// The regular path number of the modified path.
        /// </summary>
        public int Regular
        {
            get
            {
                return regular;
            }
        }
    }
}
