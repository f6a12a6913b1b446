using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// An object of this type represents a rehearse mode interface.
    /// </summary>
    internal sealed class RehearseInterface
    {
        /// <summary>
        /// Function ID "prefix" of functions representing the product of a
        /// <see cref="RehearseInterface"/>.
        /// </summary>
        /// <remarks>A particular interface's function ID suffix is determined by its index.</remarks>
        public const string FunctionIdPrefix = "RecordReturnIn";

        /// <summary>
        /// An array of objects of this type.
        /// </summary>
        private static readonly RehearseInterface[] interfaces;

        /// <summary>
        /// See <see cref="Index"/>.
        /// </summary>
        private readonly int index;

        /// <summary>
        /// The assignment control of the interface.
        /// </summary>
        private readonly EventAssignerControl control;

        /// <summary>
        /// Object for synchronisation in changing properties.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The <see cref="PathId"/> currently assigned to the interface, if any.
        /// </summary>
        private PathId pathId;

        /// <summary>
        /// The <see cref="ConditionTreeGroupAttribute"/> pair associated with the current
        /// <see cref="PathId"/>, if any.
        /// </summary>
        private ConditionTreeGroupAttribute pathSendReturnComponentPair;

        /// <summary>
        /// Constructs an object of this class, with no <see cref="PathId"/> assigned.
        /// </summary>
        /// <param name="index">See <see cref="Index"/>.</param>
        private RehearseInterface(int index)
        {
            // index must be set before the control is built, because the control reads the Index
            // property.
            this.index = index;
            control = new EventAssignerControl(FunctionIdPrefix,
                                                    AssignerRegularity.RehearseModeData,
                                                    Index);
            // pathId is still null at this point, so the control always starts assigned to
            // NoFunction.
            UpdateAssignment();
        }

        #region Static Constructor

        static RehearseInterface()
        {
            // There is one interface for each index from Min to Max inclusive of the
            // RehearseModeData regularity. For example, Min 1 and Max 128 give 128 interfaces.
            var min =
                AssignerRegularityHelper.Min(AssignerRegularity.RehearseModeData);
            var numInterfaces =
                AssignerRegularityHelper.Max(AssignerRegularity.RehearseModeData)
                - min + 1;
            // The array is ordered by index, and the allocator slices it by position, so this
            // order is what decides which recorder gets which interfaces.
            interfaces = Enumerable.Range(min, numInterfaces).Select(index => new RehearseInterface(index)).ToArray();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of rehearse mode interfaces for which objects were constructed in the static
        /// constructor.
        /// </summary>
        public static uint Count => (uint)interfaces.Length;

        /// <summary>
        /// Gets an enumerable sequence of reference to the <see cref="RehearseInterface"/>
        /// objects constructed in the static constructor.
        /// </summary>
        public static IEnumerable<RehearseInterface> All => interfaces;

        /// <summary>
        /// Gets the index of the interface.
        /// </summary>
        public int Index => index;

        /// <summary>
        /// Gets the <see cref="ConditionTreeGroupAttribute"/> to be used for rehearse mode for this
        /// interface.
        /// </summary>
        public ConditionTreeGroupAttribute PathSendReturnComponentPair
        {
            get { return pathSendReturnComponentPair; }
            private set { pathSendReturnComponentPair = value; }
        }

        /// <summary>
        /// Attempts to update the value of the <see cref="PathId"/> of the interface.
        /// </summary>
        /// <param name="newPathId">The <see cref="PathId"/> to be assigned to the
        /// interface.</param>
        /// <param name="newPair">The <see cref="ConditionTreeGroupAttribute"/> pair
        /// for the path.</param>
        /// <remarks>Blocks until the interface's assignment has been updated.</remarks>
        public void SetPath(PathId newPathId, ConditionTreeGroupAttribute newPair)
        {
            IconAttributeGroupAttribute changeArgs;
            lock (syncRoot)
            {
                // Equal pairs make this return early, which raises no event and leaves pathId as
                // it was, even if newPathId differs. A current pair of null is never treated as
                // equal, so the first call always goes through.
                if (pathSendReturnComponentPair != null && PathSendReturnComponentPair.Equals(newPair))
                    return;
                pathId = newPathId;
                // The change arguments are captured inside the lock before the pair is replaced,
                // so OldPathIO is the pair that was in place when this update ran.
                changeArgs =
                    new IconAttributeGroupAttribute {OldPathIO = PathSendReturnComponentPair, NewPathIO = newPair};
                PathSendReturnComponentPair = newPair;
                UpdateAssignment();
            }
            // The event is raised outside the lock, so handlers can call back into SetPath without
            // deadlocking on syncRoot.
            OnPathSendReturnComponentPairChanged(changeArgs);
        }

        /// <summary>
        /// Sets the assignment control to reflect the current <see cref="PathId"/> and the
        /// <see cref="Options.Options"/> class.
        /// </summary>
        private void UpdateAssignment()
        {
            // The control follows the path only when the option is on and a path is set; otherwise
            // it is assigned to NoFunction. This means clearing the option takes effect on the
            // next SetPath call.
            if (Options.Options.RecorderRehearseModeDrivesPathInput && pathId != null)
            {
                var functionId = pathId.BuildFunctionId();
                Assigner.TheAssigner.AssignById(control, functionId, functionId.Location);
            }
            else
            {
                Assigner.TheAssigner.Assign(control, Assigner.TheAssigner.NoFunction);
            }
        }

        /// <summary>
        /// Immediately (not through the <see cref="Assigner"/> class) updates the value of this
        /// interface's control.
        /// </summary>
        /// <param name="value">
        /// The value assigned to the control.
        /// </param>
        public void SendValue(SwitchValueEventArgs value)
        {
            control.Send(value);
        }

        /// <summary>
        /// An event raised when a new <see cref="ConditionTreeGroupAttribute"/> pair was chosen
        /// for the <see cref="PathId"/>. Argument holds the old and new pairs.
        /// </summary>
        public event EventHandler<IconAttributeGroupAttribute> PathSendReturnComponentPairChanged;

        /// <summary>
        /// Raises the <see cref="PathSendReturnComponentPairChanged"/> event.
        /// </summary>
        private void OnPathSendReturnComponentPairChanged(IconAttributeGroupAttribute changeArgs)
        {
            PathSendReturnComponentPairChanged?.Invoke(this, changeArgs);
        }

        #endregion
    }
}
