/*
 * Picks what the FFT overlay should follow and sends that choice through one output control. The
 * choice is either an EQ in an effects rack slot or the master selected path. Rack slot contents
 * are cached per slot from one listener per PerRackSlot regular. SendFxSlot maps a cached rack
 * type to an EQ controller type and sends the slot content's master regularity and regular.
 * SendSelectedPath sends the stored path with the Path type. Every send is gated by IsActive,
 * which needs the enable flag, the follow selected flag and a controller type other than None. UI
 * events pick a source: the effects page or a selected FX slot, the channel view, EQ select, the
 * insert trackers, or a path change.
 */
using FrontPanel.Shared;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Shared.FftOverlay
{
    public class FftOverlayManager
    {
        /// <summary>
        /// Every send in this class goes through this control, which the constructor assigns to
        /// "FftOverlaySelectController" on the audio server.
        /// </summary>
        private readonly AutoEventAssignerControl selectControllerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);

        /// <summary>
        /// Keyed by rack slot regular and filled only by OnFxSlotContentChanged; a slot with no
        /// content event yet is absent, so SendFxSlot sends nothing for it.
        /// </summary>
        private readonly Dictionary<int, EffectsRackSlotContentValueEventArgs> slotContents = new Dictionary<int, EffectsRackSlotContentValueEventArgs>();

        /// <summary>
        /// Starts at None, so IsActive is false until a controller type event arrives.
        /// </summary>
        private FftOverlayControllerType controllerType;

        /// <summary>
        /// Starts at -1, which lies outside the rack slot range checked in OnEffectsPageSelected
        /// and has no entry in slotContents.
        /// </summary>
        private int selectedFxSlot;

        /// <summary>
        /// Last master selected path, handed to both insert trackers and sent with the Path
        /// controller type.
        /// </summary>
        private AssignerRegularity selectedPathRegularity;

        private int selectedPathRegular;

        private readonly SelectInsertTracker insertA;

        private readonly SelectInsertTracker insertB;

        private readonly AnalyserEnableFunction enableFunction;

        /// <summary>
        /// Cached from enableFunction; it changes only in the constructor and in
        /// UpdateEnableFftOverlayFunction.
        /// </summary>
        private bool isEnabled;

        private readonly AnalyserFollowSelectedFunction followSelectedFunction;

        /// <summary>
        /// Cached from followSelectedFunction; it changes only in the constructor and in
        /// UpdateFollowSelectedPathFunction.
        /// </summary>
        private bool followSelected;

        /// <summary>
        /// Only these two rack types produce a send. For example, a slot holding ParametricEQ sends
        /// Eq10, while a slot with any other rack type sends nothing.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, FftOverlayControllerType> rackControllerTypes = new Dictionary<EffectsRackType, FftOverlayControllerType>
        {
            {
                EffectsRackType.ParametricEQ,
                FftOverlayControllerType.Eq10
            },
            {
                EffectsRackType.Parametric6EQ,
                FftOverlayControllerType.Eq6
            }
        };

        public FftOverlayManager()
        {
            // Tracker A uses the "A" function names, and tracker B also needs paths with two
            // inserts.
            insertA = new SelectInsertTracker("A");
            insertB = new SelectInsertTracker("B");
            controllerType = FftOverlayControllerType.None;
            selectedFxSlot = -1;
            selectedPathRegularity = AssignerRegularity.NotSet;
            selectedPathRegular = -1;
            // Each function object is created with this manager, and its current boolean is read
            // straight away to seed the cached flag.
            enableFunction = new AnalyserEnableFunction("FftOverlayEnable", AssignerRegularity.PerConsole, 0, 0, this);
            isEnabled = enableFunction.CurrentBoolValue.BoolValue;
            followSelectedFunction = new AnalyserFollowSelectedFunction("FftOverlayFollowSelectedOn", AssignerRegularity.PerConsole, 0, 0, this);
            followSelected = followSelectedFunction.CurrentBoolValue.BoolValue;
            Assigner.TheAssigner.AssignByName(selectControllerControl, "FftOverlaySelectController", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            AutoEventAssignerControl autoEventAssignerControl = new AutoEventAssignerControl("FftOverlay.SelectedPathListener", AssignerRegularity.PerConsole, 0, 0);
            autoEventAssignerControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnSelectedPathChanged);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl, "MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AutoEventAssignerControl autoEventAssignerControl2 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl2.DisplayChanged += new EventHandler<ValueEventArgs>(OnControllerTypeChanged);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl2, "FFTOverlayControllerType", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            AutoEventAssignerControl autoEventAssignerControl3 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl3.DisplayChanged += new EventHandler<ValueEventArgs>(OnSelectedFxSlotChanged);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl3, "FXSlots.SelectedRegular", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // Creates one listener per rack slot regular, Min to Max inclusive. Each listener has
            // its own regular, so OnFxSlotContentChanged can recover the slot from the sender.
            for (int num = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot); num <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot); num++)
            {
                EventAssignerControl eventAssignerControl = new EventAssignerControl("FftOverlayManagerFxSlotContentControl", AssignerRegularity.PerRackSlot, num, 0);
                eventAssignerControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnFxSlotContentChanged);
                Assigner.TheAssigner.AssignByName(eventAssignerControl, "FXRackSlotContent", AssignerRegularity.PerRackSlot, num, 0, AssignerFunctionLocation.AudioServer);
            }
            AutoEventAssignerControl autoEventAssignerControl4 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl4.DisplayChanged += new EventHandler<ValueEventArgs>(OnSelectEq);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl4, "Bay.SelectEQ", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // Both tracker events from both trackers go to one handler, which finds the tracker
            // from the sender.
            insertA.SwitchedOnWithFxContent += new EventHandler<ValueEventArgs>(OnInsertChanged);
            insertA.ContentChangedWhileOn += new EventHandler<ValueEventArgs>(OnInsertChanged);
            if (insertB != null)
            {
                insertB.SwitchedOnWithFxContent += new EventHandler<ValueEventArgs>(OnInsertChanged);
                insertB.ContentChangedWhileOn += new EventHandler<ValueEventArgs>(OnInsertChanged);
            }
            AutoEventAssignerControl autoEventAssignerControl5 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl5.DisplayChanged += new EventHandler<ValueEventArgs>(OnEffectsPageSelected);
            AutoEventAssignerControl autoEventAssignerControl6 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl6.DisplayChanged += new EventHandler<ValueEventArgs>(OnChannelViewSelected);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl5, "ScreenPageMenuRootItem.Effects", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl6, "ScreenPageMenuRootItem.ChannelView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        private void OnEffectsPageSelected(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            // The range check skips the initial -1 and any out-of-range slot.
            if (ledValueEventArgs != null && ledValueEventArgs.LedStatus == LedStatus.On && selectedFxSlot >= AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot) && selectedFxSlot <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot))
            {
                SendFxSlot(selectedFxSlot);
            }
        }

        private void OnChannelViewSelected(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null && ledValueEventArgs.LedStatus == LedStatus.On)
            {
                // Priority is insert A, then insert B, then the selected path. For example, with
                // both inserts on, only A's slot is sent.
                if (insertA.IsOn)
                {
                    SendInsert(insertA);
                }
                else if (insertB != null && insertB.IsOn)
                {
                    SendInsert(insertB);
                }
                else
                {
                    SendSelectedPath();
                }
            }
        }

        private void OnSelectEq(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null && ledValueEventArgs.LedStatus == LedStatus.On)
            {
                SendSelectedPath();
            }
        }

        private void OnInsertChanged(object sender, ValueEventArgs e)
        {
            SelectInsertTracker selectInsertTracker = sender as SelectInsertTracker;
            if (selectInsertTracker != null)
            {
                SendInsert(selectInsertTracker);
            }
        }

        private void OnFxSlotContentChanged(object sender, ValueEventArgs e)
        {
            EventAssignerControl eventAssignerControl = sender as EventAssignerControl;
            if (eventAssignerControl != null)
            {
                EffectsRackSlotContentValueEventArgs effectsRackSlotContentValueEventArgs = e as EffectsRackSlotContentValueEventArgs;
                if (effectsRackSlotContentValueEventArgs != null)
                {
                    // The slot number comes from the sending listener's regular, not from the
                    // event args.
                    int regular = eventAssignerControl.Regular;
                    // Replaces any earlier content for that slot.
                    slotContents[regular] = effectsRackSlotContentValueEventArgs;
                    // Resends only when the changed slot is the selected one, so the overlay
                    // follows a content change there.
                    if (regular == selectedFxSlot)
                    {
                        SendFxSlot(selectedFxSlot);
                    }
                }
            }
        }

        private void OnSelectedFxSlotChanged(object sender, EventArgs e)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            // Values of other regularities are ignored and the previous selected slot is kept.
            // There is no range check here because SendFxSlot's lookup misses for unknown slots.
            if (regularityRegularValueEventArgs != null && regularityRegularValueEventArgs.Regularity == AssignerRegularity.PerRackSlot)
            {
                selectedFxSlot = regularityRegularValueEventArgs.Regular;
                SendFxSlot(selectedFxSlot);
            }
        }

        private void SendFxSlot(int slot)
        {
            // Needs an active overlay, cached content for the slot and a mapped rack type. The
            // message carries the content's master regularity and regular, not the slot number.
            if (IsActive() && slotContents.TryGetValue(slot, out EffectsRackSlotContentValueEventArgs value) && rackControllerTypes.TryGetValue(value.EffectsRackType, out FftOverlayControllerType value2))
            {
                selectControllerControl.Send(new FftOverlayControllerRegRegTypeValueEventArgs(value.MasterRegularity, value.MasterRegular, value2));
            }
        }

        private void SendInsert(SelectInsertTracker insert)
        {
            // Insert content that is not a rack slot, including the cleared NotSet state, sends
            // nothing.
            if (insert.InsertContentRegularity == AssignerRegularity.PerRackSlot)
            {
                SendFxSlot(insert.InsertContentRegular);
            }
        }

        private void OnSelectedPathChanged(object sender, EventArgs e)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            if (regularityRegularValueEventArgs != null)
            {
                selectedPathRegularity = regularityRegularValueEventArgs.Regularity;
                selectedPathRegular = regularityRegularValueEventArgs.Regular;
                // Inserts are reassigned to the new path before the send decision. If either
                // insert switch is on, the path is not sent and the overlay stays on that insert.
                AssignInserts();
                if (!insertA.IsOn && (insertB == null || !insertB.IsOn))
                {
                    SendSelectedPath();
                }
            }
        }

        private void AssignInserts()
        {
            insertA.AssignPath(selectedPathRegularity, selectedPathRegular);
            insertB?.AssignPath(selectedPathRegularity, selectedPathRegular);
        }

        private void SendSelectedPath()
        {
            if (IsActive() && selectedPathRegularity != 0)
            {
                selectControllerControl.Send(new FftOverlayControllerRegRegTypeValueEventArgs(selectedPathRegularity, selectedPathRegular, FftOverlayControllerType.Path));
            }
        }

        private void OnControllerTypeChanged(object sender, ValueEventArgs e)
        {
            EnumValueEventArgs<FftOverlayControllerType> enumValueEventArgs = e as EnumValueEventArgs<FftOverlayControllerType>;
            if (enumValueEventArgs != null)
            {
                // Only stored; nothing is resent, so the new type applies from the next send.
                this.controllerType = enumValueEventArgs.EnumValue;
            }
        }

        private bool IsActive()
        {
            return isEnabled && followSelected && this.controllerType != FftOverlayControllerType.None;
        }

        public void UpdateFollowSelectedPathFunction()
        {
            // Only refreshes the flag; no send happens until the next triggering event.
            followSelected = followSelectedFunction.CurrentBoolValue.BoolValue;
        }

        public void UpdateEnableFftOverlayFunction()
        {
            // Also sets the validity of the follow selected function to the new enable state.
            isEnabled = enableFunction.CurrentBoolValue.BoolValue;
            ((DisableableAssignerFunction)followSelectedFunction.GenericAssignerFunction).SetValidity(isEnabled);
        }
    }
}
