/*
 * Assigner function that drives one GenericFunction from control-surface input and mirrors that
 * function's value back to the displays. Touch events go through one path. On touch-on in snap
 * mode, an automation replay may be injected; every link group is told the touch state; on
 * touch-off with write-on-touch active, an automation write is injected. All other input goes to
 * the generic function, and only if that function accepts it is the input forwarded to the
 * functions reached through this object's link groups, subject to LinkingInhibits on both sides.
 * Display updates can be pinned by ForceDisplay, which overrides Update until cleared. configMutex
 * guards the linkGroups set, which is null whenever it would be empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class GenericAssignerFunction : DisableableAssignerFunction
    {
        public const int ShortLegendLength = 4;

        private readonly object configMutex = new object();

        /// <summary>
        /// The generic function this assigner drives. It is set once in the constructor and exposed
        /// as GenericFunction.
        /// </summary>
        private readonly GenericFunction activePartners;

        /// <summary>
        /// When non-null, this value is shown instead of the generic function's values, and Update
        /// calls are ignored.
        /// </summary>
        private ValueEventArgs overrideValue;

        /// <summary>
        /// Guarded by configMutex. It is lazily created and set back to null when emptied, so Input
        /// can skip link work with a single null check.
        /// </summary>
        private HashSet<LinkGroup> linkGroups;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("GenericAssignerFunction");

        public abstract ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction);

        protected GenericAssignerFunction(FunctionId functionId, DisplayAs displayAs, string[] legends, GenericFunction genFunc,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown) : base(functionId, displayAs, null, DefaultInputValidity, DefaultOutputValidity, displayUnits)
        {
            this.activePartners = genFunc;
            AddLegends(legends);
        }

        /// <summary>
        /// Convenience constructor that builds the FunctionId from its four parts and delegates to
        /// the main constructor.
        /// </summary>
        protected GenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, string[] legends,
            GenericFunction genFunc, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown) : this(new FunctionId(name, regularity, regular, index), displayAs, legends, genFunc, displayUnits)
        {
        }

        public static InputValidity DefaultInputValidity => InputValidity.InputValid;

        public static OutputValidity DefaultOutputValidity => OutputValidity.OutputValid;

        public GenericFunction GenericFunction => activePartners;

        /// <summary>
        /// Sets input and output validity together; a null one stays as it is. One PrepareAgain
        /// runs if either changed.
        /// </summary>
        public void SetValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            // If inputValidity is null, SetInputValidity is never called and rebuild starts false.
            // For example, with input null and an output validity that changes, exactly one
            // PrepareAgain runs.
            bool rebuild = inputValidity != null && SetInputValidity(inputValidity.Value, false);
            if (outputValidity != null) rebuild |= SetOutputValidity(outputValidity.Value, false);
            if (rebuild) PrepareAgain();
        }

        public void AddLinkGroup(LinkGroup newLinkGroup)
        {
            PriroraAssert.Assert(newLinkGroup != null);

            lock (configMutex)
            {
                if (linkGroups == null)
                {
                    linkGroups = new HashSet<LinkGroup>();
                }

                // Adding the same group twice has no effect because the set ignores duplicates.
                linkGroups.Add(newLinkGroup);
            }
        }

        public void RemoveLinkGroup(LinkGroup linkGroup)
        {
            PriroraAssert.Assert(linkGroup != null);

            lock (configMutex)
            {
                if (linkGroups != null)
                {
                    linkGroups.Remove(linkGroup);
                    // Dropping the empty set restores the null state that Input and
                    // ShouldReplayOnSnap test for.
                    if (linkGroups.Count == 0)
                    {
                        linkGroups = null;
                    }
                }
            }
        }

        // This function is this AssignerFunction's input method for anonymous assigners.
        protected override void Input(ValueEventArgs rawVal)
        {
            // Get the surface id in case we have to get the link groups.
            var surfaceId = (int?)rawVal.SurfaceId;

            // Touch events never reach the generic function's AssignerInput directly; they only
            // trigger automation injection and link-group touch state.
            if (rawVal is TouchValueEventArgs touchValue)
            {
                // Only delete activity when the switch is pressed not released.
                if (touchValue.TouchValue == TouchEventType.TouchOn)
                {
                    // The replay is fed back through Input. It is not a touch event, so it takes
                    // the non-touch branch and reaches the generic function.
                    if (ShouldReplayOnSnap())
                    {
                        var touchInput = new AutomationReplayValueEventArgs(touchValue.SurfaceId);
                        Input(touchInput);
                    }
                }

                // The link groups are copied under the lock so SetTouchState runs outside it. A
                // group that calls back into AddLinkGroup or RemoveLinkGroup then cannot block on
                // configMutex.
                LinkGroup[] linkGroupsClone = null;
                lock (configMutex)
                {
                    if (linkGroups != null)
                    {
                        linkGroupsClone = linkGroups.ToArray();
                    }
                }

                if (linkGroupsClone != null)
                {
                    foreach (var theLinkGroup in linkGroupsClone)
                    {
                        // The second argument is true on release and false on press.
                        theLinkGroup.SetTouchState(this, touchValue.TouchValue == TouchEventType.TouchOff, surfaceId);
                    }
                }

                // The write is injected only after the link groups have seen the release.
                if (touchValue.TouchValue == TouchEventType.TouchOff)
                {
                    if (ShouldWriteOnTouch())
                    {
                        var txtFile = new AutomationWriteValueEventArgs(touchValue.SurfaceId);
                        Input(txtFile);
                    }
                }
            }
            else
            {
                // The display value is captured before AssignerInput changes it, so linked
                // functions can be given both the previous and the new value.
                var currentDisplayVal = activePartners.CurrentDisplayValue;

                // Update the assignable function's display value before updating any other linked functions.
                if (activePartners.AssignerInput(rawVal))
                {
                    // A HashSet is used because one function can be reachable through several link
                    // groups. Collecting into a set makes each linked function receive the input
                    // once.
                    HashSet<GenericAssignerFunction> theLinkedFunctions = null;
                    lock (configMutex)
                    {
                        if (linkGroups != null)
                        {
                            theLinkedFunctions = new HashSet<GenericAssignerFunction>();
                            foreach (var theLinkGroup in linkGroups)
                            {
                                foreach (var theLinkedFunction in theLinkGroup.GetLinkedFunctions(this, surfaceId))
                                {
                                    theLinkedFunctions.Add(theLinkedFunction);
                                }
                            }
                        }
                    }

                    if (theLinkedFunctions != null && theLinkedFunctions.Count > 0)
                    {
                        var disablePartnerInputLink = activePartners.LinkingBehaviour;
                        // The source side may opt out of driving others: InhibitAll or
                        // InhibitTrigger on this function's generic function stops all forwarding.
                        if (disablePartnerInputLink != GenericFunction.LinkingInhibits.InhibitAll &&
                            disablePartnerInputLink != GenericFunction.LinkingInhibits.InhibitTrigger)
                        {
                            // Get the various display and un-grouped display values for the assignable function. 
                            var activeDisplayVal = activePartners.CurrentDisplayValue;
                            var activeUngroupedVal = activePartners.CurrentUngroupedValue;

                            foreach (var theLinkedFunction in theLinkedFunctions)
                            {
                                // Linked functions whose input is currently not valid are skipped.
                                if (theLinkedFunction.InputValid == InputValidity.InputValid)
                                {
                                    var theGenericFunction = theLinkedFunction.GenericFunction;

                                    var disablePartnerOutputLink = theGenericFunction.LinkingBehaviour;

                                    // The receiving side may opt out: InhibitAll or InhibitRespond
                                    // on the linked function's generic function stops it from
                                    // responding to this link.
                                    if (disablePartnerOutputLink != GenericFunction.LinkingInhibits.InhibitAll &&
                                        disablePartnerOutputLink != GenericFunction.LinkingInhibits.InhibitRespond)
                                    {
                                        // At this point we're asking the linked function to adjust it's display value based on
                                        // the assignable function's display value. To do that, the linked function needs to know
                                        // the assignable function's previous display value and its new display value.
                                        var convertedInput = ConvertLinkedInput(theLinkedFunction, currentDisplayVal, activeDisplayVal, activeUngroupedVal, rawVal);
                                        theGenericFunction.AssignerInput(convertedInput);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derived classes override this method to map the generic function's values onto what the
        /// displays expect. The default sends the display value unchanged.
        /// </summary>
        public virtual ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal,
            ValueEventArgs currentVal)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "Using default convert to output for {0}", this);
            // Default is to leave the output value the same as the display value.
            return currentDisplayVal;
        }

        private ValueEventArgs ConvertLinkedInput(GenericAssignerFunction genericAssignerFunction, ValueEventArgs inputFunctionPreviousDisplayValue, ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue, ValueEventArgs rawInputValue)
        {
            // Automation replay and reset inputs are passed to linked functions as they are, so
            // each linked function replays or resets itself rather than following this function's
            // value.
            if (rawInputValue is AutomationReplayValueEventArgs || rawInputValue is ResetValueEventArgs)
            {
                return rawInputValue;
            }

            return genericAssignerFunction.GetLinkedInputValue(inputFunctionPreviousDisplayValue, inputFunctionNewDisplayValue, inputFunctionNewUngroupedValue, rawInputValue);
        }

        protected virtual ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue, ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue, ValueEventArgs rawInputValue)
        {
            // Default link behaviour: the linked function takes this function's new display value.
            // Overrides can use the previous value and the raw input to apply a relative change
            // instead.
            return inputFunctionNewDisplayValue;
        }

        // Sets a value that the function will display without regard to system-side input. This is overridden until
        // ForceDisplay(null) is called.
        public void ForceDisplay(ValueEventArgs forcedValue)
        {
            // The check compares references, so passing the same instance again does nothing,
            // while an equal but distinct instance still refreshes the displays.
            // ForceDisplay(null) clears the override and redisplays the generic function's current
            // values.
            if ((object)overrideValue != (object)forcedValue)
            {
                overrideValue = forcedValue;
                CallUpdateDisplay();
            }
        }

        protected void CallUpdateDisplay()
        {
            if (overrideValue == null)
            {
                UpdateDisplay(activePartners.CurrentDisplayValue, activePartners.CurrentUngroupedValue, activePartners.CurrentValue);
            }
            else
            {
                // The forced value is passed through the generic function's output limit and then
                // used as the display, ungrouped and current value alike.
                var valToUse = activePartners.LimitOutputValue(overrideValue);
                UpdateDisplay(valToUse, valToUse, valToUse);
            }
        }

        public void Update(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal,
            ValueEventArgs currentVal)
        {
            // Value-change notifications are dropped while a forced value is active.
            // CallUpdateDisplay is what shows the real values again once the override is cleared.
            if (overrideValue == null)
            {
                UpdateDisplay(currentDisplayVal, currentUngroupedVal, currentVal);
            }
        }

        protected virtual void UpdateDisplay(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal,
            ValueEventArgs currentVal)
        {
            // Convert the value as needed (e.g. 0-3 to 0-1).
            var output = ConvertToOutput(currentDisplayVal, currentUngroupedVal, currentVal);

            // Output to the displays.
            this.SendToDisplays(output);
        }

        private bool ShouldReplayOnSnap()
        {
            var shouldSwitchButtonBePressed = false;
            var suppressOptions = GenericFunction.EnableXmlFile();
            // Replay is wanted only when snap mode is active. The answer stays false when
            // EnableXmlFile returns null.
            if (suppressOptions != null && suppressOptions.SnapModeCurrentlyActive())
            {
                shouldSwitchButtonBePressed = true;
                lock (configMutex)
                {
                    if (linkGroups != null)
                    {
                        foreach (var linkGroup in linkGroups)
                        {
                            // The non-short-circuit & still evaluates both operands. Replay is
                            // cancelled by the first group whose DeployCommand returns true and
                            // also reports that it performed a suppression.
                            if (linkGroup.DeployCommand(this, out var performedSuppression) & performedSuppression)
                            {
                                shouldSwitchButtonBePressed = false;
                                break;
                            }
                        }
                    }
                }
            }
            return shouldSwitchButtonBePressed;
        }

        /// <summary>
        /// True only when EnableXmlFile returns a non-null object that reports write-on-touch as
        /// currently active.
        /// </summary>
        private bool ShouldWriteOnTouch()
        {
            var mappingIdentity = false;
            var suppressOptions = GenericFunction.EnableXmlFile();
            if (suppressOptions != null && suppressOptions.WriteOnTouchCurrentlyActive())
            {
                mappingIdentity = true;
            }
            return mappingIdentity;
        }

        /// <summary>
        /// Feeds a value through the same Input path as surface input, including touch handling and
        /// link-group forwarding.
        /// </summary>
        public void FakeAssignerInput(ValueEventArgs inputVal)
        {
            Input(inputVal);
        }
    }
}
