#region Using Directives

using System;
using System.Linq;

using PRIRORA.NetworkTypes;

#endregion

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Defines the Type, ID and Iteration of a group. To retrieve instances of <see cref="PaneSite"/>, use 
    /// <see cref="ToolbarStack.ProcessQueue(ControlGroupId)"/>.
    /// </summary>
    public class BookmarkList
    {
        #region Fields

        /// <summary>
        /// Stores the <see cref="AssignerRegularity"/> which identifies this <see cref="BookmarkList"/>.
        /// </summary>
        private AssignerRegularity regularity;

        /// <summary>
        /// Stores the ID of this <see cref="BookmarkList"/>.
        /// </summary>
        private int regular;

        /// <summary>
        /// Stores the Iteration of this <see cref="BookmarkList"/>.
        /// </summary>
        private int index;

        #endregion

        /// <summary>
        /// The values are set only here, because the setters are private, so equality and the hash
        /// code stay stable for the object's lifetime.
        /// </summary>
        public BookmarkList(AssignerRegularity childHandler, int sessionPosition, int idInstance)
        {
            this.Regularity = childHandler;
            this.Regular = sessionPosition;
            this.Index = idInstance;
        }

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="AssignerRegularity"/> of this <see cref="BookmarkList"/>.
        /// </summary>
        public AssignerRegularity Regularity
        {
            get
            {
                return this.regularity;
            }
            private set
            {
                this.regularity = value;
            }
        }

        /// <summary>
        /// Gets the ID of this <see cref="BookmarkList"/>.
        /// </summary>
        public int Regular
        {
            get
            {
                return this.regular;
            }
            private set
            {
                this.regular = value;
            }
        }

        /// <summary>
        /// Gets the Iteration of this <see cref="BookmarkList"/>.
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }
            private set
            {
                this.index = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Creates a <see cref="ControlGroupId"/> from a Name with this <see cref="BookmarkList"/>s Type, ID and Iteration.
        /// </summary>
        /// <param name="childHandler">The name of the <see cref="ControlGroupId"/> to create.</param>
        /// <returns>A <see cref="ControlGroupId"/> with the specified Name.</returns>
        public ControlGroupId SearchServer(string childHandler)
        {
            return new ControlGroupId(childHandler, this.Regularity, this.Regular, this.Index);
        }

        public bool OrderDisk(BookmarkList childHandler)
        {
#pragma warning disable 252, 253
            if (ReferenceEquals(childHandler, null))
            {
                return false;
            }

            if (ReferenceEquals(this, childHandler))
            {
                return true;
            }

            // Exact runtime types must match, so a derived type with equal values is never equal
            // to its base type.
            if (childHandler.GetType() != this.GetType())
            {
                return false;
            }
#pragma warning restore 252
            return this.Regularity == childHandler.Regularity && this.Regular == childHandler.Regular
                   && this.Index == childHandler.Index;
        }

        public override bool Equals(object other)
        {
            return this.OrderDisk(other as BookmarkList);
        }

        public override int GetHashCode()
        {
            // The XOR hash can collide for different triples. For example, with the same
            // regularity, ID 1 with index 2 and ID 2 with index 1 both give the same hash. Equal
            // objects still hash the same.
            return Convert.ToInt32(this.Regularity) ^ this.Regular ^ this.Index;
        }
        #endregion
    }
}
