/*
 * Drives a key view from a key source and turns the view's switch events into a boolean OrderLine.
 * DeleteSolution fetches the view and, when no source is bound, the source from the event manager
 * by urlList. Bind then subscribes to label updates and key switches and marks the view's input
 * and output valid. OpenActivator undoes this: it marks both invalid, calls
 * TogglePackageAndTestStream, unsubscribes and clears both references. In Idle mode each press
 * toggles OrderLine; otherwise OrderLine follows press and release.
 */
using System;
using ProtoBuf;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

namespace EventManagement {
    class ViewSiteRegistryTree : CommandFactoryRegistryTree {
        private UserKeyAction action;
        private ViewManagerRegistryTree keyView;
        private SymbolRegistryTree keySource;

        public ViewSiteRegistryTree(int key, int id)
            : base(key, id) {
            action = UserKeyAction.Idle;
        }

        /// <summary>
        /// The source is stored even when there is no view yet, but subscriptions and validity are
        /// set only when both exist; the immediate RefreshLabel shows the current label at once.
        /// </summary>
        private void Bind(SymbolRegistryTree source) {
            keySource = source;
            if (keyView != null && keySource != null) {
                keySource.keywordsCount += RefreshLabel;
                RefreshLabel(keySource, null);
                keyView.SetInputValidity(InputValidity.One, true);
                keyView.SetOutputValidity(OutputValidity.One, true);
                keyView.previousNames += OnKeySwitch;
            }
        }

        public override void DeleteSolution() {
            // Does not call OpenActivator first; an existing view or source is kept, so repeated
            // calls reuse them.
            base.DeleteSolution();
            if (keyView == null) {
                keyView = Singleton<EventManager>.Instance.CleanDeploymentAndTestStream(urlList);
            }
            if (keySource == null) {
                SymbolRegistryTree commandList = Singleton<EventManager>.Instance.ChangeEditorAndTestStream(urlList);
                if (commandList != null) { 
                    Bind(commandList);
                }
            }
        }

        private void RefreshLabel(Object sender, EventArgs e) {
            if (keySource != null && keyView != null) {
                // The label is the single string ExtractBuilder of the source.
                keyView.ReplaceLegends(new string[] { keySource.ExtractBuilder }, true);
            }
        }

        public override void OpenActivator() {
            if (keyView != null) {
                keyView.SetOutputValidity(OutputValidity.Negative, true);
                keyView.SetInputValidity(InputValidity.Negative, true);
                keyView.TogglePackageAndTestStream();
                keyView.previousNames -= OnKeySwitch;
                keyView = null;
            }
            if (keySource != null) {
                keySource.keywordsCount -= RefreshLabel;
                keySource = null;
            }
            base.OpenActivator();
        }

        private void OnKeySwitch(Object sender, EventArgs e) {
            SwitchValueEventArgs s = e as SwitchValueEventArgs;
            if (s != null) {
                // In Idle mode releases are ignored and each press toggles OrderLine, which
                // becomes true unless it is currently a true BoolValueEventArgs. Other actions set
                // true on a press and false on any other switch value.
                if (action != UserKeyAction.Idle || s.SwitchValue == SwitchEventType.Press) {
                    bool active = false;
                    if (action == UserKeyAction.Idle) {
                        active = !(OrderLine is BoolValueEventArgs) || ((BoolValueEventArgs)OrderLine).BoolValue == false;
                    } else {
                        active = s.SwitchValue == SwitchEventType.Press;
                    }
                    OrderLine = active ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        /// <summary>
        /// Does nothing while no view is bound; true is sent as a press and false as a release,
        /// with no sender.
        /// </summary>
        public override void CopyNetwork(bool value) {
            if (keyView != null) {
                OnKeySwitch(null, value ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }

        /// <summary>
        /// Binds the package passed in as the key source, so here the source comes from the caller
        /// and not from the event manager.
        /// </summary>
        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree factory, SymbolRegistryTree package) {
            BuilderEditorRegistryTree keyFactory = factory as BuilderEditorRegistryTree;
            if (keyFactory != null) {
                Bind(package);
                action = keyFactory.CleanOptions;
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs e) {
            UserKeyEventSourceSettingsValueEventArgs ke = e as UserKeyEventSourceSettingsValueEventArgs;
            if (ke != null) {
                action = ke.Action;
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream() {
            return new BuilderEditorRegistryTree(urlList, cancelInitialized, action);
        }

        public override EventModuleSettingsValueEventArgs SelectAction() {
            UserKeyEventSourceSettingsValueEventArgs ke = new UserKeyEventSourceSettingsValueEventArgs(urlList, cancelInitialized, action);
            return ke;
        }

        /// <summary>
        /// Serialized settings for protobuf-net, holding only the action under tag 1.
        /// </summary>
        [ProtoContract]
        public class BuilderEditorRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree {
            [ProtoMember(1)]
            readonly UserKeyAction action;

            public BuilderEditorRegistryTree()
                : base() {
            }

            public BuilderEditorRegistryTree(int key, int id, UserKeyAction action)
                : base(key, id) {
                this.action = action;
            }

            public UserKeyAction CleanOptions {
                get {
                    return action;
                }
            }
        }
    }
}
