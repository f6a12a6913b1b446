#region

using System;
using System.Globalization;
using PRIRORA.RoutingEngine.IO;

#endregion // Using Directives

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Specification of an IO range to be built for a given sub host.
    /// </summary>
    /// <typeparam name="TSource">The type of source IO points to build.</typeparam>
    /// <typeparam name="TDest">The type of destination IO points to build.</typeparam>
    // ReSharper disable once UnusedTypeParameter
    public class RoutableSlotIORange<TSource, TDest> : RoutableIORange<TSource, TDest>, global::ConsoleIO.ISubHostSlot
        where TSource : IRoutable
        where TDest : IRoutable
    {
        /// <summary>
        /// Backing for the <see cref="SubHostId"/> property.
        /// </summary>
        private readonly SubHostID subHostId;

        /// <summary>
        /// Backing for the <see cref="SlotIndex"/> property.
        /// </summary>
        private readonly int slotIndex;

        /// <summary>
        /// Backing for the <see cref="SlotName"/> property.
        /// </summary>
        private string slotName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutableSlotIORange{TSource,TDest}"/> class.
        /// </summary>
        /// <param name="subHostId">Owning sub host ID.</param>
        /// <param name="slotIndex">Index of the slot.</param>
        public RoutableSlotIORange(SubHostID subHostId, int slotIndex)
        {
            // The ID and index are fixed for the range's lifetime; only the slot name can change.
            this.subHostId = subHostId;
            this.slotIndex = slotIndex;
        }

        #region Public properties

        /// <summary>
        /// Gets the owning sub hosts unique id.
        /// </summary>
        public SubHostID SubHostId {
            get {
                return subHostId;
            }
        }

        /// <summary>
        /// Gets the slot index.
        /// This is the slot number within the owning sub host.
        /// </summary>
        public int SlotIndex {
            get {
                return slotIndex;
            }
        }

        /// <summary>
        /// Gets or sets the slot label.
        /// This is the ID as seen by the PC and rendered on the console front bezel.
        /// </summary>
        /// <value>
        /// The name of the slot if one has been set, otherwise string containing slot number.
        /// </value>
        public string SlotName {
            get {
                // Falls back to the slot index in invariant culture, so slot 3 reads "3" whatever
                // the locale. Setting the name to null restores this fallback.
                return slotName ?? SlotIndex.ToString(CultureInfo.InvariantCulture);
            }

            set {
                slotName = value;
            }
        }

        #endregion // Public properties
    }
}
