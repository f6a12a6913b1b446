/*
 * Keeps the allowed entries of a three-level screen page menu in step with the console's
 * connection state, connectivity mode and physical model. The constructor builds three linked
 * functions: a root function, a setup function tied to the root's Setup entry, and an options
 * function tied to the setup's Options entry. It then subscribes to connectivity and
 * physical-model events. Connection changes add or remove fixed lists of entries at every level,
 * and while connected, Mac mode removes a further subset. The AllowedChanged handlers pass
 * emptiness upward, so a level with nothing allowed loses its entry one level up, and a missing
 * entry disables the levels below it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.ConnectivityDiscoveryLib.ConnectivitySetter;
using PRIRORA.FrontPanel.Shared.ScreenPageMenu;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Passes itself as the last constructor argument of each of its three enum functions.
    /// </summary>
    public class LiveScreenPageMenuSetup : ScreenPageMenuSetup
    {
        /// <summary>
        /// Setup entries removed while connected in Mac mode and restored in any other mode. Each
        /// one is also in connectionSetupItems, so all of them are already gone while disconnected.
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> macRestrictedSetupItems = new List<ScreenPageMenuSetupItem>
        {
                                                                          ScreenPageMenuSetupItem.ConsoleConfiguration,
                                                                          ScreenPageMenuSetupItem.Showfiles,
                                                                          ScreenPageMenuSetupItem.Presets
                                                                      };
        /// <summary>
        /// Options entries handled like macRestrictedSetupItems. Both are also in
        /// connectionOptionsItems.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> macRestrictedOptionsItems = new List<ScreenPageMenuSetupOptionsItem>
                                                                                  {
                                                                                      ScreenPageMenuSetupOptionsItem.System,
                                                                                      ScreenPageMenuSetupOptionsItem.User
                                                                                  };
        /// <summary>
        /// Every root entry except Setup. Setup is never toggled by connection state directly; it
        /// follows whether the setup level has any allowed entry, through OnSetupAllowedChanged.
        /// </summary>
        private readonly List<ScreenPageMenuRootItem> connectionRootItems = new List<ScreenPageMenuRootItem>
                                                                           {
                                                                               ScreenPageMenuRootItem.ChannelView,
                                                                               ScreenPageMenuRootItem.Automation,
                                                                               ScreenPageMenuRootItem.Overview,
                                                                               ScreenPageMenuRootItem.Matrix,
                                                                               ScreenPageMenuRootItem.ScreenQuery,
                                                                               ScreenPageMenuRootItem.Effects
                                                                           };
        /// <summary>
        /// Setup pages that need a connection. Options, MelleNor, System and Power are not listed,
        /// so connection changes never touch them here.
        /// </summary>
        private readonly List<ScreenPageMenuSetupItem> connectionSetupItems = new List<ScreenPageMenuSetupItem>
                                                                    {
                                                                        ScreenPageMenuSetupItem.ConsoleConfiguration,
                                                                        ScreenPageMenuSetupItem.IO,
                                                                        ScreenPageMenuSetupItem.Showfiles,
                                                                        ScreenPageMenuSetupItem.Presets,
                                                                        ScreenPageMenuSetupItem.LayerManager
                                                                    };
        /// <summary>
        /// Last mode received. It stays at the enum's default until the first mode event or an X10
        /// model change, and it only has an effect while connectionActive is true.
        /// </summary>
        private ConnectivityMode connectivityMode;
        /// <summary>
        /// Options entries added on connect and removed on disconnect. Remote and Network are in no
        /// list of this class, so nothing here ever removes them.
        /// </summary>
        private readonly List<ScreenPageMenuSetupOptionsItem> connectionOptionsItems = new List<ScreenPageMenuSetupOptionsItem>
                                                                            {
                                                                                ScreenPageMenuSetupOptionsItem.Console,
                                                                                ScreenPageMenuSetupOptionsItem.System,
                                                                                ScreenPageMenuSetupOptionsItem.Surface,
                                                                                ScreenPageMenuSetupOptionsItem.User
                                                                            };
        /// <summary>
        /// Starts false, and the constructor applies no update, so no connection-based change is
        /// made until the first connection event or an X10 model change.
        /// </summary>
        private bool connectionActive;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem> rootItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem> setupItemFunction;
        private readonly ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem> setupOptionsItemFunction;
        public LiveScreenPageMenuSetup()
        {
            // Top level. It gets ChannelView as its enum argument and null for the linked function
            // and value, unlike the two levels below.
            rootItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuRootItem>("ScreenPageRootItem", AssignerRegularity.Regular, 0, 0, new[] { "Root" }, ScreenPageMenuRootItem.ChannelView, null, null, this);
            rootItemFunction.AllowedChangedEvent += OnRootAllowedChanged;
            // Linked to rootItemFunction with the Setup root value, so the chain is root, then
            // Setup, then Options. Each function must exist before the next one is built, because
            // it is passed in.
            setupItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupItem>("ScreenPageSetupItem", AssignerRegularity.Regular, 0, 0, new[] { "Stup", "Setup" }, ScreenPageMenuSetupItem.Options, rootItemFunction, new EnumValueEventArgs<ScreenPageMenuRootItem>(ScreenPageMenuRootItem.Setup), this);
            setupItemFunction.AllowedChangedEvent += OnSetupAllowedChanged;
            // Bottom level, linked to setupItemFunction through the Options setup value, with
            // Console as its enum argument.
            setupOptionsItemFunction = new ScreenPageMenuEnumGenericFunction<ScreenPageMenuSetupOptionsItem>("ScreenPageSetupOptionsItem", AssignerRegularity.Regular, 0, 0, new[] { "StOp", "Setup Options" }, ScreenPageMenuSetupOptionsItem.Console, setupItemFunction, new EnumValueEventArgs<ScreenPageMenuSetupItem>(ScreenPageMenuSetupItem.Options), this);
            setupOptionsItemFunction.AllowedChangedEvent += OnSetupOptionsAllowedChanged;
            // Subscribed only after all three function fields and their handlers are set, because
            // every handler reached from these events uses those fields.
            Singleton<Connectivity>.Instance.ActiveConnectionChanged += OnActiveConnectionChanged;
            Singleton<Connectivity>.Instance.ConnectivityModeChanged += OnConnectivityModeChanged;
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged += OnPhysicalModelChanged;
        }
        private void OnPhysicalModelChanged(object sender, EventArgs e)
        {
            // Only X10 triggers a refresh; any other model leaves the menu as it is.
            if (PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue() == PhysicalModel.X10)
            {
                // Reads the current state from the Connectivity singleton instead of waiting for
                // its events. The connection is set first, so the mode pass in SetConnectivityMode
                // then runs with both current values.
                SetConnectionActive(Singleton<Connectivity>.Instance.ConnectionActive);
                SetConnectivityMode(Singleton<Connectivity>.Instance.Mode);
                // Selects Remote on the options level with ExternalControl as the origin. Remote
                // is never removed by this class.
                setupOptionsItemFunction.SetValue(new EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>(ScreenPageMenuSetupOptionsItem.Remote), false, FunctionNewValueOrigin.ExternalControl);
            }
        }
        public override void UserInput(ValueEventArgs args)
        {
            // Any args that are not a root enum value become null through the as cast and are
            // ignored, as are root values other than Setup.
            EnumValueEventArgs<ScreenPageMenuRootItem> d = args as EnumValueEventArgs<ScreenPageMenuRootItem>;
            if (d != null && d.EnumValue == ScreenPageMenuRootItem.Setup)
            {
                // System and Power are setup entries in none of the allowed-item lists here.
                // Entering Setup while one of them is current calls Reset on the setup function.
                if (setupItemFunction.CurrentEnumValue.EnumValue == ScreenPageMenuSetupItem.System
                    || setupItemFunction.CurrentEnumValue.EnumValue == ScreenPageMenuSetupItem.Power)
                {
                    setupItemFunction.Reset();
                }
            }
        }
        private void OnRootAllowedChanged(object sender, EnumHashSetEventArgs<ScreenPageMenuRootItem> e)
        {
            // Both lower levels are reached only through the Setup entry, so they are disabled
            // whenever the root's allowed set lacks Setup and enabled when it has it.
            setupItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuRootItem.Setup));
            setupOptionsItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuRootItem.Setup));
        }
        private void OnSetupAllowedChanged(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupItem> e)
        {
            // Example: if the options handler removes Options and no other setup entry is allowed,
            // the count hits 0 and Setup leaves the root. That in turn lets OnRootAllowedChanged
            // disable both lower levels, provided each change raises the event.
            if (e.EnumHashSet.Count == 0)
            {
                rootItemFunction.RemoveAllowedEnumVal(ScreenPageMenuRootItem.Setup);
            }
            else
            {
                rootItemFunction.AddAllowedEnumVal(ScreenPageMenuRootItem.Setup);
            }
            // Apart from the count, the options level is disabled exactly when Options is not
            // allowed on the setup level.
            setupOptionsItemFunction.SetFunctionDisabled(!e.EnumHashSet.Contains(ScreenPageMenuSetupItem.Options));
        }
        private void OnSetupOptionsAllowedChanged(object sender, EnumHashSetEventArgs<ScreenPageMenuSetupOptionsItem> e)
        {
            // Same rule one level down: Options stays allowed on the setup level only while at
            // least one options entry is allowed.
            if (e.EnumHashSet.Count == 0)
            {
                setupItemFunction.RemoveAllowedEnumVal(ScreenPageMenuSetupItem.Options);
                return;
            }
            setupItemFunction.AddAllowedEnumVal(ScreenPageMenuSetupItem.Options);
        }
        private void SetConnectivityMode(ConnectivityMode mode)
        {
            connectivityMode = mode;
            // Reruns only the Mac filter, so a mode change while disconnected shows no effect
            // until the next SetConnectionActive.
            UpdateModeDependentItems();
        }
        private void OnConnectivityModeChanged(object sender, ConnectivityModeChangedEventArgs e)
        {
            SetConnectivityMode(e.ConnectivityMode);
        }
        private void SetConnectionActive(bool active)
        {
            connectionActive = active;
            // Order matters. On connect, the connection pass re-adds System, User,
            // ConsoleConfiguration, Showfiles and Presets, and the mode pass then removes them
            // again in Mac mode. Swapping the two calls would leave them allowed in Mac mode.
            UpdateConnectionDependentItems();
            UpdateModeDependentItems();
        }
        private void OnActiveConnectionChanged(object sender, ActiveConnectionStateEventArgs e)
        {
            SetConnectionActive(e.ActiveConnection);
        }
        private void UpdateModeDependentItems()
        {
            // No work is needed while disconnected, because every Mac-restricted entry is also in
            // a connection list and was already removed.
            if (connectionActive)
            {
                foreach (ScreenPageMenuSetupOptionsItem currentConfigItems in macRestrictedOptionsItems)
                {
                    // Example: connected in Mac mode, the options level loses System and User and
                    // the setup level loses ConsoleConfiguration, Showfiles and Presets. In any
                    // other mode all five are added back.
                    if (connectivityMode == ConnectivityMode.Mac)
                    {
                        setupOptionsItemFunction.RemoveAllowedEnumVal(currentConfigItems);
                    }
                    else
                    {
                        setupOptionsItemFunction.AddAllowedEnumVal(currentConfigItems);
                    }
                }
                foreach (ScreenPageMenuSetupItem currentConfigItems in macRestrictedSetupItems)
                {
                    if (connectivityMode == ConnectivityMode.Mac)
                    {
                        setupItemFunction.RemoveAllowedEnumVal(currentConfigItems);
                    }
                    else
                    {
                        setupItemFunction.AddAllowedEnumVal(currentConfigItems);
                    }
                }
            }
        }
        private void UpdateConnectionDependentItems()
        {
            // Entries outside these lists, such as root Setup and setup Options, are left to the
            // AllowedChanged handlers.
            foreach (ScreenPageMenuRootItem currentConfigItems in connectionRootItems)
            {
                if (connectionActive)
                {
                    rootItemFunction.AddAllowedEnumVal(currentConfigItems);
                }
                else
                {
                    rootItemFunction.RemoveAllowedEnumVal(currentConfigItems);
                }
            }
            foreach (ScreenPageMenuSetupItem currentConfigItems in connectionSetupItems)
            {
                if (connectionActive)
                {
                    setupItemFunction.AddAllowedEnumVal(currentConfigItems);
                }
                else
                {
                    setupItemFunction.RemoveAllowedEnumVal(currentConfigItems);
                }
            }
            // Removing these four may cascade. Whether the options set empties, and with it
            // whether Options and then Setup leave the menu, depends on whether Remote or Network
            // is allowed.
            foreach (ScreenPageMenuSetupOptionsItem currentOptionsItems in connectionOptionsItems)
            {
                if (connectionActive)
                {
                    setupOptionsItemFunction.AddAllowedEnumVal(currentOptionsItems);
                }
                else
                {
                    setupOptionsItemFunction.RemoveAllowedEnumVal(currentOptionsItems);
                }
            }
        }
    }
}
