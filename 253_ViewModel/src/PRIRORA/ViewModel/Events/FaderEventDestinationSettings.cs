/*
 * Mirrors one fader destination's settings from event args into change-notifying properties, which
 * are set only through UpdateFromEventArgs or the public setters. The SendNewSettings methods
 * never change local state; each packs the current values with one replacement into fresh args and
 * hands them to the committer, and the values come back through UpdateFromEventArgs. A change of
 * Regularity or Regular re-resolves a path label: a control shared by every instance with the same
 * routing ids is assigned the matching path-label function, and its display updates reach PathName
 * through a weakly held handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Events.CommonSettings;
using PRIRORA.ViewModel.MenuLists;

namespace PRIRORA.ViewModel.Events
{
    public class FaderEventDestinationSettings : EventDestinationSettings,
        IFaderEventModuleSettings, INotifyPropertyChanged
    {
        private AssignerRegularity m_regularity;
        private int m_regular;
        private bool m_ignoreRegular;
        private int m_destinationIndex;
        private double m_gainValue;
        private FaderDestinationOption m_destinationOption;
        /// <summary>
        /// Long name taken from the path-label display; emptied on every Regularity or Regular
        /// change.
        /// </summary>
        private string m_pathName;

        public FaderEventDestinationSettings () : base () { }

        public AssignerRegularity Regularity
        {
            get { return m_regularity; }

            private set
            {
                if (m_regularity != value) {
                    m_regularity = value;
                    OnPropertyChanged ("Regularity");

                    // Runs only on a real change; when args change both Regularity and Regular,
                    // this runs twice, first with the new Regularity and the old Regular.
                    UpdatePathNameControl ();
                }
            }
        }

        public int Regular
        {
            get { return m_regular; }

            private set
            {
                if (m_regular != value) {
                    m_regular = value;
                    OnPropertyChanged ("Regular");

                    UpdatePathNameControl ();
                }
            }
        }

        public bool IgnoreRegular
        {
            get { return m_ignoreRegular; }

            set
            {
                if (value != m_ignoreRegular) {
                    m_ignoreRegular = value;
                    OnPropertyChanged ("IgnoreRegular");
                }
            }
        }

        public int FaderIndex
        {
            get
            {
                return m_destinationIndex;
            }

            private set
            {
                if (m_destinationIndex != value) {
                    m_destinationIndex = value;
                    OnPropertyChanged ("FaderIndex");
                }
            }
        }

        public double GainValue
        {
            get
            {
                return m_gainValue;
            }

            private set
            {
                if (m_gainValue != value) {
                    m_gainValue = value;
                    OnPropertyChanged ("GainValue");
                }
            }
        }

        public FaderDestinationOption Option
        {
            get { return m_destinationOption; }

            set
            {
                if (value != m_destinationOption) {
                    m_destinationOption = value;
                    OnPropertyChanged ("Option");
                }
            }
        }

        /// <summary>
        /// Decided by the args type alone, without comparing routing ids.
        /// </summary>
        public override bool IsCompatibleWithEventArgs (EventModuleSettingsValueEventArgs eventArgs)
        {
            if (eventArgs is FaderEventDestinationSettingsValueEventArgs) {
                return true;
            } else {
                return false;
            }
        }

        public override void UpdateFromEventArgs (EventModuleSettingsValueEventArgs eventArgs)
        {
            // Base fields are applied first; args of another type leave the fader fields as they
            // were.
            base.UpdateFromEventArgs (eventArgs);

            FaderEventDestinationSettingsValueEventArgs faderModuleSettings
                = eventArgs as FaderEventDestinationSettingsValueEventArgs;

            if (faderModuleSettings != null) {
                Regularity = faderModuleSettings.Regularity;
                Regular = faderModuleSettings.Regular;
                IgnoreRegular = faderModuleSettings.IgnoreRegular;
                FaderIndex = faderModuleSettings.FaderIndex;
                GainValue = faderModuleSettings.GainValue;
                Option = faderModuleSettings.Option;
            }
        }

        public IEnumerable<MenuListNode> AssembleFunctionsMenu ()
        {
            return Singleton<MenuListsManager>.Instance.AssemblePathFaderMenu ();
        }

        public string PathName
        {
            get { return m_pathName; }

            set
            {
                // A null current name always raises the notification, even when the new value is
                // also null.
                if (m_pathName == null || !m_pathName.Equals (value)) {
                    m_pathName = value;
                    OnPropertyChanged ("PathName");
                }
            }
        }

        private void UpdatePathNameControl ()
        {
            // Cleared first so an old name does not linger when the new pair has a null regularity
            // or a non-positive regular.
            PathName = "";

            ControlId pathNameControlId
                = new ControlId ("FaderDestinationPathName",
                                AssignerRegularity.Modules,
                                EventRoutingId,
                                ModuleRoutingId);

            // The dictionary is static, so instances with equal EventRoutingId and ModuleRoutingId
            // share one control and receive the same display changes.
            if (!s_pathNameControls.ContainsKey (pathNameControlId)) {
                s_pathNameControls[pathNameControlId] = new EventAssignerControl (pathNameControlId);
            }

            // Subscribes at most once per instance, to the control for the routing ids current at
            // the first call.
            if (!m_hooked) {
                // The wrapper holds this instance weakly, so the static control does not keep it
                // alive.
                WeakPathNameHandler handler
                    = new WeakPathNameHandler (this, s_pathNameControls[pathNameControlId]);
                s_pathNameControls[pathNameControlId].DisplayChanged += handler.Handle;
                m_hooked = true;
            }

            // Example: Regularity set to a non-null value with Regular 3 assigns the function
            // "PathLabel" with that regularity, 3 and 0 to the control; with Regular 0 nothing is
            // assigned and PathName stays empty.
            if (AssignerRegularity.NullRegularity != Regularity && Regular > 0) {
                Assigner.TheAssigner.AssignById (pathNameControlId,
                                                new NetworkFunctionId ("PathLabel", Regularity, Regular, 0));
                s_pathNameControls[pathNameControlId].RefreshDisplay ();
            }
        }

        private void OnPathNameDisplayChanged (object sender, ValueEventArgs e)
        {
            NameDisplayValueEventArgs nameVal = e as NameDisplayValueEventArgs;

            // Repeats the guard above so a display change arriving after the pair was cleared does
            // not restore a name; other ValueEventArgs types are ignored.
            if (nameVal != null && AssignerRegularity.NullRegularity != Regularity && Regular > 0) {
                PathName = nameVal.LongName;
            }
        }

        /// <summary>
        /// Lives as long as the type and is shared by all instances; the shown code only adds
        /// entries.
        /// </summary>
        private static Dictionary<ControlId, EventAssignerControl> s_pathNameControls
            = new Dictionary<ControlId, EventAssignerControl> ();

        public void SendNewSettingsFromNewGain (double newGainValue)
        {
            // This will propagate to the DSP and back
            FaderEventDestinationSettingsValueEventArgs newSettings
                = new FaderEventDestinationSettingsValueEventArgs (EventRoutingId, ModuleRoutingId,
                                                                   IsEnabled, State,
                                                                   Regularity, Regular, IgnoreRegular,
                                                                   FaderIndex, newGainValue, Option);
            // Without a committer the new settings are dropped and nothing changes locally.
            if (m_settingsCommitter != null) {
                m_settingsCommitter.CommitEventModuleSettings (newSettings);
            }
        }

        public void SendNewSettingsFromTogglingIgnoreRegular ()
        {
            // This will propagate to the DSP and back
            FaderEventDestinationSettingsValueEventArgs newSettings
                = new FaderEventDestinationSettingsValueEventArgs (EventRoutingId, ModuleRoutingId,
                                                                   IsEnabled, State,
                                                                   Regularity, Regular, !IgnoreRegular,
                                                                   FaderIndex, GainValue, Option);
            if (m_settingsCommitter != null) {
                m_settingsCommitter.CommitEventModuleSettings (newSettings);
            }
        }

        public void SendNewSettingsFromNewOption (FaderDestinationOption option)
        {
            // This will propagate to the DSP and back
            FaderEventDestinationSettingsValueEventArgs newSettings
                = new FaderEventDestinationSettingsValueEventArgs (EventRoutingId, ModuleRoutingId,
                                                                   IsEnabled, State,
                                                                   Regularity, Regular, IgnoreRegular,
                                                                   FaderIndex, GainValue, option);
            if (m_settingsCommitter != null) {
                m_settingsCommitter.CommitEventModuleSettings (newSettings);
            }
        }

        public void SendNewSettingsFromNewRegularityRegular (AssignerRegularity newRegularity, int newRegular)
        {
            // This will propagate to the DSP and back
            FaderEventDestinationSettingsValueEventArgs newSettings
                = new FaderEventDestinationSettingsValueEventArgs (EventRoutingId, ModuleRoutingId,
                                                                   IsEnabled, State,
                                                                   newRegularity, newRegular, IgnoreRegular,
                                                                   FaderIndex, GainValue, Option);
            if (m_settingsCommitter != null) {
                m_settingsCommitter.CommitEventModuleSettings (newSettings);
            }
        }

        public void SendNewSettingsFromNewRegular (int newRegular)
        {
            // Keeps the current Regularity and replaces only the regular.
            SendNewSettingsFromNewRegularityRegular (Regularity, newRegular);
        }

        public void SendNewSettingsFromMenuNode (FunctionMenuListNode funcNode)
        {
            // A null node or a node whose item yields no function id sends nothing.
            NetworkFunctionId netId = (funcNode != null) ? funcNode.Item.GetFunctionId () : null;

            if (netId != null) {
                SendNewSettingsFromNewRegularityRegular (netId.Regularity, netId.Regular);
            }
        }

        public override void SendNewSettingsAfterDisabledChanged (bool eventModuleDisabled)
        {
            // This will propagate to the DSP and back
            FaderEventDestinationSettingsValueEventArgs newSettings
                = new FaderEventDestinationSettingsValueEventArgs (EventRoutingId, ModuleRoutingId,
                                                                   !eventModuleDisabled, State,
                                                                   Regularity, Regular, IgnoreRegular,
                                                                   FaderIndex, GainValue, Option);
            if (m_settingsCommitter != null) {
                m_settingsCommitter.CommitEventModuleSettings (newSettings);
            }
        }

        /// <summary>
        /// Set once the first UpdatePathNameControl call has subscribed the weak handler.
        /// </summary>
        private bool m_hooked = false;

        /// <summary>
        /// Forwards display changes to an instance without keeping it alive; once the instance is
        /// gone the handler detaches itself from the shared control.
        /// </summary>
        private sealed class WeakPathNameHandler
        {
            /// <summary>
            /// Weak, so the handler does not extend the settings object's lifetime.
            /// </summary>
            private readonly WeakReference m_target;
            /// <summary>
            /// Held strongly, so the handler can unsubscribe itself from the control it was
            /// attached to.
            /// </summary>
            private readonly EventAssignerControl m_control;

            public WeakPathNameHandler (FaderEventDestinationSettings target, EventAssignerControl control)
            {
                m_target = new WeakReference (target);
                m_control = control;
            }

            public void Handle (object sender, ValueEventArgs e)
            {
                // Target is null once the settings object has been collected.
                FaderEventDestinationSettings target = m_target.Target as FaderEventDestinationSettings;

                if (target != null) {
                    target.OnPathNameDisplayChanged (sender, e);
                } else {
                    // Detaching happens only when the control next raises DisplayChanged after
                    // collection; a new delegate for the same instance and method compares equal
                    // to the one added, so the removal matches it.
                    m_control.DisplayChanged -= Handle;
                }
            }
        }
    }
}
