/*
 * Provides rehearse-mode controls for recorders. ConfigEventArgsServerLayout is a per-slot switch
 * with an LED and legends, bound to the recorder whose ExitActivator matches its number.
 * XmlFileEventArgsServerLayout publishes a list of valid recorder numbers. ToolboxSiteServerLayout
 * is a global switch that pushes its value to every recorder and recomputes itself from their
 * DisableWindow flags as recorders attach, detach or change. The last two types supply an abstract
 * layout whose regularity members return nothing or throw, plus an extension that turns a layout's
 * regularities into addresses.
 */
using PRIRORA.AssignerLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace RehearseMode
{
    internal class ConfigEventArgsServerLayout : DisableableAssignerFunction
    {
        /// <summary>
        /// Combined with the slot in CreateFunctionId, this name gives each slot's switch its own
        /// function id.
        /// </summary>
        public const string firstUserDataAndsyncObjectCache = "RecorderSlotRehearseEngaged";
        /// <summary>
        /// Guarded by recorderLock; null while no recorder carries this slot's number.
        /// </summary>
        private PageStreamServerLayout recorder;
        private readonly object recorderLock = new object();

        public ConfigEventArgsServerLayout(int slot)
            : base(CreateFunctionId(slot), PRIRORA.NetworkTypes.DisplayAs.Led, PRIRORA.NetworkTypes.LedValueEventArgs.Off, PRIRORA.NetworkTypes.InputValidity.Invalid, PRIRORA.NetworkTypes.OutputValidity.Invalid, PRIRORA.NetworkTypes.DisplayUnits.None, PRIRORA.NetworkTypes.LedColourType.Default)
        {
            // The recorder is resolved once the legends exist and again whenever the recorder
            // list changes; while this slot has none, input does nothing.
            OutlineLayoutServerLayout.firstName += new EventHandler(HandleRecordersChanged);
            // The recorder is still null here, so both legends are just the number: for slot 3
            // they read "3" and "3".
            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static PRIRORA.NetworkTypes.FunctionId CreateFunctionId(int slot)
        {
            return new PRIRORA.NetworkTypes.FunctionId(firstUserDataAndsyncObjectCache, PRIRORA.NetworkTypes.AssignerRegularity.Global, 0, slot);
        }

        public int CopyPartition
        {
            // The matching recorder is the one whose ExitActivator equals this value, as checked
            // in IsAssignedRecorder.
            get { return Id.Index; }
        }

        public PageStreamServerLayout AttachAspect
        {
            get
            {
                lock (recorderLock)
                {
                    return recorder;
                }
            }
            private set
            {
                lock (recorderLock)
                {
                    // Returning early on the same instance keeps handlers from being subscribed
                    // twice when FindRecorder runs again and finds the same recorder.
                    if (ReferenceEquals(recorder, value))
                    {
                        return;
                    }
                    // The old recorder's handlers are removed before the swap, so it no longer
                    // drives this LED or the legends.
                    if (recorder != null)
                    {
                        recorder.handlerDisposed -= new EventHandler<PRIRORA.NetworkTypes.BoolValueEventArgs>(HandleRehearseChanged);
                        recorder.lastUri -= new EventHandler(HandleRecorderNameChanged);
                    }
                    recorder = value;
                    if (recorder == null)
                    {
                        SetValidity(false);
                    }
                    else
                    {
                        recorder.handlerDisposed += new EventHandler<PRIRORA.NetworkTypes.BoolValueEventArgs>(HandleRehearseChanged);
                        recorder.lastUri += new EventHandler(HandleRecorderNameChanged);
                        SetValidity(true);
                        // Shows the new recorder's current DisableWindow state at once, rather
                        // than waiting for its next change event.
                        UpdateLed(recorder);
                    }
                }
                // This runs after the lock is released and for every change, including to null, so
                // the legend drops the recorder's name once it is unassigned.
                RefreshLegends();
            }
        }

        private IEnumerable<string> GetLegends()
        {
            yield return CopyPartition.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderLegend();
        }

        private string GetRecorderLegend()
        {
            // The second legend appends the recorder's AttachNode: slot 3 bound to a recorder
            // whose AttachNode is "A" gives "3 (A)".
            string legend = CopyPartition.ToString(CultureInfo.InvariantCulture);
            lock (recorderLock)
            {
                PageStreamServerLayout current = recorder;
                if (current != null)
                {
                    legend += string.Format(" ({0})", current.AttachNode);
                }
            }
            return legend;
        }

        private void UpdateLed(PageStreamServerLayout target)
        {
            // The LED shows the recorder's DisableWindow flag, not the last press.
            SendToDisplays(target.DisableWindow ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
        }

        private void FindRecorder()
        {
            // Takes the first recorder in the list whose ExitActivator matches; if none matches,
            // the property becomes null and validity goes false.
            AttachAspect = OutlineLayoutServerLayout.QuoteReference.FirstOrDefault(IsAssignedRecorder);
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Input that is not a switch value is ignored, and so is any switch value other than
            // Pressed, On and Off.
            PRIRORA.NetworkTypes.SwitchValueEventArgs switchValue = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
            if (switchValue == null)
            {
                return;
            }
            switch (switchValue.SwitchValue)
            {
                case PRIRORA.NetworkTypes.SwitchEventType.Pressed:
                    ToggleRehearse();
                    break;
                case PRIRORA.NetworkTypes.SwitchEventType.On:
                    SetRehearse(true);
                    break;
                case PRIRORA.NetworkTypes.SwitchEventType.Off:
                    SetRehearse(false);
                    break;
            }
        }

        private void SetRehearse(bool engaged)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    recorder.DisableWindow = engaged;
                }
            }
        }

        private void ToggleRehearse()
        {
            // The read and the write happen under one lock, so both use the same recorder even if
            // the property is reassigned at the same moment.
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    recorder.DisableWindow = !recorder.DisableWindow;
                }
            }
        }

        private void RefreshLegends()
        {
            ReplaceLegends(GetLegends().ToArray(), true);
        }

        private void HandleRecordersChanged(object sender, EventArgs e)
        {
            FindRecorder();
        }

        private void HandleRehearseChanged(object sender, PRIRORA.NetworkTypes.BoolValueEventArgs e)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    // Because the LED follows the recorder's own event, changes from elsewhere,
                    // such as the global function, also show here.
                    UpdateLed(recorder);
                }
            }
        }

        private void HandleRecorderNameChanged(object sender, EventArgs e)
        {
            RefreshLegends();
        }

        private bool IsAssignedRecorder(PageStreamServerLayout candidate)
        {
            return candidate.ExitActivator == CopyPartition;
        }
    }

    public sealed class XmlFileEventArgsServerLayout : AssignerFunction
    {
        /// <summary>
        /// Also used as the lock object; each read or rebuild happens under it.
        /// </summary>
        private readonly List<int> validNumbers = new List<int>();

        internal XmlFileEventArgsServerLayout(AssemblyConverterServerLayout slotSource)
            : base("ValidRecorderNumbers", PRIRORA.NetworkTypes.AssignerRegularity.Global, 0, 0, PRIRORA.NetworkTypes.DisplayAs.IntList, null, PRIRORA.NetworkTypes.InputValidity.Invalid, PRIRORA.NetworkTypes.OutputValidity.Valid, PRIRORA.NetworkTypes.DisplayUnits.None, PRIRORA.NetworkTypes.LedColourType.Default, true)
        {
            slotSource.firstName += new EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs>(HandleSlotsChanged);
            UpdateNumbers();
        }

        private void HandleSlotsChanged(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
        {
            UpdateNumbers();
        }

        private void UpdateNumbers()
        {
            PRIRORA.NetworkTypes.IntListValueEventArgs value;
            lock (validNumbers)
            {
                validNumbers.Clear();
                // The list always starts with 0, followed by the numbers from
                // EmulatorHelperServerLayout.GenerateDockingPane.
                validNumbers.Add(0);
                validNumbers.AddRange(EmulatorHelperServerLayout.GenerateDockingPane);
                // A copy is taken inside the lock, so displays and event handlers get a snapshot
                // that a later rebuild cannot change.
                value = new PRIRORA.NetworkTypes.IntListValueEventArgs(validNumbers.ToList());
            }
            // Sending and raising the event happen outside the lock, so a handler that reads
            // QuoteXmlFile does not run while the lock is held.
            SendToDisplays(value);
            OnNumbersChanged(value);
        }

        public IEnumerable<int> QuoteXmlFile
        {
            get
            {
                lock (validNumbers)
                {
                    // Returns a copy, so callers never enumerate the live list while UpdateNumbers
                    // clears and refills it.
                    return validNumbers.ToList();
                }
            }
        }

        public event EventHandler<PRIRORA.NetworkTypes.IntListValueEventArgs> reasonHandleAndsyncObjectCache;

        private void OnNumbersChanged(PRIRORA.NetworkTypes.IntListValueEventArgs value)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null to invoke.
            EventHandler<PRIRORA.NetworkTypes.IntListValueEventArgs> handler = reasonHandleAndsyncObjectCache;
            handler?.Invoke(this, value);
        }

        /// <summary>
        /// Input does nothing; the function is declared with invalid input and only publishes
        /// values.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }
    }

    public sealed class ToolboxSiteServerLayout : GenericFunction.ConnectionType
    {
        private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs InitialValue = PRIRORA.NetworkTypes.BoolValueEventArgs.False;
        private readonly GenericFunction.TextFile globalFunction;
        /// <summary>
        /// Cleared by SetValue so that a value derived from the recorders is not pushed back to
        /// them by UpdateHardware.
        /// </summary>
        private bool applyToRecorders;

        public ToolboxSiteServerLayout()
            : base(InitialValue)
        {
            // Registers three functions with ReduceDatabase; globalFunction is kept so
            // UpdateAvailability can change its input validity.
            ReduceDatabase(
                globalFunction = new GenericFunction.TextFile("GlobalRehearseMode", PRIRORA.NetworkTypes.AssignerRegularity.Global, 0, 0, new string[] { "GRM ", "Global Rehearse Mode" }, this),
                new GenericFunction.StubStack(this),
                new GenericFunction.DeploymentScope(this));
            UpdateAvailability();
            // Set after the first UpdateAvailability, so any UpdateHardware call made during
            // construction leaves the recorders untouched.
            applyToRecorders = true;
            OutlineLayoutServerLayout.syncObjectCache += new EventHandler<ControlTypeServerLayout>(HandleRecorderAttached);
            OutlineLayoutServerLayout.activeManager += new EventHandler<ControlTypeServerLayout>(HandleRecorderDetached);
        }

        private void HandleRecorderAttached(object sender, ControlTypeServerLayout e)
        {
            // Subscribes to the new recorder's rehearse and slot changes, then recomputes the
            // global value; exceptions are traced by message and not rethrown to the code raising
            // the event.
            try
            {
                PageStreamServerLayout recorder = e.LoadPage;
                recorder.handlerDisposed += new EventHandler<PRIRORA.NetworkTypes.BoolValueEventArgs>(HandleRehearseChanged);
                recorder.outputLength += new EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs>(HandleSlotChanged);
                UpdateState();
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}", ex.Message);
            }
        }

        private void HandleRecorderDetached(object sender, ControlTypeServerLayout e)
        {
            try
            {
                PageStreamServerLayout recorder = e.LoadPage;
                // Mirrors the attach handler, so a detached recorder no longer triggers
                // UpdateState.
                recorder.handlerDisposed -= new EventHandler<PRIRORA.NetworkTypes.BoolValueEventArgs>(HandleRehearseChanged);
                recorder.outputLength -= new EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs>(HandleSlotChanged);
                UpdateState();
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}", ex.Message);
            }
        }

        private void HandleRehearseChanged(object sender, PRIRORA.NetworkTypes.BoolValueEventArgs e)
        {
            UpdateState();
        }

        private void HandleSlotChanged(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
        {
            PageStreamServerLayout recorder = sender as PageStreamServerLayout;
            if (recorder != null)
            {
                // A recorder that gets a nonzero slot while the global value is on is put into
                // rehearse to match it; with the value off, nothing is pushed.
                if (recorder.ExitActivator != 0 && ChangeIcon.BoolValue)
                {
                    SetRehearse(recorder, ChangeIcon.BoolValue);
                }
                UpdateState();
            }
        }

        private void UpdateState()
        {
            // With no recorder holding a slot, the global value is forced off and its input is
            // marked invalid.
            if (!UpdateAvailability())
            {
                SetValue(false);
                return;
            }
            // The value flips only when it disagrees with the recorders: if it is on and one
            // recorder leaves rehearse, All gives false and the value goes off; if it is off and
            // every recorder becomes rehearsing, it goes on. All over an empty sequence gives
            // true.
            if (OutlineLayoutServerLayout.QuoteReference.All(IsRehearsing) != ChangeIcon.BoolValue)
            {
                SetValue(!ChangeIcon.BoolValue);
            }
        }

        private bool UpdateAvailability()
        {
            bool available = OutlineLayoutServerLayout.DisconnectAspect.Any(HasSlot);
            globalFunction.SetInputValidity(available ? PRIRORA.NetworkTypes.InputValidity.Valid : PRIRORA.NetworkTypes.InputValidity.Invalid, true);
            return available;
        }

        private void SetValue(bool value)
        {
            // UpdateHardware checks this flag, so a call to it made while DisposeContext runs does
            // not push the value back to the recorders.
            applyToRecorders = false;
            DisposeContext(new PRIRORA.NetworkTypes.BoolValueEventArgs(value), false);
            applyToRecorders = true;
        }

        private void SetAllRehearse(bool engaged)
        {
            // Covers every recorder in the list, including those whose ExitActivator is 0.
            foreach (PageStreamServerLayout recorder in OutlineLayoutServerLayout.QuoteReference)
            {
                SetRehearse(recorder, engaged);
            }
        }

        private void SetRehearse(PageStreamServerLayout recorder, bool engaged)
        {
            recorder.DisableWindow = engaged;
        }

        protected override void UpdateHardware()
        {
            // Only a value not coming through SetValue is pushed to every recorder.
            if (applyToRecorders)
            {
                SetAllRehearse(ChangeIcon.BoolValue);
            }
        }

        private static bool IsRehearsing(PageStreamServerLayout recorder)
        {
            return recorder.DisableWindow.Equals(true);
        }

        private static bool HasSlot(PageStreamServerLayout recorder)
        {
            return recorder.ExitActivator != 0;
        }
    }

    internal abstract class FileStreamServerLayout : DeviceListServerLayout
    {
        public abstract event EventHandler<SolutionLoaderServerLayout> activeManager;

        public IEnumerable<PRIRORA.NetworkTypes.AssignerRegularity> UncheckMethod
        {
            // Yields no regularities, so the LoadPage extension returns an empty array for this
            // layout.
            get { yield break; }
        }

        public PRIRORA.SolraLor.Domains.SubHost DisconnectAspect(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            // Throws for any argument.
            throw new NotSupportedException();
        }

        public IEnumerable<int> QuoteReference(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            // Yields no values for any regularity.
            yield break;
        }
    }

    internal static class GroupResolverServerLayout
    {
        public static PRIRORA.SolraLor.Address[] LoadPage(this DeviceListServerLayout layout)
        {
            try
            {
                // Maps each regularity through DisconnectAspect, casts each sub-host to a Domain
                // and collects its Address, in the order of UncheckMethod.
                return layout.UncheckMethod.Select<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.SolraLor.Domains.SubHost>(layout.DisconnectAspect).Select(subHost => ((PRIRORA.SolraLor.Domains.Domain)subHost).Address).ToArray();
            }
            catch (NullReferenceException)
            {
                // Only a NullReferenceException is traced before it is rethrown; any other
                // exception propagates without a trace entry.
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
