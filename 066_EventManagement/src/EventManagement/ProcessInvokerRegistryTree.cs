/*
 * Turns GPI input into a boolean OrderLine, either toggling it on each press or following the
 * input level. DeleteSolution first calls OpenActivator, then creates a connection, subscribes
 * OnGpiInput and registers the connection as a trigger range; OpenActivator deregisters,
 * unsubscribes and clears it. Action and inversion come from DetachAction or RegisterSymbol and
 * are exported again by UpdateStream and SelectAction, while ExitTreeNode remaps the action from
 * the two numbers it is given.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;

namespace EventManagement {
    class ProcessInvokerRegistryTree : CommandFactoryRegistryTree {
        private PageEditorRegistryTree connection;
        private GpiInputAction action;
        private bool inverted;

        public ProcessInvokerRegistryTree(int key, int id)
            : base(key, id) {
            inverted = false;
            action = GpiInputAction.Press;
        }

        public override ImageTypeRegistryTree DetachDrive() {
            return connection;
        }

        public override void DeleteSolution() {
            OpenActivator();
            base.DeleteSolution();
            connection = new PageEditorRegistryTree(cancelInitialized, 1);
            connection.currentLockAndcancelInitialized += OnGpiInput;
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventSource, urlList) { CheckMenuItem = new PageEditorRegistryTree[] { connection } });
        }

        public override void OpenActivator() {
            if (connection != null) {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventSource, urlList) { CheckMenuItem = new PageEditorRegistryTree[] { connection } });
                connection.currentLockAndcancelInitialized -= OnGpiInput;
                // Clearing the field makes a second call do nothing and makes DetachDrive return
                // null until DeleteSolution runs again.
                connection = null;
            }
            base.OpenActivator();
        }

        private void OnGpiInput(Object sender, SymbolAttributeRegistryTree e) {
            // Only the first GPI of the collection is read; an empty collection or other data is
            // ignored.
            GpiCollection gpiCollection = e.Data as GpiCollection;
            if (gpiCollection != null) {
                Gpi gpi = gpiCollection.GpiList.FirstOrDefault();
                if (gpi != null)
                    if (action == GpiInputAction.Press ? inverted ? gpi.Status == Gpi.State.On : gpi.Status == Gpi.State.Off : true) {
                        bool active = false;
                        if (action == GpiInputAction.Press) {
                            // Press toggles: OrderLine becomes true unless it is currently a true
                            // BoolValueEventArgs.
                            active = !(OrderLine is BoolValueEventArgs && ((BoolValueEventArgs)OrderLine).BoolValue == true);
                        } else {
                            // Other actions follow the level: Off gives true, On gives false, and
                            // inversion swaps them.
                            active = gpi.Status == Gpi.State.Off;
                            if (inverted) {
                                active = !active;
                            }
                        }
                        OrderLine = active ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                    }
            }
        }

        public override void CopyNetwork(bool value) {
            // true is encoded as state Off and false as On. Example: with Idle and no inversion,
            // CopyNetwork(true) sends Off and sets OrderLine True; in Press mode the same call
            // toggles OrderLine, and CopyNetwork(false) sends On, which is ignored.
            GpiCollection gpiCollection = new GpiCollection(new Gpi(1, value ? Gpi.State.Off : Gpi.State.On));
            SymbolAttributeRegistryTree e = new SymbolAttributeRegistryTree(gpiCollection);
            OnGpiInput(connection, e);
        }

        /// <summary>
        /// Only data from version 1.1 or earlier changes the action: Release steps to Press, Press to Idle.
        /// </summary>
        public override void ExitTreeNode(int column, int row) {
            // True for column 0 or lower, or for column 1 with row 1 or lower; for example (1, 2)
            // or (2, 0) leave the action as it is.
            if (column < 1 || (column == 1 && row <= 1)) {
                if (action == GpiInputAction.Release) {
                    action = GpiInputAction.Press;
                } else if (action == GpiInputAction.Press) {
                    action = GpiInputAction.Idle;
                }
            }
        }

        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree factory, SymbolRegistryTree package) {
            ContextSetRegistryTree gpiFactory = factory as ContextSetRegistryTree;
            if (gpiFactory != null) {
                action = gpiFactory.CleanOptions;
                inverted = gpiFactory.UncheckSolution;
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs e) {
            GpiEventSourceSettingsValueEventArgs ge = e as GpiEventSourceSettingsValueEventArgs;
            if (ge != null) {
                action = ge.Action;
                inverted = ge.Inverted;
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream() {
            return new ContextSetRegistryTree(urlList, cancelInitialized, action, inverted);
        }

        public override EventModuleSettingsValueEventArgs SelectAction() {
            GpiEventSourceSettingsValueEventArgs ge = new GpiEventSourceSettingsValueEventArgs(urlList, cancelInitialized, action, inverted);
            return ge;
        }

        /// <summary>
        /// Serialized settings for protobuf-net; tags 1 and 2 fix the wire layout of action and
        /// inversion.
        /// </summary>
        [ProtoContract]
        public class ContextSetRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree {
            [ProtoMember(1)]
            readonly GpiInputAction action;
            [ProtoMember(2)]
            readonly bool inverted;

            public ContextSetRegistryTree()
                : base() {
            }

            public ContextSetRegistryTree(int key, int id, GpiInputAction action, bool inverted)
                : base(key, id) {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiInputAction CleanOptions {
                get {
                    return action;
                }
            }

            public bool UncheckSolution {
                get {
                    return inverted;
                }
            }
        }
    }
}
