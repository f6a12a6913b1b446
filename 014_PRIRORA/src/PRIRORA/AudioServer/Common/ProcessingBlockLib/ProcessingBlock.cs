/*
 * Groups the generic and assigner functions that make up one numbered processing block and
 * presents them to the snapshot system as a single ISnapshottable, passing each snapshot call on
 * to every function storage that supports it. Functions enter through the Store methods, which
 * apply a base LED colour, register storage for snapshots or dynamic automation and forward
 * storage user input. Format and format-component info arrive later through property setters, and
 * callers use the CallWhen methods to queue work until then. Grouping calls link this block's
 * functions to another block's functions pairwise by list position, so both blocks must store
 * their functions in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public abstract class ProcessingBlock : ISnapshottable
    {
        #region Supporting Classes & Enums - - - - - -

        /// <summary>
        /// Chooses the direction of ChangeGroupingMaster: Local adds the given block as master, and
        /// Remote removes it.
        /// </summary>
        private enum NetworkScope
        {
            Local = 0,
            Remote
        }

        #endregion
        
        #region Private Vars - - - - - - -

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProcessingBlock");
        
        private readonly int m_number;
        private readonly AssignerRegularity m_type;
        /// <summary>
        /// Kept in insertion order; ChangeGroupingMaster pairs entries with another block's list by
        /// index, so the order of StoreFunction calls decides which functions get grouped together.
        /// </summary>
        private readonly List<GenericFunction> m_functions = new List<GenericFunction>();
        private readonly List<DisableableAssignerFunction> m_assignerFunctions = new List<DisableableAssignerFunction>();
        private List<AssignerFunction> m_adaptorAssignerFunctions;
        private IFormatAware m_formatInfo;
        private IFormatComponentAware m_formatComponentInfo;
        /// <summary>
        /// Holds callbacks queued before the info exists; the list is cleared after it fires, so
        /// each queued callback runs once.
        /// </summary>
        private event Action OnFormatInfoReady;
        private event Action OnFormatComponentInfoReady;
        protected ProcessingBlockResetGenericFunction m_resetFunction;
        private ProcessingBlockGroupingAwareFunction m_groupingAwareFunction;
        private readonly bool m_standaloneBlock;
        private readonly LedColourType m_blockColour;
        private readonly AutoSection m_autoSection;
        /// <summary>
        /// When set, the block follows format component changes so it can suspend slave grouping
        /// for LFE components.
        /// </summary>
        private readonly bool m_dontGroupLfe;

        #endregion

        #region Constructors etc. - - - -
        
        /// <summary>
        /// Only records settings; functions, the reset function and the grouping-aware function are
        /// added afterwards through the Store and Add methods.
        /// </summary>
        protected ProcessingBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType blockColour = 0, bool standaloneBlock = false, bool dontGroupLfe = false)
        {
            m_type = regularity;
            m_number = regular;
            m_autoSection = autoSection;
            m_standaloneBlock = standaloneBlock;
            m_blockColour = blockColour;
            m_dontGroupLfe = dontGroupLfe;
        }
        
        #endregion

        #region External Interface - - - - - - -

        /// <summary>
        /// Gets the number of this processing block, if relevant
        /// </summary>
        public int Regular => m_number;

        /// <summary>
        /// Gets the type of this processing block, if relevant
        /// </summary>
        public AssignerRegularity Regularity => m_type;

        public IEnumerable<GenericFunction> AllGenericFunctions => m_functions;

        /// <summary>
        /// Concatenates lazily, so enumerating later also picks up assigner functions and generic
        /// functions stored since.
        /// </summary>
        public IEnumerable<DisableableAssignerFunction> AllDisableableAssignerFunctions =>
            m_assignerFunctions.Concat(m_functions.Select(x => x.GenericAssignerFunction));
        public IReadOnlyList<AssignerFunction> AllAdaptorAssignerFunctions => (IReadOnlyList<AssignerFunction>)m_adaptorAssignerFunctions ?? Array.Empty<AssignerFunction>();

        /// <summary>
        /// Runs the callback at once if FormatInfo is already set; otherwise it waits for the next
        /// FormatInfo assignment.
        /// </summary>
        public void CallWhenFormatInfoReady(Action callbackAction)
        {
            if (FormatInfo != null)
            {
                callbackAction();
            }
            else
            {
                OnFormatInfoReady += callbackAction;
            }
        }

        public void CallWhenFormatComponentInfoReady(Action callbackAction)
        {
            if (FormatComponentInfo != null)
            {
                callbackAction();
            }
            else
            {
                OnFormatComponentInfoReady += callbackAction;
            }
        }

		public IFormatAware FormatInfo
		{
			get => m_formatInfo;
			// Every assignment, a repeated one included, fires the queued callbacks and then
			// clears them.
			set
			{
				m_formatInfo = value;
				FireFormatInfoReady();
			}
		}

		public IFormatComponentAware FormatComponentInfo
		{
			get => m_formatComponentInfo;
			// The old component info is unsubscribed before it is replaced so the block listens
			// only to the current one; FireFormatComponentInfoReady subscribes the new one.
			set
			{
				if (m_dontGroupLfe && m_formatComponentInfo != null)
				{
					m_formatComponentInfo.FormatComponentChangedEvent -= FormatComponentChanged;
				}
				m_formatComponentInfo = value;
				FireFormatComponentInfoReady();
			}
		}

        /// <summary>
        /// Convenience accessor for audio format component, allows null
        /// </summary>
        public FormatComponent FormatComponent => FormatComponentInfo?.GetFormatComponent();

        public ProcessingBlockGroupingAwareFunction GroupingAwareFunction
        {
            get => m_groupingAwareFunction;
            private set => m_groupingAwareFunction = value;
        }

        public AutoSection AutoSection => m_autoSection;

        #endregion

        #region Housekeeping functions - - - - - - -

        private void FireFormatInfoReady()
        {
            OnFormatInfoReady?.Invoke();
            OnFormatInfoReady = null;
        }

        private void FireFormatComponentInfoReady()
        {
            // Only blocks built with dontGroupLfe listen for component changes; the matching
            // unsubscribe is in the FormatComponentInfo setter.
            if (m_dontGroupLfe)
            {
                m_formatComponentInfo.FormatComponentChangedEvent += FormatComponentChanged;
            }
            OnFormatComponentInfoReady?.Invoke();
            OnFormatComponentInfoReady = null;
        }

        // If our format component is an LFE, suspend our slave functions' sink function updates from the master functions
        // This has the effect of Processing Blocks not matching their master parameters with respect to the LFE, they
        // don't get flung out into Simple Mode then all the way back to Master Mode in some instances like with  Advanced
        // or Extended only and simplified on the Advanced Suite. It's just unwanted overzealous behaviour to consume a bit
        // of CPU and send stray sink function and thus OCS updates that would cause Advanced Suite to change it's displayed
        // mode from Master to Simple, and it's unnecessary and not desirable.
        private void FormatComponentChanged()
        {
            // Read once so the null check and the type test see the same component.
            FormatComponent formatComponent = FormatComponent;
            // True only for a Sub component on a dontGroupLfe block; any other component, or none,
            // gives false, which lifts a suspension set earlier, e.g. when the leg changes from
            // Sub to another type.
            bool suspendAsSlave = m_dontGroupLfe && formatComponent != null  && formatComponent.ComponentType == FormatComponentType.Sub;

            foreach (GenericFunction genericFunction in AllGenericFunctions)
            {
                // Functions whose grouping is not master/slave are left alone.
                if (genericFunction.GenericGrouping is MasterSlaveGenericGrouping masterSlaveGenericGrouping)
                {
                    masterSlaveGenericGrouping.SetSuspendAsSlave(suspendAsSlave);
                }
            }
        }

        // Not coded as internal static to permit the possibility of subclasses needing to add functions
        public void StoreFunction(GenericFunction newGenericFunction, LedColourType? baseColour = null)
        {
            m_functions.Add(newGenericFunction);

            // An explicit baseColour wins over the block colour, and NotSet means no colour is
            // applied.
            LedColourType colour = baseColour ?? m_blockColour;
            
            if (colour != LedColourType.NotSet)
            {
                newGenericFunction.GenericAssignerFunction.SetBaseColour(colour, true);
            }

            // Standalone blocks register their snapshot storage with the snapshot manager
            // directly, but only if a manager instance exists when the function is stored.
            if (m_standaloneBlock)
            {
                if (newGenericFunction.GenericStorage is SnapshotStorageGenericStorage genericStorage)
                {
                    if (SnapshotManagerHolder.HasInstance)
                    {
                        SnapshotManagerHolder.Instance.Add(genericStorage);
                    }
                }
            }

            if (Options.Options.SupportsDynamicAutomation)
            {
                if (newGenericFunction.GenericStorage is SnapshotStorageGenericStorage storage)
                {
                    storage.RegisterForDynamicAutomationIfRequired();
                }
            }

            // User input from each snapshottable storage is re-raised through this block's
            // UserInput event.
            if (newGenericFunction.GenericStorage is ISnapshottable snapshottable)
            {
                snapshottable.UserInput += OnStorageUserInput;
            }
        }
        
        public void StoreAssignerFunction(DisableableAssignerFunction newAssignerFunction, LedColourType? baseColour = null)
        {
            m_assignerFunctions.Add(newAssignerFunction);

            LedColourType colour = baseColour ?? m_blockColour;

            if (colour != LedColourType.NotSet)
            {
                newAssignerFunction.SetBaseColour(colour, true);
            }
        }
        
        /// <summary>
        /// The list is created on first use; until then AllAdaptorAssignerFunctions returns an
        /// empty array, and adaptor functions get no base colour.
        /// </summary>
        public void StoreAdaptorAssignerFunction(AssignerFunction newAdaptorFunction)
        {
            if (m_adaptorAssignerFunctions == null)
            {
                m_adaptorAssignerFunctions = new List<AssignerFunction>();
            }

            m_adaptorAssignerFunctions.Add(newAdaptorFunction);
        }

        private void StoreResetFunction(ProcessingBlockResetGenericFunction resetFunction)
        {
            // Keeps the reset function reachable through m_resetFunction while also storing it as
            // an ordinary function, so it takes part in snapshots and grouping.
            StoreFunction(m_resetFunction = resetFunction);
        }
        
        protected void AddResetFunction(string resetFunctionName)
        {
            StoreResetFunction(new ProcessingBlockResetGenericFunction(resetFunctionName, m_type, m_number, 0, this));
        }

        protected void AddExcludingResetFunction(string resetFunctionName, IEnumerable<GenericFunction> excludedFunctions)
        {
            StoreResetFunction(new ExcludingProcessingBlockResetGenericFunction(resetFunctionName, m_type, m_number, 0, this, excludedFunctions));
        }
        
        protected void AddGroupAwareFunction()
        {
            // Stored like any other function and also exposed through GroupingAwareFunction.
            StoreFunction(GroupingAwareFunction = new ProcessingBlockGroupingAwareFunction(this));
        }

        public void SetGroupingMaster(ProcessingBlock newMasterBlock, bool preserveValues = false, bool moreMasterChangesToFollow = false)
        {
            ChangeGroupingMaster(NetworkScope.Local, newMasterBlock, preserveValues, moreMasterChangesToFollow);
        }

        public void RemoveGroupingMaster(ProcessingBlock masterBlockToRemove, bool moreMasterChangesToFollow = false)
        {
            ChangeGroupingMaster(NetworkScope.Remote, masterBlockToRemove, false, moreMasterChangesToFollow);
        }

        /// <summary>
        /// Takes the function at the same index in masterBlock, which must hold at least as many
        /// functions or the index throws; non master/slave functions are skipped but still advance
        /// the index, so the pairing stays aligned.
        /// </summary>
        private void ChangeGroupingMaster(NetworkScope networkScope, ProcessingBlock masterBlock, bool preserveValues, bool moreMasterChangesToFollow)
        {
            for (int i = 0; i < m_functions.Count; i++)
            {
                GenericFunction slaveFunction = m_functions[i];
                GenericFunction masterFunction = masterBlock.m_functions[i];

                if (slaveFunction.GenericGrouping is MasterSlaveGenericGrouping slaveBlockGrouping)
                {
                    if (networkScope == NetworkScope.Local)
                    {
                        slaveBlockGrouping.AddMaster(masterFunction, preserveValues, moreMasterChangesToFollow);
                    }
                    else
                    {
                        slaveBlockGrouping.RemoveMaster(masterFunction, moreMasterChangesToFollow);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one enable state to every directly stored assigner function and to each generic
        /// function's assigner function; adaptor assigner functions are not touched.
        /// </summary>
        public void SetAssignerFunctionEnableState(FunctionEnableState enableState)
        {
            foreach (DisableableAssignerFunction assignerFunction in m_assignerFunctions)
            {
                assignerFunction.SetEnable(enableState);
            }

            foreach (GenericFunction genericFunction in m_functions)
            {
                genericFunction.GenericAssignerFunction.SetEnable(enableState);
            }
        }

        public ProcessingBlock HostProcessingBlock => this;

        /// <summary>
        /// Rebuilds the grouping of each function that supports replacement while carrying its
        /// master and slave links over to the new grouping.
        /// </summary>
        public void ReplaceGenericGrouping(GenericGroupingPurpose groupingPurpose)
        {
            foreach (GenericFunction function in m_functions)
            {
                if (function is IHasReplaceableGenericGrouping realFunction)
                {
                    MasterSlaveGenericGrouping masterSlaveGenericGrouping = function.GenericGrouping as MasterSlaveGenericGrouping;

                    // Masters are captured before RemoveMaster so they can be re-added to the new
                    // grouping.
                    IReadOnlyList<GenericFunction> masters = masterSlaveGenericGrouping?.GetMasterFunctions() ?? Array.Empty<GenericFunction>();
                    masterSlaveGenericGrouping?.RemoveMaster(null, false);
                    
                    // Each slave drops this function as master now and re-adds it after the swap,
                    // so it ends up linked to the function under its new grouping.
                    IReadOnlyList<GenericFunction> slaves = masterSlaveGenericGrouping?.GetSlaveFunctions() ?? Array.Empty<GenericFunction>();

                    foreach (GenericFunction slave in slaves)
                    {
                        (slave.GenericGrouping as MasterSlaveGenericGrouping)?.RemoveMaster(function, false);
                    }

                    GenericGrouping newGrouping = realFunction.BuildGenericGrouping(groupingPurpose);

                    function.SwapGenericGrouping(newGrouping);

                    // Links are restored with preserveValues true, which SetGroupingMaster passes
                    // only when its caller asks for it.
                    foreach (GenericFunction master in masters)
                    {
                        (newGrouping as MasterSlaveGenericGrouping)?.AddMaster(master, true, false);
                    }

                    foreach (GenericFunction slave in slaves)
                    {
                        (slave.GenericGrouping as MasterSlaveGenericGrouping)?.AddMaster(function, true, false);
                    }
                }
            }
        }
        #endregion

        #region Machinery - Hay Bales To Try Avoid Plunging Down A Sinkhole - - - - -

        public override string ToString()
        {
            // Invariant culture keeps the appended text independent of the machine's locale; the
            // result is the base string followed by the regularity and the number, each after a
            // space.
            string extraInfo = string.Format(CultureInfo.InvariantCulture, " {0} {1}", Regularity, Regular);
            return base.ToString() + extraInfo;
        }

        #region UI notification and convenience events

        /// <summary>
        /// Raised with the original storage as sender whenever a stored function's snapshottable
        /// storage reports user input.
        /// </summary>
        public event EventHandler UserInput;

        private void OnStorageUserInput(object sender, EventArgs eventArgs)
        {
            UserInput?.Invoke(sender, eventArgs);
        }
        #endregion

        #region ISnapshottable
        /// <summary>
        /// Each ISnapshottable member below passes the call to every function storage that is
        /// itself ISnapshottable, in storage order; other storages are skipped, and a block without
        /// such storage does nothing.
        /// </summary>
        public void ClearCurrentMemento()
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.ClearCurrentMemento();
                }
            }
        }

        public void ClearEditMemento()
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.ClearEditMemento();
                }
            }
        }

        public void StoreInSnapshot(ISnapshot snapshot, StoreMode storeMode, ISnapshotFilter snapshotFilter)
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.StoreInSnapshot(snapshot, storeMode, snapshotFilter);
                }
            }
        }

        public void PrepareForFire(int autoPreviewToken)
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.PrepareForFire(autoPreviewToken);
                }
            }
        }

        public void Fire()
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.Fire();
                }
            }
        }

        /// <summary>
        /// Processing blocks do not offer percentage firing; every call throws
        /// NotSupportedException.
        /// </summary>
        public void FirePercentage(double percentage)
        {
            throw new NotSupportedException();
        }

        public void FireToCrossfade(ISnapshotCrossfadeCollection crossfadeCollection, SnapshotFilterArgs snapshotFilterArgs)
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.FireToCrossfade(crossfadeCollection, snapshotFilterArgs);
                }
            }
        }

        public void FireEditMemento()
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.FireEditMemento();
                }
            }
        }

        /// <summary>
        /// One ref flag is passed through every storage in turn, so each can update the combined
        /// answer the caller sees.
        /// </summary>
        public void PendingChanges(ref bool pendingChanges, ISnapshotFilter snapshotFilter, PendingChangesMode pendingChangesMode)
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.PendingChanges(ref pendingChanges, snapshotFilter, pendingChangesMode);
                }
            }
        }

        public void SetFilter(ISnapshotFilter snapshotFilter, FilterSetMode filterSetMode, SnapshotFilterArgs snapshotFilterArgs)
        {
            foreach (GenericFunction genericFunction in m_functions)
            {
                if (genericFunction.GenericStorage is ISnapshottable snapshottable)
                {
                    snapshottable.SetFilter(snapshotFilter, filterSetMode, snapshotFilterArgs);
                }
            }
        }

        #endregion

        #endregion
    }
}
