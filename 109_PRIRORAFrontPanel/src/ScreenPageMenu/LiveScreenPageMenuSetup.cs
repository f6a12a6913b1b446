/*
 * Keeps the allowed entries of a three-level screen page menu in step with the connection state
 * and connectivity mode. The root, setup and setup-options functions are chained, each child built
 * with its parent and the parent value it sits under. Connectivity events store the new state and
 * add or remove fixed entry lists, and allowed-set events pass an empty menu up the chain and
 * disable children whose parent entry is gone. One physical model re-applies the current state on
 * change, and root Setup input can reset the setup function.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.FrontPanel.Shared.ScreenPageMenu;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.ScreenPageMenu
{
    internal class LiveScreenPageMenuSetup : ScreenPageMenuSetup
    {
        /// <summary>
        /// Generic functions that don't need anything, but exist to tell us what's allowed.
        /// </summary>
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem> m_rootItemFunction;
        /// <summary>
        /// Second menu level, built with the root function and the root value Setup as its parent
        /// pair, so the constructor has to create the root first.
        /// </summary>
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem> m_setupItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem> m_optionsItemFunction;

        /// <summary>
        /// Disallowed functions
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> m_setupMenuDisallowedRemoteMode = new List<ScreenPageMenuSetupItem>
        {
           ScreenPageMenuSetupItem.ConsoleConfiguration,
           ScreenPageMenuSetupItem.Showfiles,
           ScreenPageMenuSetupItem.Presets,
        };
        /// <summary>
        /// Options entries removed only while a connection is active and the mode is Remote;
        /// ConnectionModeUpdate adds them back in any other active mode.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> m_optionsMenuDisallowedRemoteMode = new List<ScreenPageMenuSetupOptionsItem>
        {
            ScreenPageMenuSetupOptionsItem.System,
            ScreenPageMenuSetupOptionsItem.User,
        };

        /// <summary>
        /// Connection stuff
        /// </summary>
        private readonly List<ScreenPageMenuRootItem> m_rootMenuDisallowedNoConnection = new List<ScreenPageMenuRootItem>
        {
            ScreenPageMenuRootItem.ChannelView,
            ScreenPageMenuRootItem.Automation,
            ScreenPageMenuRootItem.Overview,
            ScreenPageMenuRootItem.Matrix,
            ScreenPageMenuRootItem.MixSelect,
            ScreenPageMenuRootItem.Effects
        };
        /// <summary>
        /// Setup entries removed while no connection is active; it contains every entry of the
        /// setup remote list, which ConnectionModeUpdate relies on.
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> m_setupMenuDisallowedNoConnection = new List<ScreenPageMenuSetupItem>
        {
            ScreenPageMenuSetupItem.ConsoleConfiguration,
            ScreenPageMenuSetupItem.IO,
            ScreenPageMenuSetupItem.Showfiles,
            ScreenPageMenuSetupItem.Presets,
            ScreenPageMenuSetupItem.LayerManager
        };
        /// <summary>
        /// Remote is on neither options list, so these handlers never remove it from the options
        /// function.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> m_optionsMenuDisallowedNoConnection = new List<ScreenPageMenuSetupOptionsItem>
        {
            ScreenPageMenuSetupOptionsItem.Console,
            ScreenPageMenuSetupOptionsItem.System,
            ScreenPageMenuSetupOptionsItem.Surface,
            ScreenPageMenuSetupOptionsItem.User
        };

        /// <summary>
        /// Remote stuff
        /// </summary>
        private ConnectivityMode m_curConnectivityMode;
        /// <summary>
        /// Written only by ConnectionActiveChangedHandler and false until the first connection
        /// event or Argonite_32 model change; the mode field beside it keeps its default until a
        /// mode is reported the same way.
        /// </summary>
        private bool m_connectionActive;

        /// <summary>
        /// No connection state is applied here, so the allowed sets stay as the functions start
        /// them until a connectivity or physical model event arrives.
        /// </summary>
        public LiveScreenPageMenuSetup()
        {
            //Root functions
            m_rootItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem>(
                    "ScreenPageRootItem",
                    AssignerRegularity.FinalNotification,
                    0, 0,
                    new[] { "Root" },
                    ScreenPageMenuRootItem.ChannelView,
                    null,
                    null,
                    this);
            // add the callback last, so we don't get events for the initial setup.
            m_rootItemFunction.AllowedChangedEvent += RootAllowedChangedEvent;

            //Setup Function
            m_setupItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem>(
                    "ScreenPageSetupItem",
                    AssignerRegularity.FinalNotification,
                    0, 0,
                    new[] { "Stup", "Setup" },
                    ScreenPageMenuSetupItem.Options,
                    m_rootItemFunction,
                    new EnumValueEventArgs<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup),
                    this);

            m_setupItemFunction.AllowedChangedEvent += SetupAllowedChangedEvent;

            //Generic sub/tri-menu function
            m_optionsItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem>(
                    "ScreenPageSetupOptionsItem",
                    AssignerRegularity.FinalNotification,
                    0, 0,
                    new[] { "StOp", "Setup Options" },
                    ScreenPageMenuSetupOptionsItem.Console,
                    m_setupItemFunction,
                    new EnumValueEventArgs<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options),
                    this);

            m_optionsItemFunction.AllowedChangedEvent += OptionsAllowedChangedEvent;

            //Actual Connectivity stuff
            Singleton<Connectivity>.Instance.ActiveConnectionChanged += OnActiveConnectionChanged;
            Singleton<Connectivity>.Instance.ConnectivityModeChanged += OnConnectivityModeChanged;
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged += CurrentPhysicalModelOnValueChanged;
        }

        private void CurrentPhysicalModelOnValueChanged(object sender, EventArgs eventArgs)
        {
            // Other models leave the menus untouched. For Argonite_32 the active state is applied
            // before the mode, because ConnectionActiveChangedHandler runs ConnectionModeUpdate
            // with whatever mode was last stored.
            if (PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue() == PhysicalModel.Argonite_32)
            {
                // Sub-menu options updated to disable surface and user when 
                // connected in remote mode.
                ConnectionActiveChangedHandler(Singleton<Connectivity>.Instance.ConnectionActive);
                // Example: active, stored mode Local, actual mode Remote; the first call adds
                // System and User back, then this call stores Remote and removes System, User,
                // ConsoleConfiguration, Showfiles and Presets.
                ConnectionModeChangedHandler(Singleton<Connectivity>.Instance.Mode);

                // Trigger re-evaluation of Options Item with forcing = false.
                m_optionsItemFunction.SetValue(new EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Remote), false);
            }
        }

        /// <summary>
        /// Only a root value of Setup counts; input of another enum type casts to null and is
        /// ignored. If the setup sub-menu then stands on System or Power, the setup function is
        /// reset.
        /// </summary>
        public override void UserInput(ValueEventArgs args)
        {
            var caseRoot = args as EnumValueEventArgs<ScreenPageMenuRootItem>;
            if (caseRoot != null && caseRoot.EnumValue == ScreenPageMenuRootItem.Setup)
            {
                if (m_setupItemFunction.CurrentEnumValue.EnumValue == ScreenPageMenuSetupItem.System ||
                    m_setupItemFunction.CurrentEnumValue.EnumValue == ScreenPageMenuSetupItem.Power)
                {
                    m_setupItemFunction.Reset();
                }
            }
        }

        /// <summary>
        /// Both child functions are disabled whenever Setup is missing from the root's allowed set,
        /// for example after the setup menu became empty, even if Options is still allowed below.
        /// </summary>
        private void RootAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuRootItem> e)
        {
            m_setupItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuRootItem.Setup));
            m_optionsItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuRootItem.Setup));
        }
        /// <summary>
        /// An empty setup set removes Setup from the root and a non-empty one restores it; the
        /// options function is disabled unless Options is among the allowed setup entries.
        /// </summary>
        private void SetupAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupItem> e)
        {
            if (e.EnumHashSet.Count == 0)
                m_rootItemFunction.RemoveAllowedEnumVal(ScreenPageMenuRootItem.Setup);
            else
                m_rootItemFunction.AddAllowedEnumVal(ScreenPageMenuRootItem.Setup);
            m_optionsItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuSetupItem.Options));
        }

        /// <summary>
        /// An empty options set removes Options from the setup menu, and any non-empty set restores
        /// it.
        /// </summary>
        private void OptionsAllowedChangedEvent(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupOptionsItem> e)
        {
            if(e.EnumHashSet.Count == 0)
                m_setupItemFunction.RemoveAllowedEnumVal(ScreenPageMenuSetupItem.Options);
            else 
                m_setupItemFunction.AddAllowedEnumVal(ScreenPageMenuSetupItem.Options);
        }

        private void ConnectionModeChangedHandler(ConnectivityMode mode)
        {
            m_curConnectivityMode = mode;
            ConnectionModeUpdate();
        }

        private void OnConnectivityModeChanged(object sender, ConnectivityDiscoveryLib.ConnectivitySetter.ConnectivityModeChangedEventArgs e)
        {
            ConnectionModeChangedHandler(e.ConnectivityMode);
        }

        /// <summary>
        /// ConnectionActiveUpdate must run first: on connect it re-adds shared entries such as
        /// System and Presets, and ConnectionModeUpdate then removes them again in Remote mode; the
        /// reverse order would leave them allowed.
        /// </summary>
        private void ConnectionActiveChangedHandler(bool active)
        {
            m_connectionActive = active;
            ConnectionActiveUpdate();
            ConnectionModeUpdate();
        }

        private void OnActiveConnectionChanged(object sender, ConnectivityDiscoveryLib.ConnectivitySetter.ActiveConnectionStateEventArgs e)
        {
            ConnectionActiveChangedHandler(e.ActiveConnection);
        }

        /// <summary>
        /// Skipped while inactive because every remote-list entry is also on a no-connection list;
        /// running then in a non-Remote mode would re-add System or Presets with no connection.
        /// </summary>
        private void ConnectionModeUpdate()
        {
            if (m_connectionActive)
            {
                foreach (var item in m_optionsMenuDisallowedRemoteMode)
                {
                    if (m_curConnectivityMode == ConnectivityMode.Remote)
                        m_optionsItemFunction.RemoveAllowedEnumVal(item);
                    else
                        m_optionsItemFunction.AddAllowedEnumVal(item);
                }
                foreach (var item in m_setupMenuDisallowedRemoteMode)
                {
                    if (m_curConnectivityMode == ConnectivityMode.Remote)
                        m_setupItemFunction.RemoveAllowedEnumVal(item);
                    else
                        m_setupItemFunction.AddAllowedEnumVal(item);
                }
            }
        }

        /// <summary>
        /// Each entry on the three no-connection lists is added while a connection is active and
        /// removed otherwise, so losing the connection takes ChannelView, IO and Console off their
        /// menus.
        /// </summary>
        private void ConnectionActiveUpdate()
        {
            foreach (var item in m_rootMenuDisallowedNoConnection)
            {
                if(m_connectionActive)
                    m_rootItemFunction.AddAllowedEnumVal(item);
                else
                    m_rootItemFunction.RemoveAllowedEnumVal(item);
            }
            foreach (var item in m_setupMenuDisallowedNoConnection)
            {
                if (m_connectionActive)
                    m_setupItemFunction.AddAllowedEnumVal(item);
                else
                    m_setupItemFunction.RemoveAllowedEnumVal(item);
            }
            foreach (var item in m_optionsMenuDisallowedNoConnection)
            {
                if (m_connectionActive)
                    m_optionsItemFunction.AddAllowedEnumVal(item);
                else
                    m_optionsItemFunction.RemoveAllowedEnumVal(item);
            }
        }
    }
}
