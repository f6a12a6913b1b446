/*
 * Backs one insert slot of the channel details window, with one instance per slot chosen by the
 * constructor's InsertSlot. The slot letter goes into every assigner name used here. It also picks
 * the routing point handed to path auto-routing on selection and the prefix the bay insert point
 * loads under. Load builds the controls in a per-console scope, and each change of the rack slot
 * id is passed on to the effects presets.
 */
using System;
using System.Linq;
using PRIRORA.ChannelView.ViewModels.Live.Presets;
using PRIRORA.Effects.ViewModels;
using PRIRORA.Effects.ViewModels.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel.Routing;
using PRIRORA.ViewModel.Effects;
using System.Collections.Generic;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class ChannelDetailsInsertViewModel : SelectablePanelViewModel
    {
        /// <summary>
        /// The constructor only tests for InsertSlotA, so any other value, including InsertSlotB,
        /// is treated as slot B.
        /// </summary>
        public enum InsertSlot
        {
            InsertSlotA,
            InsertSlotB,
        }

        private readonly PRIRORA.ViewModel.Presets.PathPresetsViewModel m_PathPresets;
        private readonly LedSwitchAssignerControlViewModel m_SelectedLedSwitch;

        private readonly BayInsertPointViewModel m_BayInsertPointViewModel;
        /// <summary>
        /// Slot letter, "A" or "B", spliced into every assigner name; for slot B the selection
        /// switch becomes "InsertBSelected" and the rack slot control "InsertBSlot".
        /// </summary>
        private readonly string m_Key;

        private SingleSubjectRoutingViewModel m_PathRouting;
        /// <summary>
        /// Set from outside through the internal setter, not in the constructor; the selection
        /// handler reads PathAutoRouting.Context, so this must be assigned before Selected turns
        /// on.
        /// </summary>
        private PathAutoRouting m_PathAutoRouting;
        /// <summary>
        /// Fixed for the instance's lifetime: slot A uses InsertInA and any other slot InsertInB,
        /// both with IoStyle.Output; it becomes the auto-routing context's routing point on
        /// selection.
        /// </summary>
        private readonly RoutingAssignerArgs.IoRoutingPoint m_InsertIn;
        private readonly LedSwitchAssignerControlViewModel m_BypassButton;
        private readonly StringListAsLedAssignerControlViewModel m_RoutingInLedChain;
        private readonly StringListAsLedAssignerControlViewModel m_RoutingOutLedChain;
        private readonly EffectsRackSlotIdViewModel m_FxRackSlotIdViewModel;
        private readonly FxDisplayViewModel m_FxDisplayViewModel;
        private readonly EffectsPresetsViewModel m_EffectsPresets;

        public ChannelDetailsInsertViewModel(InsertSlot insertSlot, ChannelDetailsPresetsViewModel presets)
        {
            m_Key = insertSlot == InsertSlot.InsertSlotA ? "A" : "B";
            m_EffectsPresets = presets.EffectsPresets;
            m_PathPresets = presets.PathPresets;
            m_InsertIn = new RoutingAssignerArgs.IoRoutingPoint{ IoStyle = IoStyle.Output, RoutingPoint = insertSlot == InsertSlot.InsertSlotA ? RoutingAssignerArgs.RoutingPoint.InsertInA : RoutingAssignerArgs.RoutingPoint.InsertInB };

            // The switch is created inline, so the dictionary value and the Selected property are
            // the same instance.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>{{ "Insert" + m_Key + "Selected", m_SelectedLedSwitch = new LedSwitchAssignerControlViewModel()}};

            AddChildren(m_BayInsertPointViewModel = new BayInsertPointViewModel(m_Key),
                        m_RoutingInLedChain = new StringListAsLedAssignerControlViewModel(),
                        m_RoutingOutLedChain = new StringListAsLedAssignerControlViewModel(),
                        m_BypassButton = new LedSwitchAssignerControlViewModel(),
                        m_FxRackSlotIdViewModel = new EffectsRackSlotIdViewModel(),
                        m_FxDisplayViewModel = new FxDisplayViewModel()
                );

            // Both handlers are attached after AddChildren has created the view models they read;
            // this class never detaches them.
            Selected.BoolLedStateChanged += HandleSelectedBoolLedStateChanged;
            FxRackSlotId.EffectsRackSlotIdChanged += HandleUIStateEffectsRackSlotIdChanged;
        }

        public LedSwitchAssignerControlViewModel Selected
        {
            get { return m_SelectedLedSwitch; }
        }

        public BayInsertPointViewModel InsertViewModel
        {
            get { return m_BayInsertPointViewModel; }
        }

        public SingleSubjectRoutingViewModel PathRouting
        {
            get { return m_PathRouting; }
            internal set { m_PathRouting = value; }
        }

        public PathAutoRouting PathAutoRouting
        {
            get { return m_PathAutoRouting; }
            internal set { m_PathAutoRouting = value; }
        }

        public LedSwitchAssignerControlViewModel InsertInButton
        {
            get { return m_BypassButton; }
        }

        public StringListAsLedAssignerControlViewModel InsertIn
        {
            get { return m_RoutingInLedChain; }
        }

        public StringListAsLedAssignerControlViewModel InsertOut
        {
            get { return m_RoutingOutLedChain; }
        }

        public EffectsRackSlotIdViewModel FxRackSlotId
        {
            get { return m_FxRackSlotIdViewModel; }
        }

        public FxDisplayViewModel RackSlotContent
        {
            get { return m_FxDisplayViewModel; }
        }

        void HandleUIStateEffectsRackSlotIdChanged(object sender, EventArgs e)
        {
            // Only the Regular part of the new rack slot id is passed on to the effects presets.
            var val = FxRackSlotId.EffectsRackSlotId.Regular;
            m_EffectsPresets.SetEffectSlotRegular(val);
        }

        private void HandleSelectedBoolLedStateChanged(object sender, EventArgs e)
        {
            // Only the switch turning on has an effect; turning it off leaves presets and routing
            // as they are.
            if (!Selected.BoolLedState)
                return;

            // Clear selection hilights
            m_PathPresets.SetAvailableSection(PresetUISection.WholePath, "");
            PathAutoRouting.Context.RoutingPoint = m_InsertIn;
        }

        public override void Load()
        {
            base.Load();

            // Regular comes from AssignerRegularityHelper.Min for PerConsole rather than the
            // literal 1 the other detail panels pass.
            using (var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole)
            })
            {
                // The bay insert point loads in a scope extended with "InsertA." or "InsertB.",
                // while the controls below are built in the unextended scope with the letter
                // inside each name, such as "InsertAIn".
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>{
                        {"Insert" + m_Key + ".", InsertViewModel}
                });

                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>{
                        {InsertIn, "Insert" + m_Key + "In"}, {InsertOut, "Insert" + m_Key + "Out"}, {InsertInButton, "Insert" + m_Key + "InButton"}, {RackSlotContent, "Insert" + m_Key + "RackSlotContent"}, {FxRackSlotId, "Insert" + m_Key + "Slot"}
                    }
                );
            }
        }
    }
}
