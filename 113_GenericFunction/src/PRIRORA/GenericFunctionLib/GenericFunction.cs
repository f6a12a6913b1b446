using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     The Generic Assigner Function uses a Generic Function to form a Switch with two (possible different) assignments,
    ///     one when the Switch is pressed and another when it is released.
    ///     Property GenericFunction returns the Function it wraps.
    /// </summary>
    public class TriggerSwitchGenericAssignerFunction : GenericAssignerFunction
    {
        private LedStatus pressedStatus;

        private LedStatus releasedStatus;

        private readonly TriggerSwitchGenericFunction triggerFunction;

        public TriggerSwitchGenericAssignerFunction(FunctionId functionId, string[] legends,
            TriggerSwitchGenericFunction genFunc,
            LedStatus pressedLedStatus = LedStatus.On, LedStatus releasedLedStatus = LedStatus.Off) : base(functionId,
            DisplayAs.DisplayAsSwitch, legends,
            genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
            triggerFunction = genFunc;
            pressedStatus = pressedLedStatus;
            releasedStatus = releasedLedStatus;
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var switchValue = SwitchEventType.NotSet;
            if (linkedRawInputVal is SwitchValueEventArgs asSwitch)
            {
                // Triggers on press only; a release never fires the action.
                if (asSwitch.SwitchValue == SwitchEventType.Press)
                {
                    triggerFunction.TriggerInput();
                }

                switchValue = asSwitch.SwitchValue;

                // A release is returned and not ignored, so it reaches SetValue and the stored
                // value follows the release.
                ignoreAction = false;
            }
            else
            {
                // Non-switch inputs are ignored and give a NoValue switch result.
                ignoreAction = true;
            }

            return switchValue.ToSwitchValueEventArgs();
        }

        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal,
            ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var inputSwitch = currentUngroupedVal as SwitchValueEventArgs;

            // Only a plain Press lights pressedStatus; Release and non-switch values
            // all show releasedStatus.
            return LedValueEventArgs.Create(
                inputSwitch != null && inputSwitch.SwitchValue == SwitchEventType.Press
                    ? pressedStatus
                    : releasedStatus);
        }

        protected override ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue,
            ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue,
            ValueEventArgs rawInputValue)
        {
            // Link translations are skipped, so the raw switch event reaches AssignerAction
            // unchanged.
            return rawInputValue;
        }

        /// <summary>
        ///     Change the pressed LED status e.g. from Off to Flashing
        /// </summary>
        /// <param name="pressedLedStatus"></param>
        public void SetPressedLedStatus(LedStatus pressedLedStatus)
        {
            pressedStatus = pressedLedStatus;
            // Refreshes straight away so the LED reflects the new status without waiting for
            // input.
            GenericFunction.RefreshAssignerFunction();
        }

        /// <summary>
        ///     Change the released LED status e.g. from Off to Flashing
        /// </summary>
        /// <param name="releasedLedStatus"></param>
        public void SetReleasedLedStatus(LedStatus releasedLedStatus)
        {
            releasedStatus = releasedLedStatus;
            GenericFunction.RefreshAssignerFunction();
        }

        protected override void OnInputValidityChanged(InputValidity newInputValidity)
        {
            // Forces a release when input becomes invalid so the switch does not stay logically
            // pressed. With dontIgnoreOnRecallThread false, a recall being prepared on this thread
            // drops it.
            if (newInputValidity == InputValidity.InputInvalid)
            {
                GenericFunction.SetValue(SwitchValueEventArgs.Release, false);
            }
        }
    }

    /// <summary>
    ///     A generic function ties together two fundamental entities - the AssignerFunction (which handles I/O from user) and a
    ///     GenericStorage.
    ///     It also handles linking to other GenericFunctions using a GenericGrouping.
    /// </summary>
    public abstract class GenericFunction
    {
        public enum LinkingInhibits : byte
        {
            NoInhibits,
            InhibitTrigger, // block triggering actions in linkage
            InhibitRespond, // block responding actions in linkage
            InhibitAll
        }

        #region stats code

        /// <summary>
        ///     Logging to capture trigger -> action function response times.
        /// </summary>
        public static class GenericStats
        {
            static GenericStats()
            {
                // Runs once, on first use of GenericStats, and registers the console stats
                // command.
                Singleton<Interp>.Instance.AddCmd(
                    new Cmd("GSstats", "Generic storage stats [show just knobs t/f]", ShowStats));
            }

            public static void CollateStats(GenericFunction genericFunction)
            {
            }

            public static void ShowStats()
            {
                Console.WriteLine("Generic function stats are only available in debug builds.");
            }
        }

        #endregion

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GenericFunction");

        private GenericAssignerFunction assignerFunction;

        private GenericStorage storage;

        private GenericGrouping grouping;

        private ValueEventArgs currentUngroupedValue;

        private ValueEventArgs currentDisplayValue;

        private ValueEventArgs currentValue;

        private ValueEventArgs initValue;

        private readonly bool excludeFromLinking;

        private LinkingInhibits linkingBehaviour;

        public GenericAssignerFunction GenericAssignerFunction
        {
            get => assignerFunction;
            private set => assignerFunction = value;
        }

        public GenericStorage GenericStorage
        {
            get => storage;
            private set => storage = value;
        }

        public GenericGrouping GenericGrouping
        {
            get => grouping;
            private set => grouping = value;
        }

        /// <summary>
        ///     Must only be set with values within the card manager lock to avoid re-enterancy
        /// </summary>
        internal ValueEventArgs CurrentUngroupedValue
        {
            get => currentUngroupedValue;
            private set => currentUngroupedValue = value;
        }

        /// <summary>
        ///     Must only be set with values within the card manager lock to avoid re-enterancy
        /// </summary>
        internal ValueEventArgs CurrentDisplayValue // nearly always the same as current ungrouped value
        {
            get => currentDisplayValue;
            private set => currentDisplayValue = value;
        }

        /// <summary>
        ///     Must only be set with values within the card manager lock to avoid re-enterancy
        /// </summary>
        protected internal ValueEventArgs CurrentValue
        {
            get => currentValue;

            private set => currentValue = value;
        }

        /// <summary>
        /// SetValue expects a display value, so a reapply starts from the display value rather than
        /// the ungrouped one.
        /// </summary>
        protected ValueEventArgs CurrentValueForSetValue => CurrentDisplayValue;

        public bool AssignedControlTouched => GenericAssignerFunction.Touched;

        public ValueEventArgs InitValue => initValue;

        public bool ExcludeFromLinking => excludeFromLinking;

        public LinkingInhibits LinkingBehaviour
        {
            get => linkingBehaviour;
            set => linkingBehaviour = value;
        }

        /// <summary>
        ///     Sets the Generic Assigner Function and related Generic Storage and Grouping and refreshes output according to grouping.
        /// </summary>
        /// <param name="genericAssignerFunction">Instance of a GenericAssignerFunction</param>
        /// <param name="genericStorage">Instance of a GenericStorage (or derived class such as FactorGenericStorage)</param>
        /// <param name="genericGrouping">Instance of a GenericGrouping specifying how the funtion is to be grouped</param>
        protected void SetFunctions(GenericAssignerFunction genericAssignerFunction, GenericStorage genericStorage,
            GenericGrouping genericGrouping)
        {
            GenericAssignerFunction = genericAssignerFunction;
            GenericStorage = genericStorage;
            GenericGrouping = genericGrouping;
            GenericStats.CollateStats(this);
            // Pushes the constructor's initial values to the assigner function as soon as it is
            // attached, so it never shows stale state.
            GenericAssignerFunction.Update(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        /// <summary>
        ///     Sets the Initialization value
        /// </summary>
        /// <param name="newInitValue">Sets the Init value used for reset</param>
        protected void SetInitialValue(ValueEventArgs newInitValue)
        {
            initValue = newInitValue;
        }

        protected GenericFunction(ValueEventArgs initValue, bool excludeFromLinking = false)
        {
            this.excludeFromLinking = excludeFromLinking;
            LinkingBehaviour = LinkingInhibits.NoInhibits;
            this.initValue = initValue;
            // All three values start at the init value, so an unset function reports its ungrouped
            // value as equal to its init value.
            CurrentDisplayValue = initValue;
            CurrentValue = CurrentDisplayValue;
            CurrentUngroupedValue = CurrentDisplayValue;
        }

        /// <summary>
        ///     The default Assigner function, which performs the user action indicated by the input value
        ///     parameter and results in an updated state.
        /// </summary>
        /// <param name="linkedRawInputVal">the input value received, having already gone through any link translations</param>
        /// <returns>
        ///     returns true if the input value was recognized and resulted in a new gain/pan/trim/other value,
        ///     false otherwise</returns>
        public bool AssignerInput(ValueEventArgs linkedRawInputVal)
        {
            var actionTaken = false;

            switch (linkedRawInputVal)
            {
                // Automation and reset inputs are handled here and never reach the assigner
                // function's AssignerAction.
                case AutomationReplayValueEventArgs _:
                    var replayXmlFileEntity = EnableXmlFile();

                    if (replayXmlFileEntity != null)
                    {
                        replayXmlFileEntity.EnterReplay();
                        actionTaken = true;
                    }

                    break;

                case AutomationWriteValueEventArgs _:
                    var xmlFileEntity = EnableXmlFile();

                    if (xmlFileEntity != null)
                    {
                        xmlFileEntity.EnterWrite();
                        actionTaken = true;
                    }

                    break;

                case ResetValueEventArgs _:
                    ApplyUserReset();
                    actionTaken = true;
                    break;

                default:
                    ValueEventArgs desiredVal;

                    // A value the assigner marks as ignored is dropped without calling SetValue.
                    if (DoUserAction(linkedRawInputVal, out desiredVal))
                    {
                        SetValue(desiredVal);
                        actionTaken = true;
                    }

                    break;
            }

            return actionTaken;
        }

        /// <summary>
        ///     Set value sets a new value for this GenericFunction, possibly causing other linked GenericFunctions to
        ///     follow suit.
        /// </summary>
        /// <param name="desiredDisplayVal">a new version of this value</param>
        /// <param name="dontIgnoreOnRecallThread">
        ///     indicates that setting this value will be ignored
        ///     if it comes from recall thread, true forces this value to be used even then.
        /// </param>
        /// <param name="valueOrigin">this value can be used to identify the new value origin</param>
        public virtual void SetValue(ValueEventArgs desiredDisplayVal, bool dontIgnoreOnRecallThread = false,
            FunctionNewValueOrigin valueOrigin = FunctionNewValueOrigin.Unknown)
        {
            // suppress linking if recalling a preset on recall thread and not the api
            if (!dontIgnoreOnRecallThread && GenericStorage is SnapshotStorageGenericStorage genericStorage &&
                genericStorage.IsPreparedForFireOnThisThread)
            {
                return;
            }

            // perform any group actions first - to group assigner functions
            bool setSelf;

            // Group members are set before this function, and each of them recurses through its
            // own grouping.
            var setValues = GenericGrouping.AdditionalFunctionsForSetValue(out setSelf);

            if (setValues != null && setValues.Length > 0)
            {
                foreach (var genericFunction in setValues)
                {
                    genericFunction.SetValue(desiredDisplayVal, dontIgnoreOnRecallThread, valueOrigin);
                }
            }

            // A grouping that forwards the value elsewhere, such as a link-to-master slave, clears
            // setSelf so this function is not set twice.
            if (!setSelf)
            {
                return;
            }

            // if not, then we want to apply the master lockout
            var newUngroupedVal = GenericGrouping.FindUngroupedVal(desiredDisplayVal);

            if (newUngroupedVal != null)
            {
                DisconnectDrive(newUngroupedVal, true, valueOrigin);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "{0}: Ignoring move due to lockout", this);
            }
        }

        /// <summary>
        ///     Disconnect the drive from the grouping system and drive to the new ungrouped value directly.
        /// </summary>
        /// <param name="ungroupedValue">
        ///     the new ungrouped value to set to, since this method doesn't relink to the master/slave, it
        ///     shouldn't be a display value
        /// </param>
        internal void DisconnectDrive(ValueEventArgs ungroupedValue, bool storeEvent = false,
            FunctionNewValueOrigin valueOrigin = FunctionNewValueOrigin.Unknown)
        {
            // The value is restricted before grouping, storage and NewValueApplied all see it, so
            // none of them gets an out-of-range value.
            CurrentUngroupedValue = RestrictValue(ungroupedValue);
            // need to adjust the grouped value to apply to whatever grouping is being used
            GenericGrouping.ProcessGrouping(CurrentUngroupedValue);

            // Storing is optional, so refreshes such as RefreshOutputs can re-drive outputs
            // without recording a new event.
            if (storeEvent)
            {
                GenericStorage.StoreEvent(CurrentUngroupedValue, valueOrigin);
            }

            NewValueApplied();
        }

        internal void EditTreeNode(ValueEventArgs ungroupedValue)
        {
            // Shares the recall-thread suppression of SetValue, but it writes storage without
            // grouping or NewValueApplied.
            if (GenericStorage is SnapshotStorageGenericStorage genericStorage && genericStorage.IsPreparedForFireOnThisThread)
            {
                return;
            }
            
            CurrentUngroupedValue = RestrictValue(ungroupedValue);

            GenericStorage.StoreEvent(CurrentUngroupedValue, FunctionNewValueOrigin.Unknown);
        }

        public bool DoUserAction(ValueEventArgs linkedRawInputVal, out ValueEventArgs desiredVal)
        {
            bool ignoreAction;

            desiredVal = GenericAssignerFunction.AssignerAction(CurrentDisplayValue, CurrentUngroupedValue,
                linkedRawInputVal, out ignoreAction);

            return !ignoreAction;
        }

        internal virtual void SearchAction(ValueEventArgs displayValue)
        {
            // The display value is restricted and output-limited before the VCA grouping derives
            // CurrentValue from it, so hardware and the assigner see consistent values.
            CurrentDisplayValue = LimitOutputValue(RestrictValue(displayValue));

            CurrentValue = GenericGrouping.ApplyUndisplayedVcaGrouping(CurrentDisplayValue);

            RefreshHardware();

            GenericAssignerFunction.Update(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        /// <summary>
        ///     Swaps a generic function from one grouping to another - but only in GenericGroupings without recursive groupings
        ///     such as link-to-master.slave etc
        /// </summary>
        /// <param name="newGenericGrouping">The Generic Grouping to replace the current one with</param>
        public void SwapGenericGrouping(GenericGrouping newGenericGrouping)
        {
            // Grouping types that cannot be copied, such as recursive link-to-master groupings,
            // keep their old grouping, and only an error is traced.
            if (!GenericGrouping.CopyCondition())
            {
                traceSource.TraceEvent(TraceEventType.Error,
                    $"{GenericAssignerFunction.Id} SwapGenericGrouping can't replace previous GenericGrouping.");
                return;
            }

            // The new grouping takes over the old grouping's state before it replaces it.
            newGenericGrouping.IncreaseProject(GenericGrouping);
            GenericGrouping = newGenericGrouping;
        }

        public bool UngroupedValueEqualsInitValue()
        {
            return CurrentUngroupedValue.Equals(initValue);
        }

        protected void ReapplyCurrentValue(FunctionNewValueOrigin valueOrigin = FunctionNewValueOrigin.Unknown)
        {
            SetValue(CurrentValueForSetValue, valueOrigin: valueOrigin);
        }

        /// <summary>
        ///     Resets the generic function to its unity or default state.
        /// </summary>
        public void Reset()
        {
            // Compares references, not Equals as UngroupedValueEqualsInitValue does, so an equal
            // but distinct value still drives and stores a reset event.
            if (CurrentUngroupedValue != initValue)
            {
                DisconnectDrive(initValue, true);
            }
        }

        /// <summary>
        /// Slaves are reset first, but only those whose assigner function has slave regularity.
        /// </summary>
        public void ApplyUserReset()
        {
            // if the function is a master we must also reset its slaves
            if (GenericGrouping is MasterSlaveGenericGrouping masterSlaveGenericGrouping)
            {
                foreach (var genericFunction in masterSlaveGenericGrouping.GetSlaveFunctions())
                {
                    if (genericFunction.GenericAssignerFunction.Regularity.IsSlaveRegularity())
                    {
                        genericFunction.Reset();
                    }
                }
            }


            // if this is a slave, and if it is linked-to-master/slave then we won't reset.
            if (GenericGrouping is LinkToMasterSlaveGenericGrouping linkToMasterSlave &&
                linkToMasterSlave.GetMasterFunctions().Count > 0)
            {
                return;
            }

            Reset();
        }

        public void RefreshHardware()
        {
            UpdateHardware();
        }

        /// <summary>
        ///     Causes the function to update its output value and any outputs it may be connected to.
        /// </summary>
        public void RefreshOutputs()
        {
            // Re-drives the current ungrouped value through grouping without storing an event.
            DisconnectDrive(CurrentUngroupedValue);
        }

        /// <summary>
        ///     Causes the function to update its AssignerFunction with the latest display and ungrouped values
        ///     along with any buttons assignments.
        /// </summary>
        public void RefreshAssignerFunction()
        {
            GenericAssignerFunction.Update(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        /// <summary>
        ///     Takes  the value of another function's ungrouped value, and apply it to this function's
        ///     ungrouped value.
        /// </summary>
        /// <param name="sourceGenericFunction">The function whose value we want to take</param>
        public void CopyUngroupedValueFromFunction(GenericFunction sourceGenericFunction)
        {
            // This bypasses SetValue, so lockouts and linked functions are not consulted; the
            // copied value is stored.
            DisconnectDrive(sourceGenericFunction.CurrentUngroupedValue, true);
        }

        protected virtual ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            return requestedVal;
        }

        public virtual ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            return requestedVal;
        }

        protected abstract void UpdateHardware();

        protected virtual void NewValueApplied()
        {
        }

        internal IAutomatedEntity EnableXmlFile()
        {
            IAutomatedEntity returnFunction = null;

            // Automation entry needs both dynamic automation support and snapshot storage;
            // otherwise this returns null and the automation input is reported as not acted on.
            if (Options.Options.SupportsDynamicAutomation)
            {
                if (GenericStorage is SnapshotStorageGenericStorage snapshotGenericStorage)
                {
                    returnFunction = snapshotGenericStorage.GetAutomatedEntity();
                }
            }

            return returnFunction;
        }

        /// <summary>
        ///     Object override.
        /// </summary>
        /// <returns>Returns a string representation of the Function.</returns>
        public override string ToString()
        {
            // The base string gives the runtime type name, and the Id is appended only once an
            // assigner function is set.
            var buffer = new StringBuilder(base.ToString(), 128);

            if (GenericAssignerFunction != null)
            {
                buffer.Append(" ID: ").Append(GenericAssignerFunction.Id);
            }
            else
            {
                buffer.Append(" GenericAssignerFunction not yet set");
            }

            return buffer.ToString();
        }
    }

    /// <summary>
    ///     Extends GenericFunction interface to cover linking
    /// </summary>
    public static class GenericFunctionHelpers
    {
        public static IEnumerable<GenericAssignerFunction> GenericAssignerFunctions(
            this IEnumerable<GenericFunction> genericFunctions)
        {
            // Deferred projection; a function whose assigner is not yet set yields null.
            return genericFunctions.Select(x => x.GenericAssignerFunction);
        }
    }

    /// <summary>
    ///     This class is the base object for all grouping, and also provides the grouping
    ///     for generic functions which are not groupped (It would be more efficient to create
    ///     a separate class for non-grouped functions).
    /// </summary>
    public abstract class GenericGrouping
    {
        private readonly GenericFunction genericFunction;

        protected GenericGrouping(GenericFunction genericFunction)
        {
            this.genericFunction = genericFunction;
        }

        public GenericFunction GenericFunction => genericFunction;

        /// <summary>
        ///     To set a value up, we need to map the desired displayed value to whatever the ungrouped value
        ///     needs to be. If our function is in a master-slave grouping and the master is locked out at
        ///     a point below our proposed move, we don't want to move.
        /// </summary>
        /// <param name="desiredDisplayVal">the proposed new value as the user sees it</param>
        /// <param name="respectLockout">whether or not to respect master/slave lockouts</param>
        /// <returns>the ungrouped value to be used or null if setting the desiredDisplayVal is not possible</returns>
        public abstract ValueEventArgs FindUngroupedVal(ValueEventArgs desiredDisplayVal, bool respectLockout = true);

        /// <summary>
        ///     We need to work out what the displayed value this function should have as a result of the
        ///     ungrouped value provided. If our function is in a master-slave grouping and the master is locked
        ///     out at a point above our inherent value, we want to be an inactive slave, not in use.
        /// </summary>
        /// <param name="ungroupedVal"></param>
        public abstract void ProcessGrouping(ValueEventArgs ungroupedVal);

        /// <summary>
        ///     When we're setting our value, any links to other functions must be considered. If our function
        ///     is in a master-slave grouping, we need to check for and thus set up slaves if this function is a master
        /// </summary>
        /// <param name="setSelf">Set to true to tell outer code that we want the original GenericFunction to be set</param>
        /// <returns>a list of GenericFunctions to also set</returns>
        public virtual GenericFunction[] AdditionalFunctionsForSetValue(out bool setSelf)
        {
            // The default grouping has no linked functions and always sets the original function
            // itself.
            setSelf = true;
            return null;
        }

        /// <summary>
        ///     Ensure we can move this instance to a replacement instance
        /// </summary>
        /// <returns></returns>
        internal virtual bool CopyCondition()
        {
            return true;
        }

        internal virtual void IncreaseProject(GenericGrouping genericGrouping)
        {
        }

        /// <summary>
        ///     A method to take a displayed, grouped value and apply any VCA grouping to it BEFORE applying it.
        ///     See FaderAssignerFunctions comment for clarification.
        /// </summary>
        /// <param name="displayVal">the currently displayed value</param>
        /// <returns>an equivalent value after taking any grousping into account</returns>
        public abstract ValueEventArgs ApplyUndisplayedVcaGrouping(ValueEventArgs displayVal);
    }

    /// <summary>
    ///     Allows Bool Value grouping of master and slaves.
    /// </summary>
    public class BoolRelativeMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
    {
        /// <summary>
        ///     Instantiates a Bool Relative GenericGrouping.
        /// </summary>
        /// <param name="boolGenericFunction">Instance of the Bool Generic Function that is to be grouped</param>
        public BoolRelativeMasterSlaveGenericGrouping(BoolGenericFunction boolGenericFunction) : base(
            boolGenericFunction, true, false)
        {
        }

        /// <summary>
        ///     In the Bool grouping case the desired display value is used as the ungrouped value.
        /// </summary>
        /// <param name="masterDisplayVal">The master bool value when evaluating the required slave value</param>
        /// <param name="masterDisplayValWhenGrouped">NOT USED - The master bool value when the slave was grouped</param>
        /// <param name="desiredDisplayVal">Proposed Grouping Value (should always return this)</param>
        /// <param name="respectLockout"> NOT USED - Does not take into account masters that can be locked out</param>
        /// <returns></returns>
        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal,
            bool respectLockout)
        {
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped,
            ValueEventArgs preGroupingVal)
        {
            // Assumes both the master and the pre-grouping values are BoolValueEventArgs; any
            // other type makes the cast null and throws on the property access.
            var masterBoolVal = (masterDisplayVal as BoolValueEventArgs).BoolValue;

            // A slave is on when either it or its master is on, so turning the master on forces
            // every slave on while the slave's own value is kept underneath.
            return BoolValueEventArgs.GetBoolValueEventArgs(
                (preGroupingVal as BoolValueEventArgs).BoolValue || masterBoolVal);
        }
    }

    /// <summary>
    ///     This class supports TRIM style linking of functions in a manner which is relative, i.e., if one function is in
    ///     a Master/Relative-Slave grouping, there may be links to other masters or one of it's slaves - increasing the value
    ///     in these other function regardless of the starting point.
    /// </summary>
    public class FactorRelativeMasterSlaveGenericGrouping : RealRelativeMasterSlaveGenericGrouping
    {
        /// <summary>
        ///     Instantiates a Factor Relative GenericGrouping.
        /// </summary>
        /// <param name="realGenericFunction">Instance of the Factor Generic Function that is to be grouped</param>
        /// <param name="masterLevelGroupLockout">
        ///     The Class that manages the master levels lockout on all slaves (by default set to system
        ///     lockout - null - if not overridden by the SetMasterLockout method)
        /// </param>
        public FactorRelativeMasterSlaveGenericGrouping(RealGenericFunction realGenericFunction,
            MasterLevelGroupLockout masterLevelGroupLockout = null) : base(realGenericFunction, masterLevelGroupLockout)
        {
        }

        /// <summary>
        ///     In the factor grouping case we divide the currentValue by the master when grouped value and afterwards multiply
        ///     the ungrouped value by the result.
        /// </summary>
        /// <param name="ungroupedSlave">Original ungrouped value of slave</param>
        /// <param name="currentMaster">Current Master value</param>
        /// <param name="masterWhenGrouped">Master value when grouped</param>
        /// <returns></returns>
        protected override double ApplyRelativeGrouping(double ungroupedSlave, double currentMaster,
            double masterWhenGrouped)
        {
            // Scales the slave by the master's change since grouping. With the master grouped at
            // 2.0, now at 3.0 and the slave ungrouped at 0.5, the factor is 1.5 and the grouped
            // slave is 0.75. A masterWhenGrouped of zero gives an infinite or NaN factor.
            var scalingFactor = currentMaster / masterWhenGrouped;
            return ungroupedSlave * scalingFactor;
        }

        protected override double RemoveRelativeGrouping(double groupedSlave, double currentMaster,
            double masterWhenGrouped)
        {
            // Inverse of ApplyRelativeGrouping with the same factor, so with the master at 3.0
            // after grouping at 2.0, a grouped 0.75 maps back to 0.5. A currentMaster of zero
            // makes the factor zero and the division infinite or NaN.
            var scalingFactor = currentMaster / masterWhenGrouped;
            return groupedSlave / scalingFactor;
        }
    }

    /// <summary>
    ///     Defines a summary of the grouping used by a generic function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class GroupingAttribute : Attribute
    {
        public GroupingAttribute(string grouping)
        {
            Grouping = grouping;
        }

        public string Grouping { get; }

        public static string Check(object itemToCheckForAttribution, string defaultGrouping)
        {
            // single attribute check
            var customAttributes = itemToCheckForAttribution.GetType()
                .GetCustomAttributes(typeof(GroupingAttribute), true);

            // Zero or several matching attributes, inherited ones included, both fall back to the
            // default.
            if (customAttributes.Length != 1)
            {
                return defaultGrouping;
            }

            return (customAttributes[0] as GroupingAttribute).Grouping;
        }
    }

    /// <summary>
    ///     Allows a Function's CurrentValue to be set according to an upstream Master's CurrentValue.
    /// </summary>
    public class LinkToMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
    {
        /// <summary>
        ///     Instantiates a LinkToMaster Grouping.
        /// </summary>
        /// <param name="genericFunction">The Function that is being linked to it's master</param>
        public LinkToMasterSlaveGenericGrouping(GenericFunction genericFunction) : base(genericFunction, false, true)
        {
        }

        /// <summary>
        ///     In Link to Master, the slave's CurrentDisplayValue reflects that of a single Upstream Master (i.e., one-directional)
        ///     and transmits any CurrentDisplayValue changes on the slave function's DisconnectDrive downstream towards any
        ///     Master functions.
        /// </summary>
        /// <param name="masterDisplayVal">The master bool value when evaluating the required slave value</param>
        /// <param name="masterDisplayValWhenGrouped">NOT USED - The master bool value when the slave was grouped</param>
        /// <param name="desiredDisplayVal">Proposed Grouping Value (should always return this)</param>
        /// <param name="respectLockout"> NOT USED - Does not take into account masters that can be locked out</param>
        /// <returns></returns>
        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            // While suspended, the slave shows its own pre-grouping value; otherwise it mirrors
            // the single master's display value exactly.
            return SuspendAsSlave ? preGroupingVal : masterDisplayVal;
        }

        /// <summary>
        ///     In link to Master, the master function has no slaves that it actively effects.
        /// </summary>
        /// <param name="setSelf">false when the value is passed on to the upstream Master</param>
        /// <returns>the single upstream Master as an array</returns>
        public override GenericFunction[] AdditionalFunctionsForSetValue(out bool setSelf)
        {
            // A second master would make the forwarded value ambiguous, so at most one is allowed;
            // the assert only reports, and with several masters every one would still be set.
            PriroraAssert.Assert(GetMasterFunctions().Count <= 1,
                "LinkToMasterSlaveGenericGrouping.AdditionalFunctionsForSetValue: Link to groups don't support multiple masters...");

            // Only forward to the master while not suspended as a slave; a suspended slave sets
            // itself like an ungrouped function.
            if (GetMasterFunctions().Count > 0 && !SuspendAsSlave)
            {
                var additionalFunctionsForSetValue = GetMasterFunctions().ToArray();
                // setSelf is false, so the value reaches this function only by way of the master's
                // own grouping, never directly; setting it here too would bypass that route.
                setSelf = false;
                return additionalFunctionsForSetValue;
            }

            setSelf = true;

            return null;
        }
    }

    /// <summary>
    ///     Encapsulates a settable object shared by all member functions of an LTM/S grouping which allows the master to
    ///     lock out all slaves if it falls below a certain value. When locked out, any slave function reverts to its
    ///     own grouping type (i.e., Float or FilteredFloat) and updates it's value according to this grouping
    ///     until the LTM/S lockouts are lifted and we sync up the slave with the master again.
    /// </summary>
    public class MasterLevelGroupLockout
    {
        private bool lockoutActive;
        private double minMasterLevel;

        public MasterLevelGroupLockout()
        {
            // Starts inactive with a zero level, so nothing is blocked until
            // SetMasterLockoutActive(true) is called.
            minMasterLevel = 0;
            lockoutActive = false;
        }

        public void SetMasterLockoutActive(bool lockoutActive)
        {
            this.lockoutActive = lockoutActive;
        }

        public void SetMasterLockoutLevel(double minMasterLevel)
        {
            this.minMasterLevel = minMasterLevel;
        }

        public bool MasterLevelBlocksSlaveMoves(double masterDisplayValue)
        {
            // Only blocks while the lockout is active and the master is strictly below the level;
            // a master exactly at the minimum still lets slaves move.
            return lockoutActive && masterDisplayValue < minMasterLevel;
        }
    }

    /// <summary>
    ///     Allows a Function's CurrentValue to be set according to an upstream Master's CurrentValue.
    /// </summary>
    public class MasterSetsSlavesMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
    {
        public MasterSetsSlavesMasterSlaveGenericGrouping(GenericFunction genericFunction,
            bool allowMultipleMasters = true, bool linkUngroupedToMaster = false) : base(genericFunction,
            allowMultipleMasters, linkUngroupedToMaster)
        {
        }

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            // this method isn't used as we've overridden AdditionalFunctionsForSetValue and set setSelf to true
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
            ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            return preGroupingVal;
        }

        /// <summary>
        ///     The master sets all of its slaves as well as itself.
        /// </summary>
        /// <param name="setSelf">must always be true</param>
        /// <returns>the slave functions as an array, or null if there are none</returns>
        public override GenericFunction[] AdditionalFunctionsForSetValue(out bool setSelf)
        {
            setSelf = true;

            // setSelf is always true here, so the master takes the value as well as every slave;
            // null is returned rather than an empty array when there are no slaves.
            return GetSlaveFunctions().Count > 0 ? GetSlaveFunctions().ToArray() : null;
        }
    }
}
